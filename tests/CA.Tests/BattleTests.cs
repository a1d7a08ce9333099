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
        const string Slot = "ActCore/con_ui/UI_Normal/BottomCharacterSlot*/";
        const string Pause = "ActCore/mng_env/UiObjectControls/PauseUI(Clone)/";

        // The tester before the opening quest: the shipped user data with no quest cleared.
        static (string, string) OpeningUser()
        {
            string json = File.ReadAllText(Path.Combine(GameHost.Root, "stubs", "GameServer", "data", "user.json"));
            string opening = json.Replace("\"Sv_G_setQuestCounts\":{\"QE0001\":1}", "\"Sv_G_setQuestCounts\":{}");
            Assert.NotEqual(json, opening);
            return ("user", opening);
        }

        // Login, OK on the opening alert, the opening talk to its end: the quest starts and the battle loads.
        static string[] ToBattle(params string[] more) => GameHost.LogIn()
            .Concat(new[] { "wait 600", "tap CAPlay/PopBasic*/btn*", "tap CAPlay/CATalk*/layer_ui/btn_next" }).Concat(more).ToArray();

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
            int at = ToBattle().Length + 1;
            Assert.Contains("/SkCool_font[1])", s[at]);
            Assert.Contains("/SkCool_font[0])", s[at + 1]);
            Assert.Contains("\"1\"  (ActCore/con_ui/itemSlot[0]/itemLabel)", s[at + 2]);
            Assert.Contains("(ActCore/con_ui/itemSlot[0]/itemCoolTimeLabel)", s[at + 2]);
            Assert.Contains("(ActCore/con_ui/cannonCoolTimeLabel)", s[at + 3]);
            Assert.DoesNotContain("DropButtonPannel", s[at + 4]);
            // the enemies fall, the clear is reported, and the lobby shows the reward
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /act/play -> 200") && l.Contains("\"isClear\":true"));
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
            Assert.Equal(Timer(s[at]), Timer(s[at + 1]));                  // paused: the clock stands
            Assert.DoesNotContain("PauseUI", s[at + 2]);
            Assert.NotEqual(Timer(s[at + 1]), Timer(s[at + 2]));           // continued: it runs again
            // given up: game over, back through the lobby to the haven's loading, no reward and no report
            Assert.Contains("File download end and goto opening", s.Last());
            Assert.DoesNotContain(s, x => x.Contains("PopReward"));
            Assert.DoesNotContain(host.ServerLog, l => l.Contains("/act/play"));
            Assert.Equal(2, host.ServerLog.Count(l => l.StartsWith("POST /haven/info")));
        }
    }
}
