/*
 * Shows a price icon, either as a common item-type texture on tx_icon or as a CAItemSlot child for
 * a specific item tid. Each SetIcon disposes the previous slot, so at most one slot exists. The
 * tid version also clears tx_icon's texture, so the two forms never show together.
 */
using UnityEngine;
using Zenbenia.Unity;

namespace CA.UI
{
	/// <summary>
	/// アイテムの値段
	/// </summary>
	public class CAIconPrice : GMonoBehaviour
	{
		public UITexture tx_icon; // 表示できる
		public bool isUseContext; // アイテムのふきだしを表示する？
		protected CAItemSlot _item = null;
		// アイテムのアイコンをセットする場合
		public float icon_size = 36f;


		public override void Awake()
		{
			base.Awake();
			if (tx_icon == null)
			{
				tx_icon = this.AddComponent<UITexture>();
			}
			// The size is applied only here, so changing icon_size later does not resize tx_icon,
			// though later slots use the new value.
			GNGUI.SetTextureSize(tx_icon, (int)icon_size, (int)icon_size);
		}
		// お金角
		public void SetIconNyang()
		{
			SetIcon(CAItemType.nyang);
		}
		// 特異点
		public void SetIconSphere()
		{
			SetIcon(CAItemType.sphere);
		}
		// 名誉点
		public void SetIconFame()
		{
			SetIcon(CAItemType.point_fame);
		}
		// タイプを指定してアイコンを表示（コモンアイコンのみ）
		public void SetIcon(CAItemType t)
		{
			Texture tx = CACommonIcon.GetTexture(t);
			GNGUI.SetTexture(tx_icon, tx);
			if (_item != null)
			{
				_item.Dispose();
			}
			_item = null;
		}
		// アイテムのアイコンをセット（tid, cnt）
		public void SetIcon(string sTid, int i_cnt, int iAddDepth = 100)
		{
			tx_icon.mainTexture = null;
			if (_item != null)
			{
				_item.Dispose();
			}
			_item = null;

			// 外部からサイズが変更されても良いように
			// サイズを調整したり
			var item = CAItemSlot.New(transform);
			item.isEnableUI = false;
			item.isUseContext = this.isUseContext;
			item.SetByTid(sTid, i_cnt);
			// The slot is scaled by icon_size / 134, so the default 36 gives about 0.269.
			item.SetScales(icon_size / 134f);
			item.OnViewArea();

			// ボタンが上に来るように調整
			GNGUI.AddDepth(item, iAddDepth);
			// ってスロット自体はほとんど使ってないのでちょっと無駄かも
			_item = item;
		}
	}
}
