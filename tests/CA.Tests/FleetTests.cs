using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CA.Tests
{
    // J20-J23: fleet (ships, hunt and dispatch boards, slots, repair, scrap), ship transport between
    // havens, crew fatigue restore, trading post; run as a user runs them, from the haven screen.
    public class FleetTests
    {
        /// <summary>Logs in, waits for the haven, then the given commands.</summary>
        static string[] Fleet(params string[] commands) => GameHost.LogIn().Concat(new[] { "wait 300" }).Concat(commands).ToArray();

        static bool Any(List<string> screens, string text) => screens.Any(s => s.Contains(text));

        // Fleet -> hunt board -> Pirate Nest -> prepare -> the ship -> start: the crew is too tired.
        static readonly string[] ToTiredCrew =
        {
            "tap root_ui/CAUISim*/btn_fleet", "tap CAPlay/PopFleet*/btn_hunt",
            "tap CAPlay/PopFleet*/SelectorShipAct*/list_view/obj*", "tap CAPlay/PopFleet*/SelectorShipAct*/list_view/obj*/commandButton",
            "tap CAPlay/PopFleet*/SelectorShip*/view_list/obj*", "tap CAPlay/PopFleet*/SelectorShip*/view_list/obj*/btn_command_with_fatigue",
        };

        static string ShippedData(string path) => File.ReadAllText(Path.Combine(GameHost.Root, "stubs", "GameServer", "data", path + ".json"));

        [Fact]
        public void J20_HuntBoardSendsShipAndTimeCutBringsReward()
        {
            using var host = new GameHost();
            var screens = host.Play(Fleet(ToTiredCrew.Concat(new[] {
                "tap CAPlay/PopShipFatigue*/list_items/obj*/btn", "tap CAPlay/PopShipFatigue*/list_items/obj*/btn",   // a ration crate
                "tap CAPlay/PopFleet*/SelectorShip*/view_list/obj*/btn_command_with_fatigue",
                "tap CAPlay/PopBasic*/btn_mid_yellow*",                                                             // no ship stays: go anyway
                "tap CAPlay/PopFleet*/list_dp_hunt/obj*", "tap CAPlay/PopTimeCut*/btn_use_sphere", "tap CAPlay/PopBasic*/btn_mid_yellow*" }).ToArray()));
            // the board and the detail of the chosen hunt
            Assert.Contains(screens, s => s.Contains("\"Wyvern Roost\"") && s.Contains("\"Pirate Nest\"") && s.Contains("\"20 ~ 100\""));
            Assert.True(Any(screens, "\"A small pirate hideout in the clouds.\"  (CAPlay/PopFleet"));
            Assert.True(Any(screens, "\"Every crew member needs 5 fatigue for this voyage."));
            // rested by a ration crate: fatigue 34 and 24
            Assert.Contains(screens, s => System.Text.RegularExpressions.Regex.IsMatch(s, "\"34\"  \\(CAPlay/PopFleet\\d+/SelectorShip\\d+/view_list/obj\\d+/go_thumb_place/obj\\d+/lb_fatigue\\)"));
            // under way: the hunting list and gauge
            string away = screens.First(s => s.Contains("\"Hunt: Pirate Nest\"  (CAPlay/PopFleet"));
            Assert.Contains("\"Hunt[CCCCCC] (1/1)[-]\"", away);
            // finished at once: the reward, the gauge back to 0/1
            string last = screens[screens.Count - 1];
            Assert.Contains("(CAPlay/PopReward", last);
            Assert.Contains("\"60 [999999]/ 100\"", last);
            Assert.Contains("\"Hunt[CCCCCC] (0/1)[-]\"", last);
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /hunting/start -> 200") && l.Contains("\"tid\":\"HA0001\",\"shipId\":3001"));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /hunting/end -> 200") && l.Contains("\"actingId\":7001"));
        }

        [Fact]
        public void J20_ShipListRepairsRenamesAndKeepsTheLastShips()
        {
            using var host = new GameHost();
            var screens = host.Play(Fleet("tap root_ui/CAUISim*/btn_ship",
                "tap CAPlay/PopShipList*/btn_small_blue_124x41*", "tap CAPlay/PopBasic*/btn_mid_yellow*",            // repair all
                "tap CAPlay/PopShipList*/list_dp_ship/obj*", "tap CAPlay/ViewShipDetail*/btn_name_change",
                "type CAPlay/PopTextInput*/input Swift Sparrow", "tap CAPlay/PopTextInput*/btn_ok",
                "tap CAPlay/ViewShipDetail*/btn_close", "tap CAPlay/PopShipList*/btn_throw_ship"));
            Assert.True(Any(screens, "\"Repair 1 ship(s)?\""));
            // repaired: the detail offers no repair any more; renamed in the list and the detail
            string detail = screens.First(s => s.Contains("(CAPlay/ViewShipDetail"));
            Assert.DoesNotContain("/btn_repair", detail);
            Assert.True(Any(screens, "\"Swift Sparrow\"  (CAPlay/PopShipList"));
            Assert.True(Any(screens, "\"Swift Sparrow\"  (CAPlay/ViewShipDetail"));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /ship/repair -> 200") && l.Contains("\"shipIds\":[3001]"));
            // one ship only: scrapping is refused
            Assert.Contains("\"You need more than two ships to scrap one.\"", screens[screens.Count - 1]);
            Assert.DoesNotContain(host.ServerLog, l => l.StartsWith("POST /ship/delete"));
        }

        [Fact]
        public void J20_SlotPurchaseAndBoardRules()
        {
            // a hunting slot bought with spheres
            using (var host = new GameHost())
            {
                var screens = host.Play(Fleet("tap root_ui/CAUISim*/btn_fleet", "tap CAPlay/PopFleet*/btn_slotadd_hunt", "tap CAPlay/PopBasic*/btn_mid_yellow*"));
                Assert.True(Any(screens, "\"Open one more hunting slot for 30 spheres? (You have 50.)\""));
                Assert.Contains("\"Hunt[CCCCCC] (0/2)[-]\"", screens[screens.Count - 1]);
            }
            // no slot left to open; a hunt the crew is too weak for; no more slot free for a dispatch
            string user = ShippedData("user").Replace("\"SlotOpenable\":{\"2\":true,\"3\":true}", "\"SlotOpenable\":{\"2\":true,\"3\":false}")
                .Replace("\"SlotCount\":{\"2\":1,\"3\":1}", "\"SlotCount\":{\"2\":0,\"3\":1}");
            string hunts = ShippedData("hunting/list").Replace("\"UseFatigue\":5,\"TimeMinute\":30,\"MinAgentsScore\":300", "\"UseFatigue\":0,\"TimeMinute\":30,\"MinAgentsScore\":400");
            using (var host = new GameHost(("user", user), ("hunting/list", hunts)))
            {
                var screens = host.Play(Fleet("tap root_ui/CAUISim*/btn_fleet", "tap CAPlay/PopFleet*/btn_slotadd_hunt", "tap CAPlay/PopBasic*/btn*",
                    "tap CAPlay/PopFleet*/btn_dispatch", "tap CAPlay/PopBasic*/btn*",
                    "tap CAPlay/PopFleet*/btn_hunt", "tap CAPlay/PopFleet*/SelectorShipAct*/list_view/obj*",
                    "tap CAPlay/PopFleet*/SelectorShipAct*/list_view/obj*/commandButton", "tap CAPlay/PopFleet*/SelectorShip*/view_list/obj*",
                    "tap CAPlay/PopFleet*/SelectorShip*/view_list/obj*/btn_command_normal"));
                Assert.True(Any(screens, "\"No more hunting slots can be opened.\""));
                Assert.True(Any(screens, "\"All dispatch slots are in use.\""));
                Assert.Contains("\"This ship's crew is not strong enough: power 400 is needed.\"", screens[screens.Count - 1]);
                Assert.DoesNotContain(host.ServerLog, l => l.Contains("/slot_add") || l.Contains("/dispatch/list") || l.Contains("/hunting/start"));
            }
        }

        [Fact]
        public void J21_ShipTransportToAnotherHavenArrives()
        {
            using var host = new GameHost();
            var screens = host.Play(Fleet("tap root_ui/CAUISim*/btn_orbit", "tap CAPlay/PopBasic*/btn*", "tap CAPlay/CAOrbit*/btn_my_havens",
                "tap CAPlay/PopSelectorHaven*/list_view/SelectorHavenLine*/btn_transport",                           // to Cloud Rock
                "tap CAPlay/SelectorShip*/view_list/obj*", "tap CAPlay/SelectorShip*/view_list/obj*/btn_command_normal",
                "tap CAPlay/PopShipTransport*/btn_food", "tap CAPlay/PopCountSelect*/btn_yes",
                "tap CAPlay/PopShipTransport*/btn_start", "tap CAPlay/PopBasic*/btn_mid_yellow*",
                "tap CAPlay/CAOrbit*/btn_close", "tap root_ui/CAUISim*/btn_ship",
                "tap CAPlay/PopShipList*/list_dp_ship/obj*", "tap CAPlay/PopTimeCut*/btn_use_sphere", "tap CAPlay/PopBasic*/btn_mid_yellow*"));
            string order = screens.First(s => s.Contains("(CAPlay/PopShipTransport"));
            Assert.Contains("\"120\"  (CAPlay/PopShipTransport", order);
            Assert.Contains("\"Sky Harbor\"  (CAPlay/PopShipTransport", order);
            Assert.Contains("\"Cloud Rock\"  (CAPlay/PopShipTransport", order);
            Assert.True(Any(screens, "\"1/100\"  (CAPlay/PopShipTransport"));
            Assert.True(Any(screens, "\"Transporting\"  (CAPlay/PopShipList"));
            string last = screens[screens.Count - 1];
            Assert.Contains("\"The transport has arrived.\"", last);
            Assert.DoesNotContain("Sparrow I", last);
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /transport/start -> 200") && l.Contains("\"toHavenId\":1002,\"shipId\":3001,\"nyang\":0,\"food\":1"));
        }

        [Fact]
        public void J22_CrewFatigueRestoredWithSpheres()
        {
            using var host = new GameHost();
            var screens = host.Play(Fleet(ToTiredCrew.Concat(new[] { "tap CAPlay/PopShipFatigue*/btn_use_sphere" }).ToArray()));
            string tired = screens.First(s => s.Contains("(CAPlay/PopShipFatigue"));
            Assert.Contains("\"Crew too tired\"", tired);
            Assert.Contains("\"39\"  (CAPlay/PopShipFatigue", tired);       // ceil(110/6) + ceil(120/6)
            Assert.Contains("\"/50\"  (CAPlay/PopShipFatigue", tired);
            Assert.Contains("\"2\"  (CAPlay/PopShipFatigue", tired);         // two ration crates in storage
            string last = screens[screens.Count - 1];
            Assert.DoesNotContain("PopShipFatigue", last);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(last, "\"120\"  \\(CAPlay/PopFleet\\d+/SelectorShip\\d+/view_list/obj\\d+/go_thumb_place/obj\\d+/lb_fatigue\\)").Count);
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /agent/restore -> 200") && l.Contains("\"agentIds\":[2001,2002]"));
        }

        [Fact]
        public void J23_TradingPostBuysRefusesAndRefreshes()
        {
            using var host = new GameHost();
            var screens = host.Play(Fleet("tap root_ui/CAUISim*/btn_trade",
                "tap CAPlay/PopTrade*/list_view_buy/SelectorTradeLineBuy*/btn_bg", "tap CAPlay/PopTrade*/list_view_buy/SelectorTradeLineBuy*/btn_bg",
                "tap CAPlay/PopCountSelect*/btn_yes",                                                                // one iron ore
                "tap CAPlay/PopTrade*/tabs[1]",
                "tap CAPlay/PopTrade*/list_view_sell/SelectorTradeLineSell*/btn_bg", "tap CAPlay/PopTrade*/list_view_sell/SelectorTradeLineSell*/btn_bg",
                "tap CAPlay/PopTrade*/btn_refresh", "tap CAPlay/PopBasic*/btn_mid_yellow*"));
            string open = screens.First(s => s.Contains("(CAPlay/PopTrade"));
            Assert.Contains("\"Mio's Caravan\"", open);
            Assert.Contains("\"Welcome, captain! Fresh goods today.\"", open);
            Assert.Contains("\"Steel Sabre\"", open);
            Assert.Contains("\"Iron Ore\"", open);
            string bought = screens.First(s => s.Contains("\"Thank you kindly!\""));
            Assert.Contains("\"4,988\"  (CAPlay/PopTrade", bought);
            Assert.Contains("\"3,012\"  (CAPlay/PopTrade", bought);
            // the trader does not deal in gladias
            Assert.True(Any(screens, "\"I don't deal in that.\""));
            // a market ticket refreshes the stock
            Assert.True(Any(screens, "\"Use a Market Ticket to refresh the trader's stock?\""));
            string last = screens[screens.Count - 1];
            Assert.Contains("\"The trader's stock was refreshed.\"", last);        // an alert
            Assert.Contains("\"Timber\"", last);
            Assert.DoesNotContain("\"Steel Sabre\"", last);
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /trade/buy -> 200") && l.Contains("\"traderId\":9001,\"tid\":\"TP0001\",\"count\":1"));
            Assert.DoesNotContain(host.ServerLog, l => l.StartsWith("POST /trade/sell"));
        }
    }
}
