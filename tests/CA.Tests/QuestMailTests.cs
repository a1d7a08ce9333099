/*
 * Plays the haven's quest, research, equipment, mail and friend screens end to end through a
 * GameHost. game.Do sends a tap or type command, optionally with text the resulting screen is
 * expected to hold, and returns that screen's text. game.Last holds the most recent screen. The
 * screen text lists each label as "TEXT" followed by two spaces and its path in parentheses, so
 * assertions match quoted text plus a path, and PathOf recovers a row's path from its label.
 * Requests are checked in host.ServerLog from the count taken before the action, so earlier
 * traffic cannot satisfy them.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J24-J28: quests, research, equipment enhance, mail, friends; each opened from the haven's buttons.
    public class QuestMailTests
    {
        /// <summary>The path of the object whose child shows the text ("TEXT"  (PATH/child)) on the screen.</summary>
        static string PathOf(string screen, string text)
        {
            // The pattern is the quoted text, two spaces, then "(PATH/child)". The child part may
            // hold no slash or parenthesis, and the greedy group takes everything before that last
            // slash. Example: "Lost Parcel" at
            // (CAPlay/PopQuestList1/SelectorQuest2/scroll_view/obj3/lb_name) gives
            // CAPlay/PopQuestList1/SelectorQuest2/scroll_view/obj3. Regex.Escape keeps characters
            // in the text literal.
            Match m = Regex.Match(screen, "\"" + Regex.Escape(text) + "\"  \\((.+)/[^/()]+\\)");
            // On failure the whole screen goes into the message, so the missing text can be seen
            // beside what was shown.
            Assert.True(m.Success, "\"" + text + "\" is not on the screen:\n" + screen);
            return m.Groups[1].Value;
        }

        /// <summary>
        /// In commands, the * stands where the screen shows a numeric suffix on an object's name;
        /// the assertions match the same places with \d+.
        /// </summary>
        const string OpenQuests = "tap root_ui/CAUISim*/btn_quest";
        const string QuestLines = "CAPlay/PopQuestList*/SelectorQuest*/scroll_view/";

        [Fact]
        public void J24_QuestListCostConfirmTalkAndReward()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            // "Lost Parcel" needs no ship: its cost is confirmed, its talk plays, then the reward shows
            string list = game.Do(OpenQuests, "\"Lost Parcel\"");
            Assert.Contains("\"Maiden Voyage\"", list);
            Assert.Contains("\"Rats in the Hold\"", list);
            // Tapping a quest row opens its description; the row is matched by obj*, not by its
            // label.
            game.Do("tap " + QuestLines + "obj*", "\"Find the merchant's parcel.\"");
            // The row's commandButton brings up the cost confirmation before anything starts.
            string cost = game.Do("tap " + QuestLines + "obj*/commandButton", "\"Starting costs the following. Go ahead?\"");
            // The cost appears as an item count inside the confirmation popup.
            Assert.Matches("\"100\"  \\(CAPlay/PopBasic\\d+/obj\\d+/lb_count\\)", cost);
            game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"The merchant's parcel? It was under the crates all along. Here, take it back to him.\"");   // fully shown: next then ends it
            // Once the talk is fully shown, btn_next ends it, and the reward popup follows.
            string reward = game.Do("tap CAPlay/CATalk*/layer_ui/btn_next", "(CAPlay/PopReward");
            Assert.Matches("\"200\"  \\(CAPlay/PopReward\\d+/list_items/obj\\d+/lb_count\\)", reward);
            Assert.Matches("\"40\"  \\(CAPlay/PopReward\\d+/list_items/obj\\d+/lb_count\\)", reward);
            // The haven's count reads 5,100: the 5,000 it starts with, less the 100 cost, plus the
            // 200 reward.
            Assert.Contains("\"5,100\"  (root_ui/CAUISim", reward);
        }

        [Fact]
        public void J24_BattleQuestGoesToShipChoiceThenHandsOverTheAct()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            // The log position is taken before any tap, so the later search covers only requests
            // this test caused.
            int before = host.ServerLog.Count;
            game.Do(OpenQuests, "\"Maiden Voyage\"");
            // The row's path comes from its label on the screen just shown, so the test does not
            // depend on the row's place in the list.
            game.Do("tap " + PathOf(game.Last, "Maiden Voyage"));
            // For this quest the command button opens the ship choice instead of the cost
            // confirmation.
            string ships = game.Do("tap " + PathOf(game.Last, "Maiden Voyage") + "/commandButton", "\"Choose a ship for Maiden Voyage\"");
            Assert.Contains("\"Sparrow I\"", ships);
            game.Do("tap CAPlay/PopQuestList*/SelectorShip*/view_list/obj*");
            game.Do("tap CAPlay/PopQuestList*/SelectorShip*/view_list/obj*/btn_command_normal", "\"Starting costs the following. Go ahead?\"");
            // the quest starts with the chosen ship and the haven is left for the act
            string act = game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*");
            // The start request must succeed and carry the quest's tid together with the chosen
            // ship's id in shipIds.
            Assert.Contains(host.ServerLog.Skip(before), l => l.Contains("/quest/start -> 200") && l.Contains("\"tid\":\"QE0001\",\"shipIds\":[3001]"));
            // After confirming, the quest list is gone from the screen.
            Assert.DoesNotContain("PopQuestList", act);
        }

        [Fact]
        public void J24_QuestThatCannotStartShowsWhatItNeedsAndLeadsToResearch()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            game.Do(OpenQuests, "\"Rats in the Hold\"");
            game.Do("tap " + PathOf(game.Last, "Rats in the Hold"));
            // A quest whose conditions are unmet shows a popup that names the missing research.
            string pop = game.Do("tap " + PathOf(game.Last, "Rats in the Hold") + "/commandButton", "\"This quest cannot start yet\"");
            Assert.Contains("\"Conditions not met:\"", pop);
            Assert.Contains("\"Research needed: Field Medicine\"", pop);
            Assert.Contains("\"Go to research\"", pop);
            // The blue button leads straight to the research popup, where the needed research
            // appears as a row.
            Assert.Matches("\"Field Medicine\"  \\(CAPlay/PopTech\\d+/go_mid/obj\\d+/lb_name\\)", game.Do("tap CAPlay/PopBasic*/btn_mid_blue*", "(CAPlay/PopTech"));
        }

        [Fact]
        public void J24_QuestWhoseCostCannotBePaidSaysWhatItCosts()
        {
            // The shipped quest data is parsed and edited before the host is built. The tuple
            // passed to GameHost then serves the edited JSON in place of the shipped file of that
            // name.
            JsonNode quests = JsonNode.Parse(GameHost.Data("quest"));
            // 100,000 is far above the 5,000 the haven holds, so the cost check must fail.
            quests["Result"]["QUEST_FULL"][1]["Cost"]["Nyang"] = 100000;     // Lost Parcel, with 5,000 nyang in the haven
            using var host = new GameHost(("quest", quests.ToJsonString()));
            using var game = host.InHaven();
            game.Do(OpenQuests, "\"Lost Parcel\"");
            game.Do("tap " + PathOf(game.Last, "Lost Parcel"));
            string pop = game.Do("tap " + PathOf(game.Last, "Lost Parcel") + "/commandButton", "\"Not enough to pay the cost:\"");
            // The unpaid cost is shown with a thousands separator.
            Assert.Matches("\"100,000\"  \\(CAPlay/PopBasic\\d+/obj\\d+/lb_count\\)", pop);
        }

        [Fact]
        public void J25_ResearchTreeAndStart()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            // The tech button opens the research tree; the expected text is one of its rows.
            string tree = game.Do("tap root_ui/CAUISim*/btn_tech", "\"Field Medicine\"");
            Assert.Contains("\"Basic Logistics\"", tree);
            Assert.Contains("\"Haven Expansion\"", tree);
            Assert.Contains("\"33.33%\"", tree);
            // Tapping the row by its label's path opens the detail view with its start button.
            string detail = game.Do("tap " + PathOf(tree, "Field Medicine"), "\"Start research\"");
            Assert.Contains("Better care for the wounded.", detail);
            // The research costs 300, shown as an item count in the detail's list.
            Assert.Matches("\"300\"  \\(CAPlay/ViewTechDetail\\d+/list_view_use/obj\\d+/lb_count\\)", detail);
            // After starting, the tree row gains a remaining-time label, and the haven's count
            // drops from 5,000 to 4,700, which is the 300 paid.
            string started = game.Do("tap CAPlay/ViewTechDetail*/btn_command", "\"Research started: Field Medicine\"");
            Assert.Contains("(" + PathOf(tree, "Field Medicine") + "/lb_remain_time)", started);
            // the haven paid for it
            game.Do("tap CAPlay/PopTech*/btn_close", "\"4,700\"  (root_ui/CAUISim");
        }

        [Fact]
        public void J26_EquipmentQualityUpWithSpheresShowsBeforeAndAfter()
        {
            // the storage answers with the one piece of equipment to improve
            JsonNode shipped = JsonNode.Parse(GameHost.Data("haven/info"));
            // One extra server case: its when clause matches the request's dataType, and its reply
            // holds a single equipment piece at Quality 1 with Def 6 that can be enhanced.
            JsonNode items = JsonNode.Parse("{\"when\":{\"dataType\":16},\"reply\":{\"ErrCode\":0,\"Message\":\"\",\"Result\":{\"Sv_G_getHavenAll\":{\"1001\":{\"HOL_ITEM_FULL\":[" +
                "{\"Id\":4006,\"Tid\":\"EQ0002\",\"Count\":1,\"AgentId\":0,\"AgentSlotNo\":0,\"Quality\":1,\"Def\":6,\"Score\":8,\"EquipExp\":0,\"EquipExpRange\":{\"Min\":0,\"Max\":100},\"CanEnhance\":true}]}}}}}");
            // If the shipped data already has a cases array it is used as is. Otherwise the plain
            // reply becomes the default of a new object with an empty cases list, so both shapes
            // end up with a cases array.
            JsonObject info = shipped["cases"] is JsonArray ? shipped.AsObject() : new JsonObject { ["cases"] = new JsonArray(), ["default"] = shipped };
            // The new case is inserted at index 0, ahead of the shipped cases.
            info["cases"].AsArray().Insert(0, items);
            using var host = new GameHost(("haven/info", info.ToJsonString()));
            using var game = host.InHaven();
            game.Do("tap root_ui/CAUISim*/btn_item", "(CAPlay/PopItemList");
            // Tapping the item opens a context menu, and its blue button leads to the quality
            // upgrade.
            game.Do("tap CAPlay/PopItemList*/list_dp/obj*/btn", "\"Improve quality\"  (CAPlay/CAContext");
            // The expected text keeps the label's colour markup exactly as the screen shows it.
            string pop = game.Do("tap CAPlay/CAContext*/btn_small_blue_124x41*", "\"Raise the quality of Leather Vest [737373](Crude)[-]?\"");
            // The upgrade needs 5 spheres, shown in lb_sphere_need.
            Assert.Matches("\"5\"  \\(CAPlay/PopEquipUpgrade\\d+/lb_sphere_need\\)", pop);
            Assert.Contains("\"Iron Ore\"", pop);
            game.Do("tap CAPlay/PopEquipUpgrade*/btn_use_sphere", "\"Raise the quality for 5 spheres?\"");
            // Confirming the sphere cost leads to the result popup.
            string result = game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"Quality improved\"");
            Assert.Contains("\"The quality went up!\"", result);
            // before on the left (+6 defence), after on the right (+9)
            Assert.Matches("\\+6\\[-\\][^\"]*\"  \\(CAPlay/PopEquipUpgradeResult\\d+/go_prev/", result);
            Assert.Matches("\\+9\\[-\\][^\"]*\"  \\(CAPlay/PopEquipUpgradeResult\\d+/go_new/", result);
        }

        [Fact]
        public void J27_MailListReceiveAttachmentAndReply()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            int before = host.ServerLog.Count;
            // Path prefix shared by the mail line's buttons; obj* and the button names follow it.
            const string lines = "CAPlay/PopMailbox*/list_view/SelectorMailLine*/";
            // The title counts two mails before anything is received.
            string list = game.Do("tap root_ui/CAUISim*/btn_mail", "\"Mailbox (2)\"");
            Assert.Contains("\"Thanks for the help yesterday! See you at the docks.\"", list);
            Assert.Contains("\"Your monthly stipend has arrived.\"", list);
            // The stipend's attachment of 1,000 shows as an item count on its line.
            Assert.Matches("\"1,000\"  \\(CAPlay/PopMailbox\\d+/list_view/SelectorMailLine\\d+/obj\\d+/lb_count\\)", list);
            // The line's command button receives the attachment.
            string received = game.Do("tap " + lines + "commandButton", "\"Received from the mail:\"");
            // The count drops to one and the stipend line is gone.
            Assert.Contains("\"Mailbox (1)\"", received);
            Assert.DoesNotContain("\"Your monthly stipend has arrived.\"", received);
            // The haven goes from 5,000 to 6,000, which is the 1,000 received.
            Assert.Contains("\"6,000\"  (root_ui/CAUISim", received);
            // The receipt alert is closed before the reply button is tapped.
            game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*");
            game.Do("tap " + lines + "btn_reply", "\"Mail to Marlo\"");
            // A two-letter message is below the eight-letter minimum the next alert states.
            game.Do("type CAPlay/PopMessageInput*/input Hi");
            game.Do("tap CAPlay/PopMessageInput*/btn_ok", "\"The message is too short (8 letters at least).\"");
            // The refusal is closed, and the same input takes the longer text.
            game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*");
            game.Do("type CAPlay/PopMessageInput*/input Happy to help, see you at the docks");
            game.Do("tap CAPlay/PopMessageInput*/btn_ok", "\"Mail sent.\"");
            // The send request must succeed with the reply's user id and the exact message typed.
            Assert.Contains(host.ServerLog.Skip(before), l => l.Contains("/mail/send -> 200") && l.Contains("\"userId\":10002,\"message\":\"Happy to help, see you at the docks\""));
        }

        [Fact]
        public void J28_FriendRaidsListInvitationSearchAndInvite()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            // The friend button opens the raid tab first; its expected text is a raid's title.
            string raids = game.Do("tap root_ui/CAUISim*/btn_friend", "\"Tier.1 - Kraken's Nest\"");
            Assert.Matches("\"Marlo\"  \\(CAPlay/PopFriends\\d+/list_view/FriendLineRaid\\d+/lb_name_finder\\)", raids);
            // The friend button's indicator shows a count of 1.
            Assert.Matches("\"1\"  \\(root_ui/CAUISim\\d+/btn_friend/indicator/lb_count\\)", raids);
            // Tapping a raid line shows its description inside the same popup.
            game.Do("tap CAPlay/PopFriends*/list_view/FriendLineRaid*/btn", "\"A giant kraken has made its lair in the cloud banks.\"  (CAPlay/PopFriends");
            // The friends tab and the received-invitations tab each list their own line types.
            Assert.Matches("\"Ysolde\"  \\(CAPlay/PopFriends\\d+/list_view/FriendLineFriend\\d+/lb_name\\)", game.Do("tap CAPlay/PopFriends*/btn_friends", "\"Ysolde\""));
            Assert.Matches("\"Corvin\"  \\(CAPlay/PopFriends\\d+/list_view/FriendLineInvited\\d+/lb_name\\)", game.Do("tap CAPlay/PopFriends*/btn_friend_invited", "\"Corvin\""));
            // Accepting asks for confirmation before the friend is added.
            game.Do("tap CAPlay/PopFriends*/list_view/FriendLineInvited*/btn_accept", "\"Accept Corvin as a friend?\"");
            game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"Corvin is now your friend.\"");
            // The invite button opens a text input for the search.
            game.Do("tap CAPlay/PopFriends*/btn_invite_do");
            game.Do("type CAPlay/PopTextInput*/input Ysabel");
            // The search result appears as a FriendLineSearch row.
            Assert.Matches("\"Ysabel\"  \\(CAPlay/PopFriends\\d+/list_view/FriendLineSearch\\d+/lb_name\\)", game.Do("tap CAPlay/PopTextInput*/btn_ok", "\"Ysabel\""));
            game.Do("tap CAPlay/PopFriends*/list_view/FriendLineSearch*/btn_invite", "\"Send a friend invitation to Ysabel?\"");
            string invited = game.Do("tap CAPlay/PopBasic*/btn_mid_yellow*", "\"Invitation sent.\"");
            // After the invitation is sent, the list shows FriendLineInvite rows.
            Assert.Matches("\"Pell\"  \\(CAPlay/PopFriends\\d+/list_view/FriendLineInvite\\d+/lb_name\\)", invited);
        }

        [Fact]
        public void J28_InvitingYourselfIsRefusedInWords()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            game.Do("tap root_ui/CAUISim*/btn_friend");
            game.Do("tap CAPlay/PopFriends*/btn_invite_do");
            // The search finds the logged-in account itself, shown by its own name on the search
            // row.
            game.Do("type CAPlay/PopTextInput*/input 10001");
            game.Do("tap CAPlay/PopTextInput*/btn_ok", "\"Tester\"  (CAPlay/PopFriends");
            // The refusal is expected in a toast.
            string refused = game.Do("tap CAPlay/PopFriends*/list_view/FriendLineSearch*/btn_invite", "\"You cannot invite yourself.\"  (CAPlay/CAToast");
            // No confirmation popup appears for this case.
            Assert.DoesNotContain("PopBasic", refused);
        }
    }
}
