using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J39-J41: the battle (scene 20_ActCore_), entered as the game enters it from the start: a tester whose
    // opening quest is not cleared goes from the haven's loading to the opening talk and the quest start.
    public class BattleTests
    {
        /// <summary>
        /// Both prefixes end in '/', so a control's name is simply appended.
        /// </summary>
        const string Slot = "ActCore/con_ui/UI_Normal/BottomCharacterSlot*/";
        const string Pause = "ActCore/mng_env/UiObjectControls/PauseUI(Clone)/";

        // The tester before the opening quest: the shipped user data with no quest cleared.
        static (string, string) OpeningUser()
        {
            string json = File.ReadAllText(Path.Combine(GameHost.Root, "stubs", "GameServer", "data", "user.json"));
            // Replace returns the text unchanged when the pattern is missing, which would leave
            // the opening quest cleared. The NotEqual catches a shipped file whose text no longer
            // matches exactly.
            string opening = json.Replace("\"Sv_G_setQuestCounts\":{\"QE0001\":1}", "\"Sv_G_setQuestCounts\":{}");
            Assert.NotEqual(json, opening);
            return ("user", opening);
        }

        // Login, OK on the opening alert, the opening talk to its end: the quest starts and the battle loads.
        static string[] ToBattle(params string[] more) => GameHost.LogIn()
            .Concat(new[] { "wait 600", "tap CAPlay/PopBasic*/btn*", "tap CAPlay/CATalk*/layer_ui/btn_next" }).Concat(more).ToArray();

        /// <summary>
        /// A failed match gives an empty group value, so "" means no timer is on the screen. The
        /// colour tag is kept as part of the value.
        /// </summary>
        static string Timer(string screen) => Regex.Match(screen, "\"(\\[[0-9a-f]{6}\\][0-9:]+)\"  \\(ActCore/mng_env/MainTimmer\\)").Groups[1].Value;

        [Fact]
        public void J39_OpeningQuestLoadsTheBattle()
        {
            using var host = new GameHost(OpeningUser());
            string battle = host.Play(ToBattle()).Last();
            Assert.NotEqual("", Timer(battle));
            Assert.Contains("\"2\"  (ActCore/con_ui/itemSlot[0]/itemLabel)", battle);              // the ship's potions
            Assert.Contains("[button] ActCore/con_ui/cannonFrameObj\n", battle);                  // the ship's cannon
            Assert.Matches(@"BottomCharacterSlot\d+/SkillPannel\[1\]/Skill_Button\[1\]", battle); // Rina's two skills
            Assert.Matches(@"BottomCharacterSlot\d+/DropButtonPannel", battle);                   // Tess in reserve
            // the act's data as the loader asks for it: entry, quest file, data files, ready
            var asked = host.ServerLog.Select(l => l.Split(' ')[1]).Where(p => p.StartsWith("/act/") || p == "/quest/start").Distinct().ToArray();
            Assert.Equal(new[] { "/quest/start", "/act/enter", "/act/data_file", "/act/data_files", "/act/ready" }, asked);
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /act/data_file -> 200") && l.Contains("Quest/QE0001.json"));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /act/data_files -> 200") && l.Contains("AgentCache/MB0001.json"));
        }

        [Fact]
        public void J39_ActEntryErrorAlertsAndRetries()
        {
            using var host = new GameHost(OpeningUser(), ("act/enter", "{\"ErrCode\":301,\"Message\":\"The act has ended.\",\"Result\":{}}"));
            var screens = host.Play(ToBattle("tap CAPlay/PopBasic*/btn*"));
            // screens[^2] comes before the last tap, which dismisses the alert and retries the
            // entry.
            Assert.Contains("The act has ended.", screens[^2]);
            Assert.True(host.ServerLog.Count(l => l.StartsWith("POST /act/enter")) >= 2, "Retry asks again");
        }

        [Fact]
        public void J40_SkillsPotionCannonAndReserveFightToTheRewardInTheLobby()
        {
            using var host = new GameHost(OpeningUser());
            var s = host.Play(ToBattle(
                "tap " + Slot + "SkillPannel[1]/Skill_Button[1]",   // Rina's second skill: a summoned deckhand
                "tap " + Slot + "SkillPannel[0]/Skill_Button[0]",   // her first: a sweep that heals her and raises her damage
                "tap ActCore/con_ui/itemSlot[0]/itemFrameObj",      // a potion for everyone
                "tap ActCore/con_ui/cannonFrameObj",                // the ship's cannon
                "tap " + Slot + "DropButtonPannel",                 // Tess drops in from the reserve
                "wait 600", "wait 600", "wait 600", "wait 600", "wait 600"));
            Assert.DoesNotContain(s, x => x.Contains("no active object"));
            // s[at] follows the first added command, and each next screen follows one more. The
            // potion count goes 2 -> 1 at at + 2.
            int at = ToBattle().Length + 1;
            Assert.Contains("/SkCool_font[1])", s[at]);
            Assert.Contains("/SkCool_font[0])", s[at + 1]);
            Assert.Contains("\"1\"  (ActCore/con_ui/itemSlot[0]/itemLabel)", s[at + 2]);
            Assert.Contains("(ActCore/con_ui/itemSlot[0]/itemCoolTimeLabel)", s[at + 2]);
            Assert.Contains("(ActCore/con_ui/cannonCoolTimeLabel)", s[at + 3]);
            Assert.DoesNotContain("DropButtonPannel", s[at + 4]);
            // the enemies fall, the clear is reported, and the lobby shows the reward
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /act/play -> 200") && l.Contains("\"isClear\":true"));
            // First throws if no screen shows the reward, which fails the test as well.
            string reward = s.First(x => x.Contains("CAPlay/PopReward"));
            Assert.Contains("\"+120\"", reward);
            Assert.Contains("\"300\"", reward);
            Assert.DoesNotContain("ActCore/", reward);
        }

        [Fact]
        public void J41_PauseContinuesThenGivingUpEndsWithoutReward()
        {
            using var host = new GameHost(OpeningUser());
            var s = host.Play(ToBattle("tap ActCore/mng_env/btn_pause", "wait 120",
                "tap " + Pause + "btn_continue", "tap ActCore/mng_env/btn_pause", "tap " + Pause + "btn_giveup", "wait 600"));
            Assert.DoesNotContain(s, x => x.Contains("no active object"));
            int at = ToBattle().Length + 1;
            Assert.Contains("\"Maiden Voyage\"  (" + Pause + "PauseLabel_2)", s[at]);
            Assert.Contains("\"( 1 / 1 )\"  (" + Pause + "PauseLabel_3)", s[at]);
            // The clock is read after the pause tap and after "wait 120"; equal values show it
            // stood still.
            Assert.Equal(Timer(s[at]), Timer(s[at + 1]));                  // paused: the clock stands
            Assert.DoesNotContain("PauseUI", s[at + 2]);
            Assert.NotEqual(Timer(s[at + 1]), Timer(s[at + 2]));           // continued: it runs again
            // given up: game over, back through the lobby to the haven's loading, no reward and no report
            Assert.Contains("The game files are ready. The story begins now.", s.Last());
            Assert.DoesNotContain(s, x => x.Contains("PopReward"));
            Assert.DoesNotContain(host.ServerLog, l => l.Contains("/act/play"));
            // One haven info comes at login and one on the way back after giving up.
            Assert.Equal(2, host.ServerLog.Count(l => l.StartsWith("POST /haven/info")));
        }

        // The act requests in the order asked (each path once).
        static string[] ActPaths(IEnumerable<string> log) => log.Select(l => l.Split(' ')[1]).Where(p => p.StartsWith("/act/")).Distinct().ToArray();

        // J38 to J39-J41 and J07: a bout started in the bout lobby loads both parties (no manual control), fights by
        // itself to its end with no act report, and as the last act was a bout the lobby reopens the bout lobby;
        // closing it goes on to the haven.
        [Fact]
        public void J39_BoutFightsToItsEndAndTheLobbyReopensTheBoutLobby()
        {
            using var host = new GameHost();
            int before = host.ServerLog.Count;   // the shared server's log holds earlier runs too
            string[] start = GameHost.LogIn().Concat(new[] { "wait 300", "tap root_ui/CAUISim*/btn_bout",
                "tap CAPlay/CABout*/go_party/view_party_org(Clone)/btn_start" }).ToArray();
            var s = host.Play(start.Concat(new[] { "tap ActCore/mng_env/btn_pause", "tap " + Pause + "btn_continue",
                "wait 600", "wait 600", "tap CAPlay/CABout*/btn_close", "wait 300" }).ToArray());
            var log = host.ServerLog.Skip(before).ToList();
            // s[start.Length] follows the bout's start tap, the last of the start commands.
            string bout = s[start.Length];
            Assert.Contains("\"Tester [ffcc00]Storm Riders[-]\"  (ActCore/con_ui/UI_Bout/ceoLabel[0])", bout);
            Assert.Contains("\"Nimbus [ffcc00]Cloud Guard[-]\"  (ActCore/con_ui/UI_Bout/ceoLabel[1])", bout);
            Assert.DoesNotContain("BottomCharacterSlot", bout);
            Assert.Contains("\"Bout\"  (" + Pause + "PauseLabel_2)", s[start.Length + 1]);
            // s[^3] follows the second wait, before the bout lobby's close tap and the final wait.
            string lobby = s[^3];
            Assert.Contains("\"Storm Riders\"  (CAPlay/CABout", lobby);
            Assert.DoesNotContain("ActCore/", lobby);
            Assert.DoesNotContain("CAUISim", lobby);
            Assert.Contains("root_ui/CAUISim", s.Last());
            Assert.Equal(new[] { "/act/enter", "/act/data_file", "/act/data_files", "/act/ready" }, ActPaths(log));
            Assert.Contains(log, l => l.StartsWith("POST /act/data_file -> 200") && l.Contains("Quest/PVP0004.json"));
            // Two party infos are expected, one for the bout lobby's first opening and one for its
            // reopening after the bout.
            Assert.Equal(2, log.Count(l => l.StartsWith("POST /party/info")));
            Assert.Equal(2, log.Count(l => l.StartsWith("POST /haven/info")));
        }

        // J29 to J39-J41: a revenge pillage (PVP0002) loads the ship's agents against the defenders, clears them and
        // goes back through the lobby to the haven without an act report.
        [Fact]
        public void J39_PillageClearsTheDefendersAndReturnsToTheHaven()
        {
            using var host = new GameHost();
            int before = host.ServerLog.Count;   // the shared server's log holds earlier runs too
            string[] start = GameHost.LogIn().Concat(new[] { "wait 300", "tap root_ui/CAUISim*/btn_orbit", "tap CAPlay/CAOrbit*/btn_war_log",
                "tap CAPlay/PopWarLog*/list_dp/PopWarLogLine*/go_btn_set_normal/btn_revenge",
                "tap CAPlay/PopWarLog*/list_dp/PopWarLogLine*/go_btn_set_revenge/btn_war_pillage",
                "tap CAPlay/SelectorShip*/view_list/obj*", "tap CAPlay/SelectorShip*/view_list/obj*/btn_command_normal" }).ToArray();
            var s = host.Play(start.Concat(new[] { "tap ActCore/mng_env/btn_pause", "tap " + Pause + "btn_continue", "wait 600", "wait 600" }).ToArray());
            var log = host.ServerLog.Skip(before).ToList();
            string battle = s[start.Length];
            Assert.Contains("\"2\"  (ActCore/con_ui/itemSlot[0]/itemLabel)", battle);
            Assert.Matches(@"BottomCharacterSlot\d+/SkillPannel\[1\]/Skill_Button\[1\]", battle);
            Assert.DoesNotContain("UI_Bout", battle);
            Assert.Contains("\"Pillage\"  (" + Pause + "PauseLabel_2)", s[start.Length + 1]);
            Assert.Contains("root_ui/CAUISim", s.Last());
            Assert.Equal(new[] { "/act/enter", "/act/data_file", "/act/data_files", "/act/ready" }, ActPaths(log));
            Assert.Contains(log, l => l.StartsWith("POST /act/data_file -> 200") && l.Contains("Quest/PVP0002.json"));
            Assert.Equal(2, log.Count(l => l.StartsWith("POST /haven/info")));
        }

        // J30 to J39-J41: a raid (RD0002) is fought as a quest of its own file; the boss falls, the clear is reported
        // and the lobby shows the raid's reward.
        [Fact]
        public void J39_RaidBossFallsAndTheLobbyShowsTheRaidReward()
        {
            using var host = new GameHost();
            int before = host.ServerLog.Count;
            var s = host.Play(GameHost.LogIn().Concat(new[] { "wait 300", "tap root_ui/CAUISim*/btn_orbit", "tap CAPlay/CAOrbit*/go_planet/CAOrbitRaid*/btn",
                "tap CAPlay/CAOrbit*/ViewRaidDetail*/btn_start",
                "tap CAPlay/SelectorShip*/view_list/obj*", "tap CAPlay/SelectorShip*/view_list/obj*/btn_command_normal", "wait 600", "wait 600", "wait 600" }).ToArray());
            var log = host.ServerLog.Skip(before).ToList();
            // s[^4] follows the last tap, before the three waits, with the raid's battle loaded.
            Assert.Contains("[button] ActCore/con_ui/cannonFrameObj\n", s[^4]);
            Assert.Contains(log, l => l.StartsWith("POST /act/data_file -> 200") && l.Contains("Quest/RD0002.json"));
            Assert.Contains(log, l => l.StartsWith("POST /act/play -> 200") && l.Contains("\"tid\":\"RD0002\",\"isClear\":true"));
            string reward = s.First(x => x.Contains("CAPlay/PopReward"));
            Assert.Contains("\"+80\"", reward);
            Assert.Contains("\"500\"", reward);
            Assert.DoesNotContain("ActCore/", reward);
        }
    }
}
