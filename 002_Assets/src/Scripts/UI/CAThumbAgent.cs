/*
 * Thumbnail widgets for agents, HOI objects and ships, each holding one model object and drawing
 * it in SetContents. Each thumb subscribes to user events and ignores any event whose object id
 * differs from its own; on a match it stores the new object and, if it is currently marked in
 * view, clears `_hasView` and calls `OnViewArea` again. A click dispatches "OnSelect" with the
 * model, optionally opening a context menu first. The agent thumb also caches its prefab and four
 * range-type textures in static fields that `DisposeClass` clears.
 */
using System;
using System.Linq;
using UnityEngine;
using Zenbenia.Unity;
using CaGameLib;

namespace CA {
	namespace UI {
		public class CAThumbAgent : CAThumb, ICAAgentSetable {
			/// <summary>
			/// Resource path loaded only on the first call to New, then reused through
			/// __object_original.
			/// </summary>
			private const string PREFAB		= "Scenes/Sim/Thumb/CAThumbAgent";
			private const int MAX_TYPE_POS	= 4;
			private const int W_FATIGUE_GAUGE	= 40;

			public const string EVENT_SELECT	= "OnSelect";
			public const int WIDTH_HEIGHT		= 128;
			/// <summary>
			/// Pixel width of a full fatigue gauge; the drawn width scales from 0 up to this by
			/// Fatigue/FatigueMax.
			/// </summary>
			private const int MAX_FATIGUE_GAUGE_WIDTH = 40;

			/// <summary>
			/// Shared across all agent thumbs; reset to null by DisposeClass so the next New
			/// reloads it.
			/// </summary>
			private static GameObject __object_original = null;
			/// <summary>
			/// One lazily loaded texture per attack-range slot 0–3, filled by GetTypePosTexture.
			/// </summary>
			private static readonly Texture[] __textures_type_pos = new Texture[MAX_TYPE_POS];

			public GameObject group_selection;
			public GameObject tx_button;
			public GameObject group_healing;
			public GameObject go_healing;
			public GameObject go_healing_prepare;
			public UILabel lb_healing_status;
			public GameObject group_injury;
			public UITexture tx_injury;
			/// <summary>
			/// Kept in a field, unlike the other view flags, so the getter does not read
			/// group_lv_name; Awake hides the group but leaves this false until the setter runs.
			/// </summary>
			private bool _isView_lv_name = false;
			public GameObject group_lv_name;
			public UILabel lb_level;
			public UILabel lb_name;
			public UITexture tx_type;
			public GameObject group_fatigue;
			public UILabel lb_fatigue;
			public GameObject go_fatigue;
			public UITexture sp_fatigue_gauge;
			public bool isSelector = false;
			/// <summary>
			/// Stays null unless SetReleaseSelectedWhenClickOutside is called, so Update only
			/// deselects on outside touches after that call.
			/// </summary>
			private GScreenArea area_touch_out = null;
			/// <summary>
			/// Ensures InitUI registers its event listeners only once per instance.
			/// </summary>
			private bool _hasUIInited = false;
			/// <summary>
			/// When true, clicks in healing view start the fatigue-restore time cut before
			/// selection.
			/// </summary>
			public bool isUseMedicalTimeCut = true;
			public CAThumbAgent() {}
			/// <summary>
			/// Hides the base DisposeClass and drops the cached prefab and textures, forcing
			/// reloads on next use.
			/// </summary>
			public static new void DisposeClass() {
				__object_original = null;
				for (int i = 0; i < MAX_TYPE_POS; ++i) {
					__textures_type_pos[i] = null;
				}
			}
			public static CAThumbAgent New(Transform parent_transform, string name = null) {
				if (__object_original == null) {
					__object_original = (GameObject)Resources.Load(PREFAB);
				}
				return GMonoBehaviour.Instantiate<CAThumbAgent>(__object_original, parent_transform, name);
			}
			/// <summary>
			/// Returns null for any index outside 0–3; otherwise loads the slot's image on first
			/// request and caches it. If the load yields null, the slot stays empty and the next
			/// call tries again.
			/// </summary>
			private static Texture GetTypePosTexture(int idx) {
				if (__textures_type_pos == null) {
					return null;
				}
				if (idx < 0 || idx >= MAX_TYPE_POS) {
					return null;
				}
				Texture tx = __textures_type_pos[idx];
				if (tx == null) {
					string path_image = string.Empty;
					switch (idx) {
					case 0: path_image = "Image/Scene_Sim/Agent/agent_type_thumb_1"; break;
					case 1: path_image = "Image/Scene_Sim/Agent/agent_type_thumb_2"; break;
					case 2: path_image = "Image/Scene_Sim/Agent/agent_type_thumb_3"; break;
					case 3: path_image = "Image/Scene_Sim/Agent/agent_type_thumb_4"; break;
					}
					tx = GUnity.LoadTexture(path_image);
					__textures_type_pos[idx] = tx;
				}
				return tx;
			}
		#region Getters/Setters
			/// <summary>
			/// These view flags read and write the active state of their child objects through
			/// GUnity, so they reflect the scene rather than a stored value.
			/// </summary>
			public bool isSelected {
				set {
					GUnity.SetActive(group_selection, value);
				}
				get {
					return GUnity.GetActive(group_selection);
				}
			}
			public bool isView_button {
				set {
					GUnity.SetActive(this.tx_button, value);
				}
				get {
					return GUnity.GetActive(this.tx_button);
				}
			}
			public bool isView_healing {
				set {
					GUnity.SetActive(this.group_healing, value);
				}
				get {
					return GUnity.GetActive(this.group_healing);
				}
			}
			public bool isView_injury {
				set {
					GUnity.SetActive(this.group_injury, value);
				}
				get {
					return GUnity.GetActive(this.group_injury);
				}
			}
			public bool isView_lv_name {
				get { return _isView_lv_name; }
				set {
					_isView_lv_name = value;
					GUnity.SetActive(this.group_lv_name, value);
				}
			}
			public bool isView_types {
				set {
					GUnity.SetActive(this.tx_type, value);
				}
				get {
					return GUnity.GetActive(this.tx_type);
				}
			}
			public bool isView_fatigue {
				set {
					GUnity.SetActive(this.group_fatigue, value);
				}
				get {
					return GUnity.GetActive(this.group_fatigue);
				}
			}
			public CAUO_Agent agent { get; private set; }
			/// <summary>
			/// Both ids return 0 while no agent is set.
			/// </summary>
			public long Id_Agent { get { return agent != null ? agent.Id : 0; } }
			public long Id_Haven { get { return agent != null ? agent.Id_Haven : 0; } }
		#endregion
			/// <summary>
			/// Sets a 128×128 button area and starts with selection, level/name and injury hidden.
			/// </summary>
			public override void Awake() {
				base.Awake();
				EnableButtonMode(WIDTH_HEIGHT, WIDTH_HEIGHT);
				GUnity.ActiveOff(group_selection);
				GUnity.ActiveOff(group_lv_name);
				GUnity.ActiveOff(tx_injury);
			}
			/// <summary>
			/// Called from SetContents, so listeners are added on first content fill instead of in
			/// Awake as the HOI and ship thumbs do.
			/// </summary>
			private void InitUI() {
				if (_hasUIInited) {
					return;
				}
				_hasUIInited = true;
				eventManager.AddEventListener(CAPlay.user, "OnAgentUpdate", OnUpdateAgent);
				eventManager.AddEventListener(CAPlay.user, "OnOperateActingAdd", OnActingChangeList);
				eventManager.AddEventListener(CAPlay.user, "OnOperateActingRemove", OnActingChangeList);
				eventManager.AddEventListener(CAPlay.user, "OnOperateActingUpdate", OnActingChangeList);
				eventManager.AddEventListener(CAPlay.user, "OnOperateTransportAdd", OnTransportChangeList);
				eventManager.AddEventListener(CAPlay.user, "OnOperateTransportRemove", OnTransportChangeList);
				eventManager.AddEventListener(CAPlay.user, "OnOperateTransportUpdate", OnTransportChangeList);
			}
			/// <summary>
			/// Accepts only the update for this thumb's agent id, then replaces the stored agent
			/// and redraws if in view.
			/// </summary>
			private void OnUpdateAgent(GEvent e) {
				var ag = e.GetValue<CAUO_Agent>();
				if (ag == null || ag.Id != Id_Agent) {
					return;
				}
				this.agent = ag;
				if (this._hasView) {
					this._hasView = false;
					OnViewArea();
				}
			}
			/// <summary>
			/// Acting and transport changes are matched by the agent's ship id, because the healing
			/// status text depends on whether the agent is acting or in transport.
			/// </summary>
			private void OnActingChangeList(GEvent evt) {
				var aci = evt.GetValue<CAOP_Acting>();
				if (aci == null || this.agent == null || aci.ShipId != this.agent.ShipId) {
					return;
				}
				if (_hasView) {
					_hasView = false;
					OnViewArea();
				}
			}
			private void OnTransportChangeList(GEvent evt) {
				var tpor = evt.GetValue<CAOP_Transport>();
				if (tpor == null || this.agent == null || tpor.ShipId != this.agent.ShipId) {
					return;
				}
				if (_hasView) {
					_hasView = false;
					OnViewArea();
				}
			}

			/// <summary>
			/// A null agent is ignored, keeping whatever agent was set before.
			/// </summary>
			public void SetAgent(CAUO_Agent ag) {
				if (ag == null) {
					return;
				}
				this.agent = ag;
				if (_hasView) {
					_hasView = false;
					OnViewArea();
				}
			}
			/// <summary>
			/// Fills sections in order: healing status, level/name, range type, fatigue, injury,
			/// then the thumbnail image; each section runs only while its group is visible, and
			/// nothing runs without an agent.
			/// </summary>
			public override void SetContents() {
				InitUI();
				if (agent == null) {
					return;
				}
				if (isView_healing) {
					// Acting is checked first, so an agent both acting and in transport shows the
					// acting label.
					if (agent.isActing || agent.isTransport) {
						GUnity.SetActive(go_healing, false);
						GUnity.SetActive(go_healing_prepare, true);
						if (agent.isActing) {
							GNGUI.SetText(lb_healing_status, CAText.Get("AGENT_ACTING"));
						}
						else if (agent.isTransport) {
							GNGUI.SetText(lb_healing_status, CAText.Get("AGENT_TRANSPORT"));
						}
					}
					else if (agent.isNeedMedical) {
						// No haven found counts as not in medical, showing the prepare object
						// instead of go_healing.
						var hv = CAPlay.GetHaven(this.Id_Haven);
						var b_in_medical = hv != null ? hv.GetAgentInMedical(agent) : false;
						GUnity.SetActive(go_healing, b_in_medical);
						GUnity.SetActive(go_healing_prepare, !b_in_medical);
						GNGUI.SetText(lb_healing_status, CAText.Get("WAIT_MEDICAL"));
					}
					else {
						GUnity.SetActive(go_healing, false);
						GUnity.SetActive(go_healing_prepare, false);
					}
				}
				if (isView_lv_name) {
					GNGUI.SetText(lb_name, agent.Name);
					GNGUI.SetText(lb_level, agent.Level);
				}
				if (isView_types) {
					SetTypePos(agent.config.Range);
				}
				if (isView_fatigue) {
					GNGUI.SetText(lb_fatigue, agent.Fatigue);
					if (sp_fatigue_gauge != null) {
						// Example: Fatigue 30, FatigueMax 60 gives 40 × 0.5 = 20 px; Fatigue 90
						// gives 60, capped at 40.
						int cw = Math.Min((int)(MAX_FATIGUE_GAUGE_WIDTH * ((float)agent.Fatigue / (float)agent.FatigueMax)), MAX_FATIGUE_GAUGE_WIDTH);
						sp_fatigue_gauge.width = cw;
						// At zero fatigue the gauge is made fully transparent rather than
						// deactivated.
						sp_fatigue_gauge.alpha = agent.Fatigue > 0 ? 1.0f : 0.0f;
					}
				}
				if (isView_injury) {
					// Icon shows only with an injury; fatal injuries draw white at full scale,
					// others grey at half scale.
					GUnity.SetActive(this.tx_injury, agent.hasInjury);
					if (this.tx_injury != null) {
						this.tx_injury.color = agent.isInjuryFatal
							? new Color(1, 1, 1)
							: new Color(0.6f, 0.6f, 0.6f);
					}
					GUnity.SetScales(group_injury, agent.isInjuryFatal ? 1.0f : 0.5f);
				}
				LoadImage(agent.ImgPathThumb);
			}
			/// <summary>
			/// Maps four attack ranges to texture slots 0–3; any other range falls back to slot 0.
			/// </summary>
			private void SetTypePos(CONSTANT.ATTACK_RANGE type) {
				int idx = 0;
				switch (type) {
					case CONSTANT.ATTACK_RANGE.E1_SHORT:
						idx = 0;
						break;
					case CONSTANT.ATTACK_RANGE.MELEE:
						idx = 1;
						break;
					case CONSTANT.ATTACK_RANGE.RANGE:
						idx = 2;
						break;
					case CONSTANT.ATTACK_RANGE.E3_LONG:
						idx = 3;
						break;
				}
				GNGUI.SetTexture(tx_type, GetTypePosTexture(idx));
			}
			/// <summary>
			/// Updates the level label only while level/name is visible; otherwise the value is
			/// dropped.
			/// </summary>
			public void SetLv(int lv) {
				if (isView_lv_name) {
					GNGUI.SetText(lb_level, lv);
				}
			}
			/// <summary>
			/// In healing view with the time cut enabled, a full-fatigue agent returns early, so no
			/// context menu opens and no select event fires. Otherwise the time cut is prepared,
			/// then the context menu, then "OnSelect" is dispatched with the agent, which may be
			/// null.
			/// </summary>
			public override void OnButtonClick() {
				base.OnButtonClick();
				if (this.isView_healing && this.agent != null && isUseMedicalTimeCut) {
					var ag = this.agent;
					if (ag.Fatigue >= ag.FatigueMax) {
						return;
					}
					CAUIUtil.TimeCutPrepareRestoreFatigue(ag);
				}
				if (isUseContext && this.agent != null) {
					CAContext.New(this).SetAgent(this.agent);
				}
				dispatchEvent(EVENT_SELECT, this.agent);
			}
			public void SetReleaseSelectedWhenClickOutside() {
				// Builds a 128×128 screen area with offsets -64 and 64 from WIDTH_HEIGHT, used by
				// Update to detect taps outside the thumb.
				this.area_touch_out = new GScreenArea(WIDTH_HEIGHT, WIDTH_HEIGHT, -(WIDTH_HEIGHT / 2), (WIDTH_HEIGHT / 2));
			}
			public override void Update() {
				base.Update();
				// When scaled down, the fatigue display is scaled up inversely, capped at 1.8:
				// xScale 0.75 gives 1.2, xScale 0.5 gives 1.8.
				if (this.xScale < 1.0f) {
					GUnity.SetScales(this.go_fatigue, Math.Min(0.9f/this.xScale, 1.8f));
				}
				// Deselects on a touch release that lands outside the stored area, only while
				// selected.
				if (area_touch_out != null && isSelected && GUnity.isTouchUp && !CheckVectorInArea(area_touch_out, GUnity.firstTouch)) {
					isSelected = false;	
				}
			}
		}
		/// <summary>
		/// HOI thumb keyed by haven id; it listens for haven base-info updates from Awake.
		/// </summary>
		public class CAThumbHOI : CAThumb {
			public const string PREFAB = "Scenes/Sim/Thumb/CAThumbHOI";
			public const int WIDTH_HEIGHT = 128;
			public const string EVENT_SELECT = "OnSelect";
			public CAThumbHOI() {}
			/// <summary>
			/// Loads through GMonoBehaviour.New on each call rather than a static prefab cache.
			/// </summary>
			public static CAThumbHOI New(Transform parent) {
				return GMonoBehaviour.New<CAThumbHOI>(PREFAB, parent);
			}
			public long Id_Haven { get; private set; }
			public CAUO_HOI hoi { get; private set; }
			public override void Awake() {
				base.Awake();
				EnableButtonMode(WIDTH_HEIGHT, WIDTH_HEIGHT);
				eventManager.AddEventListener(CAPlay.user, "OnHavenUpdateBaseInfo", OnUpdateHaven);
			}
			public void SetHOI(long l_id_haven, CAUO_HOI uo_hoi) {
				if (uo_hoi == null) {
					return;
				}
				this.hoi = uo_hoi;
				this.Id_Haven = l_id_haven;
				if (_hasView) {
					_hasView = false;
					OnViewArea();
				}
			}
			/// <summary>
			/// Matches by haven id and reapplies the haven's current HOI; SetHOI ignores a null
			/// HOI.
			/// </summary>
			private void OnUpdateHaven(GEvent e) {
				var hv = e.GetValue<CAHaven>();
				if (hv == null || hv.Id != Id_Haven) {
					return;
				}
				SetHOI(hv.Id, hv.HOI);
			}
			/// <summary>
			/// Draws only the HOI's configured thumbnail; nothing happens until SetHOI stores an
			/// object.
			/// </summary>
			public override void SetContents() {
				if (hoi == null) {
					return;
				}
				LoadImage(hoi.config.ImgPathThumb);
			}
			/// <summary>
			/// Opens a context menu for the HOI when enabled, then dispatches "OnSelect" with it,
			/// possibly null.
			/// </summary>
			public override void OnButtonClick() {
				base.OnButtonClick();
				if (isUseContext && hoi != null) {
					CAContext.New(this).SetUserObject(hoi);
				}
				dispatchEvent(EVENT_SELECT, hoi);
			}
		}
		/// <summary>
		/// Holds only a texture reference for a selection overlay object.
		/// </summary>
		public class CAThumbSelected : GMonoBehaviour {
			public UITexture tx_button;
			public CAThumbSelected() {}
		}
		/// <summary>
		/// Ship thumb reuses the agent thumb's 128×128 button size and listens for ship updates.
		/// </summary>
		public class CAThumbShip : CAThumb {
			public const string PREFAB = "Scenes/Sim/Thumb/CAThumbShip";
			public const string EVENT_SELECT = "OnSelect";
			public GameObject group_tier;
			public UILabel lb_tier;
			public CAThumbShip() {}
			/// <summary>
			/// Getter is false without group_tier; setter does nothing without it, otherwise
			/// toggles the group and immediately calls SetContents to refill the tier label.
			/// </summary>
			public bool isView_tier {
				get {
					return group_tier != null ? group_tier.activeSelf : false;
				}
				set {
					if (group_tier == null) {
						return;
					}
					group_tier.SetActive(value);
					SetContents();
				}
			}
			public long id_ship { get; private set; }
			public CAUO_Ship ship { get; private set; }
			public override void Awake() {
				base.Awake();
				EnableButtonMode(CAThumbAgent.WIDTH_HEIGHT, CAThumbAgent.WIDTH_HEIGHT);
				eventManager.AddEventListener(CAPlay.user, "OnShipUpdate",	OnUpdateShip);
			}
			/// <summary>
			/// A null ship is ignored; otherwise id_ship is taken from the ship so update events
			/// can match it.
			/// </summary>
			public void SetShip(CAUO_Ship sh) {
				if (sh == null) {
					return;
				}
				this.ship = sh;
				this.id_ship = ship.Id;
				if (_hasView) {
					_hasView = false;
					OnViewArea();
				}
			}
			/// <summary>
			/// Only the update for this thumb's ship id is applied, through SetShip.
			/// </summary>
			private void OnUpdateShip(GEvent e) {
				var sh = e.GetValue<CAUO_Ship>();
				if (sh == null || sh.Id != this.id_ship) {
					return;
				}
				SetShip(sh);
			}
			/// <summary>
			/// Writes the tier only while the tier group is active, then loads the ship's
			/// configured thumbnail.
			/// </summary>
			public override void SetContents() {
				if (ship == null) {
					return;
				}
				if (isView_tier) {
					GNGUI.SetText(lb_tier, ship.Tier);
				}
				LoadImage(ship.config.ImgPathThumb);
			}
			/// <summary>
			/// Opens a context menu for the ship when enabled, then dispatches "OnSelect" with the
			/// ship.
			/// </summary>
			public override void OnButtonClick() {
				base.OnButtonClick();
				if (isUseContext && ship != null) {
					CAContext.New(this).SetShip(ship);
				}
				dispatchEvent(EVENT_SELECT, ship);
			}
		}
	}
}
