/*
 * Drives the interactive city view on top of the simpler base display, keeping building objects,
 * construction placeholders, invasion markers and disaster effects in step with the current haven
 * data. Init registers listeners on the user and network objects and then calls each sync handler
 * once with no event, so the scene is built from CAPlay.view_haven before any event arrives. While
 * a placement UI is open, a virtual or moving building follows field taps, a grid of cells colours
 * its footprint, and the same overlap test decides whether OK can be sent. Disasters hide the HUD,
 * play one Spine effect each, and restore the view after the last effect is disposed.
 */
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity.SpineUtil;
using Zenbenia.Util;
using CaGameLib;

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using CA.ServerData;
using CA.UI;

namespace CA.Sim
{
	/// <summary>
	/// 도시.
	/// </summary>
	public class CAHavenDisplay : CAHavenDisplaySimple
	{
		/// <summary>
		/// 재해 연출 종료 이벤트.
		/// </summary>
		public new const string EVENT_END_DISATER = "OnEndDisaster";









		#region --------------------Fields / Properties--------------------
		/// <summary>
		/// Set once in Init from CAPlay.view_haven_Id; building add and remove events for any other
		/// haven are ignored by comparing against it.
		/// </summary>
		private long Id_Haven;

		/// <summary>
		/// One marker per invasion in the current haven, matched by Id_Invasion; OnInvasionChanged
		/// adds and disposes entries to mirror havenView.invasions.
		/// </summary>
		private List<CASignMob> _list_mob = new List<CASignMob>();
		/// <summary>
		/// Disaster effects still alive; when it empties through OnDisposeDisaster, the disaster
		/// sequence ends.
		/// </summary>
		private List<GSpine> _spines_disaster = new List<GSpine>();



		/// <summary>
		/// 생성 배치 화면 UI.
		/// </summary>
		private CAUISimBuildPlace _ui_place;
		/// <summary>
		/// 생성 배치 대기 대상.
		/// </summary>
		private CAHavenBuild _build_virtual;

		/// <summary>
		/// HUD의 최상단 GameObject. 이 미만으로 UI가 쌓임.
		/// </summary>
		protected GameObject layer_ui;

		/// <summary>
		/// 도시 건설 배치에 사용되는 필드 셀.
		/// </summary>
		private List<CAHavenCell> _cells;

		/// <summary>
		/// Blocks a second invasion start request while one is pending; cleared only when the
		/// request fails or gives no act entry.
		/// </summary>
		private bool _isPrepareAct;
		#endregion --------------------Fields / Properties--------------------









		#region --------------------MonoBiehaviour--------------------
		/// <summary>
		/// 최초 생성시. 
		/// </summary>
		///
		public override void Awake()
		{
			// The base Awake runs first so inherited setup exists before the HUD layer is
			// attached.
			base.Awake();

			// The layer is created only when not already assigned, so a preset layer_ui is kept.
			if (layer_ui == null)
			{
				layer_ui = new GameObject("layer_ui");

				GUnity.AddChildTo(layer_ui, gameObject);
			}
		}

		/// <summary>
		/// The order matters: listeners are registered before the first sync so no change is
		/// missed, and Id_Haven is read before the sync handlers run.
		/// </summary>
		public override void Init(Camera camera_haven)
		{
			base.Init(camera_haven);

			SetCameraSize(2f);










			eventManager.AddEventListener(CAPlay.user, "OnHavenUpdate", OnChangeHaven);
			eventManager.AddEventListener(CAPlay.user, "OnHavenUpdateStorage", OnChangeHavenStorage);
			eventManager.AddEventListener(CAPlay.user, "OnBuildChangeList", OnChangeBuildList);
			eventManager.AddEventListener(CAPlay.user, "OnBuildAdd", OnBuildAdd);
			eventManager.AddEventListener(CAPlay.user, "OnBuildRemove", OnBuildRemove);
			eventManager.AddEventListener(CAPlay.user, "OnOperateWorkChangeList", OnOperateWorkChanged);
			eventManager.AddEventListener(CAPlay.user, "OnInvasionChangeList", OnInvasionChanged);
			//
			eventManager.AddEventListener(_go_city, "OnClickField", OnClickField);
			eventManager.AddEventListener(CAPlay.user, "OnUIBuildLocatePrepare", OnUIBuildLocatePrepare);
			eventManager.AddEventListener(CAPlay.user, "OnUIBuildLocate", OnUIBuildLocateEnd);

			//

			eventManager.AddEventListener(CAPlay.net, "OnWebResponse", OnRecvWebData);









			Id_Haven = CAPlay.view_haven_Id;

			// Each handler is called with a null event, which makes it read CAPlay.view_haven and
			// skip its own RefreshBuildView; the single RefreshBuildView below then draws
			// everything once.
			OnChangeHaven();
			OnChangeHavenStorage();
			OnChangeBuildList();
			OnOperateWorkChanged();

			RefreshHavenAltitude();
			RefreshBuildView();

			// Invasions are synced after the build view is refreshed; markers are placed by field
			// coordinates, not by building positions.
			OnInvasionChanged();

			// Centres the camera on the first building whose Tgroup is HOL; Find returns null when
			// there is none.
			FocusToBuild(_buildings.Find(hb => hb.build.Tgroup == BUILD_TGROUP.HOL));

			// Touch is enabled only after the whole initial sync has finished.
			_isTouchEnable = true;
		}

		/// <summary>
		/// Frame update.
		/// </summary>
		public override void Update()
		{
			base.Update();

			// Keeps the HUD layer at the city object's position each frame, so UI parented under
			// it stays aligned when the city moves.
			if (layer_ui != null
				&& _go_city != null)
			{
				layer_ui.transform.position = _go_city.transform.position;
			}
		}
		#endregion --------------------MonoBiehaviour--------------------









		#region --------------------Net--------------------
		/// <summary>
		/// 네트웍 응답 수신시 필요 작업.
		/// </summary>
		/// <param name="evt">Evt.</param>
		void OnRecvWebData(GEvent evt)
		{
			// Ignores events whose value is not a CAWebResult.
			CAWebResult wret = evt.GetValue<CAWebResult>();
			if(wret == null) { return; }

			switch(wret.request_code)
			{
			// Only the listed work-start requests move the camera; any other request code falls
			// through the switch untouched.
			case CANet.REQ.WORK_BUILD_NEW:
			case CANet.REQ.WORK_BUILD_UPGRADE:
			case CANet.REQ.WORK_FORGE_NEW:
			case CANet.REQ.WORK_FORGE_UPGRADE:
			case CANet.REQ.WORK_WORKSHOP_NEW:
			case CANet.REQ.WORK_SHIP_NEW:
			case CANet.REQ.WORK_SHIP_UPGRADE:
			case CANet.REQ.WORK_COCOON_INCUBATE:
			case CANet.REQ.WORK_CANON_NEW:
			case CANet.REQ.WORK_CANON_UPGRADE:
				// Failed requests and any positive error code stop here, so the camera moves only
				// after a successful start.
				if(wret.isNetworkError || wret.ErrCode > 0)
				{ return; }

				// Looks for the working-list array anywhere in the result tree and takes its last
				// entry, read here as the newest work; its WorkerId is the building to focus on.
				var jt_op_work = wret.result.FirstTokenInTree(CONSTANT.PACKET_CODE.WORKING_LIST.EnumToString());
				if(jt_op_work != null
					&& jt_op_work.Type == Newtonsoft.Json.Linq.JTokenType.Array)
				{
					var jarr = (Newtonsoft.Json.Linq.JArray)jt_op_work;
					if(jarr.Count > 0)
					{
						Newtonsoft.Json.Linq.JToken jt = jarr[jarr.Count - 1];
						long l_work_Id = jt.ToInt64("WorkerId");

						// An id of 0 or below is skipped, so a work with no worker does not move
						// the camera.
						if(l_work_Id > 0)
						{
							FocusToBuild(l_work_Id);
						}
					}
				}
				break;
			}
		}
		#endregion --------------------Net--------------------









		#region --------------------UI--------------------
		/// <summary>
		/// Reparents a UI object under the HUD layer and raises its NGUI depth by 160000 so it
		/// draws above the city; null objects, or a missing layer, are ignored.
		/// </summary>
		public override void AddHavenUI(GameObject go)
		{
			if(go == null
				|| layer_ui == null) { return; }

			go.transform.parent = layer_ui.transform;
			GMonoBehaviour.InitObjectView(go);
			GNGUI.AddDepth(go, 160000);
		}
		#endregion --------------------UI--------------------









		#region --------------------Events--------------------
		/// <summary>
		/// Finds the view object by building id; RemoveBuild receives null when no match exists.
		/// </summary>
		void OnBuildRemove(GEvent ev)
		{
			var uobd = ev.GetValue<CAUO_Building>();
			if(uobd == null
				|| uobd.Id_Haven != Id_Haven) { return; }

			RemoveBuild(_buildings.Find(obj => obj.Id_Build == uobd.Id));
		}
		/// <summary>
		/// 빌딩 추가 작업.
		/// eventArgs : CAUO_Building
		/// </summary>
		/// <param name="ev">Ev.</param>
		void OnBuildAdd(GEvent ev)
		{
			var uobd = ev.GetValue<CAUO_Building>();
			if(uobd == null
				|| uobd.Id_Haven != Id_Haven) { return; }

			CAHavenBuild hbd = _buildings.Find(obj => obj.Id_Build == uobd.Id);
			// A building already shown is not created twice, so repeated add events are harmless.
			if (hbd != null) { return; }

			hbd = CAHavenBuild.New(_go_city.transform, "haven_build_" + uobd.Id);
			// The listener is registered before InitAs so any UI the building raises during setup
			// is routed into layer_ui.
			eventManager.AddEventListener(hbd, "OnAddHavenUI", OnHavenBuildAddUI);
			hbd.InitAs(uobd);
			AddBuild(hbd, true);

			// Unlike the list sync handlers, this always redraws, since it is only reached from an
			// event.
			RefreshBuildView();
		}

		void OnHavenBuildAddUI(GEvent evt)
		{
			GameObject go_ui = evt.GetValue<GameObject>();
			if(go_ui != null)
			{
				AddHavenUI(go_ui);
			}
		}

		/// <summary>
		/// Mirrors builder works onto the view: new-building works get construction placeholders,
		/// upgrade works flag the existing building as constructing, and everything else is
		/// cleared.
		/// </summary>
		void OnOperateWorkChanged(GEvent ev = null)
		{
			CAHaven havenView = (ev == null)? CAPlay.view_haven : ev.GetValue<CAHaven>();
			if((havenView == null)
				|| (havenView != CAPlay.view_haven))
			{ return; }
			List<CAOP_Work> workList = havenView.op_works.FindAll(
				wk => wk.WorkerType == CONSTANT.WORKER_TYPE.BUILDER);
			// Works whose target config is missing are dropped, so both passes below only see
			// works that can be drawn.
			workList.RemoveAll(wk => CACFG_Create_Building.Get(wk.TargetTid) == null);
			// The loop runs backwards because RemoveBuild shrinks _buildings; placeholders whose
			// work no longer exists are removed first.
			for(int i = _buildings.Count - 1; i >= 0; --i)
			{
				CAHavenBuild hbd = _buildings[i];
				if (hbd.Id_Work_Build_New > 0
					&& workList.Find(wk => wk.Id == hbd.Id_Work_Build_New) == null)
				{
					RemoveBuild(hbd);
				}
			}
			// A snapshot of the current buildings; each one a work still touches is taken out, and
			// whatever is left has its constructing flag cleared at the end. Placeholders created
			// below are not in this snapshot.
			List<CAHavenBuild> removeList = _buildings.ToList();
			for(int i = 0, imax = workList.Count; i < imax; ++i)
			{
				CAOP_Work work = workList[i];
				CACFG_Create_Building config = CACFG_Create_Building.Get(work.TargetTid);
				if(config == null) { continue; }
				// For an upgrade, TargetId is the existing building id; an upgrade for a building
				// not shown changes nothing.
				if (config.isUpgrade == true)
				{
					CAHavenBuild hbd = _buildings.Find(obj => obj.Id_Build == work.TargetId);
					if (hbd != null)
					{
						hbd.isConstructing = true;
						removeList.Remove(hbd);
					}
				}
				else
				{
					// An existing placeholder for this work is kept as is; only a missing one is
					// created.
					CAHavenBuild hbd_new = _buildings.Find(obj => obj.Id_Work_Build_New == work.Id);
					if (hbd_new != null)
					{
						removeList.Remove(hbd_new);
						continue;
					}

					hbd_new = CAHavenBuild.NewAsConstructNew(
						this,
						config.ResultTid,
						work.Id, _go_city.transform, "build_contstruct");
					// A null result means no placeholder could be made; the work is skipped
					// without error.
					if (hbd_new == null)
					{
						continue;
					}
					// Placeholders take their grid position from the work, since they have no
					// building record yet.
					hbd_new.buildPosX = work.TargetPositionX;
					hbd_new.buildPosY = work.TargetPositionY;
					AddBuild(hbd_new, true);
				}
			}
			for(int i = 0, imax = removeList.Count; i < imax; ++i)
			{
				removeList[i].isConstructing = false;
			}

			if(ev != null)
			{
				RefreshBuildView();
			}
		}

		/// <summary>
		/// Two passes: buildings no longer in havenView.buildings are removed, then buildings with
		/// no view object get one, so ids present in both are left untouched.
		/// </summary>
		void OnChangeBuildList(GEvent ev = null)
		{
			CAHaven havenView = (ev == null)? CAPlay.view_haven : ev.GetValue<CAHaven>();
			if((havenView == null)
				|| (havenView != CAPlay.view_haven))
			{ return; }

			// Reverse order keeps indexes valid while RemoveBuild removes entries.
			for(int i = _buildings.Count - 1; i >= 0; --i)
			{
				CAHavenBuild hbd = _buildings[i];
				if(havenView.buildings.Find(d => d.Id == hbd.Id_Build) == null)
				{
					RemoveBuild(hbd);
				}
			}


			foreach(var bd in havenView.buildings)
			{
				CAHavenBuild hbd = _buildings.Find(obj => obj.Id_Build == bd.Id);
				if(hbd != null) { continue; }

				hbd = CAHavenBuild.New(_go_city.transform, "haven_build_" + bd.Id);
				eventManager.AddEventListener(hbd, "OnAddHavenUI", OnHavenBuildAddUI);
				hbd.InitAs(bd);

				AddBuild(hbd, true);
			}

			if(ev != null)
			{
				RefreshBuildView();
			}
		}

		/// <summary>
		/// Same guard as the other handlers: events for a haven other than the one on screen are
		/// ignored.
		/// </summary>
		void OnChangeHaven(GEvent ev = null)
		{
			CAHaven havenView = (ev == null)? CAPlay.view_haven : ev.GetValue<CAHaven>();
			if((havenView == null) || (havenView != CAPlay.view_haven))
			{ return; }

			SetHavenScreenSetting(havenView);
		}

		void OnChangeHavenStorage(GEvent ev = null)
		{
			CAHaven havenView = (ev == null)? CAPlay.view_haven : ev.GetValue<CAHaven>();
			if((havenView == null) || (havenView != CAPlay.view_haven))
			{ return; }

			// On the first call from Init the displayed altitude is set equal to the value; on
			// later events only the value changes and value_display is left as it is.
			_Altitude.value = havenView.Altitude;
			if(ev == null)
			{
				_Altitude.value_display = _Altitude.value;
			}
		}
		#endregion --------------------Events--------------------









		#region --------------------Touch Events--------------------
		/// <summary>
		/// 건설 중인 건물 클릭시. 수동 시간 단축.
		/// </summary>
		/// <param name="work">Work.</param>
		protected void OnClickHavenBuildInConstruct(CAOP_Work work)
		{
			// A null work, such as when no matching builder work is found, does nothing.
			if(work == null) { return; }

			// A finished work is completed at once; an unfinished one opens the time-cut step
			// instead.
			if(work.isComplete)
			{
				CAUIUtil.ProcWorkComplete(work);
			}
			else
			{
				CAUIUtil.TimeCutPrepare(work);
			}
		}

		/// <summary>
		/// Ons the click haven build.
		/// </summary>
		/// <param name="evt">Evt.</param>
		protected override void OnClickHavenBuild(GEvent evt)
		{
			// Only clicks whose current target is a CAHavenBuild are handled.
			if(!(evt.currentTarget is CAHavenBuild)) { return; }


			CAHavenBuild hbd = (CAHavenBuild)evt.currentTarget;
			if(hbd == null) { return; }

			// Clicks are ignored while a placement UI is open and on the building being placed, so
			// placement taps do not open menus.
			if(_ui_place != null) { return; }
			if(hbd == _build_virtual) { return; }



			// A building with Hp 0 or below goes to repair before any other case, even if it is
			// also under construction.
			if(hbd.build != null && hbd.build.Hp <= 0)
			{
				CAHaven havenView = CAPlay.view_haven;
				if(havenView == null) { return; }

				// With too little Nyang only an informational popup is shown and no repair is
				// requested.
				if(havenView.Nyang < hbd.build.HpRepairCost)
				{
					PopSinglePrice.NewForNyang(CAText.Get("TITLE_BUILD_REPAIR_FAILED"), CAText.Get("MSG_BUILD_REPAIR_NOT_ENOUGH_NYANG"), hbd.build.HpRepairCost, true);
					return;
				}

				// The id is copied before the closure so the confirm handler uses the id even if
				// the view object changes later.
				long l_build_Id = hbd.build.Id;
				var cl_title = CAText.Get("TITLE_BUILD_REPAIR");
				var cl_text = CAText.Get("MSG_BUILD_REPAIR");
				PopBasic pop = PopSinglePrice.NewForNyang(cl_title, cl_text, hbd.build.HpRepairCost, false);
				eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
				eventManager.AddEventListener(pop, "OnYes", (GEvent evt_yes) =>
				{
					CAUIUtil.BuildRepairExec(l_build_Id);
				});
			}
			else if(hbd.Id_Work_Build_New > 0)
			{
				CAHaven havenView = CAPlay.view_haven;
				CAOP_Work work = havenView.op_works.Find(wk => wk.Id == hbd.Id_Work_Build_New);
				OnClickHavenBuildInConstruct(work);
			}
			else if(hbd.isConstructing)
			{
				CAHaven havenView = CAPlay.view_haven;
				CAOP_Work work = havenView.op_works.Find(wk => wk.WorkerType == CONSTANT.WORKER_TYPE.BUILDER && wk.TargetId == hbd.Id_Build);
					OnClickHavenBuildInConstruct(work);
			}
			else if(hbd.build != null && hbd.Id_Work_Build_New <= 0)
			{
				// Only a normal building that has a record and no new-construction work opens the
				// context menu.
				DisplayBuildContext(hbd);
			}
		}

		private void DisplayBuildContext(CAHavenBuild hbd)
		{
			if(hbd != null
				&& hbd.build != null)
			{
				// Opens a context for the building and fills it with the building record; a null
				// building or record shows nothing.
				var ctx = CAContext.New(hbd, 0, 0, true);
				ctx.SetBuild(hbd.build);

			}
		}

		/// <summary>
		/// 필드 셀 갱신.
		/// </summary>
		void RefreshCells()
		{
			// Needs both a target and a cell grid; with either missing the cells keep their last
			// state.
			if(_build_virtual == null) { return; }
			if(_cells == null) { return; }

			CAHavenBuild hbd_virtual = _build_virtual;

			// All cells are switched off first so cells from an earlier footprint do not stay lit.
			for(int i = _cells.Count - 1; i >= 0; --i)
			{
				_cells[i].isOn = false;
			}

			List<CAHavenCell> list_on = new List<CAHavenCell>();

			bool isCollide = false;
			// Walks the square footprint from the target's position. Example: at (4,5) with
			// buildSize 2, cells x 4 to 5 and y 5 to 6 are checked, four in all.
			for(int pos_x = hbd_virtual.buildPosX, xmax = hbd_virtual.buildPosX + _ui_place.buildSize;
				pos_x < xmax; ++pos_x)
			{
				for(int pos_y = hbd_virtual.buildPosY, ymax = hbd_virtual.buildPosY + _ui_place.buildSize;
					pos_y < ymax; ++pos_y)
				{
					// Footprint squares outside the grid have no cell and are simply not lit.
					CAHavenCell cell = _cells.Find(c => (c.posX == pos_x && c.posY == pos_y));
					if(cell != null)
					{
						list_on.Add(cell);
					}

					// After the first overlap the costly building search stops, but the loops go
					// on so every footprint cell is still collected.
					if(!isCollide)
					{
						// Overlap test against every other building's square [buildPosX, buildPosX
						// + buildSize) by [buildPosY, buildPosY + buildSize); the target is
						// excluded by reference.
						CAHavenBuild hbd_placed = _buildings.Find(
							bd =>
							(
								(bd != _build_virtual)
								&&
								(pos_x >= bd.buildPosX)
								&& (pos_x < bd.buildPosX + bd.buildSize)
								&& (pos_y >= bd.buildPosY)
								&& (pos_y < bd.buildPosY + bd.buildSize)
							));
						if(hbd_placed != null)
						{
							isCollide = true;
						}
					}
				}
			}

			// Every lit cell gets the same colour: all show a collision if any one square
			// overlaps.
			for(int i = 0, imax = list_on.Count; i < imax; ++i)
			{
				list_on[i].isOn = true;
				list_on[i].SetCellColor(isCollide);
			}


			if(_ui_place != null)
			{
				// The OK button is disabled while the footprint overlaps.
				_ui_place.SetOKButtonDisable(isCollide);
			}
		}









		/// <summary>
		/// 필드 선택시.
		/// </summary>
		/// <param name="pos">Position.</param>
		public void OnClickField(GEvent evt)
		{
			if(!isTouchEnable) { return; }


			// Taps move the target only while a placement is open and its command has not yet been
			// sent.
			if(_ui_place != null && _build_virtual != null && !_ui_place.isCommanded)
			{
				Vector2 v_pos = evt.GetValue<Vector2>();
				v_pos = ConvertPosScreenToField(v_pos);

				// Truncates the field position and clamps it so the whole footprint stays inside.
				// Example: _haven_size 20, buildSize 3, tap x 19.7 gives 19, clamped to 17; x -0.5
				// truncates to 0.
				_build_virtual.buildPosX = Math.Max(0, Math.Min((int)(v_pos.x), _haven_size - _ui_place.buildSize));
				_build_virtual.buildPosY = Math.Max(0, Math.Min((int)(v_pos.y), _haven_size - _ui_place.buildSize));

				RefreshBuildView();
				RefreshCells();
			}
		}
		#endregion --------------------Touch Events--------------------









		#region --------------------Build Locate--------------------
		/// <summary>
		/// Starts placement: stores the UI, hides the HUD, builds the cell grid and hooks OK and
		/// Cancel, then either creates a virtual building or picks the building to move.
		/// </summary>
		void OnUIBuildLocatePrepare(GEvent evt)
		{
			// A null UI returns before any state changes.
			_ui_place = evt.GetValue<CAUISimBuildPlace>();
			if(_ui_place == null) { return; }

			_prevent_field_click = 6;
			layer_ui.ActiveOff();
			CreateCells();

			eventManager.AddEventListener(_ui_place, "OnOK", OnUIPlaceOK);
			eventManager.AddEventListener(_ui_place, "OnCancel", OnUIPlaceCancel);

			if(_ui_place.isBuildMode)
			{
				#region ui_place.isBuildMode == true

				string config_Tid = _ui_place.config.Tid;
				CAHavenBuild hbd = CAHavenBuild.NewAsVirtual(this,
					config_Tid,
					_go_city.transform, "CAHavenBuildVirtual_" + config_Tid);

				// A new building starts at the grid centre. Example: _haven_size 20 puts it at
				// (10,10).
				hbd.buildPosX = _haven_size / 2;
				hbd.buildPosY = _haven_size / 2;

				_build_virtual = hbd;
				// Added to _buildings so RefreshBuildView draws it; overlap tests skip it by
				// reference.
				_buildings.Add(hbd);

				RefreshBuildView();
				RefreshCells();

				#endregion
			}
			else
			{
				#region ui_place.isBuildMode == false

				if(_ui_place.build_move == null)
				{
					return;
				}

				CAHavenBuild hbd = _buildings.Find(hbdt => hbdt.Id_Build == _ui_place.build_move.Id);
				// Buildings with Tgroup HOL cannot be moved; the early return leaves the placement
				// UI and its listeners in place.
				if(hbd == null || hbd.build == null || hbd.build.Tgroup == BUILD_TGROUP.HOL)
				{
					return;
				}

				// In move mode the real building becomes the target, so it moves on screen during
				// placement.
				_build_virtual = hbd;

				RefreshBuildView();
				RefreshCells();

				#endregion
			}
		}

		/// <summary>
		/// Ons the place ok.
		/// </summary>
		/// <param name="evt">Evt.</param>
		private void OnUIPlaceOK(GEvent evt)
		{
			// Runs the same overlap test as RefreshCells, but stops at the first hit, then passes
			// the position and result to the UI.
			if(_ui_place == null || _build_virtual == null) { return; }

			var hbd = _build_virtual;
			bool isCollide = false;
			for(int pos_x = hbd.buildPosX, xmax = hbd.buildPosX + _ui_place.buildSize;
				pos_x < xmax; ++pos_x)
			{
				for(int pos_y = hbd.buildPosY, ymax = hbd.buildPosY + _ui_place.buildSize;
					pos_y < ymax; ++pos_y)
				{
					if(!isCollide)
					{
						CAHavenBuild hbd_placed = _buildings.Find(
							bd =>
							(
								(bd != _build_virtual)
								&&
								(pos_x >= bd.buildPosX)
								&& (pos_x < bd.buildPosX + bd.buildSize)
								&& (pos_y >= bd.buildPosY)
								&& (pos_y < bd.buildPosY + bd.buildSize)
							));
						if(hbd_placed != null)
						{
							isCollide = true;
							// The inner break ends the y loop; the check after it ends the x loop.
							break;
						}
					}
				}

				if(isCollide) { break; }
			}

			_ui_place.RunCommand(hbd.buildPosX, hbd.buildPosY, isCollide);
		}

		/// <summary>
		/// Ons the place cancel.
		/// </summary>
		/// <param name="evt">Evt.</param>
		private void OnUIPlaceCancel(GEvent evt)
		{
			// Only a move has an original record to return to; a new building's cancel does
			// nothing here.
			if(_ui_place == null
				|| _ui_place.build_move == null) { return; }

			if(_build_virtual == null) { return; }

			CAUO_Building bd = _ui_place.build_move;
			// Puts the moving building back at its stored PositionX and PositionY.
			_build_virtual.buildPosX = bd.PositionX;
			_build_virtual.buildPosY = bd.PositionY;
		}

		/// <summary>
		/// Ends placement for both modes: shows the HUD, destroys the cells, drops the target and
		/// unhooks the placement UI.
		/// </summary>
		void OnUIBuildLocateEnd(GEvent evt)
		{
			layer_ui.ActiveOn();
			ClearCells();

			{
				if(_build_virtual != null)
				{
					// 건설 배치중, 상점에서 취소로 인해 배치 대상의 Id가 없을때
					if(_build_virtual.Id_Build <= 0)
					{
						// A target with no building id was only virtual, so its listeners are
						// removed, it is taken out of _buildings and disposed.
						eventManager.RemoveEventListener(_build_virtual);
						_buildings.Remove(_build_virtual);

						_build_virtual.Dispose();
						_build_virtual = null;
					}
					else
					{
						// 이동취소
						// 건물이 직접 원래 값으로 복구 시킨다.
						_build_virtual = null;
					}
				}
			}

			// Unhooking before clearing _ui_place keeps OK and Cancel from firing on a closed
			// placement.
			eventManager.RemoveEventListener(_ui_place);
			_ui_place = null;

			RefreshBuildView();
		}
		#endregion --------------------Build Locate--------------------
		
		






		#region --------------------Invasion--------------------
		/// <summary>
		/// Syncs markers with the haven's invasions: markers with no invasion are disposed, then
		/// invasions with no marker get one.
		/// </summary>
		void OnInvasionChanged(GEvent evt = null)
		{
			CAHaven havenView = (evt == null)? CAPlay.view_haven : evt.GetValue<CAHaven>();
			if((havenView == null)
				|| (havenView != CAPlay.view_haven))
			{ return; }


			// Reverse loop so RemoveAt does not skip entries.
			for(int i = _list_mob.Count - 1; i >= 0; --i)
			{
				CASignMob mob = _list_mob[i];
				if(havenView.invasions.Find(iv => iv.Id == mob.Id_Invasion) != null)
				{ continue; }

				mob.Dispose(eventManager);
				_list_mob.RemoveAt(i);
			}

			for(int i = 0, imax = havenView.invasions.Count; i < imax; ++i)
			{
				CASD_Invasion ip = havenView.invasions[i];
				CASignMob mob = _list_mob.Find(mb => mb.Id_Invasion == ip.Id);

				if(mob != null) { continue; }


				mob = GMonoBehaviour.New<CASignMob>("Scenes/Sim/HavenDisplay/CASignMob");
				mob.Init(ip);

				// The marker goes under the HUD layer before its position is set, so its local
				// position is relative to that layer.
				AddHavenUI(mob.gameObject);
				mob.transform.localPosition = ConvertPosFieldToScreen(ip.x, ip.y);


				eventManager.AddEventListener(mob, "OnExpire", OnMobExpire);
				eventManager.AddEventListener(mob, EVENT_CLICK, OnClickMob);


				_list_mob.Add(mob);
			}
		}

		void OnMobExpire(GEvent evt)
		{
			CASignMob mob = evt.GetTarget<CASignMob>();
			// Markers with no invasion id are not removed here.
			if(mob == null || mob.Id_Invasion <= 0) { return; }


			_list_mob.Remove(mob);
			mob.Dispose();
		}





		void OnClickMob(GEvent evt)
		{
			// Markers ignore clicks while a placement UI is open.
			if(_ui_place != null) { return; }

			CASignMob detail_mob_target = evt.GetTarget<CASignMob>();
			if(detail_mob_target == null
				|| detail_mob_target.Id_Invasion <= 0) { return; }


			long l_Id_Invasion = detail_mob_target.Id_Invasion;

			// The invasion is looked up again from the haven, so a marker whose invasion is gone
			// opens nothing.
			CAHaven havenView = CAPlay.GetHaven(Id_Haven);
			if(havenView == null) { return; }

			CASD_Invasion ip = havenView.GetInvasion(l_Id_Invasion);
			if(ip == null) { return; }


			var detail_mob = GMonoBehaviour.New<ViewMobDetail>("Scenes/Sim/View/ViewMobDetail", CAPlay.trans);
			detail_mob.Init(ip);
			PopBasic.CreateScreenBlocker(detail_mob.transform);

			eventManager.AddEventListener(detail_mob, EVENT_DISPOSE, OnDisposeTarget);
			eventManager.AddEventListener(detail_mob, "OnStartAct", (GEvent ev) =>
			{
				// An empty or missing id list does not start the invasion.
				var arr_ids = ev.GetValue<List<long>>();
				if(arr_ids == null || arr_ids.Count <= 0) { return; }

				ProcStartInvasion(detail_mob.Id_Invasion, arr_ids);
			});
		}
		/// <summary>
		/// Sends the invasion start; on success the act entry is stored in CAPlay.preparedAct and
		/// the guard stays set.
		/// </summary>
		private void ProcStartInvasion(long l_Id_Invasion, List<long> arr_ids)
		{
			if(_isPrepareAct) { return; }

			_isPrepareAct = true;
			CAPlay.net.Req_Act_Invasion_Start(l_Id_Invasion, arr_ids).Add(wrlt =>
			{
				if(wrlt.CheckError())
				{
					_isPrepareAct = false;
					return;
				}

				CASD_ActEnter actEnter = CASD_ActEnter.Get(wrlt.result, CASD_ActEnter.ACT_TYPE.invasion);
				if(actEnter == null)
				{
					_isPrepareAct = false;
					return;
				}

				CAPlay.preparedAct = actEnter;
			});
		}
		#endregion --------------------Invasion--------------------










		public void ToggleDestroyView(bool b)
		{
			// Sets the destroy flag on every building; DisplayDisaster turns it off and
			// OnEndDisaster turns it on again.
			if(_buildings == null) { return; }

			for(int i = 0, imax = _buildings.Count; i < imax; ++i)
			{ _buildings[i].isViewDestroy = b; }
		}








		#region --------------------Cells--------------------
		/// <summary>
		/// 건설 배치 필드 셀 생성.
		/// </summary>
		public void CreateCells()
		{
			// The grid is made once per placement; a second call keeps the existing cells until
			// ClearCells.
			if(_cells != null) { return; }
			if(_config_haven == null) { return; }

			_cells = new List<CAHavenCell>();

			// Creates one cell per grid square. Example: _haven_size 20 gives 400 cells.
			GameObject prefab_cell = Resources.Load("Scenes/Sim/HavenDisplay/CAHavenCell") as GameObject;

			for(int pos_x = 0; pos_x < _haven_size; ++pos_x)
			{
				for(int pos_y = 0; pos_y < _haven_size; ++pos_y)
				{
					CAHavenCell cell =
						GMonoBehaviour.Instantiate<CAHavenCell>(prefab_cell, _go_city.go_cell_place.transform, "cell_" + pos_x + "_" + pos_y);
					cell.Set(pos_x, pos_y);

					_cells.Add(cell);
				}
			}
		}

		public void ClearCells()
		{
			// Destroys all cell objects and nulls the list so CreateCells can build a fresh grid.
			if(_cells == null) { return; }

			for(int i = 0, imax = _cells.Count; i < imax; ++i)
			{
				GameObject.Destroy(_cells[i].gameObject);
			}

			_cells.Clear();
			_cells = null;
		}
		#endregion --------------------Cells--------------------










		#region --------------------Disaster--------------------
		/// <summary>
		/// 재해 화면 표시.
		///</summary>
		public void DisplayDisaster()
		{
			// Hides the HUD and destroy view, spawns one effect per disaster, then clears the
			// haven's disasters; with no disaster the end is signalled at once.
			var havenView = CAPlay.GetHaven(Id_Haven);

			layer_ui.ActiveOff();
			ToggleDestroyView(false);

			if(havenView == null || !havenView.HasDisaster)
			{
				OnDisposeDisasterNoList();
				return;
			}

			for(int i = 0, imax = havenView.disasters.Count; i < imax; ++i)
			{
				CASD_Disaster di = havenView.disasters[i];



				CASD_Disaster.DisasterResult hit = di.result_first;
				// Disasters with no first result use a default result for their position.
				if(hit == null) { hit = new CASD_Disaster.DisasterResult(null); }




				GSpineDataSet da = CAPlay.rsc.LoadSpineData(di.Effect, "spine.atlas", "spine.json");
				GSpine sp = GSpine.New();
				sp.name = di.Effect.Replace("/", "_");
				sp.AddChildTo(_go_city);

				// An effect whose data has no "ef" animation is disposed once initialised.
				eventManager.AddEventListener(sp, "OnSpineInited", (GEvent ev) =>
				{
					if(sp.GetAni("ef") == null)
					{
						sp.Dispose();
					}
				});
				eventManager.AddEventListener(sp, "OnTrackEvent", OnDisasterSpineEffect);
				// Each effect disposes itself when its track finishes; disposal then reaches
				// OnDisposeDisaster.
				eventManager.AddEventListener(sp, "OnTrackComplete", (GEvent ev) =>
				{
					sp.Dispose();
				});
				eventManager.AddEventListener(sp, EVENT_DISPOSE, OnDisposeDisaster);

				sp.InitFromData(da, "ef");
				Vector2 v_p = ConvertPosFieldToScreen(hit.X, hit.Y);
				sp.SetXY(v_p.x, v_p.y);
				sp.SetScales(di.Scale);
				// Depth comes from the screen y, so lower effects draw in front.
				sp.SetZ(-2000f + v_p.y);


				// Each disaster moves the camera, so the last one in the list decides the final
				// focus.
				FocusTo(hit.X, hit.Y);

				_spines_disaster.Add(sp);
			}

			if(_spines_disaster.Count > 0)
			{
				// The camera zooms to 1 while effects play; OnEndDisaster sets it back to 0.7.
				_camera_target_size = 1f;
			}

			havenView.ClearDisasters();

			if(_spines_disaster.Count <= 0)
			{
				// If no effect stayed in the list, the end is signalled without waiting for a
				// dispose event.
				OnDisposeDisasterNoList();
			}
		}

		// 스파인 연출 이펙트 처리.
		private void OnDisasterSpineEffect(GEvent evt)
		{
			GSpine sp = evt.GetTarget<GSpine>();
			TrackEntryEvent teEvent = evt.GetValue<TrackEntryEvent>();
			if(sp == null || teEvent == null || teEvent.e == null)
			{ return; }

			Spine.Event ae = teEvent.e;
			// Every case below runs only when the event carries a non-empty string; "front" and
			// "back" set depth from the effect's y, "vibrate" shakes this object and "SFX" plays
			// the named sound.
			if(!String.IsNullOrEmpty(ae.String))
			{
				switch(ae.Data.Name)
				{
				case "front":
					sp.SetZ(-2000f + GUnity.y(sp));
					break;

				case "back":
					sp.SetZ(2000f + GUnity.y(sp));
					break;

				case "vibrate":
					GMotionVibrate.New(gameObject).SetLast();
					break;

				case "SFX":
					if(!String.IsNullOrEmpty(ae.String))
					{
						CAPlay.snd.SFXPlay(ae.String);
					}
					break;
				}
			}
		}

		/// <summary>
		/// DisposeDisaster Invoke.
		/// </summary>
		private void OnDisposeDisasterNoList()
		{
			// Ends with false, so the camera also returns to the field origin.
			OnEndDisaster(false);
		}
		/// <summary>
		/// Spine Event OnDispose.
		/// </summary>
		/// <param name="evt">Evt.</param>
		private void OnDisposeDisaster(GEvent evt = null)
		{
			// A null event skips removal and only checks whether any effects remain.
			if(evt != null)
			{
				_spines_disaster.Remove(evt.GetTarget<GSpine>());
			}

			// The end is signalled only after the last effect is gone.
			if(_spines_disaster.Count > 0) { return; }

			OnEndDisaster(true);
		}

		/// <summary>
		/// 재해 연출 종료 처리.
		///</summary>
		private void OnEndDisaster(bool bDisplayDisaster)
		{
			// Restores what DisplayDisaster hid, returns the camera to 0.7, and recenters on (0,0)
			// only when no effect was shown, before notifying listeners.
			ToggleDestroyView(true);

			layer_ui.ActiveOn();
			SetCameraSizeTarget(0.7f);

			if(!bDisplayDisaster)
			{
				FocusTo(0, 0, false);
			}

			dispatchEvent(EVENT_END_DISATER);
		}
		#endregion --------------------Disaster--------------------
	}
}
