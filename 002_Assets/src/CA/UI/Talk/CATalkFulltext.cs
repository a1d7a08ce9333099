using Zenbenia.Unity;
using Zenbenia.Unity.UI;
using Zenbenia.Unity.Motion;

namespace CA.UI.Talk
{
	/// <summary>
	/// Notify to player.
	///  show text
	/// </summary>
	public class CATalkFulltext : GMonoBehaviour
	{
		// class define
		public const string PREFAB = "UICommon/Talk/CATalkFulltext";

		// gui controller
		public UILabel lb_text;
	}
}
