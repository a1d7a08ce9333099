// Stand-in for Unity's engine API: UnityEngine.UI.Text (uGUI's text; the game names it only
// in a using alias).
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
    }
}
