using UnityEngine;
using System.Collections.Generic;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using static Zenbenia.Unity.GEvent;
using Zenbenia.Json;
using Zenbenia.Util;
using Newtonsoft.Json.Linq;
using CA.ServerData;
using CA.UI.Haviour;
using CA.UI.World;

namespace CA.UI.World
{
	/// <summary>
	/// 워(War) 명령 관련 동작
	/// </summary>
	public abstract class CAUIWarCmd : GMonoBehaviour
	{
		public const string EVENT_SHIP_BATTLE_START		= "OnShipBattleStart";	//! 선 싸움 시작을 알림
		public const string EVENT_SHIP_BATTLE_END		= "OnShipBattleEnd";	//! 선 싸움이 끝남을 알림

		//============================================================================================================
		//! 타겟 ID 정보
		//============================================================================================================
		/// <summary>
		/// 전쟁하려는 대상의 Haven 정보
		/// </summary>
		public long Id_Haven		{get; protected set;}
		/// <summary>
		/// 전쟁하려는 대상의 User 정보
		/// </summary>
		public long Id_User		{get; protected set;}

		/// <summary>
		/// 전쟁하려는 대상의 쉴드 상태
		/// </summary>
		public bool isShield {get; protected set;}

		/// <summary>
		/// 전쟁 대상 헤이븐에 대한 정보
		/// </summary>
		public CAHavenSimple haven {get; protected set;}

		/// <summary>
		/// Set just before a run request is sent. It is cleared only when that request fails or
		/// when the server sends no act-enter record. While it is set, every further
		/// ProcStartGeneral or ProcStartPillage call is ignored.
		/// </summary>
		private bool _isPrepareAct;

		//============================================================================================================
		//! 시전
		//============================================================================================================
		/// <summary>
		/// 전쟁 사용시 체크가 필요한 정보를 검사한다.
		/// </summary>
		/// <param name="type">전쟁 종류</param>
		protected void CheckWarEnable(CaGameLib.CONSTANT.PVP_TYPE type, EventFunction func)
		{
			// The research popup blocks only when a research tid is configured. If the tid is
			// empty, the checks below still run even while war is disabled.
			if(!CAPlayConst.isEnableWar && !string.IsNullOrEmpty(CAPlayConst.TidResearchWarEnable))
			{
				CACFG_Research tbl_research = CACFG_Research.Get(CAPlayConst.TidResearchWarEnable);
				CAPopFactory pop = new CAPopFactory(string.Empty, CAText.Get("MSG_WAR_DISABLE_TECH", (tbl_research != null) ? tbl_research.Name : string.Empty), 34);
				pop.AddIcon(CAPlayConst.TidResearchWarEnable);
				pop.EndWithAlert();
				return;
			}

			if(Id_User == CAPlay.user.Id)
			{
				// 대상이 자신의 헤이븐인 경우
				PopBasic.Alert(null, CAText.Get("MSG_WAR_DISABLE_TARGET_IS_MINE"));
				return;
			}

			// A revenge ticket against this user lets an attack go through despite the shield.
			// PopHavensNoShield and PopHavensRankLine use the same rule.
			if(isShield && !CAPlay.user.GetHasRevengeTicket(Id_User))
			{
				// 쉴드가 켜있음
				PopBasic.Alert(CAText.Get("TITLE_WAR_DISABLE_TARGET_IN_SHIELD"), CAText.Get("MSG_WAR_DISABLE_TARGET_IN_SHIELD"));
				return;
			}

			// This checks our own haven's shield, not the target's. Any non-scout action asks for
			// confirmation first, and func then runs only from "OnYes".
			if(type != CaGameLib.CONSTANT.PVP_TYPE.SCOUT && CAPlay.view_haven.Shield)
			{
				// 침략 종류는 쉴드 해제를 물음
				PopBasic pop = PopBasic.Confirm(CAText.Get("TITLE_CONFIRM_SHIELD_RELEASE"), CAText.Get("MSG_CONFIRM_SHIELD_RELEASE"));
				eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
				eventManager.AddEventListener(pop, "OnYes", func);
				return;
			}

			// No confirmation is needed, so func gets a null event. PrepareScout defaults to null,
			// and the other handlers do not read evt.
			func(null);
		}

		//============================================================================================================
		//! 명령
		//============================================================================================================
		/// <summary>
		/// 워, 정탐 명령을 시작.
		/// </summary>
		protected void OnClickWarScout(GEvent evt)
		{
			this.CheckWarEnable(CaGameLib.CONSTANT.PVP_TYPE.SCOUT, this.PrepareScout);
		}

		/// <summary>
		/// 워, 급습 명령을 시작.
		/// </summary>
		protected void OnClickWarGeneral(GEvent evt)
		{
			CheckWarEnable(CaGameLib.CONSTANT.PVP_TYPE.BATTLE, this.PrepareGeneral);
		}

		/// <summary>
		/// 워, 약탈 명령을 시작.
		/// </summary>
		protected void OnClickWarPillage(GEvent evt)
		{
			CheckWarEnable(CaGameLib.CONSTANT.PVP_TYPE.COMBAT, this.PreparePillage);
		}

		/// <summary>
		/// Both branches end the same way. The act record is kept for the offline reward, or the
		/// run lock is released if there is none. With a battle record, this happens only after the
		/// battle player is disposed.
		/// </summary>
		protected void OnRecvWarEnter(JObject root, CASD_ActEnter.ACT_TYPE t)
		{
			// 선 전투 기록 서버 데이터
			CASD_ShipBattleRecord sbr = CASD_ShipBattleRecord.New(root);

			// 시작 화면 유지 기록
			CASD_ActEnter ac = CASD_ActEnter.Get(root, t);

			if(sbr != null)
			{
				CAShipBattlePlayer air_battle = GMonoBehaviour.New<CAShipBattlePlayer>("Scenes/World/war/CAShipBattlePlayer", CAPlay.trans);

				// Runs when playback is disposed, so the END event and the act handling both wait
				// until the battle has finished.
				eventManager.AddEventListener(air_battle, EVENT_DISPOSE, (GEvent evt_end)=>{
					dispatchEvent(EVENT_SHIP_BATTLE_END);

					// 오프라인 보상 받기 준비
					if(ac != null) CAPlay.preparedAct = ac;
					else _isPrepareAct = false;
				});


				// 호출을 마지막에 해야한다. OnDestroy 이벤트에서 포탈 열기를 대기하기 때문
				air_battle.Init(sbr, CAPlay.view_haven, this.haven);

				// 선 전투 진행 이벤트 통보마지막에 해야한다. 바깥에서 soundman 정지시킬 때문
				dispatchEvent(EVENT_SHIP_BATTLE_START);
			}
			else
			{
				// 오프라인 보상 받기 준비
				if(ac != null) CAPlay.preparedAct = ac;
				else _isPrepareAct = false;
			}
		}

		/// <summary>
		/// 선제공격을 시작을 준비한다.
		/// </summary>
		protected void PrepareGeneral(GEvent evt)
		{
			CAPlay.net.Req_World_War_GeneralPrice(Id_Haven).Add(OnRecvGeneralPrice);
		}

		/// <summary>
		/// 선제공격 비용 정보 수신
		/// </summary>
		/// <param name="wrlt"></param>
		protected void OnRecvGeneralPrice(CAWebResult wrlt)
		{
			if(wrlt.CheckError(false, false))
				return;

			JObject jo_war = GJSConvert.FirstObjectInTree(wrlt.result, GString.EnumToString(CaGameLib.CONSTANT.PACKET_CODE.PVP_BATTLE_PRICE));

			if(jo_war == null)
				return;

			long Nyang = GJSConvert.To<long>(jo_war, "Nyang");
			int	Fatigue = GJSConvert.To<int>(jo_war, "Fatigue");

			// Strictly less, so holding exactly the required Nyang is enough.
			if(CAPlay.view_haven.Nyang < Nyang)
			{
				// 냥이 부족
				new CAPopFactory(null, CAText.Get("MSG_WAR_GENERAL_NOT_ENOUGH_NYANG", Nyang), 34)
					.AddIcon(CAItemType.nyang, Nyang)
					.EndWithAlert();
			}
			else
			{
				CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans);
				GNGUI.BringForward(cbs);

				// 먼저 화면 가림막을 치고, 그 후 함대 선택 화면을 띄운다.
				eventManager.AddEventListener(cbs, "OnJobStart", (GEvent evt_screen)=>{
					SelectorShip sel_sh = SelectorShip.New(CAPlay.view_haven_Id, CAPlay.trans);
					cbs.SetTarget(sel_sh);

					// Falls back to 120 when the setting is missing, zero or negative.
					int max_count = CAPlayConst.GetInt("MaxShipWarGeneral");

					if(max_count <= 0)
						max_count = 120;

					sel_sh.SetToMultiSelect(CAText.Get("WAR_START"), max_count);
					sel_sh.mode = ViewListShip.LIST_MODE.act_war_general;
					GNGUI.BringForward(sel_sh);

					// 선제공격 필요 피로도와 HP가 0이 아닌 함대만 선택 가능하게 한다.
					// 냥은 나중에 하나씩 선택할 때마다 부족 여부를 판단하므로, 이곳에서는 사용하지 않는다.
					sel_sh.UseFatigue = Fatigue;
					// An HP of 1 excludes ships whose HP is 0.
					sel_sh.RequireShipHP = 1;

					// SelectorShip 초기화
					sel_sh.StartAppear();
					sel_sh.RefreshList();

					GNGUI.SetText(sel_sh.lb_title, CAText.Get("TITLE_WAR_GENERAL_SHIP_SELECT"));

					// 상단에 비용 표시
					if(Fatigue > 0) {
						CAItemSlot slot_need_fatigue = CAItemSlot.New(sel_sh.go_top.transform);
						slot_need_fatigue.SetByType(CAItemType.fatigue, Fatigue);
						// Both cost slots are scaled by 19/67 (about 0.28). Fatigue sits at x -20
						// and Nyang at x -62, which puts Nyang 42 units to the left.
						slot_need_fatigue.SetScales(19f/67f);
						slot_need_fatigue.SetX(-20f);
						slot_need_fatigue.OnViewArea();
						GUnity.SetActive(slot_need_fatigue.img_bg, false);
					}

					if(Nyang > 0) {
						CAItemSlot slot_need_nyang = CAItemSlot.New(sel_sh.go_top.transform);
						slot_need_nyang.SetByType(CAItemType.nyang, Nyang);
						slot_need_nyang.SetScales(19f/67f);
						slot_need_nyang.SetX(-62f);
						slot_need_nyang.OnViewArea();
						GUnity.SetActive(slot_need_nyang.img_bg, false);
					}

					eventManager.AddEventListener(sel_sh, EVENT_DISPOSE, this.OnDisposeTarget);
					eventManager.AddEventListener(sel_sh, "OnShipSelectMulti", (GEvent evt_ship_select)=>{
						List<CAUO_Ship> l_ship = evt_ship_select.GetValue<List<CAUO_Ship>>();

						// A null payload is ignored and the selector stays open.
						if(l_ship == null) return;

						if(sel_sh != null) {
							// Listeners are removed before Dispose, so this close does not trigger
							// the EVENT_DISPOSE handler, OnDisposeTarget.
							eventManager.RemoveEventListener(sel_sh);
							sel_sh.Dispose();
						}

						this.ProcStartGeneral(l_ship);
					});
				});
			}
		}

		/// <summary>
		/// 선제공격 시작
		/// </summary>
		/// <param name="sh">시작할 함대 목록</param>
		protected void ProcStartGeneral(List<CAUO_Ship> sh)
		{
			if(_isPrepareAct)
				return;

			// An empty selection sends nothing and leaves the lock unset.
			if(sh == null || sh.Count <= 0)
				return;

			_isPrepareAct = true;

			List<long> l_ship = new List<long>();

			for(int i = 0, imax = sh.Count; i < imax; i++)
			{
				l_ship.Add(sh[i].Id);
			}

			CAPlay.net.Req_World_War_GeneralRun(Id_Haven, l_ship).Add((CAWebResult wrlt)=>{

				// On error the lock is released so the player can try again.
				if(wrlt.CheckError(true, false))
				{
					_isPrepareAct = false;
					return;
				}

				OnRecvWarEnter(wrlt.result, CASD_ActEnter.ACT_TYPE.war_general);
			});
		}

		/// <summary>
		/// 약탈을 시작을 준비한다.
		/// </summary>
		protected void PreparePillage(GEvent evt)
		{
			CAPlay.net.Req_World_War_PillagePrice(Id_Haven).Add(OnRecvPillagePrice);
		}

		/// <summary>
		/// 약탈 비용 정보 수신
		/// </summary>
		/// <param name="wrlt"></param>
		protected void OnRecvPillagePrice(CAWebResult wrlt)
		{
			if(wrlt.CheckError(false, false))
				return;

			JObject jo_war = GJSConvert.FirstObjectInTree(wrlt.result, GString.EnumToString(CaGameLib.CONSTANT.PACKET_CODE.PVP_COMBAT_PRICE));

			if(jo_war == null)
				return;

			long Nyang = GJSConvert.To<long>(jo_war, "Nyang");
			int	Fatigue = GJSConvert.To<int>(jo_war, "Fatigue");

			if(CAPlay.view_haven.Nyang < Nyang)
			{
				// 냥이 부족
				new CAPopFactory(null, CAText.Get("MSG_WAR_PILLAGE_NOT_ENOUGH_NYANG", Nyang), 34)
					.AddIcon(CAItemType.nyang, Nyang)
					.EndWithAlert();
			}
			else
			{
				CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans);
				GNGUI.BringForward(cbs);

				// 먼저 화면 가림막을 치고, 그 후 함대 선택 화면을 띄운다.
				eventManager.AddEventListener(cbs, "OnJobStart", (GEvent evt_screen)=>{
					SelectorShip sel_sh = SelectorShip.New(CAPlay.view_haven_Id, CAPlay.trans);
					cbs.SetTarget(sel_sh);

					sel_sh.mode = ViewListShip.LIST_MODE.act_start_single;
					GNGUI.BringForward(sel_sh);

					// 약탈 필요 피로도와 HP가 0이 아닌 함대만 선택 가능하게 한다.
					// 냥은 나중에 하나씩 선택할 때마다 부족 여부를 판단하므로, 이곳에서는 사용하지 않는다.
					sel_sh.UseFatigue = Fatigue;
					sel_sh.RequireShipHP = 1;

					// SelectorShip 초기화
					sel_sh.StartAppear();
					sel_sh.RefreshList();

					GNGUI.SetText(sel_sh.lb_title, CAText.Get("TITLE_WAR_PILLAGE_SHIP_SELECT"));

					// 상단에 비용 표시
					if(Fatigue > 0) {
						CAItemSlot slot_need_fatigue = CAItemSlot.New(sel_sh.go_top.transform);
						slot_need_fatigue.SetByType(CAItemType.fatigue, Fatigue);
						slot_need_fatigue.SetScales(19f/67f);
						slot_need_fatigue.SetX(-20f);
						slot_need_fatigue.OnViewArea();
						GUnity.SetActive(slot_need_fatigue.img_bg, false);
					}

					if(Nyang > 0) {
						CAItemSlot slot_need_nyang = CAItemSlot.New(sel_sh.go_top.transform);
						slot_need_nyang.SetByType(CAItemType.nyang, Nyang);
						slot_need_nyang.SetScales(19f/67f);
						slot_need_nyang.SetX(-62f);
						slot_need_nyang.OnViewArea();
						GUnity.SetActive(slot_need_nyang.img_bg, false);
					}

					eventManager.AddEventListener(sel_sh, EVENT_DISPOSE, this.OnDisposeTarget);
					eventManager.AddEventListener(sel_sh, "OnShipCommand", (GEvent evt_ship_select)=>{
						CAUO_Ship obj_ship = evt_ship_select.GetValue<CAUO_Ship>();

						if(obj_ship == null)
							return;

						// HP is checked again when the ship is picked. A ship with 0 HP gets a
						// toast and the selector stays open.
						if(obj_ship.Hp <= 0) {
							CAToast.New(CAText.Get("MSG_WAR_GENERAL_CANNOT_SELECT_SHIP_HP_0"), 240);
							return;
						}

						// 서버에 시작 명령을 보낸다.
						if(sel_sh != null) {
							eventManager.RemoveEventListener(sel_sh);
							sel_sh.Dispose();
						}

						this.ProcStartPillage(obj_ship.Id);
					});
				});
			}
		}

		/// <summary>
		/// 약탈 시작
		/// </summary>
		/// <param name="l_Id_Ship">시작할 함대 식별자</param>
		protected void ProcStartPillage(long l_Id_Ship)
		{
			if(_isPrepareAct)
				return;

			_isPrepareAct = true;

			CAPlay.net.Req_World_War_PillageRun(Id_Haven, l_Id_Ship).Add((CAWebResult wrlt)=>{

				if(wrlt.CheckError(true, false))
				{
					_isPrepareAct = false;
					return;
				}

				OnRecvWarEnter(wrlt.result, CASD_ActEnter.ACT_TYPE.war_pillage);
			});
		}

		/// <summary>
		/// 에이전트 정탐을 시작을 준비한다.
		/// </summary>
		public void PrepareScout(GEvent evt = null)
		{
			// A cached scout result for this haven is shown directly. No agent is picked and no
			// price is requested.
			CASD_WarScoutResult sr = CASD_WarScoutResult.GetFromCache(Id_Haven);
			if(sr != null) {
				PopScoutResult pop = GMonoBehaviour.New<PopScoutResult>("Scenes/World/ui/PopScoutResult", CAPlay.trans);
				pop.Init(sr);
				return;
			}

			CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans);

			// 먼저 화면 가림막을 치고, 그 후 에이전트 선택 화면을 띄운다.
			eventManager.AddEventListener(cbs, "OnJobStart", (GEvent evt_screen)=>{
				SelectorAgent sa = SelectorAgent.New();
				cbs.SetTarget(sa);

				sa.window_view_position = CAUIWindow.VIEW_POSITION.RIGHT;	// 오른쪽에 뜨도록 한다.
				sa.mode = SelectorAgent.MODE.SCOUT_SELECT;
				sa.SetTitle(CAText.Get("TITLE_AGENT_SELECT_TO_SCOUT"));
				sa.view_mode = SelectorAgent.VIEW_MODE.LINE;
				GNGUI.BringForward(sa);

				// 하는 일이 있거나 피로도가 0인 에이전트는 정찰에서 제외
				sa.SetList(CAPlay.view_haven_Id, CaGameLib.CONSTANT.ATTACK_RANGE.E0_NONE, CaGameLib.CONSTANT.ATTACK_TYPE.E0_NONE);

				eventManager.AddEventListener(sa, "OnAgentCommand", OnSelectorAgentForScout);
			});
		}

		/// <summary>
		/// 정탐을 위한 에이전트 선택 이후 호출되는 이벤트
		/// </summary>
		/// <param name="evt"></param>
		public void OnSelectorAgentForScout(GEvent evt)
		{
			CAUO_Agent ag = evt.GetValue<CAUO_Agent>();

			if(ag == null)
				return;

			// The agent selector closes before the price arrives. If the price request fails or is
			// empty, scouting must be started over.
			if(evt.currentTarget != null)
				evt.currentTarget.Dispose(eventManager);

			long l_agent_id = ag.Id;
			CAPlay.net.Req_World_War_ScoutPrice(l_agent_id, Id_Haven).Add((CAWebResult wrlt)=>{

				if(wrlt.CheckError(false, false))
					return;

				JObject jo_war = GJSConvert.FirstObjectInTree(wrlt.result, GString.EnumToString(CaGameLib.CONSTANT.PACKET_CODE.PVP_SCOUT_PRICE));

				if(jo_war == null)
					return;

				long	Nyang			= GJSConvert.To<long>(jo_war, "Nyang");
				int		Fatigue			= GJSConvert.To<int>(jo_war, "Fatigue");
				int		SuccessRate		= GJSConvert.To<int>(jo_war, "SuccessRate");

				// Nyang is checked before fatigue, so only the first shortage is reported. An
				// agent whose fatigue equals the cost may still scout.
				if(CAPlay.view_haven.Nyang < Nyang)
				{
					// 냥이 부족
					new CAPopFactory(null, CAText.Get("MSG_WAR_SCOUT_NOT_ENOUGH_NYANG", Nyang), 34)
						.AddIcon(CAItemType.nyang, Nyang)
						.EndWithAlert();
				}
				else if(ag.Fatigue < Fatigue)
				{
					// 피로도가 부족
					PopBasic.Alert(string.Empty, CAText.Get("MSG_WAR_SCOUT_NOT_ENOUGH_FATIGUE", ag.Name, Fatigue));
				}
				else 
				{
					CAPopFactory pop_confirm = new CAPopFactory(null, CAText.Get("MSG_WAR_CONFIRM_SCOUT", SuccessRate), 34);

					// The Nyang icon appears only for a positive cost. The fatigue icon always
					// appears.
					if(Nyang > 0)
						pop_confirm.AddIcon(CAItemType.nyang, Nyang);

					pop_confirm.AddIcon(CAItemType.fatigue, Fatigue);

					PopBasic pop = pop_confirm.EndWithConfirm();
					eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
					eventManager.AddEventListener(pop, "OnYes", (GEvent evt_ok)=>{

						// The run request is sent only after the player confirms, using the agent
						// id captured earlier.
						CAPlay.net.Req_World_War_ScoutRun(l_agent_id, Id_Haven).Add(OnRecvScoutResult);
					});
				}
			});
		}

		public void OnRecvScoutResult(CAWebResult wrlt)
		{
			if(wrlt.CheckError(false, false))
				return;

			JObject jo_war = GJSConvert.FirstObjectInTree(wrlt.result, GString.EnumToString(CaGameLib.CONSTANT.PACKET_CODE.PVP_SCOUT_RESULT));

			if(jo_war == null)
				return;

			PopScoutResult pop = GMonoBehaviour.New<PopScoutResult>("Scenes/World/ui/PopScoutResult", CAPlay.trans);
			pop.Init(jo_war);
		}
	}
}
