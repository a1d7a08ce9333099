/*
 * Shows one agent as a row in a selector list (thumbnail, tier, level, name, attack, defence, HP,
 * attack type, range and power score) or, in text mode, a line of free text. Awake subscribes to
 * agent-update, acting-change and transport-change events from the user, and each handler redraws
 * the row only when the event concerns this row's agent and the row has already been drawn.
 * SetContents fills the widgets and, outside text mode, swaps the middle gauge group for the
 * acting panel while the agent is busy. Update refreshes the progress bar and remaining time on a
 * frame countdown, and the two buttons re-dispatch the row's agent to listeners.
 */
using System;
using Zenbenia.Unity;
using CaGameLib;

namespace CA.UI
{
	public class SelectorAgentLine : SelectorLine, ICAAgentSetable
	{
		#region Custom Inspector Parameters. Do not rename or delete this code.
		public UITexture	vitality;	//형광표시 스프라이트

		public UILabel		lb_tier;
		public UILabel		lb_lv, lb_name, lb_power;	

		public UILabel		lb_atk, lb_def, lb_hp;
		public CAAtkTypeSet set_atk;	//공격타입표시
		public CAPositionSet set_pos;	//거리표시

		public UnityEngine.GameObject go_thumb_place;	//섬네일자리

		// 같은 라인. 이렇게 3개 층으로.
		public UnityEngine.GameObject group_top;
		public UnityEngine.GameObject group_mid;		//줄 중앙 매드게이지영역
		public UnityEngine.GameObject group_bot;
		// 혹은 에이전트 대신 텍스트
		public UILabel		lb_desc;	//없으면 표시 안됨.
		#endregion

		//행동중진행상황
		public UnityEngine.GameObject go_acting;
		public UILabel		lb_name_acting;
		public UILabel		lb_time_acting;
		public UITexture	tx_gauge_acting;

		public CAButton btn_bg;

		public const string PREFAB = "Scenes/Sim/Selector/SelectorAgentLine";

		//////////////////////////////////////////////////////
		CAThumbAgent _thumb;
		public CAUO_Agent agent;

		/// <summary>
		/// Yields 0 when no agent is assigned yet.
		/// </summary>
		public long Id_Agent { get { return agent != null ? agent.Id : 0; } }

		/////////////////////////////////////////////////////
		bool _isTextMode;
		const float W_GAUGE_ACT = 180f;	//행동 중 바 Width
		const float SECONDS_REFRESH_TERM = 0.5f;

		/// <summary>
		/// Only a setter: selection is shown by switching the vitality texture on or off.
		/// </summary>
		public override bool isSelected { 
			set { 
				GUnity.SetActive(vitality, value); 
			} 
		}

		public override void Awake() {
			base.Awake();
			isSelected = false;
			GUnity.ActiveOff(lb_desc);	//<< Sim시스템에서 텍스트로 쓰기

			//행동중인 상황 표시
			GUnity.ActiveOff(go_acting);

			//에이전트의 상태가 갱신 되었을때
			eventManager.AddEventListener(CAPlay.user, "OnAgentUpdate", OnUpdateAgent);

			//에이전트 행동상태 갱신 
			eventManager.AddEventListener(CAPlay.user, "OnOperateActingAdd", OnActingChangeList);
			eventManager.AddEventListener(CAPlay.user, "OnOperateActingRemove", OnActingChangeList);
			eventManager.AddEventListener(CAPlay.user, "OnOperateActingUpdate", OnActingChangeList);

			//에이전트 전송 상태 갱신
			eventManager.AddEventListener(CAPlay.user, "OnOperateTransportAdd", OnTransportChangeList);
			eventManager.AddEventListener(CAPlay.user, "OnOperateTransportRemove", OnTransportChangeList);
			eventManager.AddEventListener(CAPlay.user, "OnOperateTransportUpdate", OnTransportChangeList);

			eventManager.AddEventListener(btn_bg, EVENT_CLICK, OnClickThis);
			eventManager.AddEventListener(commandButton, EVENT_CLICK, OnClickCommand);
		}

		#region evt handler
		void OnUpdateAgent(GEvent e)
		{
			CAUO_Agent ag = e.GetValue<CAUO_Agent>();
			// Ignores updates for any agent other than the one this row shows.
			if (ag == null || ag.Id != Id_Agent) 
				return;
			agent = ag;
			//리프레쉬
			if (_hasView) {
				// Only rows that were already drawn are refreshed, and the flag is reset before
				// OnViewArea is called again.
				_hasView = false;
                OnViewArea();
            }
		}

		void OnActingChangeList(GEvent evt) {
			CAOP_Acting op = evt.GetValue<CAOP_Acting>();
			// Acting and transport operations are matched to the row by ship id, not agent id, and
			// are ignored until an agent is set.
			if (op == null || agent == null || op.ShipId != agent.ShipId)
				return;

			//리프레쉬
			if (_hasView) {
				_hasView = false;
				OnViewArea();
			}
		}

		void OnTransportChangeList(GEvent evt) {
			CAOP_Transport op = evt.GetValue<CAOP_Transport>();
			if (op == null || agent == null || op.ShipId != agent.ShipId)
				return;
			//리프레쉬
			if (_hasView) {
				_hasView = false;
				OnViewArea();
			}
		}
		#endregion

		/// <summary>
		/// Countdown length in frames; at 60 frames per second, 30 frames is half a second.
		/// </summary>
		const int _frame_refresh = 30;
		protected int _frame_refresh_remain = 0;

		public override void SetContents() {
			if (agent == null)
				return;
			// The thumbnail is created once, on the first SetContents call with an agent. Later
			// calls only refresh the labels.
			if (_thumb == null) {
				_thumb = CAThumbAgent.New(go_thumb_place.transform, null);
				_thumb.SetScales(0.8984375f);
				_thumb.SetAgent(agent);
				_thumb.DisableButtonMode();
				_thumb.OnViewArea();

				// Depth offsets of 100 for the thumbnail and 200 for the vitality highlight and
				// the bottom group keep those two drawn above the thumbnail.
				GNGUI.AddDepth(_thumb, 100);
				GNGUI.AddDepth(vitality, 200);
				GNGUI.AddDepth(group_bot, 200);
			}

			GNGUI.SetText(lb_tier, agent.Tier);
			GNGUI.SetText(lb_name, agent.NameAgentFull);

			GNGUI.SetText(lb_atk, agent.stat_total.Dps.FormatNum());
			GNGUI.SetText(lb_def, agent.stat_total.Def.FormatNum());
			GNGUI.SetText(lb_hp, agent.stat_total.Hp.FormatNum());

			GNGUI.SetText(lb_lv, agent.Level);


			set_atk.selected_type = agent.AttackType;
			set_atk.DisableTooltip();
			set_pos.selected_type = agent.config.Range;

			GNGUI.SetText(lb_power, agent.TotalScore.FormatNum());

			//행동, 전송중 표시
			if (!_isTextMode) {
				// In text mode these groups keep whatever visibility SetTextMode gave them.
				GUnity.SetActive(go_acting, agent.isActing || agent.isTransport);
				GUnity.SetActive(group_mid, !(agent.isActing || agent.isTransport));
				if (agent.isActing || agent.isTransport) {
					string str = string.Empty;
					// Acting takes priority over transport. Hunting and dispatch wrap the act's
					// config name in a localized template, and other act types show the bare name.
					if (agent.isActing) {
						CAOP_Acting ac = agent.acting;
						switch (ac.ActType) {
						case CONSTANT.ACT_TYPE.HUNTING:
							str = CAText.Get("NAME_ACTING_HUNT", CACFG.GetName(ac.ActTid));
							break;
						case CONSTANT.ACT_TYPE.DISPATCH:
							str = CAText.Get("NAME_ACTING_DISPATCH", CACFG.GetName(ac.ActTid));
							break;
						default:
							str = CACFG.GetName(ac.ActTid);
							break;
						}
					}
					else if (agent.isTransport) {
						str = CAText.Get("TEXT_TRANSPORTING");
					}

					//행동중에는 조작 못하기.
					isViewCommandButton = false;					//행동중에는 조작버튼 끄기
					isSelected = false;
					GNGUI.SetText(lb_name_acting, str);
				}
			}
		}

		public override void Update() {
			base.Update();
			// Pre-decrement with a start value of 0: the first Update refreshes at once (0 becomes
			// -1), and later Updates refresh once every 30 frames.
			if ((--_frame_refresh_remain) > 0)
				return;
			_frame_refresh_remain = _frame_refresh;

			UpdateTimeRemain();
		}

		/// <summary>
		/// 0.5초마다 갱신되도록 해놨으나, 어느정도는 실시간으로 움직이는게 보고도 좋을듯?
		/// </summary>
		protected void UpdateTimeRemain() {
			if (agent == null || agent.acting == null)
				return;

			//남은 시간 표시
			if (tx_gauge_acting != null) {
				// The bar width is 180 scaled by progress and capped at 180. For example, a rate
				// of 0.25 gives 45, and any rate of 1 or more gives 180.
				tx_gauge_acting.width = Math.Min((int)(W_GAUGE_ACT), (int)(W_GAUGE_ACT * agent.acting.rate_progress));
			}
			// Shows the completion text once the act is complete, otherwise remain_sec formatted
			// as a time.
			GNGUI.SetText(lb_time_acting, agent.acting.isComplete ? CAText.Get("COMPLETE_JOB") : CAG.FormatTime(agent.acting.remain_sec, "-"));
		}

		/// <summary>
		/// Only stores the agent; nothing is shown until SetContents runs.
		/// </summary>
		public void SetAgent(CAUO_Agent ag) {
			this.agent = ag;
		}

		/// <summary>
		/// Each flag left at its default of true hides that group. Nothing on this row switches
		/// text mode off again.
		/// </summary>
		public void SetTextMode(string s, bool bOffTop = true, bool bOffMid = true, bool bOffBot = true) {
			_isTextMode = true;
			GUnity.ActiveOn(lb_desc);
			GNGUI.SetText(lb_desc, s);
			GUnity.SetActive(group_top, !bOffTop);
			GUnity.SetActive(group_mid, !bOffMid);
			GUnity.SetActive(group_bot, !bOffBot);
		}

		/// <summary>
		/// Passes the row's agent to listeners as is, even when none has been set.
		/// </summary>
		public void OnClickThis(GEvent evt) {
			dispatchEvent<CAUO_Agent>("OnAgentSelect", agent);
		}
		public void OnClickCommand(GEvent evt) {
			dispatchEvent<CAUO_Agent>("OnAgentCommand", agent);
		}
	}
}
