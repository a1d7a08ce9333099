using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J08-J09: the haven screen (SimMain, CAHavenDisplay, CAUISim) and placing or moving a building.
    public class HavenScreenTests
    {
        [Fact]
        public void J08_HavenShowsBuildingsTopBarAndNotifications()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            // Waits for this notice, so what follows checks the haven and not the loading scene.
            string haven = game.Until("\"New buildings can be built\"  (root_ui/CAUISim");
            Assert.DoesNotContain("LoadingScene", haven);
            Assert.Contains("\"Sky Harbor\"  (root_ui/CAUISim", haven);
            // the seven buildings of data/haven/info.json, with a sleep sign on the idle workable ones
            Assert.Equal(7, Regex.Matches(haven, @"\[button\] root_haven/CAHavenDisplay\d+/go_haven/haven_build_11\d\d\n").Count);
            Assert.Contains("/layer_ui/CASignSleep", haven);
            // top bar: money, points, turn timer
            Assert.Contains("\"5,000\"  (root_ui/CAUISim", haven);
            Assert.Contains("\"800\"  (root_ui/CAUISim", haven);
            Assert.Contains("\"Food use per turn: 20\"", haven);
            // The stub puts the next turn an hour after start, so while the test runs the timer
            // reads between 50:00 and 59:59.
            Assert.Matches(@"""5\d:\d\d""  \(root_ui/CAUISim\d+/lb_time_remain_next_turn\)", haven);
            // a notification, tapped, tells what can be built
            game.Do("tap root_ui/CAUISim*/go_msg_place/top_msg_0", "These buildings can be built now:");
        }

        [Fact]
        public void J09_MoveBuildingOnlyToFreeCells()
        {
            using var host = new GameHost();
            using var game = host.InHaven();
            const string cell = "tap root_haven/CAHavenDisplay*/go_haven/go_cell_place/cell_", ok = "tap CAPlay/CAUISimBuildPlace*/btn_ok";
            // Earlier log lines come from the login; only the later ones are checked.
            int logged = host.ServerLog.Count;
            game.Do("tap root_haven/CAHavenDisplay*/go_haven/haven_build_1102", "\"Move\"  (CAPlay/CAContext");
            game.Do("tap CAPlay/CAContext*/btn_small_blue_124x41*", "Tap where the building should go, then OK.");
            game.Do(cell + "8_8");
            Assert.Contains("Tap where the building should go, then OK.", game.Do(ok));          // onto the town hall: OK does nothing
            game.Do(cell + "5_9");
            string moved = game.Do(ok, "\"Storage Lv.1 has been moved.\"");
            Assert.DoesNotContain("CAUISimBuildPlace", moved);
            // Exactly one move request: the OK refused on the town hall sent none.
            string move = Assert.Single(host.ServerLog.Skip(logged), l => l.StartsWith("POST /building/move"));
            Assert.StartsWith("POST /building/move -> 200", move);
            // Cell 5_9 becomes x 5, y 9.
            Assert.Contains("\"buildingId\":1102,\"x\":5,\"y\":9", move);
        }
    }
}
