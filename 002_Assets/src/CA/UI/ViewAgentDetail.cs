/*
 * Shows a detail window for one agent and handles the actions a player can take on it. SetAgent is
 * the central refresh. It builds the gladia, skill and equipment slots on first use, fills labels
 * and gauges, rebuilds the injury images, loads the portrait when its path changes, and works out
 * how the upgrade button looks. Events from CAPlay.user re-run SetAgent or a partial refresh, but
 * only for the shown agent or its haven; name-change and unequip responses from CAPlay.net raise
 * toasts. Click handlers open popups and send network requests. Most of them first reject a busy
 * agent through CheckBusy and re-check the agent field, because Dispose clears it and later events
 * can replace it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity.IO;
using Zenbenia.Json;
using Zenbenia.Util;
using CA.App;
using CA.Graphic;
using CA.ServerData;
using CaGameLib;

namespace CA.UI
{
	/// <summary>
	/// Awake only wires listeners and clears the portrait; the agent field, the slots and all
	/// displayed values are filled by the first SetAgent call.
	/// </summary>
	public class ViewAgentDetail : CAUIWindow
		, ICAAgentSetable
	{
		/// <summary>
		/// Prefab path that New instantiates.
		/// </summary>
		private const string PREFAB = "Scenes/Sim/View/ViewAgentDetail";
		private const int COUNT_AGENT_MIN = 4;
		/// <summary>
		/// In the graduate confirmation, a haven with this many agents or fewer gets the low-count
		/// warning text instead of the plain confirm text.
		/// </summary>
		private const int COUNT_AGENT_RECOMMAND_MIN = 8;

		/// <summary>
		/// Full pixel widths of the exp and fatigue gauges; SetAgent scales them by a rate and
		/// clamps the result to these values.
		/// </summary>
		private const int W_EXP_GAUGE = 214;
		private const int W_FATIGUE_GAUGE = 96;

		/// <summary>
		/// A null parent falls back to CAPlay.trans.
		/// </summary>
		public static ViewAgentDetail New(Transform parent = null)
		{
			return GMonoBehaviour.New<ViewAgentDetail>(
				PREFAB
				, parent == null ? CAPlay.trans : parent
				, null
			);
		}

		public CAButton btn_close;

		public GameObject go_ui;

		public GameObject go_top_bar;
		public UILabel lb_tier;

		public UITexture tx_tier_bg;
		public UILabel lb_name;
		public UILabel lb_name_sub;
		public UITexture tx_unique;
		public CAButton btn_name_change;

		public UILabel lb_level;
		public UILabel lb_level_max;
		public UITexture tx_exp_gauge;
		public CAButton btn_view_exp;

		public UILabel lb_fatigue;
		public UITexture tx_fatigue_gauge;
		public CAButton btn_fatigue_restore;

		public CAAtkTypeSet type_atk;
		public CAPositionSet type_pos;
		public CAChrSizeSet type_size;

		/// <summary>
		/// SetAgent writes indices 0 to CONSTANT.ACTOR_ATTR_DEF_COUNT - 1, so that count must not
		/// exceed the 7 entries here.
		/// </summary>
		public UILabel[] labels_atk_regist = new UILabel[7];

		/// <summary>
		/// These slot arrays stay null until InitSlots runs from the first SetAgent, which is why
		/// the handlers and refresh methods check them for null.
		/// </summary>
		ViewAgentSkillSlot[] slots_sk;
		ViewAgentDetailEquipSlot[] slots_equip;

		ViewAgentDetailGladiaSlot[] slots_gladia;

		public UILabel lb_total_stat;

		public UILabel lb_atk;
		public UILabel lb_def;
		public UILabel lb_hp;
		public UILabel lb_power;

		/// <summary>
		/// Index 0 and index 1 are the two fixed skill slots, and active skills start at index 2.
		/// For example, GetSlotSkillActive(0) returns slots_sk[2]. Each accessor returns null when
		/// the array is missing or too short.
		/// </summary>
		ViewAgentSkillSlot slot_sk_manager { get { return slots_sk != null && slots_sk.Length > 0 ? slots_sk[0] : null; } }
		ViewAgentSkillSlot slot_sk_passive { get { return slots_sk != null && slots_sk.Length > 1 ? slots_sk[1] : null; } }
		ViewAgentSkillSlot GetSlotSkillActive(int idx) { return slots_sk != null && slots_sk.Length > (idx + 2) ? slots_sk[idx + 2] : null; }
		public CAButton btn_upgrade;
		public CAButton btn_graduate;
		public CAButtonWithCount btn_stat_up;
		public CAButton btn_item_use;
		public CAButton btn_info_detail;
		public CAButton btn_view_chr;

		public GameObject go_loading;
		public UITexture texture_chr;

		public GameObject go_injury;
		/// <summary>
		/// Rebuilt from scratch on every SetAgent; stays null until an agent with injuries is
		/// shown.
		/// </summary>
		List<ImgAgentInjury> _imgs_injury;

		// agent
		public CAUO_Agent agent
		{
			get;
			private set;
		}

		// agent id
		public long Id_agent { get { return agent != null ? agent.Id : 0; } }

		/// <summary>
		/// Image path of the last portrait request. SetAgent reloads the texture only when this
		/// differs from the new agent's path, or when no agent was set before.
		/// </summary>
		string _ImgName_Display;
		/// <summary>
		/// Graphic config for the displayed image. The load callback reads this field, not a local,
		/// so it always uses the latest request; the view toggle uses it to place the face.
		/// </summary>
		CACFG_Grp_Chr _grp_chr;

		/// <summary>
		/// Open info text list, toggled by the info button. SetAgent refreshes it in place, and it
		/// is disposed on disappear and on dispose.
		/// </summary>
		ViewTextList _info;
		/// <summary>
		/// Current stat-up popup. Each click replaces it, and its own dispose event resets this
		/// field.
		/// </summary>
		PopAgentStatUP _pop_statup;

		/// <summary>
		/// When true, closing also starts this window's disposal. Otherwise only EVENT_CLOSE is
		/// dispatched and the listener must dispose the window.
		/// </summary>
		public bool isSelfDispose = false;
		/// <summary>
		/// Set once StartDispose begins, so SetAgent ignores agent updates that arrive during
		/// teardown.
		/// </summary>
		bool _isNotUpdate = false;

		// codeSelector mode
		public SelectorAgent.MODE mode_selector
		{
			get;
			set;
		}
		public bool isSelected
		{
			set
			{

			}
		}
		/// <summary>
		/// Set by SetToViewOnly; equipment and gladia slot clicks are then ignored.
		/// </summary>
		public bool isViewOnly
		{
			get;
			private set;
		}

		/// <summary>
		/// Equipment item ids last seen for this agent, one per equipment slot. OnItemChangeList
		/// compares the haven's new array against this before rebuilding the equipment slots.
		/// </summary>
		private long[] _item_ids_in_agents = new long[6];

		/// <summary>
		/// Speech dialog for the agent. Every code path that opens a new one disposes the previous
		/// one first, so at most one is shown.
		/// </summary>
		CATextDialog _dialog;

		/// <summary>
		/// Runs the base dispose first, then closes the owned info list and stat-up popup and drops
		/// every reference, including the agent.
		/// </summary>
		public override void Dispose(EventManager evtm = null)
		{
			base.Dispose (evtm);

			if (_imgs_injury != null)
				_imgs_injury.Clear ();
			_imgs_injury = null;

			_grp_chr = null;
			if (_info != null)
				_info.Dispose (null);
			_info = null;
			if (_pop_statup != null)
				_pop_statup.Dispose (null);
			_pop_statup = null;
			agent = null;
			_item_ids_in_agents = null;

			_dialog = null;
		}

		/// <summary>
		/// The upgrade button starts hidden until SetAgent has evaluated the upgrade status. All
		/// listeners go through eventManager, so they belong to this window.
		/// </summary>
		public override void Awake ()
		{
			base.Awake ();

			texture_chr.mainTexture = null;
			GUnity.ActiveOff(btn_upgrade);

			eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);

			eventManager.AddEventListener(btn_view_exp, EVENT_CLICK, OnClickViewExp);
			eventManager.AddEventListener(btn_fatigue_restore, EVENT_CLICK, OnClickFatigueRestore);

			eventManager.AddEventListener(btn_upgrade, EVENT_CLICK, OnClickUpgrade);
			eventManager.AddEventListener(btn_graduate, EVENT_CLICK, OnClickGraduate);

			eventManager.AddEventListener(btn_name_change, EVENT_CLICK, OnClickNameChange);

			eventManager.AddEventListener(btn_stat_up, EVENT_CLICK, OnClickStatUp);

			eventManager.AddEventListener(btn_item_use, EVENT_CLICK, OnClickItemUse);

			eventManager.AddEventListener(btn_info_detail, EVENT_CLICK, OnClickViewInfoDetail);

			// These user events fire for any agent or haven, so each handler filters by the shown
			// agent's id or haven id.
			eventManager.AddEventListener(CAPlay.user, "OnAgentUpdate", OnAgentUpdate);
			eventManager.AddEventListener(CAPlay.user, "OnAgentRemove", OnAgentRemove);

			eventManager.AddEventListener(CAPlay.user, "OnItemChangeList", OnItemChangeList);
			eventManager.AddEventListener(CAPlay.user, "OnGladiaChangeList", OnGladiaChangeList);

			// Network responses are observed for every request; OnRecvWebData reacts only to
			// name-change and equip-unset codes.
			eventManager.AddEventListener(CAPlay.net, "OnWebResponse", OnRecvWebData);

			eventManager.AddEventListener(btn_view_chr, EVENT_CLICK, OnClickToggleViewChr);

			SetAppearPos(-64);
		}

		/// <summary>
		/// Can be called repeatedly, because each array is built only while it is null. Slot
		/// numbers are 1-based while array indices are 0-based, and the haven lookups use the slot
		/// numbers.
		/// </summary>
		void InitSlots()
		{
			if(slots_gladia == null)
			{
				slots_gladia = new ViewAgentDetailGladiaSlot[4];
				for (int i = 0; i < 4; i++)
				{
					ViewAgentDetailGladiaSlot slot = GMonoBehaviour.New<ViewAgentDetailGladiaSlot>(
						"Scenes/Sim/View/ViewAgentDetailGladiaSlot"
						, go_ui.transform
						, null
					);
					slot.slotNo = i + 1;
					// Gladia slots sit in one row 85 px apart: index 0 at x -268, index 3 at x
					// -13.
					slot.SetXY(-268 + 85 * i, -90);
					eventManager.AddEventListener(slot, EVENT_CLICK, OnClickSlotGladia);
					slots_gladia[i] = slot;
					GNGUI.BringForward(slot, true);
				}
			}

			if (slots_sk == null)
			{
				slots_sk = new ViewAgentSkillSlot[5];
				for (int i = 0; i < 5; i++)
				{
					ViewAgentSkillSlot slot = GMonoBehaviour.New<ViewAgentSkillSlot>(
						"Scenes/Sim/View/ViewAgentSkillSlot"
						, go_ui.transform
						, null
					);
					slot.slotNo = i + 1;
					// The first two skill slots sit on the row at y 122, at x -258 and -208. The
					// other three sit on the row at y 165, at x -283, -233 and -183.
					float x = i == 0 || i == 1 ? (-258 + 50 * i) : (-283 + (i-2) * 50);
					float y = i == 0 || i == 1 ? (122) : (165);
					slot.SetXY(x, y);
					eventManager.AddEventListener(slot, EVENT_CLICK, OnClickSkillSlot);
					slots_sk[i] = slot;
					slot.SetScales(0.4f);
					GNGUI.AddDepth(slot, 100);
				}
			}

			if (slots_equip == null)
			{
				slots_equip = new ViewAgentDetailEquipSlot[6];
				// Equipment slots are created from index 5 down to 0, so slot 1 is created and
				// brought forward last. They are spaced 61 px apart, from x -270 at index 0 to x
				// 35 at index 5.
				for (int i = 6 - 1; i >= 0; --i)
				{
					ViewAgentDetailEquipSlot slot = GMonoBehaviour.New<ViewAgentDetailEquipSlot>(
						"Scenes/Sim/View/ViewAgentDetailEquipSlot"
						, go_ui.transform
						, null
					);
					slot.slotNo = i + 1;
					slot.SetXY(-270 + 61 * i, -188);
					eventManager.AddEventListener(slot, EVENT_CLICK, OnClickSlotEquip);
					slots_equip[i] = slot;
					GNGUI.BringForward(slot, true);
				}
			}
		}

		/// <summary>
		/// Simply forwards to the base property in both directions.
		/// </summary>
		public override VIEW_POSITION window_view_position
		{
			get
			{
				return base.window_view_position;
			}
			set
			{
				base.window_view_position = value;
			}
		}

		/// <summary>
		/// Closes the info list first so it does not stay open after this window disappears.
		/// </summary>
		public override void StartDisappear(bool bWithSub = true)
		{
			if (_info != null)
				_info.StartDispose (eventManager);
			_info = null;
			base.StartDisappear (bWithSub);
		}

		/// <summary>
		/// Blocks further SetAgent calls before the base teardown starts, so update events that
		/// arrive afterwards cannot repopulate the view.
		/// </summary>
		public override void StartDispose(EventManager evtm)
		{
			_isNotUpdate = true;

			if (_info != null)
				_info.StartDispose (eventManager);
			_info = null;
			base.StartDispose (evtm);
		}

		/// <summary>
		/// Reacts only to the shown agent's haven. It rebuilds the equipment slots when the
		/// equipped ids change, then refreshes the stat-up count, since equipment can affect it.
		/// </summary>
		void OnItemChangeList(GEvent evt)
		{
			CAHaven hv = evt.GetValue<CAHaven>();
			if (hv == null || agent == null || hv.Id != agent.Id_Haven)
				return;

			long[] new_item_ids_in_agents = hv.GetItemIdsInAgent(agent.Id);
			if (!object.Equals(_item_ids_in_agents, new_item_ids_in_agents))
				OnChangeEquips(agent, hv);
			_item_ids_in_agents = new_item_ids_in_agents;

			RefreshCountStatUp();
		}

		/// <summary>
		/// Gladia changes in the agent's haven always rebuild the gladia slots and refresh the
		/// stat-up count.
		/// </summary>
		void OnGladiaChangeList(GEvent evt)
		{
			CAHaven hv = evt.GetValue<CAHaven>();
			if (hv == null || agent == null || hv.Id != agent.Id_Haven)
				return;
			OnChangeGladias(agent, hv);
			RefreshCountStatUp();
		}

		/// <summary>
		/// Shows the haven's stat-up count for this agent as an orange badge on the stat-up button;
		/// does nothing without an agent or haven.
		/// </summary>
		void RefreshCountStatUp()
		{
			if (agent == null)
				return;
			CAHaven hv = CAPlay.GetHaven(agent.Id_Haven);
			if (hv == null)
				return;
			int count = hv.GetAgentCountStatUp(agent);
			btn_stat_up.SetCount(count, CAIndicatorNewCount.Color.orange);
		}

		/// <summary>
		/// Only dispatches EVENT_CLOSE; disposal is left to the close listener.
		/// </summary>
		void OnAgentRemove(GEvent evt)
		{
			CAUO_Agent ag = evt.GetValue<CAUO_Agent>();
			if (ag == null || ag.Id != Id_agent)
				return;

			dispatchEvent(ViewAgentDetail.EVENT_CLOSE);
		}

		/// <summary>
		/// A full refresh through SetAgent, which looks up the agent's haven again.
		/// </summary>
		void OnAgentUpdate(GEvent evt)
		{
			CAUO_Agent ag = evt.GetValue<CAUO_Agent>();
			if (ag == null || ag.Id != Id_agent)
				return;

			SetAgent(ag);
		}

		/// <summary>
		/// Builds nothing itself, so it does nothing before InitSlots has run. When the gladia
		/// feature is off, all four slots are hidden. Otherwise the first GladiaCount slots are
		/// shown. For example, GladiaCount 2 shows slots 1 and 2 and hides slots 3 and 4.
		/// </summary>
		public void OnChangeGladias(CAUO_Agent ag, CAHaven hv)
		{
			if (ag == null || hv == null)
				return;

			if (slots_gladia == null)
				return;
			for (int i = 0; i < 4; i++)
			{
				ViewAgentDetailGladiaSlot slot = slots_gladia[i];
				if (!CAPlayConst.isEnableGladia)
					GUnity.ActiveOff(slot);
				else if (i < ag.GladiaCount)
				{
					GUnity.ActiveOn(slot);
					slot.Set(hv.GetGladiaInAgent(ag.Id, slot.slotNo));
				}
				else
					GUnity.ActiveOff(slot);
			}
		}

		/// <summary>
		/// A slot is EQUIP when it holds an item or its index is below SlotCount. The slot at index
		/// SlotCount becomes ADD, and the rest are LOCK. For example, SlotCount 3 gives indices 0-2
		/// EQUIP, 3 ADD, and 4-5 LOCK unless an item is already in them.
		/// </summary>
		public void OnChangeEquips(CAUO_Agent ag, CAHaven hv)
		{
			if (ag == null || hv == null)
				return;

			if (slots_equip == null)
				return;
			for (int i = 0; i < 6; i++)
			{
				ViewAgentDetailEquipSlot slot = slots_equip[i];
				if (slot == null)
					continue;
				CAUO_Item_Equip eq = hv.GetItemEquipInAgent(ag.Id, slot.slotNo);
				slot.SetItem(eq);
				if (eq != null || i < ag.SlotCount)
					slot.status = ViewAgentDetailEquipSlot.STATUS.EQUIP;
				else if (i == ag.SlotCount)
					slot.status = ViewAgentDetailEquipSlot.STATUS.ADD;
				else
					slot.status = ViewAgentDetailEquipSlot.STATUS.LOCK;
			}
		}

		/// <summary>
		/// Does nothing when the agent's haven cannot be found.
		/// </summary>
		public void SetAgent(CAUO_Agent ag)
		{
			if (ag == null)
				return;
			SetAgent(ag, CAPlay.GetHaven(ag.Id_Haven));
		}

		/// <summary>
		/// Everything before the assignment of agent below treats the agent field as the previously
		/// shown agent, and everything after it reads the new one.
		/// </summary>
		public void SetAgent(CAUO_Agent ag, CAHaven hv)
		{
			if (ag == null || hv == null)
				return;
			if (_isNotUpdate)
				return;

			InitSlots();

			// Must be computed before the agent field is overwritten; it decides whether a
			// greeting dialog is shown.
			bool isFirstShow = agent == null || agent.Id != ag.Id;

			GUnity.ActiveOn(go_ui);

			GNGUI.SetText(lb_tier, ag.Tier);

			GNGUI.SetText(lb_name, ag.NameAgent);
			GNGUI.SetText(lb_name_sub, ag.config.SubName);
			GUnity.SetActive(tx_unique, ag.IsUnique);

			// Moves the level label further right when the unique badge is shown.
			GUnity.SetX(lb_level, ag.IsUnique ? 111 : 63);

			GNGUI.SetText(lb_level, ag.Level);
			GNGUI.SetText(lb_level_max, "MAX" + ag.MaxLevel);

			// For example, an Exp_rate of 0.5 gives a width of 107, and any rate above 1 stays at
			// 214. The alpha of 0 hides the gauge entirely at zero exp.
			tx_exp_gauge.width = Math.Min(W_EXP_GAUGE, (int)(W_EXP_GAUGE * ag.Exp_rate));
			tx_exp_gauge.alpha = ag.Exp_rate > 0 ? 1.0f : 0f;

			GNGUI.SetText(lb_fatigue, ag.Fatigue);
			// For example, Fatigue 30 of FatigueMax 60 gives 96 × 0.5 = 48 px. The gauge is hidden
			// when fatigue is 0.
			tx_fatigue_gauge.width = Math.Min(W_FATIGUE_GAUGE, (int)(W_FATIGUE_GAUGE * ((float)ag.Fatigue / (float)ag.FatigueMax)));
			tx_fatigue_gauge.alpha = ag.Fatigue > 0 ? 1.0f : 0f;
			// The restore button is shown only when the agent needs medical care; its handler
			// checks the same flag.
			GUnity.SetActive(btn_fatigue_restore, ag.isNeedMedical);

			type_atk.selected_type = ag.AttackType;
			type_pos.selected_type = ag.config.Range;
			type_size.size = ag.config.Size;

			for (int i = 0; i < CONSTANT.ACTOR_ATTR_DEF_COUNT; ++i)
				GNGUI.SetText(labels_atk_regist[i], ag.stat_total.DefAttr.GetAt(i));

			for (int i = 0; i < 5; i++)
			{
				ViewAgentSkillSlot slot = slots_sk[i];
				slot.SetSkill(ag.GetSkillAt(i));
			}

			OnChangeEquips(ag, hv);

			OnChangeGladias(ag, hv);

			GNGUI.SetText(lb_total_stat, ag.baseStatTotal);

			GNGUI.SetText(lb_atk, ag.stat_total.Dps);
			GNGUI.SetText(lb_def, ag.stat_total.Def);
			GNGUI.SetText(lb_hp, ag.stat_total.Hp);

			GNGUI.SetText(lb_power, ag.TotalScore);

			//상처 정보.
			if (_imgs_injury != null)
			{
				// Old injury images are unhooked and disposed in reverse order before new ones are
				// created, so the list always mirrors ag.injury.
				for (int i = _imgs_injury.Count - 1; i >= 0; i--)
				{
					ImgAgentInjury img = _imgs_injury[i];
					eventManager.RemoveEventListener(_imgs_injury[i]);
					img.Dispose();
				}
				_imgs_injury.Clear();
			}

			if (ag.injury != null)
			{
				for (int i = 0, iEnd = ag.injury.Count; i < iEnd; i++)
				{
					ImgAgentInjury img = GMonoBehaviour.New<ImgAgentInjury>(
						"Scenes/Sim/View/ImgAgentInjury"
						, go_injury.transform
						, null
					);
					img.Set(ag.injury[i]);
					// Injury images stack downward 70 px apart: the first at y 0, the third at y
					// -140.
					img.SetXY(0, -70 * i);
					GNGUI.AddDepth(img, 100);
					eventManager.AddEventListener(img, EVENT_CLICK, OnClickInjury);

					if (_imgs_injury == null)
						_imgs_injury = new List<ImgAgentInjury>();
					_imgs_injury.Add(img);
				}
			}

			// Only dims the button for unique agents; the click listener stays active.
			btn_name_change.alpha = (ag.config.IsUnique ? 0.5f : 1.0f);

			// Hides the portrait and shows the loader until the texture callback runs.
			if(agent == null || _ImgName_Display != ag.ImgPath)
			{
				GUnity.ActiveOff(texture_chr);
				GUnity.ActiveOn(go_loading);
				_ImgName_Display = ag.ImgPath;
				CACFG_Grp_Chr grp_chr = CACFG_Grp_Chr.Get(ag.ImgPath);
				_grp_chr = grp_chr;
				CAPlay.rsc.SetTextureFullPath(
					texture_chr
					, ag.ImgPath
					, (GLoaderTexture gtx) =>
					{
						// The loader is hidden even when loading fails; the portrait is shown only
						// when a texture arrived. The texture then starts black and a 30-step
						// GMotion is set toward RGB 1,1,1.
						GUnity.ActiveOff(go_loading);
						if (gtx.hasTexture)
						{
							GUnity.ActiveOn(texture_chr);
							if (_grp_chr != null)
								_grp_chr.SetTexturePosWithFace(texture_chr, 0f, 140f, 1f);

							GMotion motion = GMotion.New(texture_chr, 30);
							texture_chr.color = new Color(0, 0, 0);
							motion.SetMotionColorRGB(1, 1, 1, 0);
						}
					}
					, 0, 0
					, false
				);
			}

			// Scans every creation config that can upgrade this agent's Tid and keeps the highest
			// status by enum order. It stops early at S6_EXCUTEABLE. With no matching config, the
			// status stays S1_NO_VIEW and the button stays hidden.
			CAHaven.ExcuteStatus status_create_agent = CAHaven.ExcuteStatus.S1_NO_VIEW;
			List<CACFG_Create_Agent> lstCfg = CACFG_Create_Agent.GetList();
			for (int i = lstCfg.Count - 1; i >= 0; --i)
			{
				CACFG_Create_Agent cfg = lstCfg[i];
				if (!cfg.GetUpgradeable(ag.Tid))
					continue;
				CAHaven.ExcuteStatus status = hv.CheckCreation(cfg, ag);
				if (status == CAHaven.ExcuteStatus.S6_EXCUTEABLE)
				{
					status_create_agent = status;
					break;
				}
				else if (status > status_create_agent)
					status_create_agent = status;
			}
			// An upgrade is offered only at max level. For example, an agent at level 10 of 30
			// with an executable recipe is downgraded to S3, so the button shows greyed.
			if (ag.Level < ag.MaxLevel && status_create_agent == CAHaven.ExcuteStatus.S6_EXCUTEABLE)
				status_create_agent = CAHaven.ExcuteStatus.S3_VIEW_BUT_CANNOT_DO;

			// S1 hides the button, S2 to S5 show it greyed, and S6 shows it at full colour. The
			// click handler itself does not read this status.
			switch (status_create_agent)
			{
				case CAHaven.ExcuteStatus.S1_NO_VIEW:
					GUnity.ActiveOff(btn_upgrade);
				break;
				case CAHaven.ExcuteStatus.S2_LIMIT_MAX_COUNT:
				case CAHaven.ExcuteStatus.S3_VIEW_BUT_CANNOT_DO:
				case CAHaven.ExcuteStatus.S4_DO_BUT_NO_HAVE_PRICE:
				case CAHaven.ExcuteStatus.S5_EXCUTE_BUT_NO_WORKER:
					GUnity.ActiveOn(btn_upgrade);
					if (btn_upgrade != null)
						btn_upgrade.color = new Color(0.5f, 0.5f, 0.5f);
					break;
				case CAHaven.ExcuteStatus.S6_EXCUTEABLE:
					GUnity.ActiveOn(btn_upgrade);
					if (btn_upgrade != null)
						btn_upgrade.color = new Color(1, 1, 1);
					break;
			}

			// The button is dimmed while the agent manages a building; OnClickGraduate then
			// refuses with an explanatory alert.
			bool betService = hv.GetBuildAgentManaging(ag) != null;
			if(btn_graduate != null)
			{
				btn_graduate.DisableButtonTween();
				btn_graduate.alpha = betService ? 0.5f : 1.0f;
			}

			if (_info != null)
				ViewAgentInfo.Refresh(_info, ag);

			// Assigned only now. RefreshCountStatUp, RefreshEquipSlotExtendHelper and
			// DisplaySkillContext read the agent field, so they must stay after this line.
			agent = ag;

			RefreshCountStatUp();

			RefreshEquipSlotExtendHelper();

			// display skill
			if (mode_selector == SelectorAgent.MODE.MANAGE_SELECT)
			{
				for (int i = 0; i < 5; i++)
				{
					ViewAgentSkillSlot slot = slots_sk[i];
					if (slot != null && slot.skill != null && slot.skill.sk_type == CASkillType.manager)
					{
						DisplaySkillContext(slot);
						break;
					}
				}
			}

			// The greeting dialog appears only when a different agent is shown, and uses the hurt
			// variant for a fatal injury.
			if (isFirstShow)
			{
				if (_dialog != null)
					_dialog.Dispose();
				_dialog = CATextDialog.NewDialog(transform, ag.isInjuryFatal ? CA.Texts.CAD_DialogAgent.TYPE.VIEW_HURT : CA.Texts.CAD_DialogAgent.TYPE.VIEW, ag, -55, 150, 180);
			}
		}

		/// <summary>
		/// Destroys the action buttons, moves the info button to x 244 and hides the slot-extension
		/// markers. The equipment and gladia click handlers then return early.
		/// </summary>
		public void SetToViewOnly()
		{
			isViewOnly = true;

			GUnity.DestroyGameObject(btn_fatigue_restore);
			GUnity.DestroyGameObject(btn_graduate);
			GUnity.DestroyGameObject(btn_item_use);
			GUnity.DestroyGameObject(btn_stat_up);
			GUnity.DestroyGameObject(btn_upgrade);

			GUnity.SetX(btn_info_detail, 244);

			SetEquipSlotAddable(false);
		}

		/// <summary>
		/// If the UI is visible, it is hidden and the portrait animates to scale 0.5625 at the
		/// origin. Otherwise the UI returns and the portrait moves back to its face position: x =
		/// (512 - FaceX) × Scale and y = (FaceY - 512) × Scale + 140. For example, FaceX 400, FaceY
		/// 600 and Scale 0.5 give (56, 184).
		/// </summary>
		void OnClickToggleViewChr(GEvent ev)
		{
			bool is_off = GUnity.GetActive(go_ui);
			GMotion motion = GMotion.New(texture_chr, 10);
			if (is_off)
			{
				// on
				motion.SetMotionScales(0.5625f, 0);
				motion.SetMotionXY(0, 0, 0);
			}
			else if (_grp_chr != null)
			{
				// off
				motion.SetMotionScales(_grp_chr.Scale, 0);
				motion.SetMotionXY((512 - _grp_chr.FaceX) * _grp_chr.Scale, (_grp_chr.FaceY - 512) * _grp_chr.Scale + 140, 0);
			}

			// The UI toggles even when _grp_chr is null and no motion was set.
			GUnity.SetActive(go_ui, !is_off);
		}

		/// <summary>
		/// Returns true and shows a toast while the agent has an unfinished action or transport;
		/// otherwise returns false.
		/// </summary>
		bool CheckBusy()
		{
			if (agent != null && agent.isActing && !agent.acting.isComplete)
			{
				CAToast.New(CAText.Get("IS_ACTING_AGENT"), 240);
				return true;
			}
			if (agent != null && agent.isTransport && !agent.transport.isComplete)
			{
				CAToast.New(CAText.Get("IS_TRANSPORT_AGENT"), 240);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Acts as a toggle: a second click closes the open list instead of opening another.
		/// </summary>
		void OnClickViewInfoDetail(GEvent evt)
		{
			if (_info != null)
			{
				_info.StartDispose (eventManager);
				_info = null;
				return;
			}
			if (agent == null)
				return;
			ViewTextList view = ViewAgentInfo.New(agent, CAPlay.trans);
			view.window_view_position = this.window_view_position;
			view.isSelfDispose = true;
			GNGUI.BringForward(view, true);
			view.StartAppear ();
			_info = view;
		}
		/// <summary>
		/// Replaces any open stat-up popup. The dispose listener resets _pop_statup, and each
		/// OnStatUp event shows a fresh stat-added dialog.
		/// </summary>
		void OnClickStatUp(GEvent evt)
		{
			if (agent == null)
				return;
			if (CheckBusy())
				return;

			if (_pop_statup != null)
				_pop_statup.Dispose(eventManager);
			PopAgentStatUP pop = GMonoBehaviour.New<PopAgentStatUP>(
				"Scenes/Sim/Pop/PopAgentStatUP"
				, CAPlay.trans
				, null
			);

			GNGUI.BringForward(pop, true);
			pop.Init(agent);

			eventManager.AddEventListener(pop, EVENT_DISPOSE, (GEvent evt_dispose) =>
			{
				eventManager.RemoveEventListener(evt_dispose.currentTarget);
				_pop_statup = null;
			});
			eventManager.AddEventListener(pop, "OnStatUp", (GEvent evt_stat_up) =>
			{
				if (agent != null)
				{
					if (_dialog != null)
						_dialog.Dispose();
					_dialog = CATextDialog.NewDialog(this.transform, CA.Texts.CAD_DialogAgent.TYPE.ADD_STAT, agent, -55, 150, 180);
				}
			});
			_pop_statup = pop;
		}

		/// <summary>
		/// The item the player selects in the popup is handed to OnUseItemToAgent.
		/// </summary>
		void OnClickItemUse(GEvent evt)
		{
			if (agent == null)
				return;

			if (CheckBusy())
				return;

			PopSelectorItem pop = PopSelectorItem.NewAgent(
				ViewListItem.LIST_MODE.use_agent
				, CAText.Get("TITLE_POP_SELECT_ITEM_AGENT_USE")
				, agent.Id_Haven
				, Id_agent
			);
			eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
			eventManager.AddEventListener(pop, "OnSelectItem", (GEvent e)=>
			{
				CAUO_Item it = e.GetValue<CAUO_Item>();
				OnUseItemToAgent(it);
			});
			pop.StartAppear(btn_item_use.transform);
		}

		/// <summary>
		/// Also called after an upgrade or graduation, so those flows close this window the same
		/// way the close button does.
		/// </summary>
		void OnClickClose(GEvent evt = null)
		{
			dispatchEvent(EVENT_CLOSE);
			if (isSelfDispose)
				StartDispose(null);
		}

		/// <summary>
		/// Shows the exp values with a whole percentage; for example, an Exp_rate of 0.456 shows
		/// 45.
		/// </summary>
		void OnClickViewExp(GEvent evt)
		{
			if (agent == null)
				return;
			CAContext ctx = CAContext.New(btn_view_exp);
			ctx.SetDescOnly();
			ctx.AddDesc(CAText.Get("AGENT_EXP"), "638AFB", true);
			ctx.AddDesc(CAText.Get("HELP_AGENT_EXP", agent.Exp, agent.Exp_Max, (int)(agent.Exp_rate * 100)), null, true);
		}

		void OnClickFatigueRestore(GEvent evt)
		{
			if (agent == null || !agent.isNeedMedical)
				return;
			// Number of spheres needed, rounded up. For example, FatigueMax 100, Fatigue 35 and 10
			// per sphere give ceil(6.5) = 7.
			int i_needCount = (int)(Math.Ceiling((double)(agent.FatigueMax - agent.Fatigue) / CAUO_Agent.FATIGUE_PER_SPHERE));
			PopBasic pop_basic = PopBasic.Confirm(null, CAText.Get("MSG_FATIGUE_RESTORE_SOLO", i_needCount)
			);
			eventManager.AddEventListener(pop_basic, EVENT_DISPOSE, OnDisposeTarget);
			eventManager.AddEventListener(pop_basic, "OnYes", (GEvent ev) =>
			{
				if (agent == null)
					return;
				CAUIUtil.ProcAgentsRestore(agent.Id);
			});
		}

		/// <summary>
		/// Exp items ask for a count between 1 and the owned count; every other item is used once
		/// right away.
		/// </summary>
		void OnUseItemToAgent(CAUO_Item it)
		{
			if(it == null || agent ==null)
				return;
			CAHaven hv = CAPlay.GetHaven(agent.Id_Haven);
			if (hv == null)
				return;

			int i_item_max_count = it.item_count;
			if (it.config_item.UseType == "exp")
			{
				PopCountSelect pop = PopCountSelect.New(
					CAText.Get("TITLE_COUNTSELECT_ITEM_AGENT_USE")
					, CAText.Get("TEXT_COUNTSELECT_ITEM_AGENT_USE")
					, CAText.Get("TEXT_USE")
				);
				pop.SetCountMax(i_item_max_count, 1);
				pop.SetResultAsItem(it.Tid, 1);
				eventManager.AddEventListener(pop, "OnNo", (GEvent ev_no)=>
				{
					if (eventManager != null)
						eventManager.RemoveEventListener(ev_no.currentTarget);
					ev_no.currentTarget.Dispose();
				});
				eventManager.AddEventListener(pop, "OnYes", (GEvent ev_yes)=>
				{
					// A selected count of zero or less keeps the popup open.
					if (pop == null)
						return;
					int i_next_count = (int)pop.selected_count;
					if (i_next_count <= 0)
						return ;
					eventManager.RemoveEventListener(pop);
					pop.Dispose();
					ReqAgentItemUse(it, agent, i_next_count);
				});
			}
			else
				ReqAgentItemUse(it, agent, 1);
		}

		/// <summary>
		/// The names are captured before the request so the result messages do not depend on the
		/// agent field at response time. The single effect token and the extra effect array are
		/// merged into one list, single effect first.
		/// </summary>
		void ReqAgentItemUse(CAUO_Item it, CAUO_Agent ag, int i_use_count)
		{
			if (it == null || ag == null || i_use_count <= 0)
				return;
			string s_agent_name = agent.Name;
			string s_item_name = it.Name;

			CAPlay.net.Req_Agent_ItemUse(it.Id, it.Tid, agent.Id, i_use_count).Add(new CAWebResultCallBack((CAWebResult wrlt)=>
			{
				if (wrlt.CheckError())
					return;
				List<AgentItemUseEffect> arr_effect = new List<AgentItemUseEffect>();
				JToken jt_effect = GJSConvert.FirstTokenInTree(wrlt.result, GString.EnumToString(CONSTANT.PACKET_CODE.ITEM_USE_EFFECT));
				if (jt_effect != null)
					arr_effect.Add(new AgentItemUseEffect(jt_effect));
				JArray jarr_effect_more = GJSConvert.FirstArrayInTree(wrlt.result, GString.EnumToString(CONSTANT.PACKET_CODE.HAVENAGENT_ITEM_USE_RESULT_ARR_EFFECT));
				if (jarr_effect_more != null)
				{
					for (int i = 0, iEnd = jarr_effect_more.Count; i < iEnd; ++i)
						arr_effect.Add(new AgentItemUseEffect(jarr_effect_more[i]));
				}
				OnRecvUseItem(arr_effect, s_agent_name, s_item_name);
			}));
		}

		/// <summary>
		/// Consumes the list one effect per call. Non-exp effects show a toast, and the next call
		/// follows after a 10-unit GDelayFunction. An exp effect with a level-up shows an alert and
		/// continues only when that alert is disposed. The chain ends when the list is empty.
		/// </summary>
		void OnRecvUseItem(List<AgentItemUseEffect> arr_jt, string s_agent_name, string s_item_name)
		{
			if (arr_jt.Count <= 0)
				return;

			AgentItemUseEffect effect = arr_jt[0];
			arr_jt.RemoveAt(0);
			switch (effect.UseEffect)
			{
				default:
					CAToast.New(CAText.Get("MSG_ITEM_USE_TO_AGENT", s_agent_name, s_item_name), 240);
					break;
				case CONSTANT.USE_EFFECT.AGENT_EXP:
					{
						foreach (AgentItemUseEffectLine line in effect.lines)
						{
							CAUO_Agent effect_agent = CAPlay.GetAgent(line.Id_Agent);
							if (effect_agent == null)
								continue;
							if (line.IsLevelUp)
							{
								// A level-up is reported only if no queued effect still contains
								// one. For example, with three effects that each level the agent,
								// the first two skip their level-up line and only the third shows
								// the alert.
								int i_remain_idx = arr_jt.FindIndex((AgentItemUseEffect ef)=>
								{
									return ef.lines.FindIndex((AgentItemUseEffectLine l)=>
									{
										return l.IsLevelUp;
									}) > -1;
								});
								if (i_remain_idx > -1)
									continue;
								if (agent != null)
								{
									if (_dialog != null)
										_dialog.Dispose();
									_dialog = CATextDialog.NewDialog(this.transform, CA.Texts.CAD_DialogAgent.TYPE.LEVEL_UP, agent, -55, 150, 600);
								}
								System.Text.StringBuilder txt = new System.Text.StringBuilder();
								txt.Append(CAText.Get("MSG_AGENT_GET_EXP_AND_LVUP", agent.NameAgent, line.AddedExp, line.ResultLevel));
								// The previous level-up info is read and cleared, so it is
								// appended to one alert only.
								CAUO_Agent.InfoPrevLvUp info_prev_lv_up = effect_agent.GetLvUpInfoAndClear();
								if (info_prev_lv_up != null)
								{
									txt.Append("\n");
									txt.Append("\n");
									txt.Append(info_prev_lv_up.GetText(effect_agent));
								}

								PopBasic pop_alert = PopBasic.Alert(null, txt.ToString());
								pop_alert.addEventListener(EVENT_DISPOSE, (GEvent ev)=>
								{
									OnRecvUseItem(arr_jt, s_agent_name, s_item_name);
								});
								return ;
							}
							else
							{
								CAToast.New(CAText.Get("MSG_AGENT_GET_EXP", agent.NameAgent, line.AddedExp, (int)(agent.Exp_rate * 100)), 120);
							}
						}
					}
					break;
			}
			GDelayFunction.New(this, 10, ()=>
			{
				OnRecvUseItem(arr_jt, s_agent_name, s_item_name);
			});
		}

		/// <summary>
		/// The OK handler unhooks and disposes the popup and ignores an empty name. The success
		/// toast comes later through OnRecvWebData.
		/// </summary>
		void OnClickNameChange(GEvent evt)
		{
			if (agent == null)
				return;

			if (CheckBusy())
				return;

			PopTextInput pop = PopTextInput.New();
			pop.SetTexts(
				CAText.Get("INPUT_AGENT_NAME_CHANGE_TITLE")
				, CAText.Get("INPUT_AGENT_NAME_CHANGE_MID")
				, agent.NameAgent
			);
			eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
			eventManager.AddEventListener(pop, "OnOk", (GEvent e)=>
			{
				eventManager.RemoveEventListener(e.currentTarget);
				if (agent == null)
					return;
				PopTextInput popInput = e.GetTarget<PopTextInput> ();
				string name = popInput.text_input;
				e.currentTarget.Dispose();
				if (string.IsNullOrEmpty(name))
					return;
				CAPlay.net.Req_Agent_NameChange(agent.Id, name);
			});
		}

		/// <summary>
		/// Opens the upgrade creation popup for this agent and then closes the detail window.
		/// </summary>
		void OnClickUpgrade(GEvent evt)
		{
			if (CheckBusy())
				return;
			if (agent == null)
				return;
			PopCreate.NewForUpgrade(
				agent.Id_Haven
				, SelectorCreate.MODE.agent_upgrade
				, agent
			);
			OnClickClose();
		}

		/// <summary>
		/// Graduation requires at least 5 agents in the haven, no managed building and no equipped
		/// items. Only then are the reward details fetched and a confirmation listing the rewards
		/// shown.
		/// </summary>
		void OnClickGraduate(GEvent evt)
		{
			if (CheckBusy())
				return;

			CAHaven hv = CAPlay.GetHaven(agent.Id_Haven);
			if (hv == null)
				return;

			int i_cnt_agent = hv.GetAgentCount();
			if (i_cnt_agent < 5)
			{
				PopBasic.Alert(
					CAText.Get("TITLE_AGENT_CANNOT_GRADUEATE")
					, CAText.Get("MSG_AGENT_CANNOT_GRADUEATE_MIN", 5)
				);
				return;
			}

			CAUO_Building bd = hv.GetBuildAgentManaging(agent);
			if (bd != null)
			{
				PopBasic.Alert(
					CAText.Get("TITLE_AGENT_CANNOT_GRADUEATE")
					, CAText.Get("MSG_AGENT_CANNOT_GRADUEATE_MANAGER", bd.Name_Build)
				);
				return;
			}
			if (hv.GetItemCountInAgent(agent.Id) > 0)
			{
				PopBasic.Alert(
					CAText.Get("TITLE_AGENT_CANNOT_GRADUEATE")
					, CAText.Get("MSG_AGENT_CANNOT_GRADUEATE_EQUIP")
				);
				return;
			}

			CAPlay.net.Req_Agent_Graduate_Info(Id_agent).Add(new CAWebResultCallBack((CAWebResult wrlt)=>
			{
				if (wrlt.CheckError())
					return;

				JToken jt = GJSConvert.FirstTokenInTree(wrlt.result, GString.EnumToString(CONSTANT.PACKET_CODE.HAVENAGENT_GRADUATE_INFO));
				CASD_RewardBase reward = new CASD_RewardBase(GJSConvert.GetObject(jt, "Reward"));

				// For example, 6 agents give the low-count text with 6 and 8 filled in, while 9
				// agents give the plain confirmation.
				string s_text_msg = i_cnt_agent <= COUNT_AGENT_RECOMMAND_MIN ? CAText.Get("CONFIRM_AGENT_GRADUATE_LOW", i_cnt_agent, COUNT_AGENT_RECOMMAND_MIN) : CAText.Get("CONFIRM_AGENT_GRADUATE");
				CAPopFactory popf_grad_agent = new CAPopFactory(CAText.Get("TITLE_CONFIRM_AGENT_GRADUATE"), s_text_msg, 34);
				popf_grad_agent.AddIconsReward(reward);
				popf_grad_agent.EndWithConfirm();

				PopBasic pop = popf_grad_agent.popup;
				eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
				eventManager.AddEventListener(pop, "OnYes", OnYesAgentGradueate);
			}));
		}

		/// <summary>
		/// Unique agents must type a random code before graduating. Next(1000, 9999) yields 1000 to
		/// 9998. A wrong entry shows a toast and leaves the input open.
		/// </summary>
		void OnYesAgentGradueate(GEvent evt)
		{
			if (CheckBusy())
				return;
			if (agent == null)
				return;
			if (agent.IsUnique)
			{
				PopTextInput pop_input = PopTextInput.New();
				int next_key = (new System.Random()).Next(1000, 9999);
				string s_rand_delete_code = next_key.ToString ();
				pop_input.SetTexts(null, CAText.Get("CONFIRM_AGENT_GRADUATE_UNIQUE", s_rand_delete_code), string.Empty);
				pop_input.SetButtonTexts(CAText.Get("TEXT_CONFIRM"), CAText.Get("TEXT_CANCEL"));
				if (pop_input.item_slot != null)
				{
					pop_input.item_slot.SetByUserObject(agent);
					pop_input.item_slot.OnViewArea();
				}
				pop_input.addEventListener("OnOk", (GEvent e)=>
				{
					PopTextInput pop_inner = e.GetTarget<PopTextInput>();
					string s_rand_delete_comp = pop_inner.text_input;
					if (s_rand_delete_comp != s_rand_delete_code)
					{
						CAToast.New(CAText.Get("MSG_RAND_CODE_INCORRECT"), 240);
						return ;
					}
					pop_inner.Dispose();
					ProcAgentGradueate();
				});
			}
			else
				ProcAgentGradueate();
		}

		/// <summary>
		/// The name is captured before the request for the success alert; on success the window
		/// closes.
		/// </summary>
		void ProcAgentGradueate()
		{
			if (agent == null)
				return;
			string s_name_agent = agent.NameAgent;
			CAPlay.net.Req_Agent_Graduate(Id_agent).Add(new CAWebResultCallBack((CAWebResult wrlt)=>
			{
				if (wrlt.CheckError())
					return;
				PopBasic.Alert(CAText.Get("TITLE_AGENT_GRADUATE"), CAText.Get("MSG_AGENT_GRADUATE", s_name_agent));
				OnClickClose();
			}));
		}

		void OnClickSkillSlot(GEvent evt)
		{
			DisplaySkillContext(evt.GetTarget<ViewAgentSkillSlot>());
		}

		/// <summary>
		/// Skill descriptions are shown at the agent's current level.
		/// </summary>
		void DisplaySkillContext(ViewAgentSkillSlot slot)
		{
			if (slot == null || slot.skill == null || agent == null)
				return;

			CAContext ctx = CAContext.New(slot);
			ctx.SetDescOnly();
			ctx.AddDescSkill(slot.skill, agent.Level);
		}

		/// <summary>
		/// Marks only the given slot as selected, and a null argument clears every slot. It reads
		/// slots_equip without a null check, so InitSlots must have run first.
		/// </summary>
		void RefreshEquipSlotSelected(ViewAgentDetailEquipSlot slotSelected = null)
		{
			for (int i = 0, iEnd = slots_equip.Length; i < iEnd; ++i)
			{
				ViewAgentDetailEquipSlot slot = slots_equip[i];
				if (slot != null)
					slot.isSelected = (slotSelected == slot);
			}
		}

		/// <summary>
		/// Returns the first selected equipment slot, or null when none is selected.
		/// </summary>
		ViewAgentDetailEquipSlot GetSelectedEquipSlotSelected()
		{
			for (int i = 0, iEnd = slots_equip.Length; i < iEnd; ++i)
			{
				ViewAgentDetailEquipSlot slot = slots_equip[i];
				if (slot != null && slot.isSelected)
					return slot;
			}
			return null;
		}

		/// <summary>
		/// The markers are shown only when the agent has an equipment-slot requirement that the
		/// haven can execute right now.
		/// </summary>
		void RefreshEquipSlotExtendHelper()
		{
			if (agent == null)
				return;
			bool bDisplayEquipExtendHelp = false;
			if (agent.req_equip_slot != null)
			{
				CAHaven hv = CAPlay.GetHaven(agent.Id_Haven);
				CAHaven.ExcuteStatus eStatus = hv != null ? hv.CheckRequireServer(agent.req_equip_slot) : CAHaven.ExcuteStatus.S1_NO_VIEW;
				bDisplayEquipExtendHelp = eStatus == CAHaven.ExcuteStatus.S6_EXCUTEABLE;
			}
			SetEquipSlotAddable(bDisplayEquipExtendHelp);
		}

		void SetEquipSlotAddable(bool bDisplayEquipExtendHelp)
		{
			if (slots_equip != null)
			{
				for (int i = 0; i < 6; ++i)
				{
					ViewAgentDetailEquipSlot slot = slots_equip[i];
					if (slot == null)
						continue;
					GUnity.SetActive(slot.go_addable, bDisplayEquipExtendHelp);
				}
			}
		}

		/// <summary>
		/// On a non-EQUIP (ADD or LOCK) slot, the click clears the selection and offers a slot
		/// extension. On a filled slot, the first tap selects it and shows the release context, and
		/// a second tap on the same slot sends the unequip. On an empty EQUIP slot, it opens the
		/// item selector.
		/// </summary>
		void OnClickSlotEquip(GEvent evt)
		{
			if (isViewOnly)
				return ;

			if (CheckBusy())
				return;

			if (agent == null)
				return ;

			ViewAgentDetailEquipSlot slot = evt.GetTarget<ViewAgentDetailEquipSlot>();
			if (slot == null || agent == null || slots_equip == null)
				return;
			int i_slot_no = slot.slotNo;
			if (slot.status != ViewAgentDetailEquipSlot.STATUS.EQUIP)
			{
				RefreshEquipSlotSelected(null);
				if (agent.req_equip_slot != null)
					ConfirmEquipSlotAdd(agent.req_equip_slot);
			}
			else if (slot.item != null)
			{
				if (GetSelectedEquipSlotSelected() == slot)
					ProcEquipUnset(slot.item, i_slot_no);
				else
				{
					RefreshEquipSlotSelected(slot);
					slot.ShowReleaseContext();
				}
			}
			else
			{
				// select item.
				RefreshEquipSlotSelected(null);

				PopSelectorItem pop = PopSelectorItem.NewAgent(
					ViewListItem.LIST_MODE.equip_to_agent
					, CAText.Get("TITLE_POP_SELECT_ITEM_EQUIP")
					, agent.Id_Haven
					, Id_agent
				);
				eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
				// An item the agent cannot equip keeps the selector open with a toast. Otherwise
				// the selector closes and the item goes to CheckEquipSet, which ignores a null or
				// non-equipment item.
				eventManager.AddEventListener(pop, "OnSelectItem", (GEvent e)=>
				{
					CAUO_Item um = e.GetValue<CAUO_Item>();
					if (um != null && !um.CheckAgentEquipable(agent))
					{
						CAToast.New(CAText.Get("MSG_EQUIP_NEED_CHECK_REQUIRE"), 240);
						return;
					}
					OnDisposeTarget(e);
					e.currentTarget.Dispose();
					// proc
					CheckEquipSet(um, i_slot_no);
				});
				pop.StartAppear(slot.transform);
			}
		}

		/// <summary>
		/// S1 shows nothing, and S3 alerts with the required items. S2, S4 and S5 alert with the
		/// price, and S6 asks for confirmation before sending the request. On success, an alert and
		/// the slot-added dialog follow.
		/// </summary>
		void ConfirmEquipSlotAdd(CASD_Require req)
		{
			if (agent == null || req == null)
				return ;

			CAHaven hv = CAPlay.GetHaven(agent.Id_Haven);
			if (hv == null)
				return ;

			CAPopFactory popf = new CAPopFactory();
			CAHaven.ExcuteStatus eStatus = hv.CheckRequireServer(req);
			switch (eStatus)
			{
				case CAHaven.ExcuteStatus.S1_NO_VIEW:
					return ;
				case CAHaven.ExcuteStatus.S3_VIEW_BUT_CANNOT_DO:
					popf.InitAsPopCommon(CAText.Get("TITLE_AGENT_SLOTADD_FAILED"), CAText.Get("MSG_AGENT_SLOTADD_REQUIRED"), 34);
					popf.AddIconsTIDCount(req.Requires);
					popf.CheckUserStatus(hv);
					popf.EndWithAlert();
					return ;
				case CAHaven.ExcuteStatus.S2_LIMIT_MAX_COUNT:
				case CAHaven.ExcuteStatus.S4_DO_BUT_NO_HAVE_PRICE:
				case CAHaven.ExcuteStatus.S5_EXCUTE_BUT_NO_WORKER:
					popf.InitAsPopCommon(CAText.Get("TITLE_AGENT_SLOTADD_FAILED"), CAText.Get("MSG_AGENT_SLOTADD_PRICE"), 34);
					break;
				case CAHaven.ExcuteStatus.S6_EXCUTEABLE:
					popf.InitAsPopCommon(null, CAText.Get("CONFIRM_AGENT_SLOTADD"), 34);
					break;
			}
			popf.AddIconsServerRequire(req, false);
			if (eStatus == CAHaven.ExcuteStatus.S6_EXCUTEABLE)
			{
				popf.EndWithConfirm();
				PopBasic popb = popf.popup;
				eventManager.AddEventListener(popb, EVENT_DISPOSE, OnDisposeTarget);
				eventManager.AddEventListener(popb, "OnYes", (GEvent evt_yes)=>
				{
					CAPlay.net.Req_Agent_EqiupSlot_Add(agent.Id).Add(new CAWebResultCallBack((CAWebResult wrlt)=>
					{
						if (wrlt.CheckError(true))
							return;
						string s_ag_name = agent != null ? agent.NameAgent : string.Empty;
						PopBasic.Alert(CAText.Get("TITLE_AGENT_SLOTADDED"), CAText.Get("MSG_AGENT_SLOTADDED", s_ag_name));
						if (agent != null)
						{
							if (_dialog != null)
								_dialog.Dispose();
							_dialog = CATextDialog.NewDialog(this.transform, CA.Texts.CAD_DialogAgent.TYPE.ADD_SLOT, agent, -55, 150, 600);
						}
					}));
				});
			}
			else
			{
				popf.CheckUserStatus(hv);
				popf.EndWithAlert();
			}
		}

		/// <summary>
		/// Sends the request only; the success toast comes through OnRecvWebData.
		/// </summary>
		void ProcEquipUnset(CAUO_Item_Equip it_eq, int i_slot_no)
		{
			if (it_eq == null || agent == null)
				return ;
			CAPlay.net.Req_Agent_EquipUnset(agent.Id, i_slot_no);
		}

		void CheckEquipSet(CAUO_Item it, int i_slot_no)
		{
			if (it == null || agent == null)
				return ;
			if (!(it is CAUO_Item_Equip))
				return ;
			CAUO_Item_Equip it_eq = (CAUO_Item_Equip)it;
			CAUIUtil.AgentEquipSet(it_eq, agent, i_slot_no);
		}

		/// <summary>
		/// Asks the server for the removal cost first. If the haven's Nyang is below the cost, a
		/// price popup is shown without a confirm. Otherwise the confirm popup leads to
		/// ReqInjuryRemove.
		/// </summary>
		public void OnClickInjury(GEvent evt)
		{
			if (agent == null)
				return;
			ImgAgentInjury img = evt.GetTarget<ImgAgentInjury>();
			if (img == null)
				return;
			CAUO_Agent.INJURY inj = img.injury;
			CAPlay.net.Req_Agent_Injury_GetPrice(agent.Id, inj).Add(new CAWebResultCallBack((CAWebResult wrlt)=>
			{
				if (wrlt.CheckError())
					return;

				int i_cost = GJSConvert.To<int>(GJSConvert.FirstTokenInTree(wrlt.result, GString.EnumToString(CONSTANT.PACKET_CODE.AGENT_INJURY_REPAIR_NYANG)));

				CAHaven hv = CAPlay.GetHaven(agent.Id_Haven);
				if (hv == null)
					return ;
				if (hv.Nyang < i_cost)
					PopSinglePrice.NewForNyang(CAText.Get("TITLE_INJURY_REMOVE"), CAText.Get("MSG_CANNOT_INJURY_REMOVE", CAG.GetInjuryText(inj), i_cost), i_cost, true);
				else
				{
					PopBasic pop_basic = PopSinglePrice.NewForNyang(CAText.Get("TITLE_INJURY_REMOVE"), CAText.Get("MSG_CONFIRM_INJURY_REMOVE", CAG.GetInjuryText(inj), i_cost), i_cost, false);
					eventManager.AddEventListener(pop_basic, EVENT_DISPOSE, OnDisposeTarget);
					eventManager.AddEventListener(pop_basic, "OnYes", (GEvent evt_yes)=>
					{
						ReqInjuryRemove(agent.Id, inj);
					});
				}
			}));
		}

		/// <summary>
		/// On success, shows a toast naming the agent and the removed injury.
		/// </summary>
		void ReqInjuryRemove(long id, CAUO_Agent.INJURY inj)
		{
			CAPlay.net.Req_Agent_Injury_Remove(agent.Id, inj).Add(new CAWebResultCallBack((CAWebResult wrlt)=>
			{
				if (wrlt.CheckError())
					return;

				CAToast.New(CAText.Get("MSG_INJURY_REMOVED", agent.Name, CAG.GetInjuryText(inj)), 240);
			}));
		}

		/// <summary>
		/// A filled gladia slot shows its context popup. An empty one opens the gladia selector,
		/// sends the choice with this slot's number and disposes the selector.
		/// </summary>
		void OnClickSlotGladia(GEvent evt)
		{
			if (isViewOnly)
				return;

			if (CheckBusy())
				return;

			if (agent == null)
				return ;

			ViewAgentDetailGladiaSlot slot_this = evt.GetTarget<ViewAgentDetailGladiaSlot>();
			if (slot_this == null || agent == null || slots_gladia == null)
				return;
			int i_slot_no = slot_this.slotNo;
			if (slot_this.gladia != null)
			{
				CAContext ctx = CAContext.New(slot_this.transform);
				ctx.SetUserObject(slot_this.gladia);
			}
			else
			{
				// select item.
				PopSelectorGladia pop = PopSelectorGladia.NewAgent(
					ViewListItem.LIST_MODE.gladia_set
					, CAText.Get("TITLE_POP_SELECT_ITEM_AGENT_GLADIA")
					, agent.Id_Haven
					, Id_agent
				);
				eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
				eventManager.AddEventListener(pop, "OnSelectGladia", (GEvent e)=>
				{
					CAUO_Gladia gd = e.GetValue<CAUO_Gladia>();
					OnSetGladiaToAgent(gd, Id_agent, i_slot_no);
					e.currentTarget.Dispose();
				});
			}
		}
		/// <summary>
		/// The callback only checks for an error; nothing in this class refreshes the slots from
		/// the response.
		/// </summary>
		void OnSetGladiaToAgent(CAUO_Gladia gd, long l_Id_agent, int i_slot_no)
		{
			if(gd == null)
				return ;
			CAPlay.net.Req_Gladia_Set(gd.Id, l_Id_agent, i_slot_no).Add(new CAWebResultCallBack((CAWebResult wrlt)=>
			{
				wrlt.CheckError();
			}));
		}

		/// <summary>
		/// Shows a success toast for a name change or an unequip when the response has no error;
		/// other request codes are ignored.
		/// </summary>
		public void OnRecvWebData(GEvent evt)
		{
			CAWebResult wr = evt.GetValue<CAWebResult>();
			if (wr == null)
				return;
			switch (wr.request_code)
			{
				case CANet.REQ.AGENT_NAME_CHANGE:
					{
						if (wr.CheckError(true))
							return;
						CAToast.New(CAText.Get("MSG_AGENT_NAME_CHANGED"), 240);
					}
					break;
				case CANet.REQ.AGENT_EQUIP_UNSET:
					{
						if (wr.CheckError(true))
							return;
						CAToast.New(CAText.Get("MSG_AGENT_EQUIP_UNSET"), 240);
					}
					break;
			}
		}

		/// <summary>
		/// Parsed from one effect token: the effect type, plus one line per entry of its
		/// AgentResult dictionary.
		/// </summary>
		class AgentItemUseEffect
		{
			public CONSTANT.USE_EFFECT UseEffect;
			public List<AgentItemUseEffectLine> lines = new List<AgentItemUseEffectLine>();

			public AgentItemUseEffect(JToken jt)
			{
				UseEffect = GJSConvert.ToEnum<CONSTANT.USE_EFFECT>(jt, "UseEffect");
				Dic<string, JToken> dicjt = GJSConvert.GetDic(jt, "AgentResult");
				if (dicjt != null)
				{
					foreach (KeyValuePair<string, JToken> kvp in dicjt)
						lines.Add(new AgentItemUseEffectLine(kvp));
				}
			}
		}
		class AgentItemUseEffectLine
		{
			public long Id_Agent;
			public int AddedExp;
			public int ResultExp;
			public int ResultLevel;
			public bool IsLevelUp;

			/// <summary>
			/// The key is parsed as the agent id. An unparsable or non-positive id, or a non-object
			/// value, leaves the other fields at 0 and false, so such a line is never treated as a
			/// level-up.
			/// </summary>
			public AgentItemUseEffectLine(KeyValuePair<string, JToken> kvp)
			{
				long.TryParse(kvp.Key, out Id_Agent);
				if (Id_Agent <= 0 || kvp.Value.Type != JTokenType.Object) {
					return;
				}
				JToken jt = kvp.Value;
				AddedExp = GJSConvert.To<int>(jt, "AddedExp");
				ResultExp = GJSConvert.To<int>(jt, "ResultExp");
				ResultLevel = GJSConvert.To<int>(jt, "ResultLevel");
				IsLevelUp = GJSConvert.To<bool>(jt, "IsLevelUp");
			}
		}
	}
}
