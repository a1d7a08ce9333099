/*
 * Shows one research node as a clickable row in the tech-tree selector, with its name, thumbnail,
 * progress gauge, remaining time, status markers and the linker graphics attached to it. Set binds
 * a node and derives every visual from its status. A user research-change event re-runs Set
 * without reloading the thumbnail. While research is in progress, Update advances the gauge and
 * countdown, and once progress reaches 1 it raises a click once after a delay. SetPos places the
 * row on a grid, and the linkers list is tinted and disposed together with the row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;

namespace CA.UI.Tech
{
	public class SelectorTechLine : CAButton
	{
		public const string PREFAB = "Scenes/Sim/Selector/SelectorTechLine";

		public UITexture			tx_complete;
		public UITexture			tx_run;
		public UITexture			tx_thumb;
		public GameObject			go_disable;
		public GameObject			go_need_Money;
		public UILabel				lb_name;
		public UILabel				lb_remain_time;
		public UITexture			tx_gauge;

		// << Connect info together selector line.
		[HideInInspector]public List<SelectorTechLinkerDisplay>	linkers = new List<SelectorTechLinkerDisplay>();
		// >> Connect info together selector tech line.

		public	CATechNode			node {get; set;}
		/// <summary>
		/// With no node bound this reports s0_no_view.
		/// </summary>
		public	ResearchStatus		status { get { return node != null ? node.status : ResearchStatus.s0_no_view;} }

		public 	int					posX { get; set; }
		public 	int					posY { get; set; }

		/// <summary>
		/// Linkers are disposed before the row itself, walking from the end of the list.
		/// </summary>
		public override void Dispose (EventManager evtm = null)
		{
			if(linkers  != null){
				for(int i=linkers.Count-1; i >= 0; --i)
				{
					linkers[i].Dispose();
				}
			}
			base.Dispose (evtm);
		}

		public override void Awake ()
		{
			base.Awake ();
            GUnity.ActiveOff(tx_thumb);
			if(tx_gauge != null)
				tx_gauge.alpha = 0;

			// Every research-list change for the user refreshes this row's node status and redraws
			// it.
			eventManager.AddEventListener(CAPlay.user, "OnUserResearchChangeList", OnResearchChange);
		}

		void OnResearchChange(GEvent evt)
		{
			if(node != null)
			{
				node.RefreshStatus();
				// Passing false keeps the current thumbnail and updates only the status-driven
				// visuals and linker tint.
				Set(node, false);
			}
		}

		/// <summary>
		/// Ensures the automatic click in UpdateTimeRemain is scheduled only once per row; nothing
		/// resets it.
		/// </summary>
		bool _has_requested_complete = false;

        public void Set(CATechNode nd, bool bLoadImage = true)
		{
			node = nd;
			// The node is assigned before this check, so a null argument unbinds the row but
			// leaves the old visuals on screen.
			if(nd == null) return;

			var cfg = nd.config;
			lb_name.SetText(cfg.Name);
			if(lb_name != null)
				lb_name.color = nd.status == ResearchStatus.s4_progress ? new Color32(0x54, 0xAE, 0xD3, 0xFF) : new Color32(0xFF, 0xFF, 0xFF, 0xFF);

			// Name sits at Y 12 while in progress and at -1 otherwise.
			GUnity.SetY(lb_name, nd.status == ResearchStatus.s4_progress ? 12 : -1);

			GUnity.SetActive(lb_remain_time, nd.status == ResearchStatus.s4_progress);
			GUnity.SetActive(tx_gauge, nd.status == ResearchStatus.s4_progress);
            GUnity.SetActive(tx_run, nd.status == ResearchStatus.s3_excuteable);
            GUnity.SetActive(tx_complete, nd.status == ResearchStatus.s5_complete);

			// Load thumbs
            if(bLoadImage)
            CAPlay.rsc.SetTextureFullPath(tx_thumb, CAPath.GetPathFullThumb(cfg.ImgName, "jpg"), (GLoaderTexture gtx)=>{
                GUnity.SetActive(tx_thumb, gtx.hasTexture);
            });
        
            // Both s0_no_view and s1_cannot_do show the disable overlay, while s2_no_have_price
            // shows the money marker instead.
            GUnity.SetActive(go_disable, nd.status == ResearchStatus.s0_no_view || nd.status == ResearchStatus.s1_cannot_do);
            GUnity.SetActive(go_need_Money, nd.status == ResearchStatus.s2_no_have_price);
			RefreshLinkers();
		}

		public override void Update()
		{
			base.Update();

			UpdateTimeRemain();
		}

		void UpdateTimeRemain()
		{
			// Only rows in s4_progress with a matching, unfinished user research get a countdown.
			if(node == null || node.status != ResearchStatus.s4_progress){
				return;
			}

			var ur = CAPlay.user.GetResearch(node.Tid);
			if(ur == null || ur.IsCompleted){
				return;
			}

			if(tx_gauge != null)
			{
				// Gauge width is 241 scaled by progress and capped at 241, so 0.5 gives 120 and
				// 1.3 gives 241; at zero progress the gauge is fully transparent.
				tx_gauge.width     = Math.Min(241, (int)(241f * ur.rate_progress));
				tx_gauge.alpha = ur.rate_progress <= 0f ? 0f : 1f;
			}

			lb_remain_time.SetText(ur.status == WorkStatus.ready_to_complete ? CAText.Get("COMPLETE_RESEARCH") : CAG.FormatTime(ur.remain_sec, "-"));

			// When progress reaches 1, a delayed EVENT_CLICK is dispatched so the click handler
			// can act on the finished research.
			if(ur.rate_progress >= 1f && !_has_requested_complete){
				_has_requested_complete = true;
				GDelayFunction.New(this, 60, ()=>{
					dispatchEvent(EVENT_CLICK);
				});
			}
		}

		public void SetPos(int i_x, int i_y)
		{
			posX = i_x;
			posY = i_y;
			// Columns are 340 apart starting at -370 for column 1, and rows are 85 apart going
			// down, so (1,0) maps to (-370,0) and (3,2) to (310,-170).
			SetXY(-370 + (i_x-1) * 340, i_y * -85);
		}

		// << Refresh linker rendering
		public void RefreshLinkers()
		{
			if(node == null || linkers == null || linkers.Count < 1) return;
			// Linkers show white when this node is complete and mid grey otherwise.
			var color = node.status == ResearchStatus.s5_complete ? new Color(1f, 1f, 1f) : new Color(0.5f,0.5f,0.5f);
			for(int i=0, n=linkers.Count; i < n; ++i){
				linkers[i].color = color;
			}
		}
		// >> Refresh linker rendering

		public override void OnButtonClick ()
		{
			base.OnButtonClick ();
		}
	}
}
