/*
 * A scroll item that shows a size icon for sizes 1 to 5 and a tooltip with the size text when
 * tapped. Every assignment to size swaps the texture. Awake replaces the touch area and applies
 * size_at_init. SetApprochAni grows the item from zero scale to its current scale.
 */
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;

using UnityEngine;

namespace CA.UI
{
	// サイズ表示オブジェクト
	public class CAChrSizeSet : GScrollItem
	{
		// prefab のファイル名
		public const string PREFAB = "UICommon/Component/CAChrSizeSet";
		public UITexture txt;
		// Awake 時に何のサイズで表示するか
		public int size_at_init;
		public int size
		{
			set {
				// The value is stored before the texture check, so size stays readable even when
				// txt is not assigned.
				_size = value;
				if (txt != null)
				{
					GNGUI.SetTexture(txt, GetTexture(_size));
				}
			}
			get
			{
				return _size;
			}
		}
		private int _size;

		// スモールから標準へ膨らむようにモーションをかける(setTransform 後で!)
		public void SetApprochAni(int delay = 0)
		{
			// The scale in effect at call time becomes the target, so the transform must already
			// be final; the motion receives only the x component.
			Vector2 scale_org = transform.localScale;
			transform.localScale = new Vector3(0, 0, 1);
			var motion = GMotion.New(this, 8, false).SetMotionScales(scale_org.x, 0.2f);
			motion.SetDelay(delay);
		}

		// ================================================================================
		public static Texture GetTexture(int iSize)
		{
			string path = string.Empty;
			// Size n maps to icon_size_(n-1), so 3 loads icon_size_2; any other value leaves the
			// path empty and returns null.
			switch (iSize)
			{
			case 1:
				path = "Image/UI_Icon/icon_size_0";
				break;
			case 2:
				path = "Image/UI_Icon/icon_size_1";
				break;
			case 3:
				path = "Image/UI_Icon/icon_size_2";
				break;
			case 4:
				path = "Image/UI_Icon/icon_size_3";
				break;
			case 5:
				path = "Image/UI_Icon/icon_size_4";
				break;
			}
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			return GUnity.LoadTexture(path);
		}
		// --------------------------------------------------------------------------------
		public override void Awake()
		{
			base.Awake();
			// ホイールのクリック判定を変更
			areaGTouch = new GMonoBehaviour.GScreenArea(64, 64, -32, 32);
			size = size_at_init;
		}

		// 特に何も入っていないはずだけど、安全策として
		public override void SetContents()
		{
		}
		// 吹き出しを表示
		public override void OnGTouchUp(Vector2 pos)
		{
			base.OnGTouchUp(pos);
			string st = CAG.GetChrSizeText(_size);
			// A tooltip appears only when CAG has text for this size.
			if (st != null)
			{
				CAContextToolTip.New(transform, st, 0f, 0f, true);
			}
		}
		// ================================================================================
	}
}
