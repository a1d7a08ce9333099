/*
 * Invasion detail window, placed on the left and paired with a ship selector for launching the
 * invasion. Init fills the labels and icon, opens a SelectorShip for the invasion's haven, and
 * wires single or multi-ship selection according to MaxShip. Both routes end in DispatchStartAct,
 * which raises OnStartAct with the ship ids and disposes the window. Closing or disposing the
 * window also disposes the selector.
 */
using System;
using System.Collections.Generic;
using CA.App;
using CA.ServerData;
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;

namespace CA.UI
{
	public class ViewMobDetail : CAUIWindow {
		
		public const string PREFAB			= "Scenes/Sim/View/ViewMobDetail";
		
		public const string EVENT_START_ACT = "OnStartAct";
		
		public CAButton btn_close;
		
		public UILabel lb_name;
		
		public UITexture tx_icon;
		
		public UILabel lb_desc;
		public UILabel lb_remain_time;
		public UILabel lb_fatigue;
		
		private CA.ServerData.CASD_Invasion _invasion;
		
		private SelectorShip _sel_ship;
		
		private int _frame_refresh_remain;
		
		public long Id_Haven {
			get; private set;
		}
		
		public long Id_Invasion {
			get; private set;
		}
		
		public override void Dispose(EventManager evtm = null) {
			if (_sel_ship != null) {
				_sel_ship.StartDispose(eventManager);
			}
			_sel_ship = null;
			
			base.Dispose(evtm);
			
			_sel_ship = null;
		}
		
		public override void Awake() {
			base.Awake();
			
			window_view_position = VIEW_POSITION.LEFT;
		}
		
		public void Init(CASD_Invasion iv) {
			if (iv == null) return;
			
			_invasion = iv;
			
			Id_Invasion = iv.Id;
			Id_Haven = iv.Id_Haven;
			
			lb_name.SetText(iv.Name);
			lb_desc.SetText(iv.Desc);
			
			lb_fatigue.SetText(iv.UseFatigue);
			
			CAPlay.rsc.SetTextureThumbNail(tx_icon, iv.ImgName, (gtx)=>{
				if (gtx.hasTexture) tx_icon.ActiveOn();
			});
			
			StartAppear(false);
			
			eventManager.AddEventListener(btn_close, EVENT_CLICK, (ev)=>{
				OnBackbutton();
			});
			
			///////////////////////////////////////////

			SelectorShip ssp = SelectorShip.New(Id_Haven, CAPlay.trans);
			// The selector is created under CAPlay.trans, then brought forward, shown and filled;
			// AgentMin and the selection listeners are set only after this first fill.
			ssp.mode = ViewListShip.LIST_MODE.act_start_single;
			ssp.UseFatigue = iv.UseFatigue;
			GNGUI.BringForward(ssp, true);
			ssp.StartAppear(true);
			ssp.RefreshList();
			
			eventManager.AddEventListener(ssp, EVENT_DISPOSE, OnDisposeTarget);
			
			ssp.AgentMin = iv.AgentMin;
			// A MaxShip of one or less, zero included, keeps single selection, where one ship
			// command becomes a one-element id list; larger values switch the selector to
			// multi-select capped at MaxShip.
			if (iv.MaxShip <= 1) {
				eventManager.AddEventListener(ssp, "OnShipCommand", (evt_ship_select)=>{
					var ush = evt_ship_select.GetValue<CAUO_Ship>();
					if (ush == null) return;
					
					var arr = new List<long>();
					arr.Add(ush.Id);
					DispatchStartAct(arr);
				});
			} else {
				ssp.SetToMultiSelect(CAText.Get("ACT_START"), iv.MaxShip);
				eventManager.AddEventListener(ssp, "OnShipSelectMulti", (evt_ship_select)=>{
					var arrUsh = evt_ship_select.GetValue<List<CAUO_Ship>>();
					if (arrUsh == null || arrUsh.Count <= 0) return;
					
					DispatchStartAct(CAUO_Ship.GetIds(arrUsh));
				});
			}
			
			_sel_ship = ssp;
			
			window_sub = _sel_ship;
		}
		
		private void DispatchStartAct(List<long> arr_sh) {
			// Null or empty lists are ignored and the window stays open; otherwise listeners
			// receive the ids before the window disposes itself and its selector.
			if (arr_sh == null || arr_sh.Count <= 0) return;
			
			dispatchEvent(EVENT_START_ACT, arr_sh);
			
			Dispose();
		}
		
		public override CAUIWindow OnBackbutton() {
			
			if (_sel_ship != null) {
				_sel_ship.StartDispose(eventManager);
			}
			_sel_ship = null;
			
			return base.OnBackbutton();
		}
		
		public override void Update() {
			base.Update();
			OnUpdateRemainTime();
		}
		
		private void OnUpdateRemainTime() {
			if (_invasion == null) return;
			
			// Unlike CASignMob, this reads the invasion's stored remain_sec rather than server
			// time and raises no expiry event; it refreshes every 31 frames.
			if (_frame_refresh_remain > 0) _frame_refresh_remain--;
			else {
				_frame_refresh_remain = 30;
				
				lb_remain_time.SetText(CAG.FormatTimeSimple(_invasion.remain_sec));
			}
		}
	}
}
