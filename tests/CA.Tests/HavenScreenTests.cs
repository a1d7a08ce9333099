using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CA.Tests
{
    // J08-J09: the haven screen (SimMain, CAHavenDisplay, CAUISim) and placing or moving a building.
    public class HavenScreenTests
    {
        /// <summary>Logs in and waits for the haven (scene 30_SimCore_), then the given commands.</summary>
        internal static string[] InHaven(params string[] commands) => GameHost.LogIn().Concat(new[] { "wait 300" }).Concat(commands).ToArray();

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
    }
}
