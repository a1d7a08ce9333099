namespace Zenbenia.Unity.Talk
{
	/// <summary>
	/// 表示し終わった台詞の記録 (ログ画面用)
	/// </summary>
	public class TalkLog
	{
		/// <summary> 話者名 </summary>
		public string Name;
		/// <summary> 台詞 </summary>
		public string Text;

		public TalkLog(string s_name, string s_text)
		{
			Name = s_name;
			Text = s_text;
		}
	}
}
