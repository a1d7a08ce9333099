/*
 * A badge showing a count of new items, loaded from a prefab chosen by color. New picks the prefab
 * path and loads it under the parent. SetCount hides the badge at zero or below but still writes
 * the text.
 */
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI
{
	/// <summary>
	/// 新しい〇件！を表示する
	/// </summary>
	public class CAIndicatorNewCount : MonoBehaviour
	{
		// プレハブのファイル名
		public const string PREFAB = "UICommon/Common/CAIndicatorNewCount";

		public enum Color
		{
			orange,
			green,
			// 増えたらここに追加
		}

		public const string PREFAB_GREEN = "UICommon/Common/CAIndicatorNewCountGreen";

		public UILabel lb_count;
		// 新しい。表示を生成する
		public static CAIndicatorNewCount New(UnityEngine.Transform parent, string name_of_object = null, Color c = Color.orange)
		{
			// The starting value is PREFAB, so any enum value without a case falls back to the
			// orange prefab.
			string path = PREFAB;
			switch (c)
			{
				case Color.orange:
					path = PREFAB;
					break;

				case Color.green:
					path = PREFAB_GREEN;
					break;
			}
			return GMonoBehaviour.LoadResource<CAIndicatorNewCount>(path, parent, name_of_object);
		}
		// 表示する数をセット
		public void SetCount(int i)
		{
			// 0の場合は表示しない
			GUnity.SetActive(this, i > 0);
			// セットしちゃう
			GNGUI.SetText(lb_count, i);
		}
	}
}
