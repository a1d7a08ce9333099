/*
 * Drives an isometric haven view: it owns an orthographic camera, the city container, two
 * background layers and a list of building views. SetHavenScreenSetting runs after Init and sizes
 * the field and background from the haven config. It also derives the camera zoom limits and
 * altitude range, and starts the texture loads. Each Update raises OnEndSet once both backgrounds
 * have textures, eases zoom and focus, and applies pinch zoom. It then clamps the camera to the
 * background and moves the city vertically by the animated altitude.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Util;
using System.Collections.Generic;
using System.Linq;
using CA.ServerData;
using CA.UI;

namespace CA.Sim
{
	public class CAHavenDisplaySimple : GMonoBehaviour {
		
		public const	string		EVENT_END_SET = "OnEndSet";
		
		protected const float	__CAMERA_Z = -1000f;
		/// <summary>
		/// Isometric tile size in screen units: a cell is 40 wide and 20 tall, and one field step
		/// moves half of each.
		/// </summary>
		protected const int		__SIZE_COL = 40;
		protected const int		__SIZE_ROW = 20;
		protected const int		__COL_HALF = 20;
		protected const int		__ROW_HALF = 10;
		
		/// <summary>
		/// Reference haven size: backgrounds scale by Size over 20, and the screen-to-field
		/// conversion divides x by it as the half column width.
		/// </summary>
		protected const float	__HAVEN_BASE_SIZE = 20f;
		
		protected const float	__CAMERA_FOCUS_SPEED = 0.1f;
		protected const int		__CAMERA_FOCUS_FRAME = 60;
		
		public UnityEngine.Camera cm {
			get; protected set;
		}
		
		protected CAHavenCity		_go_city;
		protected GameObject		_go_bg_haven;
		protected GameObject		_go_bg_all;
		
		protected int				_camera_focus_frame;
		protected GameObject		_camera_focus_target;
		
		protected float				_max_camera_size = 1f;
		protected float				_min_camera_size = 1f;
		
		/// <summary>
		/// Zero means no zoom easing is pending; any other value makes Update ease toward it and
		/// disables touch until it finishes.
		/// </summary>
		protected float				_camera_target_size;
		
		protected GTextureObject	_bg_haven;
		protected GTextureObject	_bg_all;
		
		protected bool				_has_dispatch_setbg_event;
		
		protected bool				_isTouchEnable			= true;
		
		protected AnimateInt		_Altitude			= new AnimateInt(0.05, 1);
		
		protected int				_haven_size;
		
		protected float				_bg_w;
		protected float				_bg_h;
		
		protected float				_haven_y_min_from_altitude;
		protected float				_haven_y_max_from_altitude;
		protected float				_haven_y_size_from_altitude;
		
		protected List<CAHavenBuild> _buildings = new List<CAHavenBuild>();
		
		/// <summary>
		/// Blocks touch while positive; Update counts it down by one each frame.
		/// </summary>
		protected int				_prevent_field_click;
		
		protected CACFG_Haven		_config_haven;
		
		/// <summary>
		/// Needs both layers created by SetBackground with their textures set; Update fires
		/// OnEndSet on the first frame this holds.
		/// </summary>
		public bool hasSetBG {
			get {
				return (_bg_all != null && _bg_all.hasTextureSet && _bg_haven != null && _bg_haven.hasTextureSet);
			}
		}
		public int field_w {
			get; protected set;
		}
		public int field_h {
			get; protected set;
		}
		
		public bool isTouchEnable {
			get {
				return _isTouchEnable && _camera_target_size == 0f && _prevent_field_click <= 0;
			}
		}
		
		public int Altitude {
			get {
				return (int)_Altitude;
			}
			set {
				_Altitude.value = value;
			}
		}
		
		public CAHavenCity city {
			get {
				return _go_city;
			}
		}
		
		/////////////////////////////////////////////////
		
		public static Vector2 ConvertPosFieldToScreen(int posX, int posY) {
			
			// Isometric projection where +x goes down-right and +y goes down-left: (1,0) gives
			// (20,-10), (0,1) gives (-20,-10), and (2,3) gives (-20,-50).
			return new Vector2((posX * __COL_HALF 	- posY * __COL_HALF), 
								(posX * __ROW_HALF * -1 	- posY * __ROW_HALF));
		}
		
		public static Vector2 ConvertPosScreenToField(Vector2 v) {
			
			Vector2 v2 = new Vector2();
			
			// Inverts the projection before negation: for (-20,-50), x is (-5+1)/2 = -2 and y is
			// (-1-5)/2 = -3, and negating returns field (2,3).
			v2.x = ((v.y / __ROW_HALF) - (v.x / __HAVEN_BASE_SIZE)) / 2f;
			
			v2.x = (v2.x % 1f > 0.5)? (int)v2.x + 1 : (int)(v2.x = (int)v2.x);
			
			v2.y = ((v.x / __HAVEN_BASE_SIZE) + (v.y / __ROW_HALF)) / 2f;
			
			v2.y = (v2.y % 1f > 0.5)? (int)v2.y + 1 : (int)(v2.y = (int)v2.y);
			
			return v2 * -1f;
		}
		
		/////////////////////////////////////////////////
		
		public override void Awake() {
			// The city container and its haven background child are built only if not already
			// assigned; the city sits at z -10 and the whole-map background far behind at z
			// 100000.
			base.Awake();

            AddToDragQueue(this);
			
			if (_go_city == null) {
				GameObject go = new GameObject("go_haven");
				
				_go_city = go.AddComponent<CAHavenCity>();
				GUnity.AddChildTo(_go_city, this, true);
				
				_go_bg_haven = new GameObject("bg_haven");
				GUnity.AddChildTo(_go_bg_haven, go, true, true);
				GUnity.SetZ(go, -10);
			}
			
			if (_go_bg_all == null) {
				_go_bg_all = new GameObject("bg_all");
				GUnity.AddChildTo(_go_bg_all, gameObject, true, true);
				GUnity.SetZ(_go_bg_all, 100000);
			}
		}
		
		public virtual void Init(UnityEngine.Camera camera_haven) {
			cm = camera_haven;
		}
		
		public override void Update() {
			base.Update();
			
			if (!_has_dispatch_setbg_event && hasSetBG) {
				_has_dispatch_setbg_event = true;
				dispatchEvent(EVENT_END_SET);
			}
			
			if (_prevent_field_click > 0) _prevent_field_click--;
			
			if (_camera_target_size != 0 && cm != null) {
				// Eases 5% of the remaining gap each frame, so from 1 toward 2 the size goes 1.05,
				// then 1.0975. Once a step is under 0.0001, it snaps to the target and clears it,
				// which re-enables touch.
				float f = cm.orthographicSize + (_camera_target_size - cm.orthographicSize) * 0.05f;
				if (System.Math.Abs(f - cm.orthographicSize) < 0.0001f) {
					f = _camera_target_size; _camera_target_size = 0;
				}
				SetCameraSize(f);
			}
			
			if (_camera_focus_target != null) {
				_camera_focus_frame--;
				
				// Moves 10% of the remaining distance toward the marker each frame. After 60
				// frames, or when within 0.01 on both axes, it snaps there and destroys the
				// marker, which ends the focus.
				Vector2 v = cm.transform.position;
				Vector2 v2 = _camera_focus_target.transform.position;
				
				v.x += (v2.x - v.x) * __CAMERA_FOCUS_SPEED;
				v.y += (v2.y - v.y) * __CAMERA_FOCUS_SPEED;
				
				if (_camera_focus_frame <= 0 || 
					System.Math.Abs(v2.x - v.x) < 0.01f && System.Math.Abs(v2.y - v.y) < 0.01f) {
					
					_camera_focus_frame = 0;
					v.x = v2.x; v.y = v2.y;
					
					Destroy(_camera_focus_target);
					_camera_focus_target = null;
				}
				
				cm.transform.position = v;
			}
			
			// Pinch sets the size directly; the clamp that follows runs every frame, keeping the
			// position inside the bounds for the current zoom.
			CheckTouchZoom();
			
			///////////
			
			RefreshCamera();
			RefreshHavenAltitude();
		}
	
		
		public override void OnGDrag(Vector2 delta) {
			base.OnGDrag(delta);
            // Two or more fingers are left to the pinch zoom; one finger pans the camera opposite
            // the drag, scaled by screen ratio, and then clamps.
            if (Input.touchCount > 1) return;
			
			float f_x = cm.transform.localPosition.x;
			float f_y = cm.transform.localPosition.y;
			
			f_x -= delta.x * GScreen.ratio;
			f_y -= delta.y * GScreen.ratio;
			
			RefreshCamera(f_x, f_y);
		}
		
		protected void CheckTouchZoom() {
			if (isTouchEnable && Input.touchCount == 2) {
                var touch0 = (Input.touchCount > 0)? Input.GetTouch(0) : default(Touch);
				var touch1 = Input.GetTouch(1);
				
				// Size grows by 0.01 per pixel the finger gap shrinks, so spreading the fingers
				// 100 pixels further apart lowers the size by 1 and zooms in; the result stays
				// between the minimum and maximum camera size.
				Vector2 touchZeroPrevPos = touch0.position - touch0.deltaPosition;
				Vector2 touchOnePrevPos = touch1.position - touch1.deltaPosition;
				
				float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
				float touchDeltaMag = (touch0.position - touch1.position).magnitude;
				
				float f = System.Math.Max(cm.orthographicSize + (prevTouchDeltaMag - touchDeltaMag) * 0.01f, _min_camera_size);
				if (f > _max_camera_size) f = _max_camera_size;
				cm.orthographicSize = f;
			}
		}
	
		public void SetCameraSize(float f) {
			if (cm == null) return;
			
			if (f <= 0f) f = 0.01f;
			cm.orthographicSize = f;
			RefreshCamera();
		}
		
		protected void RefreshCamera() {
			float f_x = cm.transform.localPosition.x;
			float f_y = cm.transform.localPosition.y;
			
			RefreshCamera(f_x, f_y);
		}
		
		protected void RefreshCamera(float f_x, float f_y) {
			// Keeps the 1024x576 view, scaled by orthographic size, inside the background centred
			// at the origin; for example, a 2048-wide background at size 1 leaves x between -512
			// and 512.
			f_x = System.Math.Max(f_x, (_bg_w / -2) + 1024f * cm.orthographicSize / 2f);
			f_y = System.Math.Max(f_y, (_bg_h / -2) + 576f * cm.orthographicSize / 2f);
			
			f_x = System.Math.Min(f_x, (_bg_w / 2) - 1024f * cm.orthographicSize / 2f);
			f_y = System.Math.Min(f_y, (_bg_h / 2) - 576f * cm.orthographicSize / 2f);
			
			cm.transform.localPosition = new Vector3(f_x, f_y, __CAMERA_Z);
		}
		
		public void SetCameraSizeTarget(float f) {
			// Only records the target; Update performs the easing over later frames.
			if (f <= 0) f = 0.01f;
			_camera_target_size = f;
		}
		
		protected void RefreshHavenAltitude() {
			if (!_Altitude.Update()) return;
			
			if (_go_city == null) return;
			
			// Altitude above the minimum maps linearly over 40000 units onto the city's y range,
			// so 20000 above minimum places the city halfway between the minimum and maximum y.
			int n_altitude = (int)_Altitude - CAHavenSimple.ALTITUDE_MIN;
			
			float f1 = n_altitude / 40000f;
			float f_y = _haven_y_min_from_altitude + _haven_y_size_from_altitude * f1;
			
			_go_city.SetXY(_go_city.x, f_y);
		}
		
		public void FocusTo(int iPosX, int iPosY, bool bDirect = false) {
			if (cm == null) return;
			
			Vector2 v = ConvertPosFieldToScreen(iPosX, iPosY);
			
			// One marker under the city is reused, so a new call retargets any running focus and
			// restarts the 60-frame budget. bDirect jumps the camera at once, but the marker still
			// finishes in Update.
			if (_camera_focus_target == null) {
				_camera_focus_target = new GameObject("camera_focus");
				GUnity.AddChildTo(_camera_focus_target, _go_city.gameObject, true, true);
			}
			
			GUnity.SetXY(_camera_focus_target, v.x, v.y);
			if (bDirect) cm.transform.position = _camera_focus_target.transform.position;
			
			_camera_focus_frame = __CAMERA_FOCUS_FRAME;
		}
		
		public void FocusToBuild(long l_build_id) {
			if (_buildings == null) {
				return;
			}
			
			// An unknown id yields null, which the overload ignores.
			CAHavenBuild hbd = _buildings.Find((hbdt) => {
				return hbdt.Id_Build == l_build_id;
			});
			FocusToBuild(hbd);
		}
		
		public void FocusToBuild(CAHavenBuild bd) {
			if (bd == null) {
				return;
			}
			FocusTo(bd.buildPosX, bd.buildPosY);
		}
		
		/////////////
		
		public void SetBuildPos(CAHavenBuild bd) {
			if (bd == null) return;
			
			Vector2 v = ConvertPosFieldToScreen(bd.buildPosX, bd.buildPosY);
			bd.SetXY(v.x, v.y);
		}
		
		public void RefreshBuildView() {
			// After positioning every building from its cell, sorts them by screen y from highest
			// down and assigns z -10, -20, -30 and so on. Lower buildings therefore sit nearer the
			// camera at -1000 and draw in front.
			foreach (CAHavenBuild bd in _buildings) {
				SetBuildPos(bd);
			}
			
			List<CAHavenBuild> l = _buildings.ToList();
			l.Sort((s1, s2)=>{
				Vector3 v = s1.transform.localPosition;
				return v.y.CompareTo(s2.transform.localPosition.y) * -1;
			});
			
			for (int i = 0; i < l.Count; i++) {
				if (l[i] != null) {
					GUnity.SetZ(l[i], -10 - (i * __ROW_HALF));
				}
			}
		}
		
		protected void RemoveBuild(CAHavenBuild hbd) {
			if (hbd == null) return;
			hbd.Dispose(eventManager);
			_buildings.Remove(hbd);
		}
		
		public void AddBuild(CAHavenBuild hbd, bool bListenClick = true) {
			if (hbd == null) return;
			// There is no duplicate check, so adding the same view twice lists it twice.
			if (bListenClick) eventManager.AddEventListener(hbd,
				EVENT_CLICK, OnClickHavenBuild);
			_buildings.Add(hbd);
		}
		
		protected virtual void OnClickHavenBuild(GEvent evt) {
			
		}
		
		public virtual void AddHavenUI(GameObject go) {
			
		}
		
		public void SetHavenScreenSetting(CAHavenSimple hv) {
			if (hv == null) return;
			
			_config_haven = hv.config;
			
			// A null config returns early and leaves field size, bounds and backgrounds as they
			// were, although _config_haven is now null.
			if (_config_haven == null) return;
			
			_haven_size = hv.Size;
			
			// For example, Size 20 gives an 800 by 400 field.
			field_w = hv.Size * __SIZE_COL;
			field_h = hv.Size * __SIZE_ROW;
			
			_go_city.areaGTouch = new GScreenArea(field_w, field_h, field_w / -2f, 0);
			
			_bg_w = _config_haven.BgWidth;
			_bg_h = _config_haven.BgHeight;
			
			// Zero sizes fall back to 1024 for clamping and altitude, but the drag area below
			// still takes the raw config values.
			if (_bg_w == 0) _bg_w = 1024f;
			if (_bg_h == 0) _bg_h = 1024f;
			
			// At minimum altitude the city sits field_h above the background's bottom edge; at
			// maximum it sits TopY below the top.
			_haven_y_min_from_altitude = _bg_h / -2f + field_h;
			_haven_y_max_from_altitude = _bg_h / 2f - _config_haven.TopY;
			_haven_y_size_from_altitude = _haven_y_max_from_altitude - _haven_y_min_from_altitude;
			
			// Zoom limits fit the 1024x576 view to the background; for example, 2048x1152 gives a
			// maximum of 2 and a minimum of 0.5.
			_max_camera_size = System.Math.Min(_bg_w / 1024f, _bg_h / 576f);
			_min_camera_size = System.Math.Max(1024f / _bg_w, 576f / _bg_h);
			if (_min_camera_size <= 0) _min_camera_size = 0.1f;
			
			SetBackground();
			
			areaGDrag = new GScreenArea(_config_haven.BgWidth, _config_haven.BgHeight, 
				_config_haven.BgWidth / -2f, _config_haven.BgHeight / 2);
			
			float f_size_status = hv.Size / __HAVEN_BASE_SIZE;
			
			GUnity.SetScales(_go_bg_haven, f_size_status * _config_haven.Scales);
			
			// Offsets the haven layer by half its scaled 1024 size, less the Top offsets; Size 20,
			// Scales 1, TopX 100 and TopY 50 give (412, -462).
			float f_bg_x = 1024 * f_size_status * _config_haven.Scales / 2;
			f_bg_x -= _config_haven.TopX * f_size_status;
			float f_bg_y = 1024 * f_size_status * _config_haven.Scales / 2 * -1;
			f_bg_y += _config_haven.TopY * f_size_status;
			
			GUnity.SetXY(_go_bg_haven, f_bg_x, f_bg_y);
		}
		
		protected void SetBackground() {
			// Each layer is created only while null, so later setting calls keep the first
			// textures loaded.
			if (_bg_all == null) {
				GLoaderTexture glt_all = CAPlay.rsc.GetTexture(_config_haven.PathImgBG, true);
				_bg_all = GTextureObject.NewWith(glt_all, "bg_all", 1);
				GUnity.AddChildTo(_bg_all.gameObject, _go_bg_all, true, true);
			}
			if (_bg_haven == null) {
				GLoaderTexture glt_haven = CAPlay.rsc.GetTexture(_config_haven.PathImgHaven, true);
				_bg_haven = GTextureObject.NewWith(glt_haven, "bg_haven", 1);
				GUnity.AddChildTo(_bg_haven.gameObject, _go_bg_haven, true, true);
			}
		}
	}
}
