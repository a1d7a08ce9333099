/*
 * Plays haven info, turn report, invasion and storage flows through a session from host.InHaven().
 * Do plays one command and returns a dump searched by the assertions, and Until takes a text to
 * look for. TurnDue rewrites the shipped haven/info with string replaces, moving NextTurnDt into
 * the past and optionally adding a disaster. If the replaced text is absent, Replace leaves the
 * reply as shipped. TapSlot taps the last list slot in game.Last whose count label shows the given
 * number.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J13-J16: haven info (pages, rename, banner, extension), turn report and manager log, invasions
    // and disasters, storage (tabs, throwing away with a confirmation code).
    public class HavenInfoTests
    {
        // The shipped reply of a path, changed: a haven whose turn is due (the client asks turn/force), or a user with research done.
        static string TurnDue(bool disaster = false) => GameHost.Data("haven/info").Replace("\"NextTurnDt\":\"{NOW+1h}\"", "\"NextTurnDt\":\"2020-01-01 00:00:00\"")
            .Replace("\"DISASTER_LIST\":[]", disaster ? "\"DISASTER_LIST\":[{\"Tid\":\"DS0001\",\"Effect\":\"Eff/disaster_storm\",\"Scale\":1.0,\"Results\":[{\"X\":14,\"Y\":2}]}]" : "\"DISASTER_LIST\":[]");

        [Fact]
        public void J13_HavenInfoPagesRenameAndBanner()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            // three pages: owner and storage, resources, buildings and holdings
            string page = game.Do("tap root_ui/CAUISim*/button_haven", "\"12-34-5\"  (CAPlay/PopHavenInfo");
            Assert.Contains("\"/30,000\"  (CAPlay/PopHavenInfo", page);
            page = game.Do("tap CAPlay/PopHavenInfo*/btn_page_next");
            Assert.Contains("\"50\"  (CAPlay/PopHavenInfo", page);
            // The resource labels now sit under go_pages[1], and nothing of go_pages[0] remains in
            // the dump.
            Assert.Contains("go_pages[1]/labels_rsc_raw[0])", page);
            Assert.DoesNotContain("go_pages[0]", page);
            page = game.Do("tap CAPlay/PopHavenInfo*/btn_page_next");
            Assert.Contains("\"45[777777] / 400\"", page);
            Assert.Contains("\"3[777777] / 4\"", page);
            // rename: asked, confirmed, done; a second rename waits the server's days
            game.Do("tap CAPlay/PopHavenInfo*/btn_name_change_haven");
            game.Do("type CAPlay/PopTextInput*/input Cloud Harbor");
            game.Do("tap CAPlay/PopTextInput*/btn_ok", "\"Rename the haven to \"Cloud Harbor\"?\"");
            Assert.Contains("\"Cloud Harbor\"  (CAPlay/PopHavenInfo", game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"The haven has been renamed.\""));
            // A rename right after a rename is refused with the server's wait in days.
            game.Do("tap CAPlay/PopHavenInfo*/btn_name_change_haven", "\"The haven can be renamed again in 30 days.\"");
            game.Do("tap CAPlay/PopBasic*/btn*");
            // banner: the tier's banners, one bought with spheres and raised over the haven
            Assert.DoesNotContain("Golden Banner", game.Do("tap CAPlay/PopHavenInfo*/btn_change_hoi", "\"Storm Banner\"  (CAPlay/PopHOIChange"));
            game.Do("tap CAPlay/PopHOIChange*/list_view/SelectorHOILine*/btn_bg");
            game.Do("tap CAPlay/PopHOIChange*/btn_buy", "\"Buy this banner?\"");
            // The trailing newline makes the set button's path end at btn_set once the purchase is
            // done.
            Assert.Contains("/btn_set\n", game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"Banner purchased.\""));
            game.Do("tap CAPlay/PopHOIChange*/btn_set");
            Assert.Contains(host.ServerLog, l => l.Contains("/haven/hoi_set -> 200") && l.Contains("\"userHoiId\":2"));
            // Setting the banner that already flies brings a notice instead.
            game.Do("tap CAPlay/PopHOIChange*/btn_set", "\"This banner already flies over the haven.\"");
        }

        [Fact]
        public void J13_ExtensionWaitsForResearchThenTakesMaterials()
        {
            // With the shipped research, extending is refused at the size limit and no extend
            // request goes out.
            using (var host = new GameHost())
            {
                using var game = host.InHaven();
                game.Do("tap root_ui/CAUISim*/button_haven");
                game.Do("tap CAPlay/PopHavenInfo*/btn_haven_extend", "\"The haven is at its size limit of 20x20 (400 tiles).");
                Assert.DoesNotContain(host.ServerLog, l => l.Contains("/haven/extend"));
            }
            // Adds RS0002 and RS0003 as completed research; the replace needs the shipped text
            // exactly, or the user data stays unchanged.
            string researched = GameHost.Data("user").Replace("\"Sv_G_saveUserResearches\":[{\"Tid\":\"RS0001\",\"IsCompleted\":true}]",
                "\"Sv_G_saveUserResearches\":[{\"Tid\":\"RS0001\",\"IsCompleted\":true},{\"Tid\":\"RS0002\",\"IsCompleted\":true},{\"Tid\":\"RS0003\",\"IsCompleted\":true}]");
            using (var host = new GameHost(("user", researched)))
            {
                using var game = host.InHaven();
                Assert.Matches("\"4\"  \\(CAPlay/PopHavenInfo\\d+/btn_haven_extend/", game.Do("tap root_ui/CAUISim*/button_haven", "/btn_haven_extend/"));
                // 400 tiles is 20x20; one step to 21x21 gives 21 * 21 = 441.
                string ask = game.Do("tap CAPlay/PopHavenInfo*/btn_haven_extend", "\"Extend the haven from 400 to 441 tiles?\"");
                Assert.Contains("\"Iron Ore\"  (CAPlay/PopHavenExtend", ask);
                Assert.Contains("\"/20\"  (CAPlay/PopHavenExtend", ask);
                game.Do("tap CAPlay/PopHavenExtend*/btn_use_material", "\"The haven now has 441 tiles.\"");
                // cash false records that the extension was paid with materials.
                Assert.Contains(host.ServerLog, l => l.Contains("/haven/extend -> 200") && l.Contains("\"cash\":false"));
            }
        }

        [Fact]
        public void J14_TurnReportAndManagerLog()
        {
            using var host = new GameHost(("haven/info", TurnDue()));
            using var game = host.InHaven();
            // The turn due in the past makes a turn report notice appear on the top bar.
            game.Until("\"Turn report\"  (root_ui/CAUISim");
            string report = game.Do("tap root_ui/CAUISim*/go_msg_place/top_msg_0", "\"Turn 12\"");
            Assert.Contains("\"(+1)\"", report);
            Assert.Contains("\"730\"  (CAPlay/PopHavenReport", report);
            Assert.Contains("\"-20\"  (CAPlay/PopHavenReport", report);
            Assert.Contains("\"95\"  (CAPlay/PopHavenReport", report);
            Assert.Contains("\"Bram, Quartermaster\"  (CAPlay/PopHavenReport", report);
            Assert.Contains("\"Restocked the storehouse and mended the east fence.\"", report);
            // read once: closed, the haven is back and, at the notices' next refresh, the report's is gone
            string closed = game.Do("tap CAPlay/PopHavenReport*/btn_close");
            Assert.DoesNotContain("PopHavenReport", closed);
            Assert.Contains("(root_ui/CAUISim", closed);
            // Waits long enough for the notices to refresh once.
            string later = game.Do("wait 400");
            Assert.DoesNotContain("Turn report", later);
            Assert.Contains("\"Losses to invaders\"  (root_ui/CAUISim", later);
        }

        [Fact]
        public void J15_DisasterInvasionLossesAndBattleStart()
        {
            using var host = new GameHost(("haven/info", TurnDue(disaster: true)));
            using var game = host.InHaven();
            // the disaster played before the haven's menus came up; the turn brought invaders and losses
            Assert.Contains("/layer_ui/CASignMob", game.Until("\"Invaders at the haven!\"  (root_ui/CAUISim"));
            // top_msg_1 is the second notice, the one opening the losses popup.
            Assert.Contains("\"300\"  (CAPlay/PopBasic", game.Do("tap root_ui/CAUISim*/go_msg_place/top_msg_1", "\"The invaders got away with:\""));
            game.Do("tap CAPlay/PopBasic*/btn*");
            // Tapping the mob sign shows the invaders' detail and the ship selector.
            Assert.Contains("\"Sparrow I\"  (CAPlay/SelectorShip", game.Do("tap root_haven/CAHavenDisplay*/layer_ui/CASignMob*", "\"Sky Pirates\"  (CAPlay/ViewMobDetail"));
            game.Do("tap CAPlay/SelectorShip*/view_list/obj*");
            game.Do("tap CAPlay/SelectorShip*/view_list/obj*/btn_command_with_fatigue");
            Assert.Contains(host.ServerLog, l => l.Contains("/invasion/start -> 200") && l.Contains("\"invasionId\":8001"));
            // The battle has started once a dump lists buttons under ActCore/.
            game.Do("wait 300", "[button] ActCore/");
        }

        [Fact]
        public void J16_StorageTabsAndThrowingAway()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            // Counts the item slot buttons of the list, one dump line ending at /btn per slot.
            Func<string, int> lines = x => Regex.Matches(x, @"CAPlay/PopItemList\d+/list_dp/obj\d+/btn\n").Count;
            Assert.Equal(8, lines(game.Do("tap root_ui/CAUISim*/btn_item", "\"7 / 70\"  (CAPlay/PopItemList")));
            Assert.Equal(2, lines(game.Do("tap CAPlay/PopItemList*/tabs[1]")));
            Assert.Equal(8, lines(game.Do("tap CAPlay/PopItemList*/tabs[0]")));
            // a plain item: confirmed and gone
            game.Do("tap CAPlay/PopItemList*/btn_throw_item");
            // The same slot is tapped twice, and only the second tap is checked for the
            // confirmation.
            TapSlot(game, "12");
            TapSlot(game, "12", "\"Throw away Timberx12?\"");
            // Throwing the timber away lowers the used count from 7 to 6 of 70.
            Assert.Contains("\"6 / 70\"  (CAPlay/PopItemList", game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"Timber was thrown away.\""));
            // raw resources: the count, then the code shown must be typed back
            game.Do("tap CAPlay/PopItemList*/btn_throw_item");
            TapSlot(game, "50");
            TapSlot(game, "50", "\"How much do you want to throw away?\"");
            // Captures the four-digit code from the prompt; a failed match yields an empty string,
            // which the next assertion rejects.
            string code = Regex.Match(game.Do("tap CAPlay/PopCountSelect*/btn_yes"), "Throw away Raw resource A\\? Type (\\d{4}) to confirm.").Groups[1].Value;
            Assert.NotEqual("", code);
            game.Do("type CAPlay/PopTextInput*/input " + code);
            game.Do("tap CAPlay/PopTextInput*/btn_ok", "\"Threw away 1 Raw resource A.\"");
            // One unit of item type 11 is reduced, the count chosen in the count selector.
            Assert.Contains(host.ServerLog, l => l.Contains("/haven/reduce -> 200") && l.Contains("\"itemType\":11") && l.Contains("\"amount\":1"));
            // a wrong code throws nothing away
            game.Do("tap CAPlay/PopItemList*/btn_throw_item");
            TapSlot(game, "10");
            TapSlot(game, "10");
            game.Do("tap CAPlay/PopCountSelect*/btn_yes");
            game.Do("type CAPlay/PopTextInput*/input 0000");
            // The typed 0000 is expected not to match the code shown.
            game.Do("tap CAPlay/PopTextInput*/btn_ok", "\"The code does not match. Nothing was thrown away.\"");
            Assert.DoesNotContain(host.ServerLog, l => l.Contains("/haven/reduce") && l.Contains("\"itemType\":12"));
        }

        // Taps the newest list's item slot that shows that count.
        static string TapSlot(GameHost.Session game, string count, string shows = null) =>
            game.Do("tap " + Regex.Matches(game.Last, "\"" + count + "\"  \\((CAPlay/\\S+/list_dp/obj\\d+)/lb_count\\)").Last().Groups[1].Value + "/btn", shows);
    }
}
