/*
 * Draws one product row in the bout shop: the product icon and name, the minimum grade needed, and
 * icons for what it costs. A click on the buy button is re-sent as the row's own click event,
 * which the shop listens to. SetData stores the product and the user's grade, and SetContents
 * builds the widgets from them.
 */
using CA.ServerData;
using CA.UI;
using CA.UI.Haviour;
using CaGameLib;
using Zenbenia.Unity;
using UnityEngine;
using Zenbenia.Unity.Effect;
using Zenbenia.Util;
using System.Collections.Generic;

namespace CA.PvpBout
{
	public class PopBoutShopLine : GScrollItem
	{
		public const string PREFAB			= "Scenes/PVPBout/PopBoutShopLine";

		public GameObject go_item;

		public UILabel lb_name;
		public CAEloDisplay	elo_req;
		public GameObject go_require;
		public CAButton btn_buy;

		private float SIZE_ICON = 54.0f;


		// Use this for initialization
		public override void Start () {
			base.Start ();
			btn_buy.DisableButtonTween();

			eventManager.AddEventListener(btn_buy, GMonoBehaviour.EVENT_CLICK, (GEvent evt)=>{
				dispatchEvent(GMonoBehaviour.EVENT_CLICK);
			});
		}

		private int _grade_user;
		
		public CASD_BoutShop data {
			get;
			private set;
		}

		public override void Dispose (EventManager evtm = null)
		{
			base.Dispose (evtm);

			data = null;
		}

		public void SetData(CASD_BoutShop bs, int i_grade_user) {
			data = bs;

			_grade_user = i_grade_user;
		}

		public override void SetContents ()
		{
			if(data == null) {
				return;
			}

			CAItemSlot cis = CAItemSlot.New(go_item.transform);
			cis.SetByTidCount(data.Product);
			// Icons are scaled by the ratio 54/134, about 0.403.
			cis.SetScales(SIZE_ICON / 134.0f);
			cis.OnViewArea();

			string s_name = CACFG.GetName(data.Product.tid);
			// A count above one is appended, so three of an item read as its name followed by " x
			// 3".
			if(data.Product.count > 1) {
				s_name += " x " + data.Product.count;
			}
			GNGUI.SetText(lb_name, s_name);

			CAElo elo = new CAElo();
			elo.SetGrade(data.MinPartyGrade);
			elo_req.Init(elo);

			// A user grade value above the product's minimum dims the buy button to half alpha and
			// tints the grade image red, matching the shop's refusal for the same case.
			if(_grade_user > data.MinPartyGrade) {
				btn_buy.SetAlpha(0.5f, true);
				GNGUI.SetColor(elo_req.tx_img, new Color(1.0f, 0.5f, 0.5f));
			}

			// Cost icons are added in a fixed order: materials, then nyang, then sphere.
			List<CAItemSlot> arrSlot = new List<CAItemSlot>();
			if(data.Require.Materials != null) {
				foreach(CATIDCount tc in data.Require.Materials) {
					AddIconReq(arrSlot).SetByTidCount(tc).OnViewArea();
				}
			}

			if(data.Require.Nyang > 0) {
				AddIconReq(arrSlot).SetByType(CAItemType.nyang, data.Require.Nyang).OnViewArea();
			}

			if(data.Require.Sphere > 0) {
				AddIconReq(arrSlot).SetByType(CAItemType.sphere, data.Require.Sphere).OnViewArea();
			}
		}

		private CAItemSlot AddIconReq(List<CAItemSlot> arr_cis) {
			CAItemSlot icon = CAItemSlot.New(go_require.transform);
			// Each icon sits one icon width to the right of the previous one: the first at x 0,
			// the second at 54, the third at 108.
			icon.SetX(SIZE_ICON * arr_cis.Count);
			icon.SetScales(SIZE_ICON / 134.0f);

			arr_cis.Add(icon);

			return icon;
		}
	}
}
