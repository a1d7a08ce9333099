/*
 * Side window that shows a quest's full details: tier, name, description, experience, time change,
 * recommended power, fixed and random rewards, recommended attack and defence types, clear count
 * and an area map. Awake places the window on the left and starts with the detail section hidden,
 * which the view and close buttons then toggle. SetQuest fills every part from one quest in a
 * single pass and clears the reward and attack type lists before refilling them, so it can be
 * called again for another quest. The area node and line lists live in fields and are handed to
 * CAAreaNode.SetAreaInfo on each call.
 */
using System;
using static CaGameLib.CONSTANT;
using CA.ServerData;
using UnityEngine;
using Zenbenia.Unity;
using System.Collections.Generic;
using CA.UI.Image;

namespace CA.UI
{
	public class ViewQuestDetail : CAUIWindow
	{
		public const string PREFAB			= "Scenes/Sim/View/ViewQuestDetail";

		public UILabel				lb_tier;
		public UILabel				lb_quest_name;
		public UILabel				lb_clear_count;

		public CAButton				btn_view_detail;
		public CAButton				btn_close_detail;
		public GameObject			go_detail;

		public UILabel				lb_exp;
		public UILabel				lb_time_add;
		public GameObject			go_recommend_power;
		public UILabel				lb_recommend_power;
		
		public GScrollView			view_list_reward_fix;
		public GScrollView			view_list_reward_random;
		public GScrollView			view_list_atk;
		public GScrollView			view_list_def;
		public GScrollView			view_desc;
		
		// Mission Old Main Map.
		public GameObject			go_area_map;
		public UITexture			tx_area_map;

		private List<CAAreaNode>		_area_nodes		= new List<CAAreaNode>();
		private List<CAAreaNodeLine>	_area_lines		= new List<CAAreaNodeLine>();

		/// <summary>
		/// Write-only switch: the detail panel and close button show together, and the view button
		/// shows only while they are hidden.
		/// </summary>
		bool						isViewDetail	{ set
		{
			btn_close_detail.SetActive( value );
			btn_view_detail.SetActive( !value );
			go_detail.SetActive( value );
		}}

		// Override.

		override public void Awake()
		{
			base.Awake();

			window_view_position = VIEW_POSITION.LEFT;

			isViewDetail = false;

			// pos.
			_pos_left_disappear		= -896;
			_pos_right_disappear	= 896;

			// event.

			eventManager.AddEventListener( btn_view_detail, EVENT_CLICK, delegate( GEvent ev ) { 

				isViewDetail = true;
			} );

			eventManager.AddEventListener( btn_close_detail, EVENT_CLICK, delegate( GEvent ev ) { 

				isViewDetail = false;
			} );
		}

		public void SetQuest( CASD_Quest qd )
		{
			if( qd == null )
				return;

			lb_tier.SetText( qd.Tier );
			lb_quest_name.SetText( qd.Name );

			CALabel.SetScrollLabel( view_desc, qd.Desc, 20, 275 );

			lb_exp.SetText( qd.Exp );

			// A zero time change shows "+" with white time. A positive one shows a green plus, and
			// a negative one a red minus with the absolute value, so -90 seconds is formatted from
			// 90.
			if( qd.AddMaxPlaySecond == 0 )
				lb_time_add.SetText( "+" + CAG.FormatTime( qd.AddMaxPlaySecond, "FFFFFF" ) );
			else
				lb_time_add.SetText( qd.AddMaxPlaySecond >= 0 ? "[99FF00]+[-]" + CAG.FormatTime( qd.AddMaxPlaySecond, "99FF00" ) : "[FF5555]-[-]" + CAG.FormatTime( Math.Abs( qd.AddMaxPlaySecond ), "FF5555" ) );

			lb_recommend_power.SetText( qd.BattleScore );
			// The recommended power block is hidden when BattleScore is 0 or less, though its
			// label is still set.
			go_recommend_power.SetActive( qd.BattleScore > 0 );

			// reward.

			view_list_reward_fix.ClearLines();
			view_list_reward_random.ClearLines();

			// Fixed rewards are added in a set order: spheres, item tids, raw and refined
			// resources from D down to A, then food, fame, time and nyang. Each amount slot
			// appears only when its amount is above 0, and resource slots also need their holder
			// to be non-null.
			if( qd.Reward_Fix_Sphere > 0 )
				AddRewardSlot().SetByType( CAItemType.sphere, qd.Reward_Fix_Sphere );

			if( qd.Reward_Fix_TidCounts != null )
			{
				foreach( CATIDCount tc in qd.Reward_Fix_TidCounts )
					AddRewardSlot().SetByTid( tc.tid, tc.count );
			}
			
			if( qd.Reward_Fix_rsc_Raw != null && qd.Reward_Fix_rsc_Raw.D > 0 )
				AddRewardSlot().SetByType( CAItemType.rscD_raw, qd.Reward_Fix_rsc_Raw.D );

			if( qd.Reward_Fix_rsc_Refined != null && qd.Reward_Fix_rsc_Refined.D > 0 )
				AddRewardSlot().SetByType( CAItemType.rscD, qd.Reward_Fix_rsc_Refined.D );

			if( qd.Reward_Fix_rsc_Raw != null && qd.Reward_Fix_rsc_Raw.C > 0 )
				AddRewardSlot().SetByType( CAItemType.rscC_raw, qd.Reward_Fix_rsc_Raw.C );

			if( qd.Reward_Fix_rsc_Refined != null && qd.Reward_Fix_rsc_Refined.C > 0 )
				AddRewardSlot().SetByType( CAItemType.rscC, qd.Reward_Fix_rsc_Refined.C );

			if( qd.Reward_Fix_rsc_Raw != null && qd.Reward_Fix_rsc_Raw.B > 0 )
				AddRewardSlot().SetByType( CAItemType.rscB_raw, qd.Reward_Fix_rsc_Raw.B );

			if( qd.Reward_Fix_rsc_Refined != null && qd.Reward_Fix_rsc_Refined.B > 0 )
				AddRewardSlot().SetByType( CAItemType.rscB, qd.Reward_Fix_rsc_Refined.B );

			if( qd.Reward_Fix_rsc_Raw != null && qd.Reward_Fix_rsc_Raw.A > 0 )
				AddRewardSlot().SetByType( CAItemType.rscA_raw, qd.Reward_Fix_rsc_Raw.A );

			if( qd.Reward_Fix_rsc_Refined != null && qd.Reward_Fix_rsc_Refined.A > 0 )
				AddRewardSlot().SetByType( CAItemType.rscA, qd.Reward_Fix_rsc_Refined.A );

			if( qd.Reward_Fix_Food > 0 )
				AddRewardSlot().SetByType( CAItemType.food, qd.Reward_Fix_Food );

			if( qd.Reward_Fix_Fame > 0 )
				AddRewardSlot().SetByType( CAItemType.point_fame, qd.Reward_Fix_Fame );

			if( qd.Reward_Fix_Time > 0 )
				AddRewardSlot().SetByType( CAItemType.point_time, qd.Reward_Fix_Time );
			
			if( qd.Reward_Fix_Nyang > 0 )
				AddRewardSlot().SetByType( CAItemType.nyang, qd.Reward_Fix_Nyang );
			
			if( qd.RewardFoodEach > 0 )
				AddRewardSlot().SetByType( CAItemType.food, 0 ).SetCountText( "~" + CAG.FormatNum( qd.RewardFoodEach * 4 ) );

			// The scroll position is set to minus twice the area height before Refresh; with
			// AreaHeight 100 that is -200.
			view_list_reward_fix.current_position = view_list_reward_fix.AreaHeight * -2;
			view_list_reward_fix.Refresh();

			// random.
			if( qd.FixRewardAgentTid != null )
			{
				foreach( string tid in qd.FixRewardAgentTid )
					AddRewardSlotRand().SetByTid( tid, 0 );
			}
			
			if( qd.Reward_Rand_Items != null )
			{
				foreach( string item_tid in qd.Reward_Rand_Items )
					AddRewardSlotRand().SetByTid( item_tid, 0 );
			}

			if( qd.Reward_Rand_Rsc != null )
			{
				if( qd.Reward_Rand_Rsc.rawD )
					AddRewardSlotRand().SetByType( CAItemType.rscD_raw, 0 );

				if( qd.Reward_Rand_Rsc.D )
					AddRewardSlotRand().SetByType( CAItemType.rscD, 0 );

				if( qd.Reward_Rand_Rsc.rawC )
					AddRewardSlotRand().SetByType( CAItemType.rscC_raw, 0 );

				if( qd.Reward_Rand_Rsc.C )
					AddRewardSlotRand().SetByType( CAItemType.rscC, 0 );

				if( qd.Reward_Rand_Rsc.rawB )
					AddRewardSlotRand().SetByType( CAItemType.rscB_raw, 0 );

				if( qd.Reward_Rand_Rsc.B )
					AddRewardSlotRand().SetByType( CAItemType.rscB, 0 );

				if( qd.Reward_Rand_Rsc.rawA )
					AddRewardSlotRand().SetByType( CAItemType.rscA_raw, 0 );

				if( qd.Reward_Rand_Rsc.A )
					AddRewardSlotRand().SetByType( CAItemType.rscA, 0 );
			}

			view_list_reward_random.current_position = view_list_reward_random.AreaHeight * -2;
			view_list_reward_random.Refresh();

			// Recommended Attack Type & Trouble Defence Type.
			GameObject objLine	= Resources.Load( "UICommon/Component/CAAtkTypeSet" ) as GameObject;

			view_list_atk.ClearLines();
			foreach( ATTACK_TYPE atk_type in qd.RecommendAttrAtk )
				AddAtkTypeTo( objLine, atk_type, view_list_atk );
			view_list_atk.Refresh();

			view_list_def.ClearLines();
			foreach( ATTACK_TYPE def_type in qd.RecommendAttrDef )
				AddAtkTypeTo( objLine, def_type, view_list_def );
			view_list_def.Refresh();

			// top.
			int i_clear_count = CAPlay.GetQuestClearCount( qd.Tid );

			// The clear count text stays empty until the quest has been cleared at least once.
			lb_clear_count.SetText( i_clear_count > 0 ? CAText.Get( "COUNT_QUEST_CLEAR", i_clear_count ) : string.Empty );

			// mission old map.
			CAAreaNode.SetAreaInfo( qd.area_info, go_area_map, tx_area_map, _area_nodes, _area_lines, 612, 270 );
		}

		private CAItemSlot AddRewardSlot()
		{
			// Both slot helpers add an item slot at half scale to their own list and return it so
			// the caller can set its type or tid.
			CAItemSlot item = (CAItemSlot)view_list_reward_fix.AddLine( CAItemSlot.New(), false );
			item.SetScales( 0.5f );
			return item;
		}

		private CAItemSlot AddRewardSlotRand()
		{
			CAItemSlot item = (CAItemSlot)view_list_reward_random.AddLine( CAItemSlot.New(), false );
			item.SetScales( 0.5f );
			return item;
		}

		CAAtkTypeSet AddAtkTypeTo( GameObject obj_line, ATTACK_TYPE t, GScrollView view )
		{
			CAAtkTypeSet atk = GMonoBehaviour.Instantiate<CAAtkTypeSet>( obj_line, view.transform );
			
			view.AddLine( atk, false );

			atk.selected_type = t;
			atk.SetScales( 0.4375f );
			// The approach animation value rises by 8 per line: 2 when CountLine is 1 and 10 when
			// it is 2, so later entries get larger values.
			atk.SetApprochAni( view.CountLine * 8 - 6 );

			return atk;
		}
	}
}
