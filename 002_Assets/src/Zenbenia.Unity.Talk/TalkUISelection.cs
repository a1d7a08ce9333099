namespace Zenbenia.Unity.Talk
{
	/// <summary>
	/// Talk の選択肢 UI の土台。
	/// 選ばれたら EVENT_SELECT を 選択肢の index (int) 付きで dispatch する。
	/// TalkPlayer はその index の台詞へ飛ぶ。
	/// </summary>
	public abstract class TalkUISelection : GMonoBehaviour
	{
		/// <summary> 選択された. value = 飛び先の index (int) </summary>
		public const string EVENT_SELECT = "OnSelect";

		/// <summary> 選択肢を並べる </summary>
		public abstract void SetSelection(string sTitle, int count, string[] select_texts, int[] indexs);
	}
}
