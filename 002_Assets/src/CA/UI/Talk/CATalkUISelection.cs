using UnityEngine;
using CA.UI;
using Zenbenia.Unity;
using Zenbenia.Unity.Talk;
using Zenbenia.Unity.UI;
using Zenbenia.Unity.Motion;
using CA.App;

namespace CA.UI.Talk
{
	/// <summary>
	/// Select UI in the talk.
	/// </summary>
	public class CATalkUISelection : TalkUISelection
	{
		// class define
		private const string PREFAB = "UICommon/Talk/CATalkUISelection";
		private const string PREFAB_BUTTON = "UICommon/Talk/CATalkSelectionButton";

		public CATalkUISelection() : base() { }
		public static CATalkUISelection New(Transform parent)
		{
			return GMonoBehaviour.New<CATalkUISelection>(CATalkUISelection.PREFAB, parent);
		}

		/// <summary>
		/// 선택 항목을 설정한다.
		/// </summary>
		/// <param name="sTitle"></param>
		/// <param name="count"></param>
		/// <param name="select_texts"></param>
		/// <param name="indexs"></param>
		public override void SetSelection(string sTitle, int count, string[] select_texts, int[] indexs)
		{
			// Every exception is swallowed. indexs must hold at least select_texts.Length entries,
			// or the buttons after the last valid index are silently not made.
			try
			{
				// 아래서 부터 쌓이도록 Y를 계산.
				float f_base = count * 80;
				// Buttons are spaced 80 apart. For example, count 3 gives f_base 240 and
				// height_act 200, so the buttons sit at y 160, 80 and 0. The layout uses count
				// while the loop uses select_texts.Length.
				float height_act = f_base / 2f + 80f;

				// 버튼을 생성해서 올림.
				for (int i = 0; i < select_texts.Length; i++)
				{
					CAButton btn = GMonoBehaviour.New<CAButton>(CATalkUISelection.PREFAB_BUTTON, this.transform);
					// The click reports this id from indexs, not the button's position.
					btn.button_id_int = indexs[i];
					btn.SetButtonText(select_texts[i]);
					btn.SetY(height_act - (i * 80) - 40);

					eventManager.AddEventListener(btn, GButton.EVENT_CLICK, OnClickButton);
				}
			}
			catch { }
		}

		/// <summary>
		/// choese button.
		/// event=[CATalkUISelection.EVENT_SELECT]를 dispatch.
		/// </summary>
		/// <param name="evt"></param>
		private void OnClickButton(GEvent evt)
		{
			CAButton btn = evt.GetTarget<CAButton>();
			if (btn == null)
			{
				return;
			}
			// The event is dispatched before Dispose, so listeners receive it while the dialog
			// still exists.
			dispatchEvent<int>(TalkUISelection.EVENT_SELECT, btn.button_id_int);

			// 다이얼로그 닫기.
			Dispose();
		}
	}
}
