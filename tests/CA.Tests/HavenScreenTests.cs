using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J08-J09: the haven screen (SimMain, CAHavenDisplay, CAUISim) and placing or moving a building.
    public class HavenScreenTests
    {
        /// <summary>Logs in and waits for the haven (scene 30_SimCore_), then the given commands.</summary>
        internal static string[] InHaven(params string[] commands) => new[] { "wait 60" }.Concat(GameHost.LogIn()).Concat(new[] { "wait 300" }).Concat(commands).ToArray();

        [Fact]
        public void J08_HavenShowsBuildingsTopBarAndNotifications()
        {
            using var host = new GameHost();
            var screens = host.Play(InHaven("tap root_ui/CAUISim*/go_msg_place/top_msg_0"));
            string haven = screens[screens.Count - 2];
            Assert.DoesNotContain("LoadingScene", haven);
            Assert.Contains("\"Sky Harbor\"  (root_ui/CAUISim", haven);
            // the seven buildings of data/haven/info.json, with a sleep sign on the idle workable ones
            Assert.Equal(7, Regex.Matches(haven, @"\[button\] root_haven/CAHavenDisplay\d+/go_haven/haven_build_11\d\d\n").Count);
            Assert.Contains("/layer_ui/CASignSleep", haven);
            // top bar: money, points, turn timer
            Assert.Contains("\"5,000\"  (root_ui/CAUISim", haven);
            Assert.Contains("\"800\"  (root_ui/CAUISim", haven);
            Assert.Contains("\"Food use per turn: 20\"", haven);
            Assert.Matches(@"""\d+:\d\d:\d\d""  \(root_ui/CAUISim\d+/lb_time_remain_next_turn\)", haven);
            // a notification, tapped, tells what can be built
            Assert.Contains("\"New buildings can be built\"  (root_ui/CAUISim", haven);
            Assert.Contains("These buildings can be built now:", screens[screens.Count - 1]);
        }

        [Fact]
        public void J09_MoveBuildingOnlyToFreeCells()
        {
            using var host = new GameHost();
            const string cell = "tap root_haven/CAHavenDisplay*/go_haven/go_cell_place/cell_", ok = "tap CAPlay/CAUISimBuildPlace*/btn_ok";
            int logged = host.ServerLog.Count;
            var screens = host.Play(InHaven("tap root_haven/CAHavenDisplay*/go_haven/haven_build_1102", "tap CAPlay/CAContext*/btn_small_blue_124x41*",
                cell + "8_8", ok,                                         // onto the town hall: OK does nothing
                cell + "5_9", ok));
            const int S = 6;                                              // the haven's screen: after the start, wait, login and wait
            Assert.Contains("\"Move\"  (CAPlay/CAContext", screens[S+1]);
            Assert.Contains("Tap where the building should go, then OK.", screens[S+2]);
            Assert.Contains("Tap where the building should go, then OK.", screens[S+4]);
            string move = Assert.Single(host.ServerLog.Skip(logged), l => l.StartsWith("POST /building/move"));
            Assert.StartsWith("POST /building/move -> 200", move);
            Assert.Contains("\"buildingId\":1102,\"x\":5,\"y\":9", move);
            Assert.Contains("\"Storage Lv.1 has been moved.\"", screens[S+6]);
            Assert.DoesNotContain("CAUISimBuildPlace", screens[S+6]);
        }
    }
}
