using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J17-J19: agents (list, detail, skills, equipment, stat up, injuries, medical queue, rename, graduation),
    // the agent shop (buying with nyang, spheres, fame or an item; the fame shop; the new agent shown) and gladias.
    public class AgentTests
    {
        /// <summary>Logs in, waits for the haven; the screen after the n-th of the given commands is screens[Step + n].</summary>
        static string[] InHaven(params string[] commands) => GameHost.LogIn().Concat(new[] { "wait 300" }).Concat(commands).ToArray();
        /// <summary>
        /// Play's screens run one ahead of the commands, so s[k + 1] follows command k. Step is one
        /// more than the number of commands InHaven puts before the given ones, and every index
        /// below shifts if LogIn changes length.
        /// </summary>
        const int Step = 6;

        const string OpenAgents = "tap root_ui/CAUISim*/btn_agent";
        const string Tess = "tap CAPlay/PopAgent*/pages[2]/list_view_agent/obj*/btn_bg";   // the last line of the list
        /// <summary>
        /// This confirms a PopBasic dialog with its yellow middle button. Every priced or final
        /// action below is followed by it.
        /// </summary>
        const string Yes = "tap CAPlay/PopBasic*/btn_mid_yellow*";

        /// <summary>The shipped reply of a path, as a JSON tree to change.</summary>
        static JsonNode Shipped(string path) => JsonNode.Parse(File.ReadAllText(Path.Combine(GameHost.Root, "stubs", "GameServer", "data", path + ".json")));

        [Fact]
        public void J17_AgentListDetailSkillAndEquipment()
        {
            using var host = new GameHost();
            // Screens follow one per command: the list at Step, the detail at Step + 1, the skill
            // at Step + 2, the slot at Step + 3. The two list taps come at Step + 4 and 5, and the
            // two later slot taps at Step + 6 and 7.
            var s = host.Play(InHaven(OpenAgents, Tess, "tap CAPlay/ViewAgentDetail*/go_ui/ViewAgentSkillSlot*",
                "tap CAPlay/ViewAgentDetail*/go_ui/ViewAgentDetailEquipSlot*", "tap CAPlay/PopSelectorItem*/list_dp/obj*/btn", "tap CAPlay/PopSelectorItem*/list_dp/obj*/btn",
                "tap CAPlay/ViewAgentDetail*/go_ui/ViewAgentDetailEquipSlot*", "tap CAPlay/ViewAgentDetail*/go_ui/ViewAgentDetailEquipSlot*"));
            // the haven's three agents with their power, and the gauges (3 of 4 agents, 3 to treat with 2 beds)
            Assert.Contains("\"Rina, Deck Captain\"", s[Step]);
            Assert.Contains("\"Bram, Quartermaster\"", s[Step]);
            Assert.Contains("\"Tess, Gunner\"", s[Step]);
            // The colour tags are part of the label text. The red one marks more agents to treat
            // (3) than beds (2).
            Assert.Contains("\"[-]3/4[-]\"  (CAPlay/PopAgent", s[Step]);
            Assert.Contains("\"[FF0000]3/2[-]\"  (CAPlay/PopAgent", s[Step]);
            // the detail: name, level, fatigue, power; an active skill explained
            Assert.Contains("\"Gunner\"  (CAPlay/ViewAgentDetail", s[Step + 1]);
            Assert.Contains("\"30\"  (CAPlay/ViewAgentDetail", s[Step + 1]);
            Assert.Contains("\"150\"  (CAPlay/ViewAgentDetail", s[Step + 1]);
            Assert.Contains("Cutlass Sweep", s[Step + 2]);
            Assert.Contains("Cooldown: 6 s", s[Step + 2]);
            // an empty slot lists the equipment; the vest picked twice is worn, then taken off again
            Assert.Contains("\"Choose equipment\"", s[Step + 3]);
            Assert.Contains("Leather Vest", s[Step + 4]);
            Assert.Contains("\"Equipped.\"", s[Step + 5]);
            Assert.Contains("\"16\"  (CAPlay/ViewAgentDetail", s[Step + 5]);
            Assert.Contains("\"Unequipped.\"", s[Step + 7]);
            // The log line carries the request body, so the item, agent and slot ids are checked
            // as the server received them; 2003 is Tess.
            Assert.Contains(host.ServerLog, l => l.Contains("/agent/equip_set -> 200") && l.Contains("\"itemId\":4006,\"agentId\":2003,\"slotNo\":1"));
            Assert.Contains(host.ServerLog, l => l.Contains("/agent/equip_unset -> 200") && l.Contains("\"agentId\":2003,\"slotNo\":1"));
        }

        [Fact]
        public void J17_StatUpInjuryRestAndRename()
        {
            using var host = new GameHost();
            var s = host.Play(InHaven(OpenAgents, Tess,
                "tap CAPlay/ViewAgentDetail*/btn_stat_up", "tap CAPlay/PopAgentStatUP*/go_stats_locator[3]/go_stat_org(Clone)/btn_select", "tap CAPlay/PopAgentStatUP*/btn_close",
                "tap CAPlay/ViewAgentDetail*/go_injury/ImgAgentInjury*", Yes,
                "tap CAPlay/ViewAgentDetail*/btn_fatigue_restore", Yes,
                "tap CAPlay/ViewAgentDetail*/btn_name_change", "type CAPlay/PopTextInput*/input Captain Tess", "tap CAPlay/PopTextInput*/btn_ok", "tap CAPlay/PopBasic*/btn*",
                "tap CAPlay/ViewAgentDetail*/btn_name_change", "type CAPlay/PopTextInput*/input Nova", "tap CAPlay/PopTextInput*/btn_ok"));
            // stat up: only Tech can be raised (2 Timber); it goes 15 -> 16
            Assert.Contains("\"15\"  (CAPlay/PopAgentStatUP", s[Step + 2]);
            Assert.Contains("\"Tech went up by 1.\"", s[Step + 3]);
            Assert.Contains("\"16\"  (CAPlay/PopAgentStatUP", s[Step + 3]);
            // the broken arm is priced, treated for nyang and gone
            Assert.Contains("\"Treat the injury (broken arm) for 300 nyang?\"", s[Step + 5]);
            Assert.Contains("\"Tess's injury (broken arm) was treated.\"", s[Step + 6]);
            Assert.DoesNotContain("ImgAgentInjury", s[Step + 6]);
            // rest for spheres: fatigue back to its maximum
            Assert.Contains("\"Rest this agent fully for 15 spheres?\"", s[Step + 7]);
            Assert.Contains("\"120\"  (CAPlay/ViewAgentDetail", s[Step + 8]);
            // rename: a name the server refuses, then one it takes
            Assert.Contains("\"That name cannot be used. Try another.\"", s[Step + 11]);
            Assert.Contains("\"Nova\"  (CAPlay/ViewAgentDetail", s[Step + 15]);
            Assert.Contains("\"The agent's name was changed.\"", s[Step + 15]);
            Assert.Contains("\"Nova, Gunner\"  (CAPlay/PopAgent", s[Step + 15]);
        }

        [Fact]
        public void J17_MedicalQueueTreatsTheChosenAgentFirst()
        {
            using var host = new GameHost();
            string medical = "tap CAPlay/PopAgent*/pages[1]/list_view_medical/obj*";
            var s = host.Play(InHaven(OpenAgents, "tap CAPlay/PopAgent*/tabs[1]", medical, medical));
            // The medical tab must replace the agent page, so the agent list is gone from its
            // screen.
            Assert.DoesNotContain("pages[2]/list_view_agent", s[Step + 1]);
            // Splitting on n occurrences gives n + 1 pieces, so this counts three "Treat first"
            // buttons, one per agent to treat.
            Assert.Equal(3, s[Step + 1].Split("\"Treat first\"").Length - 1);
            // Tess, picked and confirmed, goes into the hospital: first in the list, no button left
            Assert.Contains(host.ServerLog, l => l.Contains("/agent/first_medical -> 200") && l.Contains("\"agentId\":2003"));
            string after = s[Step + 3];
            // The text order of the labels stands for the order of the list.
            Assert.True(after.IndexOf("\"Tess\"") < after.IndexOf("\"Rina\""));
            Assert.Equal(2, after.Split("\"Treat first\"").Length - 1);
        }

        [Fact]
        public void J17_GraduationNeedsFiveAgents()
        {
            // The same commands run against two data sets. The shipped haven has three agents, so
            // the client refuses without asking the server.
            string[] graduate = InHaven(OpenAgents, Tess, "tap CAPlay/ViewAgentDetail*/btn_graduate", Yes);
            using (var host = new GameHost())
            {
                var s = host.Play(graduate);
                Assert.Contains("\"A haven needs at least 5 agents before one can graduate.\"", s[Step + 2]);
                Assert.DoesNotContain(host.ServerLog, l => l.Contains("/agent/graduate"));
            }
            // a haven of five (Finn and Mara hired): Mara graduates, leaving her gifts
            var user = Shipped("user");
            var haven = Shipped("haven/info");
            foreach (var data in new[] { user, haven })
            {
                // Both the login data and the haven reply hold the agents, and both are changed so
                // they agree. With Finn and Mara appended, the Tess tap (the last line) now picks
                // Mara.
                var agents = data["Result"]["Sv_G_getHavenAll"]["1001"]["AGENT_FULL"].AsArray();
                // DeepClone is needed because a JsonNode can have only one parent; adding the
                // original node again would throw.
                var finn = agents[2].DeepClone();
                finn["Id"] = 2004; finn["Tid"] = "AG0005"; finn["Tier"] = 2; finn["Name"] = "Finn"; finn["Injury"] = "0 0 0 0";
                var mara = agents[2].DeepClone();
                mara["Id"] = 2005; mara["Tid"] = "AG0006"; mara["Tier"] = 2; mara["Name"] = "Mara"; mara["Injury"] = "0 0 0 0";
                agents.Add(finn);
                agents.Add(mara);
            }
            // The graduate reply marks Mara (2005) deleted, which leaves the four agents counted
            // at the end.
            using (var host = new GameHost(("user", user.ToJsonString()), ("haven/info", haven.ToJsonString()),
                ("agent/graduate_info", "{\"ErrCode\":0,\"Result\":{\"HAVENAGENT_GRADUATE_INFO\":{\"AgentId\":2005,\"Reward\":{\"Nyang\":300,\"TidCounts\":{\"MA0001\":2}}}}}"),
                ("agent/graduate", "{\"ErrCode\":0,\"Result\":{\"Sv_G_getHavenAll\":{\"1001\":{\"STORAGE\":{\"Nyang\":5300},\"AGENT_LIST\":[{\"Id\":2005,\"Tid\":\"AG0006\",\"IsDeleted\":true}]}}}}")))
            {
                var s = host.Play(graduate);
                // The warning text goes on after "advised).", so only its start is matched and no
                // closing quote is given.
                Assert.Contains("\"Only 5 agents are in the haven (8 or more are advised).", s[Step + 2]);
                Assert.Contains("\"300\"  (CAPlay/PopBasic", s[Step + 2]);
                Assert.Contains("\"Mara has graduated and left the haven.\"", s[Step + 3]);
                Assert.DoesNotContain("\"Mara, Sky Witch\"", s[Step + 3]);
                Assert.Contains("\"[-]4/4[-]\"  (CAPlay/PopAgent", s[Step + 3]);
            }
        }

        [Fact]
        public void J18_ShopSellsAnAgentForMaterialsAndShowsTheNewAgent()
        {
            using var host = new GameHost();
            var s = host.Play(InHaven("tap root_ui/CAUISim*/btn_agent_shop", "tap CAPlay/PopAgentShop*/go_stage/PopAgentShopLine*",
                "tap CAPlay/ViewAgentShopDetail*/go_button_place/btn_special_fx_191x79*", "tap CAPlay/ViewAgentShopDetail*/go_confirm/btn_confirm_ok",
                "tap CAPlay/PopAgentNew*/btn_view_detail"));
            // two agents for hire (Bram, already in the haven, is not offered); Finn costs nyang, spheres, fame or 5 Iron Ore
            Assert.Equal(2, Regex.Matches(s[Step], @"\[button\] CAPlay/PopAgentShop\d+/go_stage/PopAgentShopLine\d+\n").Count);
            Assert.Contains("\"Deckhand\"  (CAPlay/ViewAgentShopDetail", s[Step + 1]);
            Assert.Contains("\"[FFF771]800[-]\"", s[Step + 1]);
            Assert.Contains("\"[B285FF]20[-]\"", s[Step + 1]);
            Assert.Contains("\"5\"  (CAPlay/ViewAgentShopDetail", s[Step + 2]);
            // bought with the item: the new agent is shown, greets, and leaves the shop
            Assert.Contains(host.ServerLog, l => l.Contains("/product/agent_product -> 200") && l.Contains("\"productId\":7002,\"rewardType\":6"));
            Assert.Contains("\"Finn, Deckhand\"  (CAPlay/PopAgentNew", s[Step + 3]);
            Assert.Contains("\"Finn, deckhand. Put me to work!\"", s[Step + 3]);
            Assert.DoesNotContain("-10%", s[Step + 3]);
            Assert.Contains("\"Deckhand\"  (CAPlay/ViewAgentDetail", s[Step + 4]);
        }

        [Fact]
        public void J18_FameShopAndShopRefresh()
        {
            using var host = new GameHost();
            // The fame shop is at Step + 1, the purchase at Step + 4, and the reopened fame shop
            // at Step + 7. The ticket question is at Step + 8 and its Yes at Step + 9.
            var s = host.Play(InHaven("tap root_ui/CAUISim*/btn_agent_shop", "tap CAPlay/PopAgentShop*/btn_buy_agent_direct",
                "tap CAPlay/PopAgentFameShop*/list_view/PopAgentFameShopLine*/btn_bg", "tap CAPlay/ViewAgentShopDetail*/go_button_place/btn_special_fx_191x79*",
                "tap CAPlay/ViewAgentShopDetail*/go_confirm/btn_confirm_ok", "tap CAPlay/PopAgentNew*/btn_close", "tap CAPlay/PopAgentFameShop*/btn_close",
                "tap CAPlay/PopAgentShop*/btn_buy_agent_direct", "tap CAPlay/PopAgentShop*/btn_buy_fame", Yes));
            // the fame shop: Mara for 8 of the 10 fame points, bought directly
            Assert.Contains("\"Mara\"  (CAPlay/PopAgentFameShop", s[Step + 1]);
            Assert.Contains("\"8\"  (CAPlay/PopAgentFameShop", s[Step + 1]);
            Assert.Contains(host.ServerLog, l => l.Contains("/product/agent_product_direct -> 200") && l.Contains("\"productId\":7101"));
            Assert.Contains("\"Mara, Sky Witch\"  (CAPlay/PopAgentNew", s[Step + 4]);
            // 10 fame points less Mara's 8 leaves 2, still shown after the shop is reopened.
            Assert.Contains("\"2\"  (CAPlay/PopAgentFameShop", s[Step + 4]);
            Assert.Contains("\"2\"  (CAPlay/PopAgentFameShop", s[Step + 7]);
            Assert.DoesNotContain("\"Mara\"  (CAPlay/PopAgentFameShop", s[Step + 7]);      // reopened: Mara, bought, is no longer offered
            // a Market Ticket brings new agents and fame points
            Assert.Contains("\"Use one Market Ticket to bring new agents to the shop? You also gain fame points.\"", s[Step + 8]);
            Assert.Contains("\"40\"  (CAPlay/PopAgentShop", s[Step + 9]);
            Assert.Contains("\"-20%\"", s[Step + 9]);
        }

        [Fact]
        public void J19_GladiasWaitForResearchThenGrow()
        {
            string[] gladias = InHaven(OpenAgents, "tap CAPlay/PopAgent*/tab_gladia", "tap CAPlay/PopSelectorGladia*/list_dp/obj*/btn",
                "tap CAPlay/CAContext*/btn_small_blue_124x41*", "tap CAPlay/PopCreate*/SelectorCreate*/list_view/obj*/btn_bg",
                "tap CAPlay/PopCreate*/SelectorCreate*/list_view/obj*/commandButton");
            using (var host = new GameHost())
            {
                // Only the opening commands are played, because without the research the tab opens
                // no selector to tap. Its screen names Field Medicine instead.
                var s = host.Play(gladias.Take(Step + 1).ToArray());
                Assert.DoesNotContain("PopSelectorGladia", s[Step + 1]);
                Assert.Contains("Field Medicine", s[Step + 1]);
            }
            var user = Shipped("user");
            // A completed RS0002 in the login data opens the gladia tab; nothing else differs from
            // the first run.
            user["Result"]["Sv_G_saveUserResearches"].AsArray().Add(JsonNode.Parse("{\"Tid\":\"RS0002\",\"IsCompleted\":true}"));
            using (var host = new GameHost(("user", user.ToJsonString())))
            {
                var s = host.Play(gladias);
                // the haven's gladias; the free Ember Sprite, full of exp, shown and grown into a Blaze Sprite
                Assert.Contains("\"[-]2/4[-]\"  (CAPlay/PopAgent", s[Step]);
                Assert.Contains("\"[FFFFFF]Ember Sprite[-]\"  (CAPlay/PopSelectorGladia", s[Step + 2]);
                Assert.Contains("\"100/100\"  (CAPlay/CAContext", s[Step + 2]);
                Assert.Contains("\"Grow Ember Sprite\"", s[Step + 3]);
                // This checks that the upgrade request names gladia 5002 and its tid GC0001.
                Assert.Contains(host.ServerLog, l => l.Contains("/agent/gladia_upgrade -> 200") && l.Contains("\"gladiaId\":5002,\"tid\":\"GC0001\""));
                Assert.Contains("\"Blaze Sprite\"  (CAPlay/PopGladiaNew", s[Step + 5]);
                Assert.Contains("\"Blaze Sprite blazes to life!\"", s[Step + 5]);
            }
        }
    }
}
