using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J24-J28: quests, research, equipment enhance, mail, friends; each opened from the haven's buttons.
    public class QuestMailTests
    {
        /// <summary>Logs in and waits for the haven, then the given commands.</summary>
        static string[] InHaven(params string[] commands) => GameHost.LogIn().Concat(new[] { "wait 300" }).Concat(commands).ToArray();

        /// <summary>Taps the object whose child shows the text on the screen before (its path + the rest).</summary>
        static Func<string, string> TapOn(string text, string rest = "") => screen => "tap " + PathOf(screen, text) + rest;

        /// <summary>As GameHost.Play, one command at a time, so that a command may be made from the screen before it
        /// (a string, or a function of the last screen); gives back each screen printed.</summary>
        static List<string> PlayLive(GameHost host, params object[] commands)
        {
            string url = (string)typeof(GameHost).GetField("url", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host);
            string dll = Path.Combine(GameHost.Root, "example", "bin", Config, "net10.0", "Example.dll");
            var start = new ProcessStartInfo("dotnet", "\"" + dll + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            start.Environment["CA_SERVER_URL"] = url;
            start.Environment["CA_DATA_PATH"] = host.DataPath;
            using Process game = Process.Start(start);
            game.ErrorDataReceived += (o, e) => { };
            game.BeginErrorReadLine();
            string Screen()
            {
                var text = new StringBuilder();
                for (string line; (line = game.StandardOutput.ReadLine()) != null;)
                {
                    if (line.StartsWith("no ")) return null;
                    if (line == "---- screen ----") continue;
                    if (line == "----") return text.ToString();
                    text.Append(line + "\n");
                }
                return null;
            }
            var screens = new List<string> { Screen() };
            foreach (object c in GameHost.LogIn().Concat(new object[] { "wait 300" }).Concat(commands))
            {
                string command = c as string ?? ((Func<string, string>)c)(screens[screens.Count - 1]);
                game.StandardInput.WriteLine(command);
                string screen = Screen();
                Assert.True(screen != null, "no screen after: " + command);
                screens.Add(screen);
            }
            game.StandardInput.WriteLine("quit");
            Assert.True(game.WaitForExit(120000), "the program did not end");
            return screens;
        }

        /// <summary>The path of the object whose child shows the text ("TEXT"  (PATH/child)) on the screen.</summary>
        static string PathOf(string screen, string text)
        {
            Match m = Regex.Match(screen, "\"" + Regex.Escape(text) + "\"  \\((.+)/[^/()]+\\)");
            Assert.True(m.Success, "\"" + text + "\" is not on the screen:\n" + screen);
            return m.Groups[1].Value;
        }

        const string OpenQuests = "tap root_ui/CAUISim*/btn_quest";
        const string QuestLines = "CAPlay/PopQuestList*/SelectorQuest*/scroll_view/";

        [Fact]
        public void J24_QuestListCostConfirmTalkAndReward()
        {
            using var host = new GameHost();
            // "Lost Parcel" needs no ship: its cost is confirmed, its talk plays, then the reward shows
            var screens = host.Play(InHaven(OpenQuests, "tap " + QuestLines + "obj*", "tap " + QuestLines + "obj*/commandButton",
                "tap CAPlay/PopBasic*/btn_mid_yellow*", "tap CAPlay/CATalk*/layer_ui/btn_next"));
            string list = screens[screens.Count - 5];
            Assert.Contains("\"Maiden Voyage\"", list);
            Assert.Contains("\"Rats in the Hold\"", list);
            Assert.Contains("\"Lost Parcel\"", list);
            Assert.Contains("\"Find the merchant's parcel.\"", screens[screens.Count - 4]);
            string cost = screens[screens.Count - 3];
            Assert.Contains("\"Starting costs the following. Go ahead?\"", cost);
            Assert.Matches("\"100\"  \\(CAPlay/PopBasic\\d+/obj\\d+/lb_count\\)", cost);
            Assert.Contains("\"The merchant's parcel? It was under the crates all along.", screens[screens.Count - 2]);
            string reward = screens[screens.Count - 1];
            Assert.Matches("\"200\"  \\(CAPlay/PopReward\\d+/list_items/obj\\d+/lb_count\\)", reward);
            Assert.Matches("\"40\"  \\(CAPlay/PopReward\\d+/list_items/obj\\d+/lb_count\\)", reward);
            Assert.Contains("\"5,100\"  (root_ui/CAUISim", reward);
        }

        [Fact]
        public void J24_BattleQuestGoesToShipChoiceThenHandsOverTheAct()
        {
            using var host = new GameHost();
            int before = host.ServerLog.Count;
            var screens = PlayLive(host, OpenQuests, TapOn("Maiden Voyage"), TapOn("Maiden Voyage", "/commandButton"),
                "tap CAPlay/PopQuestList*/SelectorShip*/view_list/obj*", "tap CAPlay/PopQuestList*/SelectorShip*/view_list/obj*/btn_command_normal",
                "tap CAPlay/PopBasic*/btn_mid_yellow*");
            Assert.Contains("\"Choose a ship for Maiden Voyage\"", screens[screens.Count - 4]);
            Assert.Contains("\"Sparrow I\"", screens[screens.Count - 4]);
            Assert.Contains("\"Starting costs the following. Go ahead?\"", screens[screens.Count - 2]);
            // the quest starts with the chosen ship and the haven is left for the act
            Assert.Contains(host.ServerLog.Skip(before), l => l.Contains("/quest/start -> 200") && l.Contains("\"tid\":\"QE0001\",\"shipIds\":[3001]"));
            Assert.DoesNotContain("PopQuestList", screens.Last());
        }

        [Fact]
        public void J24_QuestThatCannotStartShowsWhatItNeedsAndLeadsToResearch()
        {
            using var host = new GameHost();
            var screens = PlayLive(host, OpenQuests, TapOn("Rats in the Hold"), TapOn("Rats in the Hold", "/commandButton"), "tap CAPlay/PopBasic*/btn_mid_blue*");
            string pop = screens[screens.Count - 2];
            Assert.Contains("\"This quest cannot start yet\"", pop);
            Assert.Contains("\"Conditions not met:\"", pop);
            Assert.Contains("\"Research needed: Field Medicine\"", pop);
            Assert.Contains("\"Go to research\"", pop);
            Assert.Matches("\"Field Medicine\"  \\(CAPlay/PopTech\\d+/go_mid/obj\\d+/lb_name\\)", screens.Last());
        }

        [Fact]
        public void J25_ResearchTreeAndStart()
        {
            using var host = new GameHost();
            var screens = PlayLive(host, "tap root_ui/CAUISim*/btn_tech", TapOn("Field Medicine"), "tap CAPlay/ViewTechDetail*/btn_command",
                "tap CAPlay/PopTech*/btn_close");
            string tree = screens[screens.Count - 4];
            Assert.Contains("\"Basic Logistics\"", tree);
            Assert.Contains("\"Haven Expansion\"", tree);
            Assert.Contains("\"33.33%\"", tree);
            string detail = screens[screens.Count - 3];
            Assert.Contains("\"Start research\"", detail);
            Assert.Contains("Better care for the wounded.", detail);
            Assert.Matches("\"300\"  \\(CAPlay/ViewTechDetail\\d+/list_view_use/obj\\d+/lb_count\\)", detail);
            string started = screens[screens.Count - 2];
            Assert.Contains("\"Research started: Field Medicine\"", started);
            Assert.Contains("(" + PathOf(tree, "Field Medicine") + "/lb_remain_time)", started);
            // the haven paid for it
            Assert.Contains("\"4,700\"  (root_ui/CAUISim", screens.Last());
        }

        [Fact]
        public void J26_EquipmentQualityUpWithSpheresShowsBeforeAndAfter()
        {
            // the storage answers with the one piece of equipment to improve
            string file = Path.Combine(GameHost.Root, "stubs", "GameServer", "data", "haven", "info.json");
            JsonNode shipped = JsonNode.Parse(File.ReadAllText(file));
            JsonNode items = JsonNode.Parse("{\"when\":{\"dataType\":16},\"reply\":{\"ErrCode\":0,\"Message\":\"\",\"Result\":{\"Sv_G_getHavenAll\":{\"1001\":{\"HOL_ITEM_FULL\":[" +
                "{\"Id\":4006,\"Tid\":\"EQ0002\",\"Count\":1,\"AgentId\":0,\"AgentSlotNo\":0,\"Quality\":1,\"Def\":6,\"Score\":8,\"EquipExp\":0,\"EquipExpRange\":{\"Min\":0,\"Max\":100},\"CanEnhance\":true}]}}}}}");
            JsonObject info = shipped["cases"] is JsonArray ? shipped.AsObject() : new JsonObject { ["cases"] = new JsonArray(), ["default"] = shipped };
            info["cases"].AsArray().Insert(0, items);
            using var host = new GameHost(("haven/info", info.ToJsonString()));
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_item", "tap CAPlay/PopItemList*/list_dp/obj*/btn",
                "tap CAPlay/CAContext*/btn_small_blue_124x41*", "tap CAPlay/PopEquipUpgrade*/btn_use_sphere", "tap CAPlay/PopBasic*/btn_mid_yellow*"));
            Assert.Contains("\"Improve quality\"  (CAPlay/CAContext", screens[screens.Count - 4]);
            string pop = screens[screens.Count - 3];
            Assert.Contains("\"Raise the quality of Leather Vest?\"", pop);
            Assert.Matches("\"5\"  \\(CAPlay/PopEquipUpgrade\\d+/lb_sphere_need\\)", pop);
            Assert.Contains("\"Iron Ore\"", pop);
            Assert.Contains("\"Raise the quality for 5 spheres?\"", screens[screens.Count - 2]);
            string result = screens.Last();
            Assert.Contains("\"Quality improved\"", result);
            Assert.Contains("\"The quality went up!\"", result);
            // before on the left (+6 defence), after on the right (+9)
            Assert.Matches("\\+6\\[-\\][^\"]*\"  \\(CAPlay/PopEquipUpgradeResult\\d+/go_prev/", result);
            Assert.Matches("\\+9\\[-\\][^\"]*\"  \\(CAPlay/PopEquipUpgradeResult\\d+/go_new/", result);
        }

        [Fact]
        public void J27_MailListReceiveAttachmentAndReply()
        {
            using var host = new GameHost();
            int before = host.ServerLog.Count;
            const string lines = "CAPlay/PopMailbox*/list_view/SelectorMailLine*/";
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_mail", "tap " + lines + "commandButton", "tap CAPlay/PopBasic*/btn_mid_yellow*",
                "tap " + lines + "btn_reply", "type CAPlay/PopMessageInput*/input Hi", "tap CAPlay/PopMessageInput*/btn_ok", "tap CAPlay/PopBasic*/btn_mid_yellow*",
                "type CAPlay/PopMessageInput*/input Happy to help, see you at the docks", "tap CAPlay/PopMessageInput*/btn_ok"));
            string list = screens[screens.Count - 9];
            Assert.Contains("\"Mailbox (2)\"", list);
            Assert.Contains("\"Thanks for the help yesterday! See you at the docks.\"", list);
            Assert.Contains("\"Your monthly stipend has arrived.\"", list);
            Assert.Matches("\"1,000\"  \\(CAPlay/PopMailbox\\d+/list_view/SelectorMailLine\\d+/obj\\d+/lb_count\\)", list);
            string received = screens[screens.Count - 8];
            Assert.Contains("\"Received from the mail:\"", received);
            Assert.Contains("\"Mailbox (1)\"", received);
            Assert.DoesNotContain("\"Your monthly stipend has arrived.\"", received);
            Assert.Contains("\"6,000\"  (root_ui/CAUISim", received);
            Assert.Contains("\"Mail to Marlo\"", screens[screens.Count - 6]);
            Assert.Contains("\"The message is too short (8 letters at least).\"", screens[screens.Count - 4]);
            Assert.Contains("\"Mail sent.\"", screens.Last());
            Assert.Contains(host.ServerLog.Skip(before), l => l.Contains("/mail/send -> 200") && l.Contains("\"userId\":10002,\"message\":\"Happy to help, see you at the docks\""));
        }

        [Fact]
        public void J28_FriendRaidsListInvitationSearchAndInvite()
        {
            using var host = new GameHost();
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_friend", "tap CAPlay/PopFriends*/list_view/FriendLineRaid*/btn",
                "tap CAPlay/PopFriends*/btn_friends", "tap CAPlay/PopFriends*/btn_friend_invited",
                "tap CAPlay/PopFriends*/list_view/FriendLineInvited*/btn_accept", "tap CAPlay/PopBasic*/btn_mid_yellow*",
                "tap CAPlay/PopFriends*/btn_invite_do", "type CAPlay/PopTextInput*/input Ysabel", "tap CAPlay/PopTextInput*/btn_ok",
                "tap CAPlay/PopFriends*/list_view/FriendLineSearch*/btn_invite", "tap CAPlay/PopBasic*/btn_mid_yellow*"));
            string raids = screens[screens.Count - 11];
            Assert.Contains("\"Tier.1 - Kraken's Nest\"", raids);
            Assert.Matches("\"Marlo\"  \\(CAPlay/PopFriends\\d+/list_view/FriendLineRaid\\d+/lb_name_finder\\)", raids);
            Assert.Matches("\"1\"  \\(root_ui/CAUISim\\d+/btn_friend/indicator/lb_count\\)", raids);
            Assert.Contains("\"A giant kraken has made its lair in the cloud banks.\"  (CAPlay/PopFriends", screens[screens.Count - 10]);
            Assert.Matches("\"Ysolde\"  \\(CAPlay/PopFriends\\d+/list_view/FriendLineFriend\\d+/lb_name\\)", screens[screens.Count - 9]);
            Assert.Matches("\"Corvin\"  \\(CAPlay/PopFriends\\d+/list_view/FriendLineInvited\\d+/lb_name\\)", screens[screens.Count - 8]);
            Assert.Contains("\"Accept Corvin as a friend?\"", screens[screens.Count - 7]);
            Assert.Contains("\"Corvin is now your friend.\"", screens[screens.Count - 6]);
            Assert.Matches("\"Ysabel\"  \\(CAPlay/PopFriends\\d+/list_view/FriendLineSearch\\d+/lb_name\\)", screens[screens.Count - 3]);
            Assert.Contains("\"Send a friend invitation to Ysabel?\"", screens[screens.Count - 2]);
            string invited = screens.Last();
            Assert.Contains("\"Invitation sent.\"", invited);
            Assert.Matches("\"Pell\"  \\(CAPlay/PopFriends\\d+/list_view/FriendLineInvite\\d+/lb_name\\)", invited);
        }

        [Fact]
        public void J28_InvitingYourselfIsRefusedInWords()
        {
            using var host = new GameHost();
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/btn_friend", "tap CAPlay/PopFriends*/btn_invite_do", "type CAPlay/PopTextInput*/input 10001",
                "tap CAPlay/PopTextInput*/btn_ok", "tap CAPlay/PopFriends*/list_view/FriendLineSearch*/btn_invite"));
            Assert.Contains("\"Tester\"  (CAPlay/PopFriends", screens[screens.Count - 2]);
            Assert.Contains("\"You cannot invite yourself.\"  (CAPlay/CAToast", screens.Last());
            Assert.DoesNotContain("PopBasic", screens.Last());
        }

#if DEBUG
        const string Config = "Debug";
#else
        const string Config = "Release";
#endif
    }
}
