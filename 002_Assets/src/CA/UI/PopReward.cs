/*
 * Shows the outcome of an act as a popup: experience cards for up to four agents, a row of reward
 * item slots, an optional clear time and ship capacity, and a list of notice messages. New
 * instantiates the prefab and passes a CASD_ActResult to SetReward, which fills the agents, items,
 * capacity and messages and marks a loss. FinalizePop is called separately afterwards to animate
 * the slots and the title. When messages exist, closing takes two clicks: the first swaps the
 * reward row for the messages, and the second fades the popup out over frameForDispose frames.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity;
using static Zenbenia.Unity.GEvent;
using CA.UI;
using CA.ServerData;
using Zenbenia.Util;

namespace CA.UI
{
	//#3153
	public class PopReward : GMonoBehaviour
	{
		public const 	string 			PREFAB 				= "UICommon/Popup/PopReward";
		
		public			UITexture 		tx_title;
		
		public 			UnityEngine.GameObject 	go_agent;
		public 			UnityEngine.GameObject	go_ui;
		
		public 			UnityEngine.GameObject	go_clear_time;
		public 			UILabel					lb_clear_time;

		public 			UnityEngine.GameObject	go_ship_capacity;
		public 			UILabel					lb_ship_capacity;

		public 			UnityEngine.GameObject 	go_rewards;
		public 			ViewListItem 			list_items;
		public 			GScrollView			 	listview_msgs;
		public			CAButton 				btn_close;
		public			CAButton 				btn_close2;
		public			UITexture				tx_bg;

		/// <summary>
		/// Counts toward the value given by SetClearTime. Update redraws the label only on frames
		/// where its Update call returns true.
		/// </summary>
		private			AnimateInt				_sec_clear		= new AnimateInt(0.01);
		/// <summary>
		/// Set as soon as any message line is added. It decides the close button caption and
		/// whether the first close click opens the messages page.
		/// </summary>
		private 		bool 					_hasMsg;
		public 			bool					isPlayMusic		= false;
		public 			bool					isLose			= false;
		/// <summary>
		/// Length of the closing fade in frames. Zero or less makes the close button dispose the
		/// popup at once.
		/// </summary>
		public			int						frameForDispose = 20;

		static EmptyFunction brx;

		// ===========================================================================================================
		public static PopReward New(CA.ServerData.CASD_ActResult atrlt, bool bPlayMusic = true, Transform parent = null)
		{
		 	// With a null result the popup is returned empty, and isPlayMusic keeps its false
		 	// default.
		 	PopReward pop = New<PopReward>(PREFAB, parent != null ? parent : CAPlay.trans);
			if(atrlt == null)													return pop;

			pop.isPlayMusic 	= bPlayMusic;

			pop.SetReward(atrlt);
			return pop;
		}
		
		// ===========================================================================================================
		public override void Awake()
		{
			base.Awake();
			
			// All three sections start hidden. SetClearTime, SetShipCapacity and the close button
			// reveal them later.
			GUnity.ActiveOff(go_clear_time);
			GUnity.ActiveOff(go_ship_capacity);
			GUnity.ActiveOff(listview_msgs);
			
			list_items.isViewButton = false;
			
			eventManager.AddEventListener(btn_close,  EVENT_CLICK, OnClickClose);
			eventManager.AddEventListener(btn_close2, EVENT_CLICK, OnClickClose);
		}

		public override void Start ()
		{
			base.Start ();
			
			// Start runs after New has returned, so the isLose and isPlayMusic values set by New
			// and SetReward already apply here. A lost act plays no reward sound or music.
			if( !isLose )
			{
				CAPlay.snd.SFXPlay("Mus/ost_13_rewardA.mp3", CAPlay.snd.base_volume_bgm);
				
				if (isPlayMusic)
				{
					GDelayFunction.New(this, 300, delegate ()
					{
						CAPlay.snd.BGMPlay ("Mus/ost_13_rewardloop.mp3");
					});
				}
			}
		}
		
		// ===========================================================================================================	
		public override void Update()
		{
			base.Update();
			
			if(_sec_clear != null && _sec_clear.Update() )
			{
				// Shows minutes and seconds without zero padding; for example, 125 is displayed as
				// 2:5.
				lb_clear_time.	SetText( string.Format("{0}:{1}",_sec_clear.value_display/60 , _sec_clear.value_display%60 ) );	
			}
		}

		public PopReward SetFrameForDispose( int i )
		{
			frameForDispose = i;
			return this;
		}
		
		// ===========================================================================================================
		public void SetReward(CA.ServerData.CASD_ActResult rs)
		{
			if(rs == null)						return;
		
			SetReward(rs.reward_total, rs.agents);

			//2020.10.14 유리던전 보상표시
			if (rs.ShipId > 0)
			{

				long l_value = rs.CapacityRewards;
				long l_max = rs.CapacityShip;

				// When the result carries no capacity figures, the used amount falls back to the
				// sum of the rsc and rsc_raw rewards, and the maximum falls back to the ship's
				// configured capacity. If the ship is not found, both values stay zero and
				// SetShipCapacity shows nothing.
				if (l_value == 0 && l_max == 0)
				{
					CAUO_Ship s = CAPlay.user.GetShip(rs.ShipId);
					if(s!=null)
					{
						l_value = rs.reward_total.rsc.sum+rs.reward_total.rsc_raw.sum;
						l_max = s.config.Capacity;
					}
				}

				SetShipCapacity(l_value,l_max);
			}


			// When rs.Messages exists, the notices below are appended to that same list rather
			// than to a copy.
			List<string>	msgs = rs.Messages == null ? new List<string>() : rs.Messages;
			
			if(rs.HasMailReward)
				msgs.Add(CAText.Get("Reward.HasMailReward"));
			
			if(rs.reward_total.missed_cocoons)
				msgs.Add(CAText.Get("Reward.missed_cocoons"));
			
			if(rs.reward_total.missed_gladias)
				msgs.Add(CAText.Get("Reward.missed_gladias"));
			
			if(rs.reward_total.missed_items)
				msgs.Add(CAText.Get("Reward.missed_items"));

			if(rs.reward_total.missed_food)
				msgs.Add(CAText.Get("Reward.missed_food"));
			
			if(rs.reward_total.missed_nyang)
				msgs.Add(CAText.Get("Reward.missed_nyang"));
			
			if(rs.reward_total.missed_rsc)
				msgs.Add(CAText.Get("Reward.missed_rsc"));
			
			if(rs.reward_total.missed_rsc_raw)
				msgs.Add(CAText.Get("Reward.missed_rsc_raw"));

			SetMessages		(msgs);
			// The caption is Next when messages are waiting behind the rewards and Confirm
			// otherwise, matching the two-step flow in OnClickClose.
			btn_close.		SetButtonText( _hasMsg ? CAText.Get("TEXT_NEXT") : CAText.Get("TEXT_CONFIRM") );
		
				
			if (!rs.isWin)
			{
				// Setting isLose also blocks any later SetClearTime call, and because Start runs
				// afterwards, it also blocks the reward sounds.
				isLose = true;
				if (tx_title != null) 	tx_title.color = new Color (1f, 0f, 0f);
				if (tx_bg != null)		tx_bg.color = new Color (1f, 0f, 0f);
				GUnity.ActiveOff(go_clear_time);
			}
		}

		public void SetMessages(List<string> msgs)
		{
			if(listview_msgs == null)						return;
			
			// A null or empty list leaves _hasMsg false, so closing stays a single step.
			if(msgs == null || msgs.Count <= 0)											return;

			for ( int i=0, i_size=msgs.Count; i<i_size; i++ )
			{
				AddMessage( msgs[i] );
			}
		}

		public void AddMessage(string s)
		{
			_hasMsg 					= true;

			UILabel lb 			= CALabel.GetLabel("UICommon/Label/text_normal", null);
			
			lb.pivot					= UIWidget.Pivot.Center;
			lb.fontSize					= 20;
			lb.depth					= 40;

			lb.SetText(s);
			listview_msgs.AddLineFreeSize(lb.gameObject, 28f, 512f, -14f, true);
		}
		
		public void SetClearTime(int i_seconds)
		{
			// A zero or negative time, or a lost act, keeps the clear time row hidden.
			if(i_seconds <=0)							return;
			
			if( isLose )								return;
			
			GUnity.ActiveOn(go_clear_time);
			
			_sec_clear.value = i_seconds;
		}

		protected int[] GetResultAgentLocates( int i_cnt )
		{
			int[] arr				= null;
			
			// Entry i is the column for the agent at list index i, so the first agent sits in the
			// middle and later ones alternate outward. With 3 agents, agent 0 goes to column 1,
			// agent 1 to column 0 and agent 2 to column 2. A count of six, and any other count
			// including zero, falls to the default.
			switch( i_cnt )
			{
			case 1 	: arr = new int[]{0}; break;
			case 2 	: arr = new int[]{0,1}; break;
			case 3 	: arr = new int[]{1,0,2}; break;
			case 4 	: arr = new int[]{1,2,0,3}; break;
			case 5 	: arr = new int[]{2,1,3,0,4}; break;
			case 6 	: 
			default	: arr = new int[]{2,3,1,4,0,5}; break;
			}	
			
			return arr;
		}
	
		protected CAResultAgentExp AddResultAgentExp( int i_idx_locate , float iTermX )
		{
			CAResultAgentExp ct 	= GMonoBehaviour.New<CAResultAgentExp>("UICommon/Component/CAResultAgentExp", go_agent.transform);

			// Places the card at the centre of column i_idx_locate in a 1024-wide row centred on
			// zero. With four agents iTermX is 256, so column 0 lands at -384 and column 3 at 384.
			float f_pos		= (-1024/2) + iTermX * i_idx_locate + (iTermX/2);
			
			ct.SetXY(f_pos, 0);

			return ct;
		}

		
		//수동에이전트
		public void SetManualAgent(List<long> csList)
		{
			// Any exception here is caught and discarded, so the popup stays open even if a card
			// cannot be built.
			try
			{
				int d					= GNGUI.GetDepth(this);
				
				if(csList != null && csList.Count > 0)
				{
						// Works like the result overload below, except that the ids come straight
						// from the list and each card receives the agent's current Exp as both the
						// before and after value, so no gain is shown.
						int i_cnt		= System.Math.Min(csList.Count, 4);
						// Uses integer division: three agents give 341-pixel columns, not 341.33.
						float f_width	= 1024/i_cnt;
	
						int[] arr		= GetResultAgentLocates(i_cnt);
	
						for( int i=csList.Count-1 ; i>=0 ; i-- )
						{
							// Only the first four entries get cards, matching the column count
							// sized above.
							if( i >= 4 )							continue;
							
							CAUO_Agent cs = CAPlay.user.GetAgent(csList[i]);
							
							if(cs == null)							continue;
							
							CAResultAgentExp cj 	= AddResultAgentExp(arr[i] , f_width);
							
							cj.Init(cs, cs.Exp, cs.Exp, System.Math.Min(csList.Count, 4));
							// Cards sit ten above this popup's depth and go_ui sits a hundred
							// above it, so the buttons and rows stay over the cards.
							GNGUI.AddDepthPanel(cj, d+10);	
						}
				}
				
				GNGUI.AddDepthPanel		(go_ui, d+100);
				
			}catch{}
		}
		
		public virtual void SetReward(CASD_ActResult_Reward rd, List<CA.ServerData.CASD_ActResult.AgentResult> agrs)
		{
			// Without the item list, nothing is built at all, including the agent cards.
			if(list_items == null || list_items.list_view == null)							return;
			
			int d					= GNGUI.GetDepth(this);
			
            if(agrs != null && agrs.Count > 0)
            {
				int i_cnt		= System.Math.Min(agrs.Count, 4);
				float f_width	= 1024/i_cnt;
				
				int[] arr		= GetResultAgentLocates(i_cnt);
				
                for( int i=agrs.Count-1 ; i>=0 ; i-- )
                {
                	if( i >= 4 )							continue;
                	
                	CA.ServerData.CASD_ActResult.AgentResult ag_result = agrs[i];
                	
                    CAUO_Agent cs = CAPlay.user.GetAgent(ag_result.Id_Agent);
                    
                    if(cs == null)							continue;
                    
                    CAResultAgentExp cj 	= AddResultAgentExp(arr[i] , f_width);
                    
                    cj.Init(cs, ag_result.Exp_prev, ag_result.Exp_after, System.Math.Min(agrs.Count, 4));
                    GNGUI.AddDepthPanel(cj, d+10);	
                }
            }

			GNGUI.AddDepthPanel		(go_ui, d+100);
			
			// Lines are added in a fixed order: sphere, items, equipment, nyang, food, fame, time
			// points, then the two resource groups. Point lines appear only for positive amounts.
			if( rd != null )
			{
				//구체
				if( rd.Sphere > 0 )					list_items.AddLine(CAItemType.sphere 		, rd.Sphere);
			
					
				//아이템
				if( rd.TidCounts != null )
				{
					for( int i=0, i_size = rd.TidCounts.Count ; i<i_size ; i++ )	{ list_items.AddLine(rd.TidCounts[i]);			}
				}

				//장비
				if( rd.TidIds != null )
				{
					for( int i=0, i_size = rd.TidIds.Count ; i<i_size ; i++ )		{ list_items.AddLine(rd.TidIds[i]);				}
				}

				//냥.
				if( rd.Nyang > 0 )					list_items.AddLine(CAItemType.nyang			, rd.Nyang);
				//영양식.
				if( rd.Food > 0 )					list_items.AddLine(CAItemType.food			, rd.Food);
				
				//명성치.
				if( rd.FamePoint > 0 )				list_items.AddLine(CAItemType.point_fame	, rd.FamePoint);
				
				//시간포인트.
				if( rd.TimePoint > 0 )				list_items.AddLine(CAItemType.point_time	, rd.TimePoint);
				
				
				//탐사지역 추가 자원
				list_items.AddLines(rd.rsc,			false);
				list_items.AddLines(rd.rsc_raw,		true);
			}
		}
		
		public void InitSlotsAnimate()
		{
			if( list_items == null || list_items.list_view == null )				return;

			GScrollView gs			= list_items.list_view;
			
			//아이템 슬롯 내용 표시.
			for( int i=0, i_size=gs.CountLine ; i<i_size ; i++ )
			{
				// Each slot loads its image, starts at scale 0.01 and pops in after a delay of 30
				// + i*4, so slot 0 starts at 30 and slot 5 at 50.
				CAItemSlot ci		= gs.GetLineAt<CAItemSlot>(i);
				
				if( ci == null )								continue;
				
				//이미지 로드.
				ci.OnViewArea();
				
				//0114 아이템 보상 연출 변경
				ci.SetScales(0.01f);
				
				
				//애니매이션 모션 정형화.
				GMotion.New(ci, 16, false).SetMotionScales(0.5f, 0.2f).SetDelay(30 + i*4);
			}
			
			//줄 정렬(최대 7줄로 되어있으므로 ListView를 활용할 수 없다.)
			int i_range				= gs.CellWidth * gs.CountLine; 

			// When the slots are narrower than 1024 in total, the view is shifted right by half
			// the gap and its width shrunk to match. For example, with 120-wide cells and 3 lines
			// the range is 360, x becomes 332 and the area width 692.
			if(i_range < 1024)
			{
				gs.SetX( (1024 - i_range) / 2);
				gs.AreaWidth = (int)(1024 - gs.x);
				gs.Refresh();
			}
		}
		
		public void SetShipCapacity( long l_cap, long l_cap_max )
		{
			// Both values being zero means there is no capacity data, so the row stays hidden.
			if (l_cap == 0 && l_cap_max == 0)			return;
			
			// At or above the maximum, the current value is coloured with the FF5555 tag, while
			// the maximum is always grey; for example, 120 of 100 shows the 120 in that colour.
			bool isOver = l_cap >= l_cap_max;
			GUnity.ActiveOn		(go_ship_capacity);

			lb_ship_capacity.	SetText( string.Format(isOver ? "[FF5555]{0} [999999]/ {1}" : "{0} [999999]/ {1}", l_cap, l_cap_max ) );	
		}
		
		//연출 마무리 작업
		public void FinalizePop()
		{
			// Only slots that already exist get animated, so SetReward must have filled the list
			// first.
			InitSlotsAnimate();
			
			
			// The title starts invisible at triple size, and the motion brings it to full alpha
			// and back to about normal scale.
			tx_title.SetAlpha(0f);
			tx_title.SetScales(3f);
			
			GMotion.New(tx_title, 20, false).SetMotionAlpha(1f, 0f, 0, 10).SetMotionScales(1f, 0.9f, 10, 10);
		}
		
		// ===========================================================================================================	
		private void OnClickClose (GEvent evt)
		{
			// A non-positive frameForDispose skips both the messages page and the fade.
			if(frameForDispose <= 0)
			{
				Dispose();
				return;
			}
			
			
			// On the first click with messages waiting, this hides the rewards, shows the messages
			// and relabels the button. The listener is kept, so the second click reaches the fade
			// below.
			if(_hasMsg && !GUnity.GetActive(listview_msgs))
			{
				GUnity.ActiveOff(go_rewards);
				GUnity.ActiveOn	(listview_msgs);
				
				btn_close.SetButtonText(CAText.Get("TEXT_CONFIRM"));
				
				return;
			}
			
			// The listener is removed and the button hidden so the fade cannot be started twice.
			eventManager.RemoveEventListener(btn_close);
			GUnity.ActiveOff(btn_close);
			
			GMotion.New(this, frameForDispose, true).SetMotionAlpha(0f, 0f);
		}
	}
}
