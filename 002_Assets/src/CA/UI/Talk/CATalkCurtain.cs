namespace CA.UI.Talk
{
	/// <summary>
	/// Talk에서 커튼이 내려오는 효과
	/// </summary>
	public class CATalkCurtain : Zenbenia.Unity.GMonoBehaviour
	{
		// class define
		public const string PREFAB = "UICommon/Talk/CATalkCurtain";
	}
}
