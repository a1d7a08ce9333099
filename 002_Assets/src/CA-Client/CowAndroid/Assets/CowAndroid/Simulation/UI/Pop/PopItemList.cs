/*
 * Shows the item storage of one haven as a tabbed list popup, with a fill gauge, shortcuts to
 * crafting screens, a storage-expansion prompt and a discard flow. Callers must call Init before
 * Start runs, because Start requests the haven's item data for Id_Haven and only then fills the
 * list, draws the gauge and subscribes to user events. Discarding goes through a selector popup,
 * then a confirmation. Equipment of rarity 4 or above, cocoons and raw points need a typed random
 * code before any delete request is sent.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;

namespace CA.UI
{
	using CA;
	using CA.Etc;
	using CA.Texts;
	using CA.Sample;
	using CA.ServerData;

	using UO = CAUO;
	using CO = CAUO_Cocoon;
	using UO_Cocoon = CAUO_Cocoon;

	/// <summary>
	/// 아이템, 재료 리스트 팝업
	/// - 프리팹 이름 동일한 곳 사용중
	/// - 아이템 창고, 장비 개조 화면
	/// 2021.12.27 아이템, 장비 구분 없이 재료와 합쳐서 하나의 리스트로 동작 하도록 수정
	/// </summary>
	public class PopItemList : GMonoBehaviour
	{
		public new const string PREFAB = "Scenes/Sim/Pop/PopItemList";

		/// <summary>
		/// Number of filter tabs; Awake maps indexes 0 to 4 to list modes, and both loops over tabs
		/// rely on this count.
		/// </summary>
		private const int MAX_TAB = 5;

		public CAButton btn_back;
		public UILabel lb_item_count;
		public UITexture tx_gauge_item_count;
		public CAButton btn_add_item_max;
		public ViewListItem list_dp;
		public CAButton btn_to_forge;
		public CAButton btn_to_workshop;
		public CAButton btn_throw_item;
		public CASelectboxEquipSort sort_equip;
		public UITexture tx_bg;
		public GameObject go_mid;

		public CAButton[] tabs = new CAButton[MAX_TAB];

		/// <summary>
		/// Haven whose storage is shown; set by Init and read by every request, gauge refresh and
		/// child popup.
		/// </summary>
		private long Id_Haven;
		/// <summary>
		/// Active list filter; Init may replace it, and Start applies it once the haven data
		/// arrives.
		/// </summary>
		private ViewListItem.LIST_MODE _mode = ViewListItem.LIST_MODE.all_with_user_use;

		public PopItemList() : base() { }

		public override void Dispose(EventManager evtm = null)
		{
			if (list_dp != null)
				list_dp.Dispose(eventManager);
			list_dp = null;
			base.Dispose(evtm);
		}

		public override void Awake()
		{
			base.Awake();

			CAPlay.rsc.SetTexture(tx_bg, "Etc/bg_storage_blured.jpg");

			// Toolbar Actions
			eventManager.AddEventListener(btn_back, EVENT_CLICK, _e => Dispose());

			// Null tab slots are skipped, so a prefab may leave out any tab without breaking the
			// mapping for the others.
			for (int i = 0; i < MAX_TAB; i++)
			{
				var tab = tabs[i];
				if (tab == null)
					continue;

				switch (i)
				{
					case 0: tab.button_id_enum = ViewListItem.LIST_MODE.all_with_user_use; break;
					case 1: tab.button_id_enum = ViewListItem.LIST_MODE.equip; break;
					case 2: tab.button_id_enum = ViewListItem.LIST_MODE.use; break;
					case 3: tab.button_id_enum = ViewListItem.LIST_MODE.material; break;
					case 4: tab.button_id_enum = ViewListItem.LIST_MODE.all_user; break;
				}

				eventManager.AddEventListener(tab, EVENT_CLICK, OnClickTab);
			}

			// Add Storage Max
			eventManager.AddEventListener(btn_add_item_max, EVENT_CLICK, OnClickItemMax);

			// to Forge
			eventManager.AddEventListener(btn_to_forge, EVENT_CLICK, OnClickToForge);

			// to workshop
			eventManager.AddEventListener(btn_to_workshop, EVENT_CLICK, OnClickToWorkshop);

			// throw Item
			eventManager.AddEventListener(btn_throw_item, EVENT_CLICK, OnClickThrowItem);

			// Init List
			list_dp.isViewButton = false;
			// Single click selects and equipping from the context menu happens directly; every
			// select event only clears the selection (see OnSelectItem).
			list_dp.isSelectWithDoubleClick = false;
			list_dp.isContextEquipDirect = true;
			eventManager.AddEventListener(list_dp, ViewListItem.EVENT_SELECT_ITEM, OnSelectItem);
			eventManager.AddEventListener(list_dp, ViewListItem.EVENT_SELECT_GLADIA, OnSelectItem);
			eventManager.AddEventListener(list_dp, ViewListItem.EVENT_SELECT_COCOON, OnSelectItem);

			// The sort selector is linked to the list when both exist, then hidden in every case.
			if (list_dp != null && sort_equip != null)
			{
				list_dp.LinkEquipSort(sort_equip);
			}
			GUnity.ActiveOff(sort_equip);
		}

		void OnSelectItem(GEvent evt)
		{
			if (list_dp != null)
				list_dp.ClearSelected();
		}

		/// <summary>
		/// Must run before Start, which uses Id_Haven for the storage request; the same id is
		/// copied into the list so its contents come from this haven.
		/// </summary>
		public void Init(long l_ID_haven, ViewListItem.LIST_MODE md)
		{
			Id_Haven = list_dp.Id_Haven = l_ID_haven;
			this._mode = md;

			// 설명 추가 2022-09
			CAUISimTalkChecker.New(CASD_Script.MENU.item);
		}

		public override void Start()
		{
			base.Start();

			// List, gauge and user-event listeners are all set up only after the server answers,
			// so none of them act on stale or missing haven data.
			CAPlay.net.Req_Haven_Info(Id_Haven, CaGameLib.CONSTANT.DB_DATA_TYPE.HOL_ITEM).Add(_e => {
				Refresh(_mode);
				OnChangeHavenInfo();
				OnItemChangeList();

				eventManager.AddEventListener(CAPlay.user, CAUserMine.EVENT.OnHavenUpdateStorage, OnChangeHavenInfo);
				eventManager.AddEventListener(CAPlay.user, CAUserMine.EVENT.OnItemChangeList, OnItemChangeList);
			});
		}

		void OnItemChangeList(GEvent evt = null)
		{
			// A direct call (no event) or an event without a haven always refreshes; an event
			// naming a different haven is ignored.
			CAHaven hv = (evt == null) ? null : evt.GetValue<CAHaven>();
			if (hv != null && hv.Id != Id_Haven)
				return;

			RefreshTopStatus();
		}
		void OnChangeHavenInfo(GEvent evt = null)
		{
			CAHaven hv = (evt == null) ? null : evt.GetValue<CAHaven>();
			if (hv != null && hv.Id != Id_Haven)
				return;

			RefreshTopStatus();
		}

		void RefreshTopStatus()
		{
			var hv = CAPlay.GetHaven(Id_Haven);
			if (hv == null)
				return;

			// Fill ratio capped at 1 and forced to 0 when the limit is zero or negative, which
			// also avoids dividing by zero. Example: 30 items with limit 40 give 0.75.
			float f_rate_item = (hv.limit_item <= 0) ? 0 : Math.Min(1f, hv.items.Count / (float)hv.limit_item);
			if (tx_gauge_item_count != null)
			{
				// Gauge width scales the 152-pixel full bar; 0.75 gives 114, and the bar is made
				// invisible at ratio 0.
				tx_gauge_item_count.width = Math.Min(152, (int)(f_rate_item * 152));
				tx_gauge_item_count.alpha = f_rate_item > 0 ? 1f : 0f;
			}

			// The ratio is passed with the 0.8 and 1 thresholds to get a color prefix for the
			// "count / limit" text.
			string c = CAText.GetTextColorString(f_rate_item, 0.8f, 1f);
			GNGUI.SetText(lb_item_count, string.Format("{0}{1} / {2}", c, hv.items.Count, hv.limit_item));
		}

		void Refresh(ViewListItem.LIST_MODE mode)
		{
			this._mode = mode;

			// refresh button
			for (int i = 0; i < MAX_TAB; i++)
			{
				// Only the tab whose mode equals the new mode stays checked, so tab state follows
				// whatever mode was applied, whether from Init or a click.
				if (tabs[i] != null)
					tabs[i].isChecked = tabs[i].button_id_enum.Equals(this._mode);
			}

			list_dp.mode = this._mode;
			list_dp.RefreshList(true);
		}

		void OnClickTab(GEvent evt)
		{
			var tab = evt.GetTarget<CAButton>();
			if (tab == null)
				return;

			// The tab's stored enum, assigned in Awake, is cast back to a list mode.
			Refresh((ViewListItem.LIST_MODE)tab.button_id_enum);
		}

		void OnClickToWorkshop(GEvent evt)
		{
			// This popup is hidden while the creation screen is open and shown again when that
			// screen is disposed; the dispose listener removes its own registration.
			var pop = PopCreate.New(Id_Haven, SelectorCreate.MODE.item_use);
			eventManager.AddEventListener(pop, EVENT_DISPOSE, e => {
				eventManager.RemoveEventListener(e.currentTarget);
				GUnity.ActiveOn(this);
			});

			GUnity.ActiveOff(this);
		}

		void OnClickToForge(GEvent evt)
		{
			var pop = PopCreate.New(Id_Haven, SelectorCreate.MODE.item_equip);
			eventManager.AddEventListener(pop, EVENT_DISPOSE, e => {
				eventManager.RemoveEventListener(e.currentTarget);
				GUnity.ActiveOn(this);
			});

			GUnity.ActiveOff(this);
		}

		void OnClickThrowItem(GEvent evt)
		{
			// Hides only the middle section while the throw selector is open; the selector's
			// dispose handler shows it again.
			GUnity.ActiveOff(go_mid);

			var pop = PopSelectorItem.NewHaven(ViewListItem.LIST_MODE.item_throw, CAText.Get("TITLE_THROW_ITEM"), Id_Haven);
			eventManager.AddEventListener(pop, EVENT_DISPOSE, e => {
				if (eventManager != null)
					eventManager.RemoveEventListener(e.currentTarget);

				GUnity.ActiveOn(go_mid);
			});

			// Each select handler disposes the selector first, which fires its dispose listener
			// and restores go_mid, then starts the matching discard flow.
			eventManager.AddEventListener(pop, "OnSelectItem", e => {
				var it = e.GetValue<CAUO_Item>();
				e.currentTarget.Dispose();
				ProcThrowItem(it);
			});

			eventManager.AddEventListener(pop, "OnSelectCocoon", e => {
				var cc = e.GetValue<CAUO_Cocoon>();
				e.currentTarget.Dispose();
				ProcThrowCocoon(cc);
			});

			eventManager.AddEventListener(pop, "OnSelectPoint", e => {
				var it = e.GetValue<CAItemType>();
				e.currentTarget.Dispose();
				ProcThrowRscRaw(it);
			});
		}

		void ProcThrowItem(CAUO_Item it)
		{
			if (it == null)
				return;

			// Equipment is deleted as a single object by Id; any other item is deleted by Tid with
			// its full count, so the whole stack goes at once.
			bool bSingleItem = it.type == UO.TYPE.ITEM_EQUIP;
			bool bWithRandomCode = false;
			if (it is CAUO_Item_Equip)
			{
				CAUO_Item_Equip itEq = (CAUO_Item_Equip)it;
				// Equipment still worn by an agent cannot be discarded; a toast is shown and
				// nothing is sent.
				if (itEq.AgentId > 0)
				{
					CAToast.New(CAText.Get("MSG_THROW_ITEM_CANNOT_EQUIPED"), 240);
					return;
				}

				// 재반 깨보는 사람이 없지만...
				// 혹시나 모르니까 4성 이상 장비는 폐기시 치트키 방지용 검사 후 진행하는 것으로...
				if (itEq.config.Rare >= 4)
					bWithRandomCode = true;
			}

			string s_name = it.Name;
			int i_total_amount = it.item_count;
			// Confirmation text shows the name alone for equipment, or name plus count such as
			// "Potionx5" for stacks.
			string s_select = bSingleItem ? it.Name : it.Name + "x" + i_total_amount;
			if(bWithRandomCode)
			{
				var pop = PopTextInput.New();

				// Four-digit code the user must type back; any other input shows an error toast
				// and sends no request.
				string s_rand_delete_code = new System.Random().Next(1000, 9999).ToString();
				pop.SetTexts(CAText.Get("TITLE_THROW_ITEM_CONFIRM", s_name), CAText.Get("MSG_THROW_ITEM_CONFIRM_WITH_INPUT", s_select, s_rand_delete_code), string.Empty);
				pop.SetButtonTexts(CAText.Get("TEXT_CONFIRM"), CAText.Get("TEXT_CANCEL"));

				if(pop.item_slot != null)
				{
					pop.item_slot.SetByUserObject(it);
					pop.item_slot.OnViewArea();
				}

				pop.addEventListener("OnOk", e =>
				{
					var pop2 = e.GetTarget<PopTextInput>();
					string s = pop2.text_input;

					pop2.Dispose();

					if (s != s_rand_delete_code)
					{
						CAToast.New(CAText.Get("MSG_RAND_CODE_INCORRECT"), 240);
						return;
					}

					// Request is sent only after the code matches; on a server error CheckError
					// returns true and no success toast appears.
					var lp = bSingleItem ? CAPlay.net.Req_Item_DeleteSingle(it.Id) : CAPlay.net.Req_Item_Delete(it.Tid, it.item_count);
					lp.Add(wrlt =>
					{
						if (wrlt.CheckError(false, false)) return;

						CAToast.New(CAText.Get("MSG_THROW_ITEM_END", s_name), 240);
					});
				});
			}
			else
			{
				var pop = PopBasic.Confirm(CAText.Get("TITLE_THROW_ITEM_CONFIRM", s_name), CAText.Get("MSG_THROW_ITEM_CONFIRM", s_select));

				pop.addEventListener("OnYes", e =>
				{
					var lp = bSingleItem ? CAPlay.net.Req_Item_DeleteSingle(it.Id) : CAPlay.net.Req_Item_Delete(it.Tid, it.item_count);
					lp.Add(wrlt =>
					{
						if (wrlt.CheckError(false, false)) return;

						CAToast.New(CAText.Get("MSG_THROW_ITEM_END", s_name), 240);
					});
				});
			}
		}

		void ProcThrowCocoon(CAUO_Cocoon cc) // 코쿤 폐기
		{
			if (cc == null)
				return;

			CAHaven hv = CAPlay.GetHaven(cc.Id_Haven);
			if (hv == null)
				return;

			string s_tid_cc = cc.Tid;
			int i_total_cnt = hv.GetCocoonCount(s_tid_cc);

			// With several cocoons of the same Tid the user picks how many to discard; with one,
			// the flow goes straight to the code check with a count of 1.
			if(i_total_cnt>1)
			{
				// 폐기할 양 확인
				var pop = PopCountSelect.New(CAText.Get("TITLE_THROW_COCOON_COUNT_SELECT"), string.Empty);
				pop.SetCountMax(i_total_cnt);
				pop.SetResultAsItem(cc.Tid, 1);

				eventManager.AddEventListener(pop, "OnNo", ev_no =>
				{
					if (eventManager != null)
						eventManager.RemoveEventListener(ev_no.currentTarget);

					ev_no.currentTarget.Dispose();
				});

				eventManager.AddEventListener(pop, "OnYes", ev_yes =>
				{
					if (pop == null) return;

					// A zero or negative selection leaves the count popup open and does nothing.
					int i_count = (int)pop.selected_count;

					if (i_count <= 0)
						return;

					pop.Dispose();

					// 코쿤 폐기 처리
					ProcThrowCocoon(cc, i_count);
				});
			}
			else
			{
				ProcThrowCocoon(cc, 1);
			}
		}

		/// <summary>
		/// The cocoon passed in is used for display only; the deletes in ReqThrowCocoon look
		/// cocoons up again by haven and Tid.
		/// </summary>
		void ProcThrowCocoon(CAUO_Cocoon cc_first, int i_count)
		{
			string s_name = cc_first.Name;

			var pop = PopTextInput.New();

			string s_rand_delete_code = new System.Random().Next(1000, 9999).ToString();
			pop.SetTexts(CAText.Get("TITLE_THROW_COCOON_CONFIRM"), CAText.Get("MSG_THROW_COCOON_CONFIRM", s_name, s_rand_delete_code), string.Empty);
			pop.SetButtonTexts(CAText.Get("TEXT_CONFIRM"), CAText.Get("TEXT_CANCEL"));

			if (pop.item_slot != null)
			{
				pop.item_slot.SetByUserObject(cc_first);
				pop.item_slot.OnViewArea();
			}

			pop.addEventListener("OnOk", e =>
			{
				var pop2 = e.GetTarget<PopTextInput>();
				string s = pop2.text_input;

				pop2.Dispose();

				if (s != s_rand_delete_code)
				{
					CAToast.New(CAText.Get("MSG_RAND_CODE_INCORRECT"), 240);
					return;
				}

				ReqThrowCocoon(cc_first.Id_Haven, cc_first.Tid, s_name, i_count);
			});
		}

		/// <summary>
		/// Deletes cocoons one at a time: each call finds the first cocoon of the Tid, sends one
		/// delete and, on success, calls itself with the count reduced by one. Example: a count of
		/// 3 gives three sequential requests. It stops early on a server error, a missing haven or
		/// when no cocoon of that Tid is left.
		/// </summary>
		void ReqThrowCocoon(long l_id_haven, string s_tid_cc, string s_name, int i_count)
		{
			if (i_count <= 0)
				return;

			var hv = CAPlay.GetHaven(l_id_haven);
			if (hv == null)
				return;

			var cc_first = hv.GetCocoonFirst(s_tid_cc);
			if (cc_first == null)
				return;

			--i_count;
			var lp = CAPlay.net.Req_Cocoon_Delete(cc_first.Id);
			lp.Add(wrlt => {
				if (wrlt.CheckError(false, false)) return;

				CAToast.New(CAText.Get("MSG_THROW_COCOON_END", s_name), 240);

				ReqThrowCocoon(l_id_haven, s_tid_cc, s_name, i_count);
			});
		}

		void ProcThrowRscRaw(CAItemType it)
		{
			var hv = CAPlay.GetHaven(Id_Haven);
			if (hv == null)
				return;

			string s_name = CAG.GetItemTypeText(it);
			// Current stock of this point type; it is the count popup's maximum and is also sent
			// with the reduce request. Nothing opens when the stock is zero or less.
			long i_cnt_max = hv.GetPoint(it);
			if (i_cnt_max <= 0)
				return;

			// 폐기할 양 확인
			var pop = PopCountSelect.New(CAText.Get("TITLE_COUNTSELECT_POINT_RAW_THROW"), CAText.Get("MSG_COUNTSELECT_POINT_RAW_THROW"));
			pop.SetCountMax(i_cnt_max);
			pop.SetResultAs(it, 1);

			eventManager.AddEventListener(pop, "OnNo", ev_no =>
			{
				if (eventManager != null)
					eventManager.RemoveEventListener(ev_no.currentTarget);

				ev_no.currentTarget.Dispose();
			});

			eventManager.AddEventListener(pop, "OnYes", ev_yes =>
			{
				if (pop == null) return;

				int i_amount = (int)pop.selected_count;
				if (i_amount <= 0)
					return;

				// 확인 과정
				// 랜덤 숫자를 반환한다
				// 입력이 랜덤문자와 맞아야 진행한다
				eventManager.RemoveEventListener(pop);
				// The count popup's listeners are removed before it is disposed, and the
				// code-input popup replaces it.
				pop.Dispose();
				var pop2 = PopTextInput.New();

				string s_rand_delete_code = new System.Random().Next(1000, 9999).ToString();
				pop2.SetTexts(CAText.Get("TITLE_THROW_POINT_CONFIRM"), CAText.Get("MSG_THROW_POINT_CONFIRM", s_name, s_rand_delete_code), string.Empty);
				pop2.SetButtonTexts(CAText.Get("TEXT_CONFIRM"), CAText.Get("TEXT_CANCEL"));

				if(pop2.item_slot != null)
				{
					// The input popup previews the point type with the chosen amount.
					pop2.item_slot.SetByType(it, i_amount);
					pop2.item_slot.OnViewArea();
				}

				pop2.addEventListener("OnOk", e =>
				{
					var pop3 = e.GetTarget<PopTextInput>();
					string s = pop3.text_input;

					pop3.Dispose();

					if (s != s_rand_delete_code)
					{
						CAToast.New(CAText.Get("MSG_RAND_CODE_INCORRECT"), 240);
						return;
					}

					// Sends the type, the stock read when the flow began, and the amount to
					// remove; the success toast reports the amount.
					CAPlay.net.Req_Haven_Reduce(it, i_cnt_max, i_amount).Add(wrlt =>
					{
						if (wrlt.CheckError(false, false)) return;

						CAToast.New(CAText.Get("MSG_THROW_POINT_END", s_name, i_amount), 240);
					});
				});
			});
		}
		
		void OnClickItemMax(GEvent evt)
		{
			// Storage cannot be built until the required research is done; in that case only the
			// tech-requirement popup is shown.
			if (!CAPlayConst.isEnableBuildStorage)
			{
				CAUIUtil.DisplayPopNeedTech("MSG_NEED_HELP", "HELP_ITEM_MAX_BUILD_NEED_TECH", CAPlayConst.TidResearchStorage);
				return;
			}

			var pop = PopBasic.Confirm(CAText.Get("MSG_NEED_HELP"), CAText.Get("HELP_ITEM_MAX_BUILD"));
			pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);

			eventManager.AddEventListener(pop, GMonoBehaviour.EVENT_DISPOSE, OnDisposeTarget);
			eventManager.AddEventListener(pop, "OnYes", ev =>
			{
				// Confirming opens the build screen filtered to storage buildings for this haven.
				PopCreate.DisplayNewBuild(Id_Haven, BUILD_TGROUP.STORAGE);
			});
		}
	}
}
