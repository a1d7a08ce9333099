/*
 * Maps scene names to codes and sends every scene change through the clear scene, which receives
 * the real target through SceneClear.scene_next. RestartApp resets the login phase, account, user,
 * act data and buff classes before it returns to the login scene.
 */
using CA.Act;
using CA.GActData;
using CA.Service;
using UnityEngine.SceneManagement;

namespace CA
{
    /// <summary>
    /// 씬 이름
    /// </summary>
    public class CAScene
    {
        public const string NAME_LOGIN = "00_LogIn";
        public const string NAME_LOBBY = "10_Lobby";
        public const string NAME_ACT = "20_ActCore_";
        public const string NAME_SIM = "30_SimCore_";
        public const string NAME_CLEAR = "90_Clear";
        public enum SceneCode
        {
            LOGIN,
            LOBBY,
            ACT,
            SIM,
            GUITAR
        }
        public static void LoadScene(string scene_name)
        {
            // Stores the real destination for the intermediate clear scene; the scene loaded here
            // is the clear scene, not scene_name.
            SceneClear.scene_next = scene_name;
            SceneManager.LoadScene(NAME_CLEAR);
        }

        public static SceneCode GetCurrentScene()
        {
            string scene_name = SceneManager.GetActiveScene().name;

            return GetSceneCode(scene_name);
        }

        public static SceneCode GetSceneCode(string scene_name)
        {
            // Matches exact names only, so a name such as "20_ActCore_1" does not match NAME_ACT.
            // Every unmatched name, like the motion-test scene, returns GUITAR.
            switch(scene_name)
            {
                case NAME_LOGIN:
                    return SceneCode.LOGIN;
                case NAME_LOBBY:
                    return SceneCode.LOBBY;
                case NAME_ACT:
                    return SceneCode.ACT;
                case NAME_SIM:
                    return SceneCode.SIM;
                case "25_ActCore_MotionTest":
                    return SceneCode.GUITAR;
                default:
                    return SceneCode.GUITAR;
            }
        }

        public static void RestartApp()
        {
            LogIn.ResetPhase();

            CAAccount.Reset();
            CAPlay.ResetUser();
            ActDataFile.Reset();
            GADBuff.DisposeClass();
            GADPassive.DisposeClass();
            LoadScene(NAME_LOGIN);
        }
    }
}
