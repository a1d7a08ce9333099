using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J31-J34: the game menu, the daily gift, the game shop, talk scripts and tutorials.
    public class MenuShopTalkTests
    {
        /// <summary>Logs in, waits for the haven (scene 30_SimCore_), then the given commands.</summary>
        static string[] InHaven(params string[] commands) => GameHost.LogIn().Concat(new[] { "wait 300" }).Concat(commands).ToArray();

        /// <summary>The shipped user data with other talk scripts waiting to be read (CASD_Script: Tid, FileName, ClientValue).</summary>
        static string UserWithScripts(string scripts) =>
            File.ReadAllText(Path.Combine(GameHost.Root, "stubs", "GameServer", "data", "user.json")).Replace("\"Sv_G_getScripts\":[]", "\"Sv_G_getScripts\":[" + scripts + "]");

        [Fact]
        public void J31_GameMenuTabsSettingsAndCoupon()
        {
            using var host = new GameHost();
            int logStart = host.ServerLog.Count;
            const string menu = "CAPlay/PopGameMenu*/";
            var s = host.Play(InHaven("tap root_ui/CAUISim*/btn_menu",
                "tap " + menu + "btn_sphere_log",                                                   // 1
                "tap " + menu + "btn_agent_archive",                                                // 2
                "tap " + menu + "btn_rank_user", "tap CAPlay/PopBasic*/btn*",                       // 3
                "tap " + menu + "btn_input_code", "type CAPlay/PopTextInput*/input NOPE", "tap CAPlay/PopTextInput*/btn_ok",   // 7
                "tap " + menu + "btn_input_code", "type CAPlay/PopTextInput*/input SKYHARBOR", "tap CAPlay/PopTextInput*/btn_ok", // 10
                "tap CAPlay/PopBasic*/btn_mid_yellow*",                                             // 11: yes, open the mailbox
                "tap CAPlay/PopMailbox*/btn_close",
                "tap " + menu + "btn_gameSetting",                                                  // 13
                "tap " + menu + "go_gameSetting/btn_push_night", "tap " + menu + "go_gameSetting/go_sfx",
                "tap " + menu + "btn_close")).Skip(6).ToList();                                     // s[0]: the menu

            Assert.Contains("[button] CAPlay/PopGameMenu", s[0]);
            // sphere log: the totals and the spheres left of each grant (a used-up one is not listed)
            Assert.Matches(@"""50""  \(CAPlay/PopGameMenu\d+/go_sphere_log/lb_sphere_total\)", s[1]);
            Assert.Contains("\"SP-0001\"", s[1]);
            Assert.Contains("\"Paid\"", s[1]);
            Assert.Contains("\"/40\"", s[1]);
            Assert.Matches(@"""Expires 2040 /06/(29|30)""", s[1]);
            Assert.DoesNotContain("SP-0003", s[1]);
            // agent archive: two of the three tier-1 agents seen, the sphere log's tab closed
            Assert.Contains("[55CCFF]2[-]/3", s[2]);
            Assert.DoesNotContain("go_sphere_log", s[2]);
            // the rank tab is not offered yet
            Assert.Contains("아직 지원하지 않는 기능입니다", s[3]);
            // coupon: a wrong code is refused with the server's message, a good one opens the mailbox
            Assert.Contains("\"Coupon\"", s[5]);
            Assert.Contains("That code is not valid or has been used.", s[7]);
            Assert.Contains("Coupon accepted: the reward was sent to your mailbox.", s[10]);
            Assert.Contains("CAPlay/PopMailbox", s[11]);
            // settings: the push switches, saved on the server when the menu closes (push on, night off, raid off)
            Assert.Contains("go_gameSetting/btn_push_night", s[13]);
            var log = host.ServerLog.Skip(logStart).ToList();
            Assert.Contains(log, l => l.StartsWith("POST /user/push/info -> 200"));
            Assert.Contains(log, l => l.StartsWith("POST /user/push/set -> 200") && l.Contains("\"enabled\":1"));
            // the sound bar touched at its middle: half volume, kept on the device
            Assert.Contains("\"game_setting_volume_sfx\":0.5", File.ReadAllText(Path.Combine(host.DataPath, "PlayerPrefs.json")).Replace(" ", ""));
        }

        [Fact]
        public void J32_DailyGiftOnEntryThenCalendarFromMenu()
        {
            string list = File.ReadAllText(Path.Combine(GameHost.Root, "stubs", "GameServer", "data", "sns", "gift_daily_list.json"));
            using var host = new GameHost(("sns/gift_daily_list", list.Replace("\"Received\":true", "\"Received\":false")));
            var s = host.Play(InHaven("tap CAPlay/PopDailyGift*/btn_close",
                "tap root_ui/CAUISim*/btn_menu", "tap CAPlay/PopGameMenu*/btn_daily_gift"));
            string got = s[s.Count - 4], calendar = s[s.Count - 1];
            // not received today: the haven asks for it and shows today's gift in the middle, the coming days below
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /sns/gift_daily -> 200"));
            Assert.Matches(@"""5""  \(CAPlay/PopDailyGift\d+/go_today/", got);
            Assert.Contains("\"Tomorrow\"", got);
            Assert.Contains("\"In 3 days\"", got);
            Assert.DoesNotContain("\"Today\"", got);
            Assert.Matches(@"""55""  \(root_ui/CAUISim\d+/ui_points/lb_sphere\)", got);
            // from the menu: the whole calendar, today first
            Assert.Contains("\"Today\"", calendar);
            Assert.DoesNotContain("/go_today/", calendar);
            Assert.Contains("\"1,000\"", calendar);
        }

        [Fact]
        public void J33_GameShopListsProductsAndRefusesUnpaidPurchase()
        {
            using var host = new GameHost();
            int logStart = host.ServerLog.Count;
            var s = host.Play(InHaven("tap root_ui/CAUISim*/btn_store",
                "tap CAPlay/PopGameShop*/btn_sphere_buy_500", "tap CAPlay/PopBasic*/btn*",
                "tap CAPlay/PopGameShop*/list_view_kit/go_line_org_kit*/btn_buy", "tap CAPlay/PopBasic*/btn*",
                "tap CAPlay/PopGameShop*/btn_close"));
            string shop = s[s.Count - 6], refused = s[s.Count - 5], later = s[s.Count - 3], haven = s[s.Count - 1];
            Assert.Matches(@"""\$4\.99""  \(CAPlay/PopGameShop\d+/btn_sphere_buy_500/label\)", shop);
            Assert.Contains("\"Starter Kit\"", shop);
            Assert.Contains("Per day [FF5555]1[-]", shop);
            // the store stand-in is never paid: the purchase fails and nothing is granted
            Assert.Contains("The purchase of ca_inapp_google_sphere500 did not go through (PaymentDeclined).", refused);
            var log = host.ServerLog.Skip(logStart).ToList();
            Assert.Contains(log, l => l.StartsWith("POST /billing/check_product -> 200") && l.Contains("ca_inapp_google_sphere500"));
            Assert.DoesNotContain(log, l => l.Contains("/billing/reward"));
            // a kit sold out for the day says when it is on sale again, without asking the store
            Assert.Contains("This product can be bought again from 2040/01/0", later);
            Assert.DoesNotContain(log, l => l.Contains("ca_inapp_google_package_captain"));
            Assert.Matches(@"""50""  \(root_ui/CAUISim\d+/ui_points/lb_sphere\)", haven);
        }

        [Fact]
        public void J34_MenuTalkPlaysLinesChoiceAndEnds()
        {
            // two scripts wait for the game menu: the first is missing from the CDN, the second plays
            using var host = new GameHost(("user", UserWithScripts(
                "{\"Tid\":\"SC0009\",\"FileName\":\"Script/sc_missing.xml\",\"ClientValue\":\"gamemenu\"}," +
                "{\"Tid\":\"SC0001\",\"FileName\":\"Script/sc_gamemenu.xml\",\"ClientValue\":\"gamemenu\"}")));
            const string next = "tap CAPlay/CATalk*/layer_ui/btn_next";
            var s = host.Play(InHaven("tap root_ui/CAUISim*/btn_menu",
                "tap CAPlay/PopBasic*/btn_mid_yellow*",                                             // 1: skip the missing one
                next, next, next,                                                                   // 4: the choice
                "tap CAPlay/CATalk*/CATalkUISelection*/CATalkSelectionButton*",                     // 5: the last choice
                next, next)).Skip(6).ToList();
            Assert.Contains("The talk could not be downloaded. Skip it?", s[0]);
            Assert.Matches(@"""Captain, this is the game menu\.""  \(CAPlay/CATalk\d+/layer_ui/lb_text\)", s[1]);
            Assert.Contains("\"Rina\"", s[1]);
            Assert.Contains("\"Settings, coupons, the sphere log and the daily gift are all in this menu.\"  (CAPlay/CATalk", s[2]);
            Assert.DoesNotContain("CAHelpFocus", s[3]);
            Assert.Contains("\"What are spheres?\"", s[4]);
            Assert.Contains("\"No, thank you.\"", s[4]);
            Assert.Contains("Spheres are the sky's own coin.", s[5]);
            Assert.DoesNotContain("CATalkUISelection", s[5]);
            // the answer's line jumps over the other answer's to the last line; then the talk ends
            Assert.Contains("Call me whenever you need me.", s[6]);
            Assert.DoesNotContain("Then back to work", string.Join("", s));
            Assert.DoesNotContain("CATalk", s[7]);
            Assert.Contains("[button] CAPlay/PopGameMenu", s[7]);
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /script/read -> 200") && l.Contains("\"tid\":\"SC0009\""));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /script/read -> 200") && l.Contains("\"tid\":\"SC0001\""));
        }
    }
}
