/*
 * Runs the bout shop popup. On start it requests the product list, builds a line for each product
 * that can be bought and handles buying. A buy click on a line goes through a currency check and a
 * grade check, then a confirm popup; a yes answer sends the purchase request and shows the rewards
 * received. Init should be called before the list reply arrives, because each line is given the
 * stored user grade at that point.
 */
using CA.ServerData;
using CA.UI;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CA.PvpBout
{
	public class PopBoutShop:GMonoBehaviour
	{
		public const string PREFAB			= "Scenes/PVPBout/PopBoutShop";

		public GScrollView	list_dp;
		public CAButton 	btn_close;

		private int _grade_user;

		public override void Awake ()
		{
			base.Awake ();
			eventManager.AddEventListener(btn_close, EVENT_CLICK, (GEvent evt)=>{
				Dispose();
			});
		}

		public override void Start ()
		{
			base.Start ();

			ReqList();
		}

		public void Init(int i_user_grade) {
			_grade_user = i_user_grade;
		}


		private void ReqList() {
			JObject joClient = CANet.NewClientReq();
			
			CAPlay.net.Request(
				"/item/partyshop/list", joClient, CANet.REQ.BOUT_SHOP_LIST, true, true
			)
			.Add(new CAWebResultCallBack((CAWebResult wrlt)=>{
				if(wrlt.CheckError(false, false)) {
					Dispose();
					return;
				}
				
				OnRecvList(wrlt.result);
			}));
		}

		private void OnRecvList(JObject root) {
			// Existing lines are cleared first, so a repeated reply replaces the list instead of
			// adding to it.
			list_dp.ClearLines(eventManager);

			JArray ja = root.FirstArrayInTree("PARTY_SHOP_PRODUCT_FULL");
			if(ja != null) {
				for(int i = 0, iC = ja.Count; i < iC; i++) {
					CASD_BoutShop bs = new CASD_BoutShop(ja[i]);
					if(bs.HasUnique || bs.Product == null) {	////중복 구매 불가능한 품목은 스킵
						continue;
					}
					PopBoutShopLine line = GMonoBehaviour.New<PopBoutShopLine>(
						PopBoutShopLine.PREFAB
					);
					line.SetData(bs, _grade_user);
					list_dp.AddLine(line, false);

					eventManager.AddEventListener(
						line,
						EVENT_CLICK,
						OnClickBuy
					);
				}
			}
		}

		private void OnClickBuy(GEvent evt) {
			PopBoutShopLine line = evt.GetTarget<PopBoutShopLine>();
			if(line == null || line.data == null) {
				return;
			}
			
			// A true result from CheckCash ends the purchase here, before the grade check or any
			// popup.
			if(CAUIUtil.CheckCash((int)line.data.Require.Sphere, string.Empty)) {
				return;
			}

			string s_item_name = CACFG.GetName(line.data.Product.tid);
			// This is the same comparison the line uses to dim its buy button: when the user's
			// grade value is greater than the product's minimum, an alert explains the requirement
			// and nothing is bought.
			if(line.data.MinPartyGrade < _grade_user) {
				PopBasic.Alert(
					string.Empty,
					CAText.Get(
						"MSG_ALERT_BOUT_SHOP_EXCHANGE_GRADE", 
						s_item_name, 
						CAElo.GetGradeText(line.data.MinPartyGradeAsEnum)
					)
				);
				return;
			}
			
			
			// The product is captured now because the line may be disposed before the confirm
			// answer comes back, and disposing clears its data.
			CASD_BoutShop product = line.data;
			CAPopFactory fac = new CAPopFactory(
				null,
				CAText.Get("MSG_COMFIRM_BOUT_SHOP_EXCHANGE", s_item_name),
				34
			);
			fac.AddIconsServerRequire(line.data.Require, false);

			PopBasic pop = fac.EndWithConfirm();
			eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
			eventManager.AddEventListener(
				pop, 
				"OnYes", 
				(GEvent evt_yes)=>{
					ReqBuy(product);
			});
		}

		private void ReqBuy(CASD_BoutShop product) {
			if(product == null) {
				return;
			}
			string s_tid = product.Tid;

			JObject joClient = CANet.NewClientReq();
			joClient.Add("tid", s_tid);

			CAPlay.net.Request(
				"/item/partyshop/purchase", 
				joClient,
				CANet.REQ.BOUT_SHOP_BUY, 
				true, 
				true)
			.Add(new CAWebResultCallBack((CAWebResult wrlt)=>{
				// A failed purchase shows nothing here and the shop stays open, unlike a failed
				// list request, which closes it.
				if(wrlt.CheckError(false, false)) {
					return;
				}
				JObject job_reward = wrlt.result.FirstObjectInTree("PARTY_SHOP_REWARD");
				CASvr_Attach atc = new CASvr_Attach();
				atc.Parse(job_reward);

				string s_title = string.Empty;
				string s_msg = CAText.Get("MSG_ALERT_BOUT_SHOP_BUY");
				CAUIUtil.ShowAttachStart(atc, s_title, s_msg);
			}));
		}
	}
}
