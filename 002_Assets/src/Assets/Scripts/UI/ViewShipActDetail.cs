/*
 * Fills a left-side panel with the details of one hunt or dispatch activity: tier, name,
 * description, time, fatigue, required power, area map and rewards. SetData can be called
 * repeatedly, as SelectorShipAct does on each selection. Each call clears the reward list and
 * hides both reward groups, then turns on the group matching the activity type.
 */
using System.Collections.Generic;

using UnityEngine;

using Zenbenia.Unity;

using CaGameLib;

using CA.ServerData;

using CA.UI.Image;

namespace CA.UI
{
	//--------------------------------------------------------------------------
	//--------------------------------------------------------------------------
	public class ViewShipActDetail : CAUIWindow
	{
		public const string PREFAB = "Scenes/Sim/View/ViewShipActDetail";

		public UILabel			lb_tier;
		public UILabel			lb_name;
		public UILabel			lb_desc;
		public UITexture		tx_img;

		public UILabel			lb_time_need;
		public UILabel			lb_use_fatigue;

		public GameObject		go_power;
		public UILabel			lb_power;
		
		public GameObject		go_exp;
		public UILabel			lb_exp;

		public GameObject		group_reward_dispatch;
		public ViewListItem		viewlist_rewards;

		public GameObject		group_reward_hunt;

		public GameObject		go_area_map;
		public UITexture		tx_area_map;

		List<CAAreaNode>		_area_nodes = new List<CAAreaNode>();

		List<CAAreaNodeLine>	_area_lines = new List<CAAreaNodeLine>();

		public override void Awake()
		{
			base.Awake();

			// This view appears on the left, and its slide offsets are its own.
			window_view_position = VIEW_POSITION.LEFT;

			_pos_left_appear = -196f;
			_pos_left_disappear = -1084f;
			_pos_right_appear = 196f;
			_pos_right_disappear = 1084f;

			// Reward lines are shown without buttons.
			viewlist_rewards.isViewButton = false;
		}
		
		CAServerData_ShipAct	_data;

		public void SetData(CAServerData_ShipAct qd)
		{
			_data = qd;

			if (_data == null)
			{
				return;
			}

			lb_tier.SetText(qd.Tier);

			lb_name.SetText(qd.Name);

			lb_desc.SetText(qd.Desc);
			
			tx_img.ActiveOff();

			lb_time_need.SetText(CAG.FormatTime(qd.TimeSec, "FFFFFF"));

			lb_use_fatigue.SetText(qd.UseFatigue);

			// _area_nodes and _area_lines are handed over on every call, so the map helper can
			// reuse them for each new activity.
			CAAreaNode.SetAreaInfo(qd.area_info, go_area_map, tx_area_map, _area_nodes, _area_lines,
				588, 307);

			//------------------------------------------
			viewlist_rewards.ClearLines();

			group_reward_dispatch.ActiveOff();
			group_reward_hunt.ActiveOff();

			go_power.ActiveOn();
			lb_power.SetText(qd.RequirePower.ToString());

			int	exp = 0;
			
			switch (qd.shipact_type)
			{
			case CAServerData_ShipAct.TYPE.hunt:
				//-----------------------------
				// 사냥
				if (qd is CASD_Hunt == false)
				{
					// If the type tag and the class disagree, no rewards are added and the list
					// stays empty.
					break;
				}

				//-----------------------------
				viewlist_rewards.SetY(-173f);
				
				group_reward_hunt.ActiveOn();

				var	q_hunt = (CASD_Hunt)qd;
				
				var	si = viewlist_rewards.AddLine(CAItemType.food, 0);
				
				// The food line shows only the upper bound, five times RewardFoodEach (12 gives
				// "~60"); item rewards after it hide their counts.
				si.SetCountText("~" + CAG.FormatNum(q_hunt.RewardFoodEach * 5));

				for (int i = 0, n = q_hunt.reward_list_tID.Count; i < n; i++)
				{
					viewlist_rewards.AddLine(q_hunt.reward_list_tID[i], 1).isViewCount = false;
				}
				break;

			case CAServerData_ShipAct.TYPE.dispatch:
				//-----------------------------
				// 파견
				if (qd is CASD_Dispatch == false)
				{
					break;
				}

				//-----------------------------
				viewlist_rewards.SetY(-184f);

				group_reward_dispatch.ActiveOn();

				var	q_dispatch = (CASD_Dispatch)qd;

				for (int i = 0, n = q_dispatch.reward_list_tID.Count; i < n; i++)
				{
					viewlist_rewards.AddLine(q_dispatch.reward_list_tID[i], 1).isViewCount = false;
				}

				// Checks four resource slots of reward_rsc_raw; slots with a count of 0 or less,
				// or that map to no item type, are skipped.
				for (int i = 0; i < 4; i++)
				{
					var	count = q_dispatch.reward_rsc_raw.GetAt(i);

					if (count <= 0)
					{
						continue;
					}

					var	ityp = CAResourceSet.GetItemType(i, true);

					if (ityp == CAItemType.none)
					{
						continue;
					}

					viewlist_rewards.AddLine(ityp, count).isViewCount = false;
				}
				
				exp = q_dispatch.Exp;
				break;
			}
			
			// Only dispatch sets exp, so hunt activities always hide the experience row.
			GUnity.SetActive(go_exp, exp > 0);
			lb_exp.SetText(exp);

			//-------------------------
			viewlist_rewards.ResetPosition(false);
		}
	}
}
