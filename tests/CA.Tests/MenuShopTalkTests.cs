using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J31-J34: the game menu, the daily gift, the game shop, talk scripts and tutorials.
    public class MenuShopTalkTests
    {
        /// <summary>The shipped user data with other talk scripts waiting to be read (CASD_Script: Tid, FileName, ClientValue).</summary>
        static string UserWithScripts(string scripts) => GameHost.Data("user").Replace("\"Sv_G_getScripts\":[]", "\"Sv_G_getScripts\":[" + scripts + "]");

        [Fact]
        public void J31_GameMenuTabsSettingsAndCoupon()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            // Only requests made after entering the haven are checked.
            int logStart = host.ServerLog.Count;
            const string menu = "CAPlay/PopGameMenu*/";
            Assert.Contains("[button] CAPlay/PopGameMenu", game.Do("tap root_ui/CAUISim*/btn_menu"));
            // sphere log: the totals and the spheres left of each grant (a used-up one is not listed)
            string log = game.Do("tap " + menu + "btn_sphere_log", "\"SP-0001\"");
            Assert.Matches(@"""50""  \(CAPlay/PopGameMenu\d+/go_sphere_log/lb_sphere_total\)", log);
            Assert.Contains("\"Paid\"", log);
            Assert.Contains("\"/40\"", log);
            // Either day is accepted for the expiry.
            Assert.Matches(@"""Expires 2040 /06/(29|30)""", log);
            Assert.DoesNotContain("SP-0003", log);
            // agent archive: of the tier's agents (the game data's, the gallery-less left out), those the gallery has seen
            // (or seen as what they were made from) come first; the sphere log's tab closed
            JsonNode data = JsonNode.Parse(GameHost.Data("file/template.gz"));
            var seen = JsonNode.Parse(GameHost.Data("sns/gallery_full"))["Result"]["GALLERY_FULL"].AsArray().Select(g => (string)g["AgentTid"]).ToList();
            // seen.Count is read on each pass, so an added BeforeTid is looked up in turn and a
            // whole chain of makings is followed. The Contains check keeps a tid from being added
            // twice, which also ends any cycle.
            for (int i = 0; i < seen.Count; i++)
            {
                // When no recipe makes that agent, ?. yields null and nothing is added.
                string before = (string)data["create_agent"].AsArray().FirstOrDefault(c => (string)c["ResultTid"] == seen[i])?["BeforeTid"];
                if (!string.IsNullOrEmpty(before) && !seen.Contains(before)) seen.Add(before);
            }
            // Tier 1 only. An agent without DisableGallery counts as shown in the gallery.
            var tier = data["agent"].AsArray().Where(a => (int)a["Tier"] == 1 && !((bool?)a["DisableGallery"] ?? false)).Select(a => (string)a["Tid"]).ToList();
            string archive = game.Do("tap " + menu + "btn_agent_archive", "/lb_per)");
            // The seen count sits in a colour tag over the tier total, for example
            // "[55CCFF]3[-]/10".
            Assert.Contains("\"[55CCFF]" + tier.Count(seen.Contains) + "[-]/" + tier.Count + "\n", archive);
            // One row per tier agent, seen or not.
            Assert.Equal(tier.Count, Regex.Matches(archive, @"/go_agent_archive/list_view/obj\d+/lb_tier\)").Count);
            Assert.DoesNotContain("go_sphere_log", archive);
            // the rank tab is not offered yet
            game.Do("tap " + menu + "btn_rank_user", "아직 지원하지 않는 기능입니다");
            game.Do("tap CAPlay/PopBasic*/btn*");
            // coupon: a wrong code is refused with the server's message, a good one opens the mailbox
            game.Do("tap " + menu + "btn_input_code", "\"Coupon\"");
            game.Do("type CAPlay/PopTextInput*/input NOPE");
            game.Do("tap CAPlay/PopTextInput*/btn_ok", "That code is not valid or has been used.");
            game.Do("tap " + menu + "btn_input_code");
            game.Do("type CAPlay/PopTextInput*/input SKYHARBOR");
            game.Do("tap CAPlay/PopTextInput*/btn_ok", "Coupon accepted: the reward was sent to your mailbox.");
            // Accepting the coupon opens the mailbox.
            game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "CAPlay/PopMailbox");
            game.Do("tap CAPlay/PopMailbox*/btn_close");
            // settings: the push switches, saved on the server when the menu closes (push on, night off, raid off)
            game.Do("tap " + menu + "btn_gameSetting", "go_gameSetting/btn_push_night");
            game.Do("tap " + menu + "go_gameSetting/btn_push_night");
            game.Do("tap " + menu + "go_gameSetting/go_sfx");
            game.Do("tap " + menu + "btn_close");
            var server = host.ServerLog.Skip(logStart).ToList();
            Assert.Contains(server, l => l.StartsWith("POST /user/push/info -> 200"));
            // enabled 1 means the main push switch stays on.
            Assert.Contains(server, l => l.StartsWith("POST /user/push/set -> 200") && l.Contains("\"enabled\":1"));
            // the sound bar touched at its middle: half volume, kept on the device
            Assert.Contains("\"game_setting_volume_sfx\":0.5", File.ReadAllText(Path.Combine(host.DataPath, "PlayerPrefs.json")).Replace(" ", ""));
        }

        [Fact]
        public void J32_DailyGiftOnEntryThenCalendarFromMenu()
        {
            // Marking the gift as not received makes the haven claim it on entry.
            using var host = new GameHost(("sns/gift_daily_list", GameHost.Data("sns/gift_daily_list").Replace("\"Received\":true", "\"Received\":false")));
            using var game = host.InHaven();
            // not received today: the haven asks for it and shows today's gift in the middle, the coming days below
            string got = game.Until("/go_today/");
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /sns/gift_daily -> 200"));
            Assert.Matches(@"""5""  \(CAPlay/PopDailyGift\d+/go_today/", got);
            Assert.Contains("\"Tomorrow\"", got);
            Assert.Contains("\"In 3 days\"", got);
            Assert.DoesNotContain("\"Today\"", got);
            // 50 spheres held plus today's gift of 5 gives 55.
            Assert.Matches(@"""55""  \(root_ui/CAUISim\d+/ui_points/lb_sphere\)", got);
            // from the menu: the whole calendar, today first
            game.Do("tap CAPlay/PopDailyGift*/btn_close");
            game.Do("tap root_ui/CAUISim*/btn_menu");
            string calendar = game.Do("tap CAPlay/PopGameMenu*/btn_daily_gift", "\"Today\"");
            // Opened from the menu, the calendar has no today section.
            Assert.DoesNotContain("/go_today/", calendar);
            Assert.Contains("\"1,000\"", calendar);
        }

        [Fact]
        public void J33_GameShopListsProductsAndRefusesUnpaidPurchase()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            int logStart = host.ServerLog.Count;
            string shop = game.Do("tap root_ui/CAUISim*/btn_store", "\"Starter Kit\"");
            // The kit's limit of 1 per day is shown in red.
            Assert.Contains("Per day [FF5555]1[-]", shop);
            shop = game.Do("tap CAPlay/PopGameShop*/tab_sphere");
            Assert.Matches(@"""\$4\.99""  \(CAPlay/PopGameShop\d+/go_sphere/btn_sphere_buy_500/label\)", shop);
            Assert.DoesNotContain("\"Starter Kit\"", shop);
            // the store stand-in is never paid: the purchase fails and nothing is granted
            game.Do("tap CAPlay/PopGameShop*/go_sphere/btn_sphere_buy_500", "The purchase of ca_inapp_google_sphere500 did not go through (PaymentDeclined).");
            game.Do("tap CAPlay/PopBasic*/btn*");
            // a kit sold out for the day says when it is on sale again, without asking the store
            game.Do("tap CAPlay/PopGameShop*/tab_intro_kit");
            // A sold-out kit is refused without a billing check.
            game.Do("tap CAPlay/PopGameShop*/go_intro_kit/list_view_kit/go_line_org_kit*/btn_buy", "This product can be bought again from 2040/01/0");
            game.Do("tap CAPlay/PopBasic*/btn*");
            // The sphere total is unchanged at 50.
            Assert.Matches(@"""50""  \(root_ui/CAUISim\d+/ui_points/lb_sphere\)", game.Do("tap CAPlay/PopGameShop*/btn_close"));
            // the store was asked about the spheres only, and granted nothing
            var log = host.ServerLog.Skip(logStart).ToList();
            Assert.Contains(log, l => l.StartsWith("POST /billing/check_product -> 200") && l.Contains("ca_inapp_google_sphere500"));
            Assert.DoesNotContain(log, l => l.Contains("/billing/reward"));
            Assert.DoesNotContain(log, l => l.Contains("ca_inapp_google_package_captain"));
        }

        [Fact]
        public void J34_MenuTalkPlaysLinesChoiceAndEnds()
        {
            // two scripts wait for the game menu: the first is missing from the CDN, the second plays
            using var host = new GameHost(("user", UserWithScripts(
                "{\"Tid\":\"SC0009\",\"FileName\":\"Script/sc_missing.xml\",\"ClientValue\":\"gamemenu\"}," +
                "{\"Tid\":\"SC0001\",\"FileName\":\"Script/sc_gamemenu.xml\",\"ClientValue\":\"gamemenu\"}")));
            using var game = host.InHaven();
            // a line takes taps once it is fully shown (the help frame's commands hold the talk 60 frames, taps then are lost)
            const string next = "tap CAPlay/CATalk*/layer_ui/btn_next";
            // The first script cannot be downloaded, so the client offers to skip it.
            game.Do("tap root_ui/CAUISim*/btn_menu", "The talk could not be downloaded. Skip it?");
            string line = game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"Captain, this is the game menu.\"");
            Assert.Matches(@"""Captain, this is the game menu\.""  \(CAPlay/CATalk\d+/layer_ui/lb_text\)", line);
            Assert.Contains("\"Rina\"", line);
            line = game.Do(next, "\"Everything that is not about the haven itself is kept here.\"");
            Assert.Contains("\"Settings, coupons, the sphere log and the daily gift are all in this menu.\"  (CAPlay/CATalk", line);
            // the help frame is gone (faded out) by the time the next line shows
            Assert.DoesNotContain("CAHelpFocus", game.Do(next, "\"Anything you want to ask?\""));
            string choice = game.Do(next, "\"What are spheres?\"");
            Assert.Contains("\"No, thank you.\"", choice);
            string answer = game.Do("tap CAPlay/CATalk*/CATalkUISelection*/CATalkSelectionButton*", "Spheres are the sky's own coin. The sphere log shows where each one came from.");
            Assert.DoesNotContain("CATalkUISelection", answer);
            // the answer's line jumps over the other answer's to the last line; then the talk ends
            string last = game.Do(next, "\"Call me whenever you need me.\"");
            // The chosen answer jumps past "Then back to work", so that line never shows.
            Assert.DoesNotContain("Then back to work", choice + answer + last);
            string menu = game.Do(next);
            Assert.DoesNotContain("Then back to work", menu);
            // Once the talk ends, the game menu is back.
            Assert.DoesNotContain("CATalk", menu);
            Assert.Contains("[button] CAPlay/PopGameMenu", menu);
            // The skipped script is marked read as well as the one played.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /script/read -> 200") && l.Contains("\"tid\":\"SC0009\""));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /script/read -> 200") && l.Contains("\"tid\":\"SC0001\""));
        }
    }
}
