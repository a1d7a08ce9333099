/*
 * Drives the client through scripted tap and wait commands for the orbit, raid and bout flows,
 * then checks two outputs of the GameHost: the list of screen dumps returned by Play and its
 * ServerLog of POST lines. Each test builds a host, sometimes with a path and JSON body pair
 * standing in for that path's reply, and plays InHaven commands, which log in and wait before
 * tapping. Screens are read by counting back from the end, one screen per command, so adding or
 * removing a command shifts every index. In a dump a label appears quoted, then two spaces, then
 * its object path in parentheses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J29 world orbit (havens, scout, attack, pillage, war log and revenge), J30 raid detail and start,
    // ship battle replay, J38 PvP bout (lobby, party edit, records, shop); run as a user runs them,
    // from the haven screen, up to the hand-over to the battle scene (act/enter).
    public class WorldBoutTests
    {
        /// <summary>Logs in, waits for the haven, then the given commands.</summary>
        static string[] InHaven(params string[] commands) => GameHost.LogIn().Concat(new[] { "wait 300" }).Concat(commands).ToArray();

        /// <summary>
        /// Substring match over every screen, for text whose position in the sequence does not
        /// matter.
        /// </summary>
        static bool Any(List<string> screens, string text) => screens.Any(s => s.Contains(text));

        /// <summary>
        /// Counts only lines that start with the exact "POST /path -&gt; 200" prefix; the " -&gt;
        /// 200" part keeps Requests(host, "pvp/battle") from also counting "POST /pvp/battle_price
        /// -&gt; 200" lines.
        /// </summary>
        static int Requests(GameHost host, string path) => host.ServerLog.Count(l => l.StartsWith("POST /" + path + " -> 200"));

        // The orbit's newest haven on the home page is Iron Reef (Corsair's).
        const string IronReef = "tap CAPlay/CAOrbit*/go_planet/CAOrbitHaven*/btn";

        /// <summary>
        /// Scouts Iron Reef with one agent, closes the report, scouts again and opens the haven
        /// from the kept report.
        /// </summary>
        [Fact]
        public void J29_OrbitScoutsAHavenAndKeepsTheReport()
        {
            using var host = new GameHost();
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_orbit", IronReef,
                "tap CAPlay/CAOrbitContextHaven*/btn_war_scout",
                "tap CAPlay/SelectorAgent*/scroll_view/obj*/btn_bg", "tap CAPlay/SelectorAgent*/scroll_view/obj*/commandButton",  // Tess
                "tap CAPlay/PopBasic*/btn_mid_yellow*",
                "tap CAPlay/PopScoutResult*/go_success/btn_close", "tap CAPlay/CAOrbitContextHaven*/btn_war_scout",
                "tap CAPlay/PopScoutResult*/go_success/btn_view_haven"));
            // Picks the first screen that has both the orbit title and the raid boss name, so the
            // haven labels below are checked on the orbit itself.
            string orbit = screens.First(s => s.Contains("\"Orbit 12-34\"") && s.Contains("\"Storm Leviathan\""));
            Assert.Contains("\"Sky Harbor\"", orbit);
            Assert.Contains("\"Cloud Keep\"", orbit);
            // The quote, two spaces and the opening parenthesis tie "30%" to a label under the
            // orbit, not to any other screen object.
            Assert.Contains("\"30%\"  (CAPlay/CAOrbit", orbit);
            Assert.True(Any(screens, "\"Corsair\"  (CAPlay/CAOrbitContextHaven"));
            Assert.True(Any(screens, "\"Bronze 2\"  (CAPlay/CAOrbitContextHaven"));
            Assert.True(Any(screens, "\"Send the agent to scout this haven? Success rate: 80%\""));
            // With nine commands after login, Count - 4 is the screen after the confirm tap on
            // PopBasic, the first report.
            string report = screens[screens.Count - 4];
            Assert.Contains("\"1,200\"  (CAPlay/PopScoutResult", report);
            Assert.Contains("\"Dockyard\"  (CAPlay/PopScoutResult", report);
            Assert.Contains("\"Agents 2 / Ships 1\"  (CAPlay/PopScoutResult", report);
            Assert.Contains("\"Lv.4\"  (CAPlay/PopScoutResult", report);
            // scouting the same haven again shows the kept report without asking the server
            Assert.Contains("\"Agents 2 / Ships 1\"  (CAPlay/PopScoutResult", screens[screens.Count - 2]);
            Assert.Contains("[button] CAPlay/CAHavenView", screens.Last());      // its haven viewed from the kept report
            // Two scouts but a single request: the second report must come from what the client
            // kept.
            Assert.Equal(1, Requests(host, "pvp/scout_result"));
            // The body is matched as raw text, so the check depends on agentId coming before
            // havenId.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /pvp/scout_result -> 200") && l.Contains("\"agentId\":2003,\"havenId\":2001"));
        }

        /// <summary>
        /// Runs only as far as the confirm tap, so the last screen is the result popup built from
        /// the supplied reply.
        /// </summary>
        [Fact]
        public void J29_FailedScoutShowsTheScoutsInjured()
        {
            // The supplied pvp/scout_result body has Success false and IsInjured true.
            using var host = new GameHost(("pvp/scout_result", "{\"ErrCode\":0,\"Result\":{\"PVP_SCOUT_RESULT\":{\"Success\":false,\"IsInjured\":true}}}"));
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_orbit", IronReef, "tap CAPlay/CAOrbitContextHaven*/btn_war_scout",
                "tap CAPlay/SelectorAgent*/scroll_view/obj*/btn_bg", "tap CAPlay/SelectorAgent*/scroll_view/obj*/commandButton",
                "tap CAPlay/PopBasic*/btn_mid_yellow*"));
            Assert.Contains("\"The defenders injured your scouts.\"  (CAPlay/PopScoutResult", screens.Last());
            // No go_success object may be on screen when the scout failed.
            Assert.DoesNotContain("go_success", screens.Last());
        }

        /// <summary>
        /// Opens the war log, pages forward and back, takes the revenge route on a shielded haven
        /// and pillages with one ship.
        /// </summary>
        [Fact]
        public void J29_WarLogPagesAndRevengePillageHandsOverToBattle()
        {
            using var host = new GameHost();
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_orbit", "tap CAPlay/CAOrbit*/btn_war_log",
                "tap CAPlay/PopWarLog*/btn_next", "tap CAPlay/PopWarLog*/btn_prev",
                "tap CAPlay/PopWarLog*/list_dp/PopWarLogLine*/go_btn_set_normal/btn_revenge",                   // Nimbus: shielded, revenge ticket
                "tap CAPlay/PopWarLog*/list_dp/PopWarLogLine*/go_btn_set_revenge/btn_war_pillage",
                "tap CAPlay/SelectorShip*/view_list/obj*", "tap CAPlay/SelectorShip*/view_list/obj*/btn_command_normal"));
            // The first war log screen is page one, so it must have no btn_prev; Count - 6, after
            // btn_next, shows the second page's Windward line.
            string log = screens.First(s => s.Contains("(CAPlay/PopWarLog"));
            Assert.Matches("\"Corsair\"  \\(CAPlay/PopWarLog\\d+/list_dp/PopWarLogLine\\d+/lb_name_user\\)", log);
            Assert.Contains("\"Cloud Keep\"  (CAPlay/PopWarLog", log);
            Assert.Contains("09:30:00\"  (CAPlay/PopWarLog", log);
            Assert.Matches("PopWarLogLine\\d+/go_btn_set_normal/btn_damage", log);
            Assert.DoesNotMatch("PopWarLog\\d+/btn_prev", log);
            Assert.Contains("\"Windward\"  (CAPlay/PopWarLog", screens[screens.Count - 6]);
            Assert.Contains("CAPlay/PopWarLog", screens[screens.Count - 6]);
            // Count - 4 follows the btn_revenge tap: with a revenge ticket the line switches to
            // its revenge button set.
            Assert.Matches("PopWarLogLine\\d+/go_btn_set_revenge/btn_war_general", screens[screens.Count - 4]);
            // Count - 3 follows btn_war_pillage and shows the single ship selector's title.
            Assert.Contains("\"Choose a ship to pillage with\"", screens[screens.Count - 3]);
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /pvp/history/defence -> 200") && l.Contains("\"pageNo\":1"));
            // Pillage sends the haven and a single shipId, unlike the assault's shipIds array.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /pvp/combat -> 200") && l.Contains("\"havenId\":2002,\"shipId\":3001"));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /act/enter -> 200") && l.Contains("\"actId\":7201,\"tid\":\"PVP0002\""));
        }

        /// <summary>
        /// Two supplied bodies: an empty revenge ticket list and a battle price of 9000 nyang.
        /// </summary>
        [Fact]
        public void J29_ShieldWithoutTicketAndShortNyangStopTheAttack()
        {
            using var host = new GameHost(("pvp/ticket", "{\"ErrCode\":0,\"Result\":{\"Sv_G_get_pvp_revenge_ticket\":[]}}"),
                ("pvp/battle_price", "{\"ErrCode\":0,\"Result\":{\"PVP_BATTLE_PRICE\":{\"Nyang\":9000,\"Fatigue\":0}}}"));
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_orbit", "tap CAPlay/CAOrbit*/btn_war_log",
                "tap CAPlay/PopWarLog*/list_dp/PopWarLogLine*/go_btn_set_normal/btn_revenge",                   // Nimbus: shielded, no ticket
                "tap CAPlay/PopBasic*/btn*", IronReef, "tap CAPlay/CAOrbitContextHaven*/btn_war_general"));
            // Count - 4 follows btn_revenge: with no ticket the shield message shows and the line
            // keeps its normal button set.
            Assert.Contains("\"This haven is under a shield and cannot be attacked.\"", screens[screens.Count - 4]);
            Assert.DoesNotMatch("PopWarLogLine\\d+/go_btn_set_revenge", screens[screens.Count - 4]);
            string shortOf = screens.Last();
            Assert.Contains("\"An assault costs 9000 nyang: not enough nyang.\"", shortOf);
            Assert.DoesNotContain("SelectorShip", shortOf);
            // The price is asked for once; with too little nyang no battle request follows and no
            // ship selector opens.
            Assert.Equal(1, Requests(host, "pvp/battle_price"));
            Assert.Equal(0, Requests(host, "pvp/battle"));
        }

        /// <summary>
        /// Assaults Iron Reef with one chosen ship, waits for the battle replay to play, then
        /// closes it.
        /// </summary>
        [Fact]
        public void J30_AssaultReplaysTheShipBattleThenHandsOver()
        {
            using var host = new GameHost();
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_orbit", IronReef, "tap CAPlay/CAOrbitContextHaven*/btn_war_general",
                "tap CAPlay/SelectorShip*/view_list/obj*", "tap CAPlay/SelectorShip*/btn_multi_ok", "wait 600", "tap CAPlay/CAShipBattlePlayer*/btn_close"));
            // Count - 5 follows btn_war_general and shows the multi ship selector; Count - 4,
            // after one ship is tapped, counts 1/3.
            Assert.Contains("\"Choose ships for the assault\"", screens[screens.Count - 5]);
            Assert.Contains("\"1/3\"  (CAPlay/SelectorShip", screens[screens.Count - 4]);
            // Count - 2 is the screen after the 600 wait, while the replay is still shown.
            string replay = screens[screens.Count - 2];
            Assert.Contains("\"Sparrow I\"  (CAPlay/CAShipBattlePlayer", replay);
            Assert.Contains("\"25\"  (CAPlay/CAShipBattlePlayer", replay);                       // hp left after two rounds
            Assert.Contains("\"1/2\"  (CAPlay/CAShipBattlePlayer", replay);                      // Reef Guard sunk
            Assert.Contains("\"Next\"  (CAPlay/CAShipBattlePlayer", replay);
            // The sunk defender's name must no longer be on the replay screen.
            Assert.DoesNotContain("Reef Guard", replay);
            Assert.DoesNotMatch("CAPlay/CAOrbit\\d+/", replay);                                 // the orbit is hidden meanwhile
            // The assault sends shipIds as an array, here with the one chosen ship.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /pvp/battle -> 200") && l.Contains("\"havenId\":2001,\"shipIds\":[3001]"));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /act/enter -> 200") && l.Contains("\"actId\":7202,\"tid\":\"PVP0003\""));
        }

        /// <summary>
        /// Opens a raid from the orbit, checks its detail and rank, then starts it with one ship.
        /// </summary>
        [Fact]
        public void J30_RaidDetailRanksContributorsAndStarts()
        {
            using var host = new GameHost();
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_orbit", "tap CAPlay/CAOrbit*/go_planet/CAOrbitRaid*/btn",
                "tap CAPlay/CAOrbit*/ViewRaidDetail*/btn_start",
                "tap CAPlay/SelectorShip*/view_list/obj*", "tap CAPlay/SelectorShip*/view_list/obj*/btn_command_normal"));
            // Count - 4 follows the tap on the orbit's raid button, the detail view before
            // btn_start.
            string detail = screens[screens.Count - 4];
            Assert.Contains("\"A leviathan rides the storm front above the orbit.\"", detail);
            Assert.Matches("\"Tester\"  \\(CAPlay/CAOrbit\\d+/ViewRaidDetail\\d+/list_view_rank/RaidRankLine\\d+/lb_nick\\)", detail);
            Assert.Contains("\"600pt\"", detail);
            Assert.Contains("\"18%\"", detail);
            Assert.Contains("\"30%\"  (CAPlay/CAOrbit", detail);
            Assert.DoesNotContain("Gale", detail);                                                // no contribution, no line
            // The rank is asked for with the raid's id before any start request.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /raid/rank -> 200") && l.Contains("\"raidId\":9101"));
            // The start body lists the chosen ship under agentIds.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /raid/start -> 200") && l.Contains("\"raidId\":9101,\"agentIds\":[3001]"));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /act/enter -> 200") && l.Contains("\"actId\":7301,\"tid\":\"RD0002\""));
        }

        /// <summary>
        /// The supplied raid/start body carries ErrCode 1 with a message, yet it is still logged as
        /// a 200 reply, so Requests counts it.
        /// </summary>
        [Fact]
        public void J30_RaidStartRefusedCanBeTriedAgain()
        {
            using var host = new GameHost(("raid/start", "{\"ErrCode\":1,\"Message\":\"The raid is full.\",\"Result\":{}}"));
            // The three taps that start the raid, played twice with a dismiss of the error popup
            // between them.
            string[] start = { "tap CAPlay/CAOrbit*/ViewRaidDetail*/btn_start",
                "tap CAPlay/SelectorShip*/view_list/obj*", "tap CAPlay/SelectorShip*/view_list/obj*/btn_command_normal" };
            var screens = host.Play(InHaven(new[] { "tap root_ui/CAUISim*/btn_orbit", "tap CAPlay/CAOrbit*/go_planet/CAOrbitRaid*/btn" }
                .Concat(start).Concat(new[] { "tap CAPlay/PopBasic*/btn*" }).Concat(start).ToArray()));
            // Count - 5 is the screen after the first start's btn_command_normal tap, where the
            // refusal message shows.
            Assert.Contains("The raid is full.", screens[screens.Count - 5]);
            // The second start attempt must send a new request, so the refusal does not block a
            // retry.
            Assert.Equal(2, Requests(host, "raid/start"));
        }

        /// <summary>
        /// Opens the bout lobby, edits party 3 by adding one agent, saves and starts a bout with
        /// it.
        /// </summary>
        [Fact]
        public void J38_BoutLobbyEditsAPartyAndStartsABout()
        {
            using var host = new GameHost();
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_bout",
                "tap CAPlay/CABout*/go_party/view_party_org(Clone)/btn_edit",                                   // party 3, Storm Riders
                "tap CAPlay/CABoutPartyEdit*/CABoutPartyEditSlot*/btn_select",
                "tap CAPlay/SelectorAgent*/scroll_view/obj*/btn_bg", "tap CAPlay/SelectorAgent*/scroll_view/obj*/commandButton",
                "tap CAPlay/CABoutPartyEdit*/btn_save", "tap CAPlay/CABout*/go_party/view_party_org(Clone)/btn_start"));
            // Count - 7 follows btn_bout, the lobby before any edit; Count - 6, after btn_edit,
            // shows the party editor with the party's name.
            string lobby = screens[screens.Count - 7];
            Assert.Contains("\"2/5\"  (CAPlay/CABout", lobby);
            Assert.Matches("\"Valkyr\"  \\(CAPlay/CABout\\d+/list_rank/BoutRankLine\\d+/lb_name_user\\)", lobby);
            Assert.Contains("\"Master\"", lobby);
            Assert.Contains("\"Sky Lancers\"  (CAPlay/CABout", lobby);
            Assert.Contains("\"7 W / 3 L\"", lobby);
            Assert.Contains("\"Score 1180\"", lobby);
            Assert.Contains("\"Storm Riders\"  (CAPlay/CABoutPartyEdit", screens[screens.Count - 6]);
            // the selector offers only the agent in no party: Rina is in Sky Lancers, Tess in this one
            string offered = screens[screens.Count - 5];
            Assert.Contains("\"Bram, Quartermaster\"  (CAPlay/SelectorAgent", offered);
            Assert.DoesNotContain("Rina, Deck Captain", offered);
            Assert.DoesNotContain("Tess, Gunner", offered);
            // Count - 3 follows the agent's command tap, back in the editor with the party's new
            // total.
            Assert.Contains("\"320\"  (CAPlay/CABoutPartyEdit", screens[screens.Count - 3]);       // 150 + 170
            // Count - 2 follows btn_save: the editor is closed and the lobby shows a thumbnail in
            // slot 7.
            string saved = screens[screens.Count - 2];
            Assert.Contains("\"Party saved.\"", saved);
            Assert.DoesNotContain("CABoutPartyEdit", saved);
            Assert.Matches("view_party_org\\(Clone\\)/go_thumbs_pos\\[7\\]/obj\\d+/btn", saved);
            // The party is sent as eight slots: the new agent 2003 in slot 0, 2002 in slot 7 and
            // zero in each empty slot.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /party/set -> 200") && l.Contains("\"partySeq\":3,\"agentIds\":[2003,0,0,0,0,0,0,2002],\"name\":\"Storm Riders\""));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /party/start -> 200") && l.Contains("\"partySeq\":3"));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /act/enter -> 200") && l.Contains("\"actId\":7401,\"tid\":\"PVP0004\""));
        }

        /// <summary>
        /// Views bout records, closes them, opens the shop and exchanges one item.
        /// </summary>
        [Fact]
        public void J38_BoutRecordsAndShopExchange()
        {
            using var host = new GameHost();
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_bout", "tap CAPlay/CABout*/btn_record", "tap CAPlay/CABoutRecord*/btn_close",
                "tap CAPlay/CABout*/btn_archieve", "tap CAPlay/PopBoutShop*/list_dp/PopBoutShopLine*/btn_buy", "tap CAPlay/PopBasic*/btn_mid_yellow*"));
            // Count - 5 follows btn_record and Count - 3 follows btn_archieve, which opens the
            // shop.
            string records = screens[screens.Count - 5];
            Assert.Contains("\"Win\"  (CAPlay/CABoutRecord", records);
            Assert.Contains("\"+24 pts\"", records);
            Assert.Contains("\"-12 pts\"", records);
            Assert.Contains("\"Reef Raiders\"", records);
            string shop = screens[screens.Count - 3];
            Assert.Contains("\"Sky Crystal x 2\"  (CAPlay/PopBoutShop", shop);
            Assert.Contains("\"Steel Sabre\"  (CAPlay/PopBoutShop", shop);
            Assert.DoesNotContain("Rina", shop);                                                  // a unique already held is not offered
            Assert.Contains("\"Exchange for Sky Crystal?\"", screens[screens.Count - 2]);
            Assert.Contains("\"Exchanged. The items are in your storage.\"", screens.Last());
            // The purchase is sent with the shop line's tid.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /item/partyshop/purchase -> 200") && l.Contains("\"tid\":\"PS0101\""));
        }

        /// <summary>
        /// Replaces party/info with a list holding only party 1, and the shop with one line that
        /// needs MinPartyGrade 4.
        /// </summary>
        [Fact]
        public void J38_EmptyPartyCannotStartAndShopAsksForPartyGrade()
        {
            using var host = new GameHost(
                ("party/info", "{\"ErrCode\":0,\"Result\":{\"PVP_BOUT_USER_PARTY_LIST\":[{\"PartySeq\":1,\"Name\":\"Sky Lancers\",\"AgentIds\":[2001,0,0,0,0,0,0,0],"
                    + "\"Ranking\":{\"Grade\":\"E6_BRONZE\",\"SubGrade\":1,\"Point\":1180,\"MyRanking\":41}}]}}"),
                ("item/partyshop/list", "{\"ErrCode\":0,\"Result\":{\"PARTY_SHOP_PRODUCT_FULL\":[{\"Tid\":\"PS0102\",\"ProductTid\":\"EQ0003\",\"ProductCount\":1,"
                    + "\"Require\":{\"Nyang\":3000},\"MinPartyGrade\":4}]}}"));
            // Party 3 is not in the supplied list, so starting it must be refused.
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_bout", "tap CAPlay/CABout*/go_party/view_party_org(Clone)/btn_start",   // party 3: empty
                "tap CAPlay/PopBasic*/btn*", "tap CAPlay/CABoutPartyEdit*/btn_close",
                "tap CAPlay/CABout*/btn_archieve", "tap CAPlay/PopBoutShop*/list_dp/PopBoutShopLine*/btn_buy"));
            // Count - 5 follows btn_start: the refusal shows over a party editor opened for Party
            // 3.
            string refused = screens[screens.Count - 5];
            Assert.Contains("\"Put at least one agent in the party to start a bout.\"", refused);
            Assert.Contains("\"Party 3\"  (CAPlay/CABoutPartyEdit", refused);
            // Count - 3 follows btn_close on the editor, which must be gone.
            Assert.DoesNotContain("CABoutPartyEdit", screens[screens.Count - 3]);
            // The listed party's grade is E6_BRONZE, so the buy tap must stop at the grade
            // message.
            Assert.Contains("\"Steel Sabre needs a party of grade Gold or better.\"", screens.Last());
            // Neither refusal may reach the server.
            Assert.Equal(0, Requests(host, "party/start"));
            Assert.Equal(0, Requests(host, "item/partyshop/purchase"));
        }
    }
}
