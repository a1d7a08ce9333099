using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J13-J16: haven info (pages, rename, banner, extension), turn report and manager log, invasions
    // and disasters, storage (tabs, throwing away with a confirmation code).
    public class HavenInfoTests
    {
        static string[] InHaven(params string[] commands) => GameHost.LogIn().Concat(new[] { "wait 300" }).Concat(commands).ToArray();

        // The shipped reply of a path, changed: a haven whose turn is due (the client asks turn/force), or a user with research done.
        static string Shipped(string path) => File.ReadAllText(Path.Combine(GameHost.Root, "stubs", "GameServer", "data", path + ".json"));
        static string TurnDue(bool disaster = false) => Shipped("haven/info").Replace("\"NextTurnDt\":\"2040-01-01 00:00:00\"", "\"NextTurnDt\":\"2020-01-01 00:00:00\"")
            .Replace("\"DISASTER_LIST\":[]", disaster ? "\"DISASTER_LIST\":[{\"Tid\":\"DS0001\",\"Effect\":\"Eff/disaster_storm\",\"Scale\":1.0,\"Results\":[{\"X\":14,\"Y\":2}]}]" : "\"DISASTER_LIST\":[]");

        [Fact]
        public void J13_HavenInfoPagesRenameAndBanner()
        {
            using var host = new GameHost();
            var s = host.Play(InHaven("tap root_ui/CAUISim*/button_haven", "tap CAPlay/PopHavenInfo*/btn_page_next", "tap CAPlay/PopHavenInfo*/btn_page_next",
                "tap CAPlay/PopHavenInfo*/btn_name_change_haven", "type CAPlay/PopTextInput*/input Cloud Harbor", "tap CAPlay/PopTextInput*/btn_ok", "tap CAPlay/PopBasic*/btn_mid_yellow*",
                "tap CAPlay/PopHavenInfo*/btn_name_change_haven", "tap CAPlay/PopBasic*/btn*",
                "tap CAPlay/PopHavenInfo*/btn_change_hoi", "tap CAPlay/PopHOIChange*/list_view/SelectorHOILine*/btn_bg", "tap CAPlay/PopHOIChange*/btn_buy",
                "tap CAPlay/PopBasic*/btn_mid_yellow*", "tap CAPlay/PopHOIChange*/btn_set", "tap CAPlay/PopHOIChange*/btn_set"));
            // three pages: owner and storage, resources, buildings and holdings
            Assert.Contains("\"12-34-5\"  (CAPlay/PopHavenInfo", s[6]);
            Assert.Contains("\"/30,000\"  (CAPlay/PopHavenInfo", s[6]);
            Assert.Contains("\"50\"  (CAPlay/PopHavenInfo", s[7]);
            Assert.Contains("go_pages[1]/labels_rsc_raw[0])", s[7]);
            Assert.DoesNotContain("go_pages[0]", s[7]);
            Assert.Contains("\"45[777777] / 400\"", s[8]);
            Assert.Contains("\"3[777777] / 4\"", s[8]);
            // rename: asked, confirmed, done; a second rename waits the server's days
            Assert.Contains("\"Rename the haven to \"Cloud Harbor\"?\"", s[11]);
            Assert.Contains("\"Cloud Harbor\"  (CAPlay/PopHavenInfo", s[12]);
            Assert.Contains("\"The haven has been renamed.\"", s[12]);
            Assert.Contains("\"The haven can be renamed again in 30 days.\"", s[13]);
            // banner: the tier's banners, one bought with spheres and raised over the haven
            Assert.Contains("\"Storm Banner\"  (CAPlay/PopHOIChange", s[15]);
            Assert.DoesNotContain("Golden Banner", s[15]);
            Assert.Contains("\"Buy this banner?\"", s[17]);
            Assert.Contains("\"Banner purchased.\"", s[18]);
            Assert.Contains("/btn_set\n", s[18]);
            Assert.Contains(host.ServerLog, l => l.Contains("/haven/hoi_set -> 200") && l.Contains("\"userHoiId\":2"));
            Assert.Contains("\"This banner already flies over the haven.\"", s[20]);
        }

        [Fact]
        public void J13_ExtensionWaitsForResearchThenTakesMaterials()
        {
            string[] extend = InHaven("tap root_ui/CAUISim*/button_haven", "tap CAPlay/PopHavenInfo*/btn_haven_extend", "tap CAPlay/PopHavenExtend*/btn_use_material");
            using (var host = new GameHost())
            {
                var s = host.Play(extend);
                Assert.Contains("\"The haven is at its size limit of 20x20 (400 tiles).", s[7]);
                Assert.DoesNotContain(host.ServerLog, l => l.Contains("/haven/extend"));
            }
            string researched = Shipped("user").Replace("\"Sv_G_saveUserResearches\":[{\"Tid\":\"RS0001\",\"IsCompleted\":true}]",
                "\"Sv_G_saveUserResearches\":[{\"Tid\":\"RS0001\",\"IsCompleted\":true},{\"Tid\":\"RS0002\",\"IsCompleted\":true},{\"Tid\":\"RS0003\",\"IsCompleted\":true}]");
            using (var host = new GameHost(("user", researched)))
            {
                var s = host.Play(extend);
                Assert.Matches("\"4\"  \\(CAPlay/PopHavenInfo\\d+/btn_haven_extend/", s[6]);
                Assert.Contains("\"Extend the haven from 400 to 441 tiles?\"", s[7]);
                Assert.Contains("\"Iron Ore\"  (CAPlay/PopHavenExtend", s[7]);
                Assert.Contains("\"/20\"  (CAPlay/PopHavenExtend", s[7]);
                Assert.Contains("\"The haven now has 441 tiles.\"", s[8]);
                Assert.Contains(host.ServerLog, l => l.Contains("/haven/extend -> 200") && l.Contains("\"cash\":false"));
            }
        }

        [Fact]
        public void J14_TurnReportAndManagerLog()
        {
            using var host = new GameHost(("haven/info", TurnDue()));
            var s = host.Play(InHaven("tap root_ui/CAUISim*/go_msg_place/top_msg_0", "tap CAPlay/PopHavenReport*/btn_close", "wait 400"));
            Assert.Contains("\"Turn report\"  (root_ui/CAUISim", s[5]);
            string report = s[6];
            Assert.Contains("\"Turn 12\"", report);
            Assert.Contains("\"(+1)\"", report);
            Assert.Contains("\"730\"  (CAPlay/PopHavenReport", report);
            Assert.Contains("\"-20\"  (CAPlay/PopHavenReport", report);
            Assert.Contains("\"95\"  (CAPlay/PopHavenReport", report);
            Assert.Contains("\"Bram, Quartermaster\"  (CAPlay/PopHavenReport", report);
            Assert.Contains("\"Restocked the storehouse and mended the east fence.\"", report);
            // read once: closed, the haven is back and, at the notices' next refresh, the report's is gone
            Assert.DoesNotContain("PopHavenReport", s[7]);
            Assert.Contains("(root_ui/CAUISim", s[7]);
            Assert.DoesNotContain("Turn report", s[8]);
            Assert.Contains("\"Losses to invaders\"  (root_ui/CAUISim", s[8]);
        }

        [Fact]
        public void J15_DisasterInvasionLossesAndBattleStart()
        {
            using var host = new GameHost(("haven/info", TurnDue(disaster: true)));
            var s = host.Play(InHaven("tap root_ui/CAUISim*/go_msg_place/top_msg_1", "tap CAPlay/PopBasic*/btn*",
                "tap root_haven/CAHavenDisplay*/layer_ui/CASignMob*", "tap CAPlay/SelectorShip*/view_list/obj*",
                "tap CAPlay/SelectorShip*/view_list/obj*/btn_command_with_fatigue", "wait 300"));
            // the disaster played before the haven's menus came up; the turn brought invaders and losses
            Assert.Contains("\"Invaders at the haven!\"  (root_ui/CAUISim", s[5]);
            Assert.Contains("/layer_ui/CASignMob", s[5]);
            Assert.Contains("\"The invaders got away with:\"", s[6]);
            Assert.Contains("\"300\"  (CAPlay/PopBasic", s[6]);
            Assert.Contains("\"Sky Pirates\"  (CAPlay/ViewMobDetail", s[8]);
            Assert.Contains("\"Sparrow I\"  (CAPlay/SelectorShip", s[8]);
            Assert.Contains(host.ServerLog, l => l.Contains("/invasion/start -> 200") && l.Contains("\"invasionId\":8001"));
            Assert.Contains("[button] ActCore/", s[s.Count - 1]);
        }

        [Fact]
        public void J16_StorageTabsAndThrowingAway()
        {
            using var host = new GameHost();
            var s = PlayLive(host, InHaven("tap root_ui/CAUISim*/btn_item", "tap CAPlay/PopItemList*/tabs[1]", "tap CAPlay/PopItemList*/tabs[0]",
                "tap CAPlay/PopItemList*/btn_throw_item").Concat(new object[] { Slot("12"), Slot("12"), "tap CAPlay/PopBasic*/btn_mid_yellow*",
                "tap CAPlay/PopItemList*/btn_throw_item", Slot("50"), Slot("50"), "tap CAPlay/PopCountSelect*/btn_yes", Code(), "tap CAPlay/PopTextInput*/btn_ok",
                "tap CAPlay/PopItemList*/btn_throw_item", Slot("10"), Slot("10"), "tap CAPlay/PopCountSelect*/btn_yes", "type CAPlay/PopTextInput*/input 0000",
                "tap CAPlay/PopTextInput*/btn_ok" }).ToArray());
            Func<string, int> lines = x => Regex.Matches(x, @"CAPlay/PopItemList\d+/list_dp/obj\d+/btn\n").Count;
            Assert.Contains("\"7 / 70\"  (CAPlay/PopItemList", s[6]);
            Assert.Equal(8, lines(s[6]));
            Assert.Equal(2, lines(s[7]));
            Assert.Equal(8, lines(s[8]));
            // a plain item: confirmed and gone
            Assert.Contains("\"Throw away Timberx12?\"", s[11]);
            Assert.Contains("\"Timber was thrown away.\"", s[12]);
            Assert.Contains("\"6 / 70\"  (CAPlay/PopItemList", s[12]);
            // raw resources: the count, then the code shown must be typed back
            Assert.Contains("\"How much do you want to throw away?\"", s[15]);
            Assert.Matches("Throw away Raw resource A\\? Type \\d{4} to confirm.", s[16]);
            Assert.Contains("\"Threw away 1 Raw resource A.\"", s[18]);
            Assert.Contains(host.ServerLog, l => l.Contains("/haven/reduce -> 200") && l.Contains("\"itemType\":11") && l.Contains("\"amount\":1"));
            // a wrong code throws nothing away
            Assert.Contains("\"The code does not match. Nothing was thrown away.\"", s[s.Count - 1]);
            Assert.DoesNotContain(host.ServerLog, l => l.Contains("/haven/reduce") && l.Contains("\"itemType\":12"));
        }

        // Taps the newest list's item slot that shows that count.
        static Func<string, string> Slot(string count) => screen =>
            "tap " + Regex.Matches(screen, "\"" + count + "\"  \\((CAPlay/\\S+/list_dp/obj\\d+)/lb_count\\)").Last().Groups[1].Value + "/btn";

        // Types back the confirmation code the last screen shows.
        static Func<string, string> Code() => screen => "type CAPlay/PopTextInput*/input " + Regex.Matches(screen, @"Type (\d{4}) to confirm").Last().Groups[1].Value;

        /// <summary>As GameHost.Play, one command at a time: a command is a string or a function of the last screen.</summary>
        static List<string> PlayLive(GameHost host, object[] commands)
        {
            using var game = host.Launch();
            var screens = new List<string> { game.First };
            foreach (object c in commands) screens.Add(game.Do(c as string ?? ((Func<string, string>)c)(screens[screens.Count - 1])));
            return screens;
        }
    }
}
