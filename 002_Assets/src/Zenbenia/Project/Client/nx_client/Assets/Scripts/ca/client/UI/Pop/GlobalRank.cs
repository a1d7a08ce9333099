/*
 * Load only shows an alert saying that this feature is not yet supported.
 */
namespace CA.UI.GameMenu {
    public class GlobalRank : Zenbenia.Unity.GMonoBehaviour {
        public Zenbenia.Unity.GScrollView list_view;

        public void Load() {
            PopBasic.Alert(string.Empty, "죄송합니다. 아직 지원하지 않는 기능입니다.");
        }
    }

}
