/*
 * Shows a popup listing the havens that can be attacked right now: those without a shield, or
 * whose owner the current user holds a revenge ticket against. Init filters and ranks the havens,
 * then builds one PopHavensRankLine per entry. Clicking a line highlights it and passes it on
 * through EVENT_VIEW_CONTEXT for the listener to act on.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenbenia.Unity;
using static Zenbenia.Unity.GEvent;
using Zenbenia.Unity.IO;
using CA.App.CAResource;
using SelvetroUtil;
using SelvetroUtil.Unity;
using CA.ServerData;
using CA.UI.Haviour;
using CA.UI.World;

namespace CA.UI.World
{
	public class PopHavensNoShield : GMonoBehaviour
	{
		public const string PREFAB					= "Scenes/World/ui/PopHavensNoShield";
		public const string EVENT_VIEW_CONTEXT		= "OnViewContext";

		//! 네임드 객체	***********************************************************************************************
		public	GScrollView				list_dp;			//! 리스트 표시
		public	UILabel					lb_no_list;			//! 리스트가 없음을 표시
		public	CAButton				btn_close;			//! 닫기 버튼


		private	List<PopHavensRankLine>	_lines		= new List<PopHavensRankLine>();

		public override void Dispose(EventManager evtm = null)
		{
			base.Dispose(evtm);

			if(_lines != null) {
				_lines.Clear();
			}
			_lines = null;
		}

		public override void Awake()
		{
			base.Awake();

			//! 이벤트	*******************************
			eventManager.AddEventListener(btn_close, EVENT_CLICK, (GEvent evt)=>{
				Dispose();
			});
		}

		public void Init(CAElo elo_my, CAHavenSimple hv_my, List<CAHavenSimple> arr_hv)
		{
			// A shielded haven stays in the list when the user has a revenge ticket for its owner,
			// which is the same override each line uses to hide its shield icon.
			List<CAHavenSimple> arr_hv_no_shield = arr_hv.FindAll((CAHavenSimple hvt)=>{
				return !hvt.Shield || CAPlay.user.GetHasRevengeTicket(hvt.UserId);
			});

			// The empty-list label is set before the early return, so it shows only when nothing
			// passes the filter.
			GUnity.SetActive(lb_no_list, arr_hv_no_shield.Count <= 0);
			if(arr_hv_no_shield.Count <= 0)
				return;

			// Sorts by Elo points, highest first, and puts havens with no Elo data last; for
			// example, points 1200, null and 900 become 1200, 900, null.
			arr_hv_no_shield.Sort((CAHavenSimple s1, CAHavenSimple s2)=>{
				if(s1.elo == null && s2.elo == null)
					return 0;

				if(s1.elo == null)
					return 1;

				if(s2.elo == null)
					return -1;

				return s1.elo.point.CompareTo(s2.elo.point) * -1;
			});


			PopHavensRankLine my = null;
			for(int i = 0, imax = arr_hv_no_shield.Count; i < imax; i++)
			{
				CAHavenSimple hv = arr_hv_no_shield[i];

				PopHavensRankLine pvhl = GMonoBehaviour.New<PopHavensRankLine>(PopHavensRankLine.PREFAB);
				pvhl.Set(hv);

				list_dp.AddLine(pvhl);
				_lines.Add(pvhl);

				eventManager.AddEventListener(pvhl, PopHavensRankLine.EVENT_SELECTED, OnSelectLine);

				// Keeps the current user's own line so the list can scroll to it afterwards, using
				// the -180 offset passed to Focus.
				if(hv.UserId == CAPlay.user.Id)
					my = pvhl;
			}

			if(my != null)
				list_dp.Focus(my, -180f);
		}

		private void OnSelectLine(GEvent evt)
		{
			PopHavensRankLine line = evt.GetTarget<PopHavensRankLine>();

			if(line == null)
				return;

			if(_lines != null)
			{
				// Only the clicked line keeps its selection marker on, and every other line has
				// its marker switched off.
				for(int i = _lines.Count - 1; i >= 0; i--)
				{
					PopHavensRankLine pvhl = _lines[i];

					if(pvhl == null)
						continue;

					pvhl.isSelected = line == pvhl;
				}
			}

			dispatchEvent(EVENT_VIEW_CONTEXT, line);
		}
	}
}
