/*
 * Runs the program from launch through login, data download and lobby against a GameHost's local
 * server. Server replies can be replaced per endpoint with (path, json) pairs, the client can be
 * given a server address, or a callback can add served files before start. host.Play runs a list
 * of commands and returns one screen per step: screens[0] is the screen before any command, and
 * screens[i] the screen after the i-th. Tests check those screens and the order of request lines
 * in host.ServerLog.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CA.Tests
{
    // J01-J07: the program's start, login and lobby, run as a user runs it.
    public class StartTests
    {
        /// <summary>
        /// Joins several command arrays into one, such as the login steps followed by a wait.
        /// </summary>
        static string[] With(params string[][] parts) => parts.SelectMany(p => p).ToArray();

        // The server's version is newer than this client's (1412).
        static readonly (string, string) NewerClient = ("app/appVersion", "{\"ErrCode\":0,\"Result\":{\"APP_VERSION\":{\"Version\":{\"Server\":\"1\",\"ClientData\":1,\"Client\":1413,\"Cdn\":\"{SERVER}cdn/\"}}}}");

        [Fact]
        public void J01_VersionCheckShowsNoticeAndLoginScreen()
        {
            using var host = new GameHost();
            // With no commands, Play returns only the opening screen.
            string first = host.Play()[0];
            Assert.Contains("Spring event: double rewards", first);
            // The trailing newline pins the exact button path, so a longer path starting the same
            // way cannot match.
            Assert.Contains("[button] LogIn/btn_login\n", first);
            Assert.DoesNotContain("Checking the version", first);
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /app/appVersion -> 200"));
        }

        [Fact]
        public void J01_NewerClientOpensUpdatePrompt()
        {
            using var host = new GameHost(NewerClient);
            string first = host.Play()[0];
            Assert.Contains("A new version of the game is out.", first);
            Assert.DoesNotContain("Spring event", first);
        }

        [Fact]
        public void J01_NewerClientWhoseInstallInfoFailsAlertsAndRetries()
        {
            // The newer version sends the client to appInfo, and this reply fails with ErrCode 1.
            using var host = new GameHost(NewerClient,
                ("app/appInfo", "{\"ErrCode\":1,\"Message\":\"\",\"Result\":{}}"));
            var screens = host.Play("tap CAPlay/PopBasic*/btn*");
            Assert.Contains("Could not reach the server.", screens[0]);
            // Two appInfo requests: the first, and the one made again after the alert's button is
            // tapped.
            Assert.Equal(2, host.ServerLog.Count(l => l.StartsWith("POST /app/appInfo")));
        }

        [Fact]
        public void J01_NetworkErrorAlertsAndRetries()
        {
            // The address is one the test expects no server to answer at, so the version check
            // fails.
            using var host = new GameHost("http://127.0.0.1:9/");
            var screens = host.Play("tap CAPlay/PopBasic*/btn*");
            Assert.Contains("Could not reach the server.", screens[0]);
            // OK asks again: a new alert stands after the first is gone
            string Alert(string screen) => System.Text.RegularExpressions.Regex.Match(screen, "CAPlay/PopBasic[0-9]+/").Value;
            // Empty would mean no alert was on the second screen.
            Assert.NotEqual("", Alert(screens[1]));
            Assert.NotEqual(Alert(screens[0]), Alert(screens[1]));
        }

        [Fact]
        public void J02_EmailLoginRefusesThenRemembersAccount()
        {
            using var host = new GameHost();
            var screens = host.Play(
                "tap LogIn/btn_login",                                    // terms not agreed
                "tap CAPlay/PopBasic*/btn*", "tap LogIn/button_check",
                "tap LogIn/btn_login",                                    // empty id
                "tap CAPlay/PopBasic*/btn*",
                "type LogIn/input_ID tester@ca.example", "type LogIn/input_PASS wrong", "tap LogIn/btn_login",
                "type LogIn/input_PASS secret123", "tap LogIn/btn_login", "wait 300");
            Assert.Contains("Please agree to the terms of service first.", screens[1]);
            Assert.Contains("Enter your ID.", screens[4]);
            Assert.Contains("The ID or password is wrong.", screens[8]);
            // The failed attempt and the successful one both reach the server; only the one with
            // the right password is checked here.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /auth/login/1 -> 200") && l.Contains("\"pw\":\"secret123\""));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /file/template -> 200"));

            // remembered encrypted: the prefs file holds neither the id nor the password in the clear
            string prefs = string.Join("\n", System.IO.Directory.GetFiles(host.DataPath, "*", System.IO.SearchOption.AllDirectories)
                .Where(f => f.Contains("prefs", System.StringComparison.OrdinalIgnoreCase)).Select(System.IO.File.ReadAllText));
            // This shows that a prefs file was found and read, so the absence checks below are not
            // passing on an empty string.
            Assert.Contains("strings", prefs);
            Assert.DoesNotContain("tester@ca.example", prefs);
            Assert.DoesNotContain("secret123", prefs);
            // and the next start fills them in again
            Assert.Contains("[input] LogIn/input_ID = \"tester@ca.example\"", host.Play()[0]);
        }

        [Fact]
        public void J02_NoTermsToAgreeToLetsTheLoginThrough()
        {
            // The terms link is cut out of the shipped version reply, leaving no terms to agree
            // to.
            using var host = new GameHost(("app/appVersion", GameHost.Data("app/appVersion").Replace("\"Tos\":\"{SERVER}cdn/terms.html\",", "")));
            var screens = host.Play("type LogIn/input_ID tester@ca.example", "type LogIn/input_PASS secret123", "tap LogIn/btn_login", "wait 300");
            // Without terms, the agreement check box is not shown at all.
            Assert.DoesNotContain("[button] LogIn/button_check", screens[0]);
            Assert.DoesNotContain("Please agree to the terms of service first.", screens[3]);
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /auth/login/1 -> 200"));
        }

        [Fact]
        public void J03_NewAccountIsCreatedAndLoggedIn()
        {
            using var host = new GameHost();
            var screens = host.Play("tap LogIn/button_check", "tap LogIn/btn_new_account",
                "type CAPlay/PopNewAccount*/input_email new@ca.example", "type CAPlay/PopNewAccount*/input_pass pass1",
                "type CAPlay/PopNewAccount*/input_pass_confirm pass1", "tap CAPlay/PopNewAccount*/button_ok",
                "tap CAPlay/PopBasic*/btn*", "wait 300");
            // The second tap opens the new-account popup, whose inputs appear on the screen.
            Assert.Contains("[input] CAPlay/PopNewAccount", screens[2]);
            Assert.Contains("Your account has been created.", screens[6]);
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /auth/register/1 -> 200") && l.Contains("new@ca.example"));
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /file/template -> 200"));
        }

        [Fact]
        public void J04_PlatformSignInIsRefusedAndLoginStaysUsable()
        {
            using var host = new GameHost();
            // Launch keeps one running game, so each Do returns the screen after that step.
            using var game = host.Launch();
            game.Do("tap LogIn/button_check");
            string screen = game.Do("tap LogIn/btn_login_platform");
            Assert.Contains("Sign-in failed.", screen);
            Assert.Contains("[button] LogIn/btn_login\n", screen);
            // The refused platform sign-in sends no request for login type 2.
            Assert.DoesNotContain(host.ServerLog, l => l.StartsWith("POST /auth/login/2"));
        }

        [Fact]
        public void J05_J06_J07_GameDataDownloadsAndLobbyLeadsToHaven()
        {
            using var host = new GameHost();
            var screens = host.Play(With(GameHost.LogIn(), new[] { "wait 600" }));
            // the haven's screen stands at the end (scene 30_SimCore_)
            Assert.Contains("root_ui/CAUISim", screens.Last());
            // game data, then the CDN file list and its files
            string[] order = { "POST /file/template", "GET /cdn/files.txt", "GET /cdn/ca/", "POST /user", "POST /haven/info" };
            // at holds the index of the last step found. Each FindIndex starts just past it and
            // returns -1 when nothing matches, so next > at fails both for a missing step and for
            // one seen only earlier. Example: template at 3 and files.txt at 5 leaves at as 5 for
            // the next search. "GET /cdn/ca/" matches any file fetched under that folder.
            int at = -1;
            foreach (string step in order)
            {
                int next = host.ServerLog.FindIndex(at + 1, l => l.StartsWith(step));
                Assert.True(next > at, step + " after the previous step");
                at = next;
            }
            // The downloaded dialog file may sit at the expected path or anywhere under the data
            // path.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(host.DataPath, "ca", "Texts", "AgentDialog", "AG0001.json"))
                || System.IO.Directory.GetFiles(host.DataPath, "AG0001.json", System.IO.SearchOption.AllDirectories).Length > 0);
            // J37: the push token goes to the server with the user data
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /user -> 200") && l.Contains("stub-fcm-token"));
        }

        [Fact]
        public void J05_ZippedFilesAreDownloadedAndUnpacked()
        {
            using var host = new GameHost(root =>
            {
                // The callback receives the served root, so the zip goes where the CDN folder
                // serves its files.
                string zip = Path.Combine(root, "cdn", "ca", "Pack", "talks.zip");
                Directory.CreateDirectory(Path.GetDirectoryName(zip));
                using (var pack = new Ionic.Zip.ZipFile())
                {
                    pack.AddEntry("Talk/a.xml", "<talk>one</talk>");
                    pack.AddEntry("Talk/b.xml", "<talk>two</talk>");
                    // Each files.txt entry is path*size. The zip's size is read only after it is
                    // saved, and 16 is the length of each XML text added above (6 + 3 + 7
                    // characters).
                    pack.Save(zip);
                }
                // a group: the zip, then the files it holds; fetched while one of them is missing
                File.AppendAllText(Path.Combine(root, "cdn", "files.txt"),
                    "<Pack/talks.zip*" + new FileInfo(zip).Length + "\nPack/Talk/a.xml*16\nPack/Talk/b.xml*16\n>\n");
            });
            host.Play(With(GameHost.LogIn(), new[] { "wait 600" }));
            // b.xml's content comes from the unpacked zip entry.
            Assert.Equal("<talk>two</talk>", File.ReadAllText(Path.Combine(host.DataPath, "Pack", "Talk", "b.xml")));
            // The zip is fetched exactly once.
            Assert.Single(host.ServerLog, l => l.StartsWith("GET /cdn/ca/Pack/talks.zip -> 200"));
            // The login still reaches the haven after the unpacking.
            Assert.Contains(host.ServerLog, l => l.StartsWith("POST /haven/info"));
        }

        [Fact]
        public void J07_LobbyAsksForRestartWhenTheServerSaysSo()
        {
            // The user reply asks for a restart, so the lobby stops before loading the haven.
            using var host = new GameHost(("user", "{\"ErrCode\":0,\"Result\":{\"NEED_APP_RESTART\":1}}"));
            var screens = host.Play(With(GameHost.LogIn(), new[] { "wait 600" }));
            Assert.Contains("Please restart the app.", screens.Last());
            Assert.DoesNotContain(host.ServerLog, l => l.StartsWith("POST /haven/info"));
        }
    }
}

namespace CA.Tests
{
    // J05: the loading screen's percent, as LogIn and the scenes after it set it.
    public class LoadingSceneTests
    {
        [Fact]
        public void PercentCountsUpOverFramesAndHidesAtTheEnd()
        {
            UnityEngine.UnityHost.Reset();
            // The label starts at "00", always shown with two digits.
            CA.UI.LoadingScene loading = CA.UI.LoadingScene.New(null);
            Assert.Equal("00", loading.lb_count.text);
            loading.SetPer(50);
            UnityEngine.UnityHost.Run(10);
            // The count climbs toward the set value over frames instead of jumping: 20 after ten
            // frames, 50 after thirty.
            Assert.Equal("20", loading.lb_count.text);
            UnityEngine.UnityHost.Run(20);
            Assert.Equal("50", loading.lb_count.text);

            loading.Hide(false);                       // counts on to 100, then goes
            UnityEngine.UnityHost.Run(40);
            // Forty frames after Hide the label is blank.
            Assert.Equal(string.Empty, loading.lb_count.text);
            UnityEngine.UnityHost.Run(40);
            // After forty more frames the object is destroyed, which Unity's overloaded == null
            // reports as null.
            Assert.True(loading == null);
            UnityEngine.UnityHost.Reset();
        }
    }
}
