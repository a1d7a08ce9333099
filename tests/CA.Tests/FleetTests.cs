/*
 * Drives the example program through GameHost sessions, tap by tap from the haven screen. It
 * checks both the text of each printed screen and the requests the game server logged. Do sends
 * one command, and when given a text it keeps sending wait 60 until that text shows, so the second
 * argument is the sync point the next tap relies on. Most tests use the shipped server data. The
 * slot test edits the user and hunting-list replies with string Replace and gives them to a host
 * with its own server.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J20-J23: fleet (ships, hunt and dispatch boards, slots, repair, scrap), ship transport between
    // havens, crew fatigue restore, trading post; run as a user runs them, from the haven screen.
    public class FleetTests
    {
        // Fleet -> hunt board -> Pirate Nest -> prepare -> the ship -> start: the crew is too tired. Gives back the board, the hunt's detail and the fatigue popup.
        static string[] ToTiredCrew(GameHost.Session game)
        {
            // Waiting for the PopFleet object path makes sure the fleet popup is built before its
            // buttons are tapped.
            game.Do("tap root_ui/CAUISim*/btn_fleet", "(CAPlay/PopFleet");
            string board = game.Do("tap CAPlay/PopFleet*/btn_hunt", "\"Pirate Nest\"");
            // No wait text is given here, so the detail is whatever screen this tap prints at
            // once.
            string detail = game.Do("tap CAPlay/PopFleet*/SelectorShipAct*/list_view/obj*");
            game.Do("tap CAPlay/PopFleet*/SelectorShipAct*/list_view/obj*/commandButton", "\"Select ship\"");
            game.Do("tap CAPlay/PopFleet*/SelectorShip*/view_list/obj*");
            // Waiting for PopShipFatigue makes the third element the fatigue popup, not a screen
            // printed before it opened.
            return new[] { board, detail, game.Do("tap CAPlay/PopFleet*/SelectorShip*/view_list/obj*/btn_command_with_fatigue", "(CAPlay/PopShipFatigue") };
        }

        [Fact]
        public void J20_HuntBoardSendsShipAndTimeCutBringsReward()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            string[] s = ToTiredCrew(game);
            // the board and the detail of the chosen hunt
            Assert.Contains("\"Wyvern Roost\"", s[0]);
            Assert.Contains("\"20 ~ 100\"", s[0]);
            // A screen line is the quoted text, two spaces, then the object path. Matching the
            // start of the path ties the description to the fleet popup.
            Assert.Contains("\"A small pirate hideout in the clouds.\"  (CAPlay/PopFleet", s[1]);
            Assert.Contains("\"Every crew member needs 5 fatigue for this voyage.", s[2]);
            // rested by a ration crate: fatigue 34 and 24
            game.Do("tap CAPlay/PopShipFatigue*/list_items/obj*/btn");
            // The tap above and the one passed here hit the same crate button. The wait text lets
            // the screen settle, and then the regex requires 34 on a fatigue label under a ship
            // thumbnail in the selector.
            Assert.Matches("\"34\"  \\(CAPlay/PopFleet\\d+/SelectorShip\\d+/view_list/obj\\d+/go_thumb_place/obj\\d+/lb_fatigue\\)",
                game.Do("tap CAPlay/PopShipFatigue*/list_items/obj*/btn", "\"34\"  (CAPlay/PopFleet"));
            // The start now gets past the fatigue check and opens a PopBasic dialog, which the
            // following tap confirms.
            game.Do("tap CAPlay/PopFleet*/SelectorShip*/view_list/obj*/btn_command_with_fatigue", "CAPlay/PopBasic");
            // under way (no ship stays: go anyway): the hunting list and gauge
            Assert.Contains("\"Hunt[CCCCCC] (1/1)[-]\"", game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"Hunt: Pirate Nest\"  (CAPlay/PopFleet"));
            // finished at once: the reward, the gauge back to 0/1
            game.Do("tap CAPlay/PopFleet*/list_dp_hunt/obj*", "(CAPlay/PopTimeCut");
            // Paying with spheres opens a PopBasic dialog first, and the following tap confirms
            // it.
            game.Do("tap CAPlay/PopTimeCut*/btn_use_sphere", "CAPlay/PopBasic");
            string last = game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "(CAPlay/PopReward");
            // The bracketed tag is part of the printed label, so the expected text must copy it
            // exactly.
            Assert.Contains("\"60 [999999]/ 100\"", last);
            Assert.Contains("\"Hunt[CCCCCC] (0/1)[-]\"", last);
            // Each log line carries the request body, so Contains checks the hunt's tid and the
            // ship id that were sent.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /hunting/start -> 200") && l.Contains("\"tid\":\"HA0001\",\"shipId\":3001"));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /hunting/end -> 200") && l.Contains("\"actingId\":7001"));
        }

        [Fact]
        public void J20_ShipListRepairsRenamesAndKeepsTheLastShips()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            game.Do("tap root_ui/CAUISim*/btn_ship", "(CAPlay/PopShipList");
            // The wait text makes sure the repair question is the dialog the following tap
            // confirms.
            game.Do("tap CAPlay/PopShipList*/btn_small_blue_124x41*", "\"Repair 1 ship(s)?\"");
            game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*");
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /ship/repair -> 200") && l.Contains("\"shipIds\":[3001]"));
            // repaired: the detail offers no repair any more; renamed in the list and the detail
            Assert.DoesNotContain("/btn_repair", game.Do("tap CAPlay/PopShipList*/list_dp_ship/obj*", "(CAPlay/ViewShipDetail"));
            game.Do("tap CAPlay/ViewShipDetail*/btn_name_change");
            // type only fills the input; the rename is applied when btn_ok is tapped.
            game.Do("type CAPlay/PopTextInput*/input Swift Sparrow");
            // The wait text needs the new name in the detail, and Contains also finds it in the
            // ship list behind it.
            Assert.Contains("\"Swift Sparrow\"  (CAPlay/PopShipList", game.Do("tap CAPlay/PopTextInput*/btn_ok", "\"Swift Sparrow\"  (CAPlay/ViewShipDetail"));
            game.Do("tap CAPlay/ViewShipDetail*/btn_close");
            // one ship only: scrapping is refused
            game.Do("tap CAPlay/PopShipList*/btn_throw_ship", "\"You need more than two ships to scrap one.\"");
            Assert.DoesNotContain(host.ServerLog, l => l.StartsWith("POST /ship/delete"));
        }

        [Fact]
        public void J20_SlotPurchaseAndBoardRules()
        {
            // a hunting slot bought with spheres
            using (var host = new GameHost())
            {
                using var game = host.InHaven();
                game.Do("tap root_ui/CAUISim*/btn_fleet", "(CAPlay/PopFleet");
                // The question quotes the slot price and the sphere balance taken from the shipped
                // data.
                game.Do("tap CAPlay/PopFleet*/btn_slotadd_hunt", "\"Open one more hunting slot for 30 spheres? (You have 50.)\"");
                // Confirming raises the open hunting slots from 1 to 2, with none in use.
                game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"Hunt[CCCCCC] (0/2)[-]\"");
            }
            // no slot left to open; a hunt the crew is too weak for; no more slot free for a dispatch
            string user = GameHost.Data("user").Replace("\"SlotOpenable\":{\"2\":true,\"3\":true}", "\"SlotOpenable\":{\"2\":true,\"3\":false}")
                .Replace("\"SlotCount\":{\"2\":1,\"3\":1}", "\"SlotCount\":{\"2\":0,\"3\":1}");
            // Fatigue use drops to 0 so it cannot cause a refusal, and the required power rises to
            // 400, which the refusal text quotes.
            string hunts = GameHost.Data("hunting/list").Replace("\"UseFatigue\":5,\"TimeMinute\":30,\"MinAgentsScore\":300", "\"UseFatigue\":0,\"TimeMinute\":30,\"MinAgentsScore\":400");
            // A host given data starts a server of its own, so these edited replies stay out of
            // the shared server other tests use.
            using (var host = new GameHost(("user", user), ("hunting/list", hunts)))
            {
                using var game = host.InHaven();
                game.Do("tap root_ui/CAUISim*/btn_fleet", "(CAPlay/PopFleet");
                game.Do("tap CAPlay/PopFleet*/btn_slotadd_hunt", "\"No more hunting slots can be opened.\"");
                game.Do("tap CAPlay/PopBasic*/btn*");
                game.Do("tap CAPlay/PopFleet*/btn_dispatch", "\"All dispatch slots are in use.\"");
                game.Do("tap CAPlay/PopBasic*/btn*");
                game.Do("tap CAPlay/PopFleet*/btn_hunt", "\"Pirate Nest\"");
                game.Do("tap CAPlay/PopFleet*/SelectorShipAct*/list_view/obj*");
                game.Do("tap CAPlay/PopFleet*/SelectorShipAct*/list_view/obj*/commandButton", "\"Select ship\"");
                game.Do("tap CAPlay/PopFleet*/SelectorShip*/view_list/obj*");
                // The power check refuses at the ship selector, before the hunt's start request.
                game.Do("tap CAPlay/PopFleet*/SelectorShip*/view_list/obj*/btn_command_normal", "\"This ship's crew is not strong enough: power 400 is needed.\"");
                // One check covers all three refusals: no slot purchase, no dispatch list fetch
                // and no hunt start reached the server.
                Assert.DoesNotContain(host.ServerLog, l => l.Contains("/slot_add") || l.Contains("/dispatch/list") || l.Contains("/hunting/start"));
            }
        }

        [Fact]
        public void J21_ShipTransportToAnotherHavenArrives()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            game.Do("tap root_ui/CAUISim*/btn_orbit", "(CAPlay/CAOrbit");
            // Waiting for /btn_transport makes sure the haven rows, with their transport buttons,
            // are built before one is tapped.
            game.Do("tap CAPlay/CAOrbit*/btn_my_havens", "/btn_transport");
            game.Do("tap CAPlay/PopSelectorHaven*/list_view/SelectorHavenLine*/btn_transport", "\"Select ship\"");     // to Cloud Rock
            game.Do("tap CAPlay/SelectorShip*/view_list/obj*");
            string order = game.Do("tap CAPlay/SelectorShip*/view_list/obj*/btn_command_normal", "(CAPlay/PopShipTransport");
            // The figure and both haven names are already on the order popup before any cargo is
            // chosen.
            Assert.Contains("\"120\"  (CAPlay/PopShipTransport", order);
            Assert.Contains("\"Sky Harbor\"  (CAPlay/PopShipTransport", order);
            Assert.Contains("\"Cloud Rock\"  (CAPlay/PopShipTransport", order);
            game.Do("tap CAPlay/PopShipTransport*/btn_food", "(CAPlay/PopCountSelect");
            // The food label reads 1 over its limit after the count is confirmed.
            game.Do("tap CAPlay/PopCountSelect*/btn_yes", "\"1/100\"  (CAPlay/PopShipTransport");
            game.Do("tap CAPlay/PopShipTransport*/btn_add_item", "(CAPlay/PopSelectorItem");
            game.Do("tap CAPlay/PopSelectorItem*/list_dp/obj*/btn");
            // The item row is tapped twice, like the crate and trade rows; the wait text then
            // checks the item count label.
            game.Do("tap CAPlay/PopSelectorItem*/list_dp/obj*/btn", "\"1/5\"  (CAPlay/PopShipTransport");
            // Start opens a confirmation dialog, and the transport request is sent only after the
            // following tap.
            game.Do("tap CAPlay/PopShipTransport*/btn_start", "CAPlay/PopBasic");
            game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*");
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /transport/start -> 200") && l.Contains("\"toHavenId\":1002,\"shipId\":3001,\"nyang\":0,\"food\":1,\"items\":\"4007,4005,5001\""));   // the cannon picked; Rina's vest and gladia go with her
            game.Do("tap CAPlay/CAOrbit*/btn_close");
            // The ship list marks the ship as Transporting, and tapping it goes straight to the
            // time-cut popup.
            game.Do("tap root_ui/CAUISim*/btn_ship", "\"Transporting\"  (CAPlay/PopShipList");
            game.Do("tap CAPlay/PopShipList*/list_dp_ship/obj*", "(CAPlay/PopTimeCut");
            game.Do("tap CAPlay/PopTimeCut*/btn_use_sphere", "CAPlay/PopBasic");
            // The screen after the arrival alert must no longer show Sparrow I, the ship that
            // left.
            Assert.DoesNotContain("Sparrow I", game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"The transport has arrived.\""));
        }

        [Fact]
        public void J22_CrewFatigueRestoredWithSpheres()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            // Only the fatigue popup from the shared path is needed here.
            string tired = ToTiredCrew(game)[2];
            Assert.Contains("\"Crew too tired\"", tired);
            Assert.Contains("\"39\"  (CAPlay/PopShipFatigue", tired);       // ceil(110/6) + ceil(120/6)
            Assert.Contains("\"/50\"  (CAPlay/PopShipFatigue", tired);
            Assert.Contains("\"2\"  (CAPlay/PopShipFatigue", tired);         // two ration crates in storage
            // Paying with spheres needs no dialog: the popup is already gone from the very next
            // screen.
            string last = game.Do("tap CAPlay/PopShipFatigue*/btn_use_sphere");
            Assert.DoesNotContain("PopShipFatigue", last);
            // The regex count requires exactly two fatigue labels in the selector reading 120, one
            // per crew member.
            Assert.Equal(2, Regex.Matches(last, "\"120\"  \\(CAPlay/PopFleet\\d+/SelectorShip\\d+/view_list/obj\\d+/go_thumb_place/obj\\d+/lb_fatigue\\)").Count);
            // Both crew members go in one restore request.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /agent/restore -> 200") && l.Contains("\"agentIds\":[2001,2002]"));
        }

        [Fact]
        public void J23_TradingPostBuysRefusesAndRefreshes()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            // The caravan name is the wait text, and the greeting and stock are read from that
            // same screen.
            string open = game.Do("tap root_ui/CAUISim*/btn_trade", "\"Mio's Caravan\"");
            Assert.Contains("\"Welcome, captain! Fresh goods today.\"", open);
            Assert.Contains("\"Steel Sabre\"", open);
            Assert.Contains("\"Iron Ore\"", open);
            game.Do("tap CAPlay/PopTrade*/list_view_buy/SelectorTradeLineBuy*/btn_bg");
            // The second tap on the same row opens the count select.
            game.Do("tap CAPlay/PopTrade*/list_view_buy/SelectorTradeLineBuy*/btn_bg", "(CAPlay/PopCountSelect");
            string bought = game.Do("tap CAPlay/PopCountSelect*/btn_yes", "\"Thank you kindly!\"");                         // one iron ore
            // Both balances are matched only as printed, with thousands separators.
            Assert.Contains("\"4,988\"  (CAPlay/PopTrade", bought);
            Assert.Contains("\"3,012\"  (CAPlay/PopTrade", bought);
            // the trader does not deal in gladias
            game.Do("tap CAPlay/PopTrade*/tabs[1]");
            game.Do("tap CAPlay/PopTrade*/list_view_sell/SelectorTradeLineSell*/btn_bg");
            // The trader refuses on the client, so no sell request reaches the server.
            game.Do("tap CAPlay/PopTrade*/list_view_sell/SelectorTradeLineSell*/btn_bg", "\"I don't deal in that.\"");
            // a market ticket refreshes the stock
            game.Do("tap CAPlay/PopTrade*/btn_refresh", "\"Use a Market Ticket to refresh the trader's stock?\"");
            string last = game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"The trader's stock was refreshed.\"");   // an alert
            Assert.Contains("\"Timber\"", last);
            // The refresh replaces the stock: the sabre listed at open is gone and timber appears.
            Assert.DoesNotContain("\"Steel Sabre\"", last);
            // count 1 matches the single unit confirmed in the count select.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /trade/buy -> 200") && l.Contains("\"traderId\":9001,\"tid\":\"TP0001\",\"count\":1"));
            Assert.DoesNotContain(host.ServerLog, l => l.StartsWith("POST /trade/sell"));
        }
    }
}
