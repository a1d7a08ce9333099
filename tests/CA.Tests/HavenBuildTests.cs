/*
 * Drives the game client through scripted taps and checks the screen dumps and the server log for
 * crafting, jobs and the building list. Each test passes its commands to PlayInHaven. PlayInHaven
 * prefixes the login and two waits, plays everything, and returns only the screens after the
 * test's own commands, so s[i] is the screen after the i-th test command. HostWithWorks edits the
 * shipped haven/info reply to inject work entries. CardText reads a building card's description
 * out of a dump. Assertions match dump lines of the form "text"  (path), which ties a label's text
 * to the object showing it.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J10-J12: build and craft menus (PopCreate), work in progress (jobs list, time cut, finish),
    // the building list and its cards (upgrade, manager, repair).
    public class HavenBuildTests
    {
        /// <summary>
        /// Path prefix of the recipe selector inside the create popup; the asterisks stand where
        /// the dumps show numeric suffixes, as in PopCreate\d+.
        /// </summary>
        const string Create = "CAPlay/PopCreate*/SelectorCreate*/";

        /// <summary>Logs in, waits for the haven (the loading screen pauses), then the commands; checks every command was done (one screen each).</summary>
        static string[] PlayInHaven(GameHost host, params string[] commands)
        {
            // The two waits let the haven finish loading before the test's first command is
            // tapped.
            string[] all = GameHost.LogIn().Concat(new[] { "wait 300", "wait 300" }).Concat(commands).ToArray();
            var screens = host.Play(all);
            // Play yields one screen before any command and one after each, so a dropped command
            // makes the count come up short. For example, 3 login commands, 2 waits and 9 test
            // commands give 14 commands and 15 screens.
            Assert.Equal(all.Length + 1, screens.Count);
            // Skips the first screen plus those after the login and waits. With the numbers above,
            // it skips 14 - 9 + 1 = 6 and keeps the 9 screens of the test's commands.
            return screens.Skip(all.Length - commands.Length + 1).ToArray();
        }

        /// <summary>A host whose haven has these works (WORKING_FULL of haven/info) besides the shipped data.</summary>
        static GameHost HostWithWorks(string works, params (string path, string json)[] more)
        {
            // Starts from the shipped reply on disk, so the rest of the haven data stays as
            // shipped.
            var info = JsonNode.Parse(File.ReadAllText(Path.Combine(GameHost.Root, "stubs", "GameServer", "data", "haven", "info.json")));
            // Only haven 1001's WORKING_FULL is replaced; if any key on this path is missing, the
            // chained indexers end on null and this line throws.
            info["Result"]["Sv_G_getHavenAll"]["1001"]["WORKING_FULL"] = JsonNode.Parse(works);
            // The edited haven/info is placed first, ahead of the caller's extra path and reply
            // pairs.
            return new GameHost(more.Prepend(("haven/info", info.ToJsonString())).ToArray());
        }

        /// <summary>The text of the building card (CAContext) showing that name.</summary>
        static string CardText(string screen, string name)
        {
            // Finds the name label of the card and captures its CAContext object name;
            // Regex.Escape lets names with dots or brackets match literally.
            var card = Regex.Match(screen, "\"" + Regex.Escape(name) + "\"  \\(CAPlay/(CAContext\\d+)/lb_name\\)");
            Assert.True(card.Success, "no card of " + name);
            // Reads lb_desc from the same card object. A missing description yields an empty
            // string, and text is cut at its first quote.
            return Regex.Match(screen, "\"([^\"]*)\"  \\(CAPlay/" + card.Groups[1].Value + "/lb_desc\\)").Groups[1].Value;
        }

        // The Storage upgrade (builder's yard 1106) half done; a Training Manual (workshop 1103) done.
        const string Works = "[{\"Id\":8003,\"WorkerType\":\"WORKSHOP\",\"WorkType\":\"CREATE\",\"WorkerId\":1103,\"TargetTid\":\"WS0001\",\"TargetCount\":1,\"TotalMinute\":10,\"RemainMilliSecond\":0},"
            + "{\"Id\":8002,\"WorkerType\":\"BUILDER\",\"WorkType\":\"UPGRADE\",\"WorkerId\":1106,\"TargetTid\":\"CB0002\",\"TargetId\":1102,\"TargetCount\":1,\"TotalMinute\":30,\"RemainMilliSecond\":1500000}]";

        /// <summary>
        /// Market Ticket costs more nyang than the haven has, so starting it shows a refusal. The
        /// check_exec filter then hides it, and the Training Manual is started in the only
        /// workshop.
        /// </summary>
        [Fact]
        public void J10_WorkshopRecipesCostCheckAndStartWork()
        {
            using var host = new GameHost();
            var s = PlayInHaven(host,
                "tap root_ui/CAUISim*/btn_build",
                "tap CAPlay/PopBuildList*/gauge_workshop",
                "tap CAPlay/PopBuildList*/list_dp/SelectorBuildLine*/btn_new_work",
                "tap " + Create + "list_view/obj*/btn_bg",          // Market Ticket: 8,000 nyang, the haven has 5,000
                "tap " + Create + "list_view/obj*/commandButton",
                "tap CAPlay/PopBasic*/btn*",
                "tap " + Create + "btn_check_exec",                  // only what can be made now
                "tap " + Create + "list_view/obj*/btn_bg",          // Training Manual
                "tap " + Create + "list_view/obj*/commandButton");
            // s[2] is the dump after btn_new_work, the third command, when the recipe list first
            // shows.
            Assert.Contains("\"Craft items\"  (CAPlay/PopCreate", s[2]);
            foreach (string recipe in new[] { "Ration Crate", "Training Manual", "Market Ticket" }) Assert.Contains("\"" + recipe + "\"  (CAPlay/PopCreate", s[2]);
            Assert.Matches(@"""Market Ticket""  \(CAPlay/PopCreate\d+/ViewCreateDetail\d+/lb_name\)", s[3]);
            Assert.Contains("\"8,000\"", s[3]);
            Assert.Contains("This cannot be made yet: check its requirements and costs.", s[4]);
            // After the filter, the Market Ticket no longer appears under the selector list.
            Assert.DoesNotMatch(@"""Market Ticket""  \(CAPlay/PopCreate\d+/SelectorCreate", s[6]);
            Assert.Contains("\"30\"  (CAPlay/PopCreate", s[7]);
            Assert.DoesNotContain("PopCreate", s[8]);           // started: the only workshop is busy now
            Assert.Matches(@"""\[-\]1/1\[-\]""  \(CAPlay/PopBuildList\d+/gauge_workshop/lb_count\)", s[8]);
            // WS0001 is the tid Works gives the Training Manual; no request went out with WS0003.
            Assert.DoesNotContain(host.ServerLog, l => l.Contains("/work/workshop_new") && l.Contains("\"tid\":\"WS0003\""));
            Assert.Contains(host.ServerLog, l => l.Contains("/work/workshop_new") && l.Contains("\"tid\":\"WS0001\""));
        }

        /// <summary>
        /// Works leaves the upgrade 1,500,000 ms, 25 of its 30 minutes, while the Training Manual
        /// has 0 ms left. That is why the list shows both a running job and a Complete one.
        /// </summary>
        [Fact]
        public void J11_JobsListTimeCutWithSpheresAndFinish()
        {
            using var host = HostWithWorks(Works);
            var s = PlayInHaven(host,
                "tap root_ui/CAUISim*/btn_jobs",
                "tap CAPlay/PopSelectorJob*/list_dp/obj*/CAWorkDisplayer*",  // the upgrade, still running
                "tap CAPlay/PopTimeCut*/btn_use_sphere",
                "tap CAPlay/PopBasic*/btn_mid_yellow*",
                "tap CAPlay/PopBasic*/btn_mid_yellow*",
                "tap CAPlay/PopSelectorJob*/list_dp/obj*/CAWorkDisplayer*"); // the finished Training Manual
            Assert.Contains("\"Jobs\"", s[0]);
            Assert.Contains("\"Complete\"  (CAPlay/PopSelectorJob", s[0]);
            Assert.Contains("\"Upgrade building\"  (CAPlay/PopSelectorJob", s[0]);
            Assert.Contains("\"Finish now: Upgrade to Storage\"", s[1]);
            Assert.Contains("\"12\"  (CAPlay/PopTimeCut", s[1]);
            Assert.Contains("\"/50\"  (CAPlay/PopTimeCut", s[1]);
            Assert.Contains("Spend 12 spheres to finish at once?", s[2]);
            Assert.Contains("\"Work finished\"", s[3]);
            // The top bar drops from the 50 spheres held to 50 - 12 = 38.
            Assert.Contains("\"38\"  (root_ui/CAUISim", s[3]);
            Assert.DoesNotContain("\"Upgrade building\"", s[4]);
            Assert.Contains("\"Training Manual is ready\"", s[5]);
            Assert.DoesNotContain("\"Complete\"  (CAPlay/PopSelectorJob", s[5]);
            // The trailing space after timecut keeps /work/timecut_price requests from matching.
            Assert.Contains(host.ServerLog, l => l.Contains("/work/timecut ") && l.Contains("\"workId\":8002"));
            Assert.Contains(host.ServerLog, l => l.Contains("/work/complete") && l.Contains("\"workId\":8003"));
        }

        /// <summary>
        /// s indices follow the commands. s[2] is after btn_upgrade, s[6] after btn_manager, s[8]
        /// after the agent is confirmed, s[9] after the hospital line is tapped, s[10] after repair
        /// all, and s[13] after the Bank's line on the first tab.
        /// </summary>
        [Fact]
        public void J12_BuildingListUpgradeManagerCardAndRepair()
        {
            using var host = new GameHost();
            var s = PlayInHaven(host,
                "tap root_ui/CAUISim*/btn_build",
                "tap CAPlay/PopBuildList*/gauge_manager",                 // managed buildings: the Storage last
                "tap CAPlay/PopBuildList*/list_dp/SelectorBuildLine*/btn_upgrade",
                "tap " + Create + "list_view/obj*/btn_bg",
                "tap " + Create + "list_view/obj*/commandButton",
                "tap CAPlay/PopBuildList*/gauge_medical",                 // the hospital
                "tap CAPlay/PopBuildList*/list_dp/SelectorBuildLine*/btn_manager",
                "tap CAPlay/SelectorAgent*/scroll_view/obj*/btn_bg",
                "tap CAPlay/SelectorAgent*/scroll_view/obj*/commandButton",
                "tap CAPlay/PopBuildList*/list_dp/SelectorBuildLine*/bg",
                "tap CAPlay/PopBuildList*/btn_small_blue_124x41*",          // repair all
                "tap CAPlay/PopBasic*/btn_mid_yellow*",
                "tap CAPlay/PopBuildList*/tabs[0]",                        // all buildings: the Bank last
                "tap CAPlay/PopBuildList*/list_dp/SelectorBuildLine*/bg");
            Assert.Contains("\"Town Hall Lv.1\"  (CAPlay/PopBuildList", s[0]);
            Assert.Contains("\"Bank Lv.1\"  (CAPlay/PopBuildList", s[0]);
            Assert.Contains("\"Upgrade building\"  (CAPlay/PopCreate", s[2]);
            Assert.Contains("\"Storage Lv.1\"  (CAPlay/PopCreate", s[2]);
            Assert.Contains("\"Storage\"  (CAPlay/PopCreate", s[3]);
            Assert.DoesNotContain("PopCreate", s[4]);
            Assert.Matches(@"""\[-\]1/1\[-\]""  \(CAPlay/PopBuildList\d+/gauge_construct/lb_count\)", s[4]);
            Assert.Contains("\"Choose a manager for Hospital Lv.1\"", s[6]);
            // The manager gauge rises to 2 of 4 once the agent is set.
            Assert.Matches(@"""\[-\]2/4\[-\]""  \(CAPlay/PopBuildList\d+/gauge_manager/lb_count\)", s[8]);
            Assert.StartsWith("Manager : [55CCFF]Rina[-]\nDurability : 300 / 300\n", CardText(s[9], "Hospital Lv.1"));
            Assert.Contains("\"Repair every damaged building?\"", s[10]);
            Assert.Contains("\" x 40\"", s[10]);
            // After the repair, the Bank card shows full durability.
            Assert.Contains("Durability : 300 / 300\n", CardText(s[13], "Bank Lv.1"));
            // Each request is identified by the ids it carries, not by the building names shown on
            // screen.
            Assert.Contains(host.ServerLog, l => l.Contains("/work/build_upgrade") && l.Contains("\"buildingId\":1102") && l.Contains("\"tid\":\"CB0002\""));
            Assert.Contains(host.ServerLog, l => l.Contains("/building/manager_set") && l.Contains("\"buildingId\":1104") && l.Contains("\"agentId\":2001"));
            Assert.Contains(host.ServerLog, l => l.Contains("/building/repair") && l.Contains("\"buildingId\":1105"));
        }

        /// <summary>
        /// The stubbed price asks for 80 spheres with a TimePoint of -1, so the time point button
        /// changes nothing. Spending spheres stops at a shortfall prompt, and no time cut request
        /// is sent.
        /// </summary>
        [Fact]
        public void J11_TimeCutAskedForMoreSpheresThanHeldOrUnusableTimePointsSendsNothing()
        {
            using var host = HostWithWorks(Works, ("work/timecut_price",
                "{\"ErrCode\":0,\"Message\":\"\",\"Result\":{\"SPHERE_PRICE_LIST\":[{\"SpherePriceType\":\"BUILDING\",\"Id\":8002,\"Sphere\":80,\"TimePoint\":-1}]}}"));
            var s = PlayInHaven(host,
                "tap root_ui/CAUISim*/btn_jobs",
                "tap CAPlay/PopSelectorJob*/list_dp/obj*/CAWorkDisplayer*",
                "tap CAPlay/PopTimeCut*/btn_use_timePoint",                 // a negative cost: time points cannot be used
                "tap CAPlay/PopTimeCut*/btn_use_sphere");
            Assert.Contains("\"80\"  (CAPlay/PopTimeCut", s[1]);
            // s[2], after the time point tap, still shows the popup with the 80 price.
            Assert.Contains("\"80\"  (CAPlay/PopTimeCut", s[2]);
            Assert.Contains("\"Not enough spheres\"", s[3]);
            Assert.Contains("You need 80 spheres and have 50. Buy more?", s[3]);
            // The space again separates the time cut request from the price request, which this
            // flow does send.
            Assert.DoesNotContain(host.ServerLog, l => l.Contains("/work/timecut "));
        }
    }
}
