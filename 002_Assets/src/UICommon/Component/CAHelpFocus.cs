/*
 * A focus frame whose background starts at twice its size and eases each frame toward Width by
 * Height, with go_focus kept at half the background height. StartDispose begins a 60-frame fade,
 * after which the object disposes itself. ExecuteInEditMode makes Update run in the editor too.
 */
using UnityEngine;

using Zenbenia.Unity;

namespace CA.UI
{
	/// <summary>
	/// ヘルプテキストを選択するためのウィンドウ
	/// </summary>
	[ExecuteInEditMode]
	public class CAHelpFocus : GMonoBehaviour
	{
		/// <summary>
		/// prefab のパス
		/// </summary>
		public const string PREFAB = "UICommon/Component/CAHelpFocus";
		private const float SIZE_DEFAULT = 256f;

		public GameObject go_focus;
		public UILabel lb_text;
		public GameObject go_bg;
		public int Width;
		public int Height;

		public override void Awake()
		{
			base.Awake();
			// 最初は大きく
			GUnity.SetScales(go_bg, 2f);
		}
		public void SetText(string s)
		{
			GNGUI.SetText(lb_text, s);
		}
		private int _count_dispose = 0;
		public override void Update()
		{
			base.Update();
			// サイズを縮小していく
			float current = GUnity.scaleX(go_bg);
			// Each frame covers 7% of the remaining gap: with Width 128 the target is 0.5, so a
			// scale of 2 becomes 2 + (0.5 - 2) × 0.07 = 1.895.
			current += (Width / SIZE_DEFAULT - current) * 0.07f;
			GUnity.SetScaleX(go_bg, current);
			current = GUnity.scaleY(go_bg);
			current += (Height / SIZE_DEFAULT - current) * 0.07f;
			GUnity.SetScaleY(go_bg, current);
			// バーはサイズに合わせて表示カウントに合わせて表示位置を調整
			GUnity.SetY(go_focus, (SIZE_DEFAULT * current) * 0.5f);
			// 消えまっせ
			if (_count_dispose > 0)
			{
				_count_dispose--;
				var widget = GetComponent<UIWidget>();
				if (widget != null)
				{
					// 60 frames × 0.017 removes 1.02 of alpha, so the widget is fully transparent
					// by the frame that disposes it.
					widget.alpha -= 0.017f; // 60:frame で透明に
				}
				if (_count_dispose == 0)
				{
					Dispose();
				}
			}
		}

		// 消滅状態へ
		public void StartDispose()
		{
			_count_dispose = 60;
		}
	}
}
