/*
 * Builds a floating info panel for a game object, item, building, skill or resource, and places it
 * over a target on screen. The static New methods load the prefab, convert the target's position
 * through the cameras, and record the result as the one tracked last context. Setters such as
 * SetUserObject, SetConfig, SetBasicResouce and AddDesc fill the name, tier, thumbnail and
 * description labels and queue item slots, gauges and buttons. On the first Update that does not
 * close the panel, FinalizeContext lays out the queued pieces once and sizes the background from
 * them, so content must be set before that frame. Each Update closes the panel on touch-up after a
 * grace period of a few frames, then keeps it inside the screen.
 */
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Util;
using NGUI.Meta;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace CA.UI
{
	public class CAContext : GMonoBehaviour {
		public const string PREFAB = "UICommon/Component/CAContext";

		/// <summary>
		/// Holds the most recently created context. New overwrites it, and RemoveLast disposes it
		/// and clears it. A context opened with bRemoveLast false replaces the reference without
		/// disposing the earlier one, so that earlier panel is no longer reachable from here.
		/// </summary>
		private static CAContext __last_context = null;
		public static CAContext last_context { get { return __last_context; } }
		/// <summary>
		/// Returns false when nothing is tracked. Otherwise it disposes the tracked context, clears
		/// the reference and returns true.
		/// </summary>
		public static bool RemoveLast() {
			if (__last_context == null) return false;

			__last_context.Dispose();
			__last_context = null;

			return true;
		}
		/// <summary>
		/// A null parent defaults to CAPlay.trans. If the prefab fails to load, the method returns
		/// null and leaves the tracked context untouched. The target's world position is projected
		/// to screen space with one camera and back into world space with the context's own camera,
		/// so the panel lands over the target even when the target is drawn by a different camera.
		/// </summary>
		public static CAContext New(Transform target, float offsetX= 0, float offsetY= 0, bool bRemoveLast = true, Transform parent = null, Camera camera_for_context = null) {
			if (parent == null) parent = CAPlay.trans;

			CAContext c = LoadResource<CAContext>(PREFAB, parent);
			if (c != null) {
				if (bRemoveLast && __last_context != null)
					__last_context.Dispose();
				__last_context = c;

				// An explicit camera wins; otherwise the first camera found from the target's
				// transform is used. If no camera is found, the panel keeps the position it had
				// when loaded.
				Camera cam = (camera_for_context != null) ? camera_for_context : GetFirstCamera(target.transform);
				if(cam != null) {
					Vector3 v3 = cam.WorldToScreenPoint(target.transform.position);

					// When a camera is passed in, it becomes the context's cameraG before the
					// reverse conversion, so the screen-to-world step uses the same camera as the
					// world-to-screen step.
					if (camera_for_context != null) c.SetCameraG(camera_for_context);
					v3 = c.cameraG.ScreenToWorldPoint(v3);
					c.transform.position = v3;
				}

				c.BringForward();
			}
			return c;
		}

		/// <summary>
		/// Returns null for a missing behaviour or game object. When the target is a
		/// GMonoBehaviour, the new context also listens for the target's dispose event, so the
		/// panel closes together with its target.
		/// </summary>
		public static CAContext New(MonoBehaviour mb, float offsetX= 0, float offsetY= 0, bool bRemoveLast = true, Transform parent = null, Camera camera_for_context = null) {
			if (mb == null || mb.gameObject == null || mb.gameObject.transform == null) return null;

			Transform target = mb.gameObject.transform;
			CAContext c = New(target, offsetX, offsetY, bRemoveLast, parent, camera_for_context);
			if(c != null && mb is GMonoBehaviour) c.SetContextTarget((GMonoBehaviour)mb);
			return c;
		}

		/// <summary>
		/// The base dispose runs first. The owned item slots and buttons are then disposed back to
		/// front, and both lists are cleared and set to null, so a second Dispose call skips these
		/// loops.
		/// </summary>
		public override void Dispose(EventManager evtm = null)
		{
			base.Dispose(evtm);

			if (_icons != null) {
				for (int i = _icons.Count - 1; i >= 0; i--)
					if (_icons[i] != null) _icons[i].Dispose();
				_icons.Clear();
				_icons = null;
			}

			if (_buttons != null) {
				for (int i = _buttons.Count - 1; i >= 0; i--)
					if (_buttons[i] != null) _buttons[i].Dispose();
				_buttons.Clear();
				_buttons = null;
			}
		}

		/// <summary>
		/// Sub-buttons are allowed by default. The unique badge starts hidden, and only the agent,
		/// building and equipment setters turn it back on.
		/// </summary>
		public override void Awake()
		{
			base.Awake();

			isUseSubButton = true;
			tx_unique.ActiveOff();
		}
		
		#region UI

		/// <summary>
		/// In FinalizeContext, BG_PADDING_W is added to the right edge of the widest content and
		/// BG_PADDING_H to the lowest content, which gives the background size.
		/// </summary>
		public const int BG_PADDING_W = 28;
		public const int BG_PADDING_H = 43;

		/// <summary>
		/// A description printed wider than MAX_DESC_WIDTH is clamped to that width and made to
		/// grow in height instead. SIZE_ICON is declared with the other layout constants.
		/// </summary>
		private const int MAX_DESC_WIDTH = 450;
		private const float SIZE_ICON = 60;

		/// <summary>
		/// Produces one stat line: the label inside an NGUI color tag closed by [-], then a space
		/// and the value.
		/// </summary>
		private const string FORMAT_SUB_STATUS = "[BBBBBB]{0}[-] {1}";

		public UILabel lb_tier;
		public UILabel lb_name;
		public UITexture tx_tier, tx_unique;

		public GameObject go_thumb_place;
		public UITexture tx_thumb;
		public UILabel lb_desc;
		public UITexture tx_bg;

		/// <summary>
		/// The tier badge moves by this amount when it is hidden. HideTier adds 11 to its y, and
		/// OnSetThumb places it 11 higher when it is inactive.
		/// </summary>
		const float TIER_DEFAULT_Y = -11;

		/// <summary>
		/// _finalized makes layout run once. _last_y is the running bottom edge, which grows more
		/// negative as rows are added below the description.
		/// </summary>
		bool _finalized = false;
		float _last_y = 0;
		int _bg_w, _bg_h;
		/// <summary>
		/// These are the sizes handed to CorrectPosIntoScreen: the width minus 14 and the height
		/// minus BG_PADDING_H. Update adds half of BG_PADDING_H back when it passes the height.
		/// </summary>
		int _bg_w_for_repos, _bg_h_for_repos;

		public int bg_w { get { return _bg_w; } }

		public int bg_h { get { return _bg_h; } }

		public int bg_w_for_repos { get { return _bg_w_for_repos; } }

		public int bg_h_for_repos { get { return _bg_h_for_repos; } }

		/// <summary>
		/// Null unless the current user object is a building. The building command handlers all
		/// read through this property.
		/// </summary>
		public CAUO_Building build { get { return _user_object is CAUO_Building ? (CAUO_Building)_user_object : null; } }

		/// <summary>
		/// When false, CreateButton returns null, so every caller must handle a null button.
		/// </summary>
		public bool isUseSubButton { get; set; }

		public bool isUseEquipDirect { get; set; }

		/// <summary>
		/// The tier label and tier badge are destroyed, not hidden, so a later SetTier cannot bring
		/// them back. OnSetThumb first moves the description to y -10, and the final SetY then puts
		/// it at -30, under the name at -10.
		/// </summary>
		public void SetNameDescOnly() {
			SetThumbObject(null, 0, 0);

			if (lb_tier != null && lb_tier.gameObject != null) Destroy(lb_tier.gameObject);
			if (tx_tier != null && tx_tier.gameObject != null) Destroy(tx_tier.gameObject);

			if (lb_name != null) lb_name.SetAnchor((Transform)null);
			lb_name.SetXY(lb_desc.x(), -10);
			
			lb_desc.SetY(-30);
		}

		/// <summary>
		/// The name, tier label and tier badge are destroyed, and the description moves to the top
		/// at y 0. A destroyed Unity object compares equal to null, so FinalizeContext then
		/// measures width from the description alone.
		/// </summary>
		public void SetDescOnly() {
			SetThumbObject(null, 0, 0);

			if (lb_name != null && lb_name.gameObject != null) Destroy(lb_name.gameObject);
			if (lb_tier != null && lb_tier.gameObject != null) Destroy(lb_tier.gameObject);
			if (tx_tier != null && tx_tier.gameObject != null) Destroy(tx_tier.gameObject);

			lb_desc.SetY(0);
		}

		/// <summary>
		/// The texture loads through the resource loader. The callback puts a blank icon in place
		/// when no texture arrives. The scale is fSize over fSizeOriginal, so the defaults give
		/// 50/128, about 0.39, and OnSetThumb then shifts the tier badge and description for a
		/// 50-unit thumbnail.
		/// </summary>
		public void SetThumb(string s_file_path, float fSize = 50, float fSizeOriginal = 128) {
			GLoaderTexture gl = CAPlay.rsc.SetTextureFullPath(tx_thumb, s_file_path, (gtx) =>
			{
				if (gtx.hasTexture == false && tx_thumb != null)
				{
					tx_thumb.SetTexture(GUnity.LoadTexture("UICommon/Blank/Blank_icon"));
				}
			}, (int)fSizeOriginal, (int)fSizeOriginal);
			if (gl != null) gl.isNonReadable = false;

			tx_thumb.SetScales(fSize / fSizeOriginal);
			OnSetThumb(fSize);
		}

		/// <summary>
		/// Scales the object down to fSize and centres it inside an fSize box whose top-left corner
		/// is the parent's origin. For example, 64 and 128 give a scale of 0.5 at (32, -32).
		/// </summary>
		public void SetThumbObject(MonoBehaviour mb, float fSize, float fSizeOriginal) {
			mb.SetScales(fSize / fSizeOriginal);
			mb.SetXY(fSize / 2, fSize / -2);
			OnSetThumb(fSize);
		}
		/// <summary>
		/// The slot is created under the thumbnail place with isUseContext cleared, as the agent
		/// and ship thumbnails are, and it is shown at 64 units.
		/// </summary>
		public void SetThumbAsItemSlot(CAUO uo) {
			CAItemSlot ci = CAItemSlot.New(go_thumb_place.transform);
			ci.isUseContext = false;
			ci.SetByUserObject(uo);
			ci.OnViewArea();

			SetThumbObject(ci, 64, 128);
		}

		/// <summary>
		/// The tier badge goes 20 units to the right of the thumbnail, and the description starts
		/// 10 units below it. With a size of 64, the badge sits at x = place x + 84 and y = -32 (or
		/// -21 when hidden), and the description sits at y = -74.
		/// </summary>
		private void OnSetThumb(float fThumbSize) {
			tx_tier.SetX(go_thumb_place.x() + fThumbSize + 20 );
			tx_tier.SetY(fThumbSize / -2 - (tx_tier.GetActive() ? 0 : TIER_DEFAULT_Y));
			lb_desc.SetY(fThumbSize * -1 - 10);
		}
		/// <summary>
		/// A non-empty color wraps the whole name in an NGUI color tag, so any tags already inside
		/// s stay nested within it.
		/// </summary>
		public void SetName(string s, string s_colorRGB = null) {
			if (!string.IsNullOrEmpty(s_colorRGB)) {
				s = string.Format("[{1}]{0}[-]", s, s_colorRGB);
			}
			lb_name.SetText(s);
		}

		/// <summary>
		/// A tier of zero or less hides the tier badge instead of printing a number.
		/// </summary>
		public void SetTier(int iTier) {
			if(iTier > 0)
				lb_tier.SetText(iTier);
			else {
				HideTier();
			}
		}

		/// <summary>
		/// The badge is shifted only while it is active, so calling this twice does not move it
		/// twice.
		/// </summary>
		public void HideTier() {
			if (tx_tier != null && tx_tier.GetActive()) tx_tier.SetY(tx_tier.y() - TIER_DEFAULT_Y);
			tx_tier.ActiveOff();
		}

		/// <summary>
		/// Item slots waiting for layout. They are created without a parent and attached to this
		/// panel in FinalizeContext.
		/// </summary>
		List<CAItemSlot> _icons;
		public void AddItemSlot(CAItemSlot cis) {
			if (_icons == null) _icons = new List<CAItemSlot>();
			_icons.Add(cis);
		}
		/// <summary>
		/// A null array is ignored. Each entry becomes one slot, and all slots are placed later in
		/// the icon grid.
		/// </summary>
		public void AddItemSlots(CATIDCount [] arr) {
			if (arr == null) return;
			for (int i = 0, iMax = arr.Length; i < iMax; i++) {
				AddItemSlot(CAItemSlot.New(null).SetByTidCount( arr[i]));
			}
		}
		public void AddItemSlots(List<string> arr) {
			if (arr == null) return;
			for (int i = 0, iMax = arr.Count; i < iMax; i++) {
				AddItemSlot(CAItemSlot.New(null).SetByTid(arr[i], 0));
			}
		}

		/// <summary>
		/// Buttons made by CreateButton. FinalizeContext lays them out in one row below the icons,
		/// and Dispose disposes them.
		/// </summary>
		List<CAButton> _buttons;

		/// <summary>
		/// Gauges whose width depends on the final background width. FinalizeContext sizes them
		/// once and then drops this list.
		/// </summary>
		List<CA.UI.Haviour.CAGauge> _gauges;
		/// <summary>
		/// Ignored after finalization, because the background width has already been fixed by then.
		/// </summary>
		public void AddGauge(CA.UI.Haviour.CAGauge g) {
			if (_finalized) return;
			if (_gauges == null) _gauges = new List<Haviour.CAGauge>();
			_gauges.Add(g);
		}

		/// <summary>
		/// Runs once and measures all content to build the layout. The description comes first,
		/// then the icon grid, then the button row. Gauges are sized from the resulting width, and
		/// the background is sized last. Anything added after this has run is not placed.
		/// </summary>
		public void FinalizeContext() {
			if (_finalized == true) return;
			_finalized = true;

			// The label must be updated after the clamp so that printedSize reflects the wrapped
			// height before it is read below.
			if(lb_desc.width > MAX_DESC_WIDTH) {
				lb_desc.overflowMethod = UILabel.Overflow.ResizeHeight;
				lb_desc.width = MAX_DESC_WIDTH;
				lb_desc.Update();
			}
			// The layout bottom starts at the description's top. It moves below the printed text
			// only when there is text, so an empty description adds no height.
			_last_y = lb_desc.y();
			if (!string.IsNullOrEmpty(lb_desc.text))
				_last_y -= lb_desc.printedSize.y;

			// Width is the larger of the name row and the description row, each plus padding. For
			// example, a name at x 90 that prints 100 wide, with a 20-wide unique badge, gives 90
			// + 120 + 28 = 238.
			int icontext_w = 0;
			if (lb_name != null) {
				float width_name = lb_name.printedSize.x;
				if (tx_unique.GetActive()) width_name += tx_unique.width;
				icontext_w = (int)Math.Max(lb_name.x() + width_name + BG_PADDING_W, lb_desc.x() + lb_desc.printedSize.x + BG_PADDING_W);
			} else {
				icontext_w = (int)(lb_desc.x() + lb_desc.printedSize.x + BG_PADDING_W);
			}

			// Icons form a grid of six per row, 63 units apart, starting at x 58. Each row is 65
			// units tall. With 8 icons, icon 5 is at x 373, so the width becomes 373 + 30 + 28 =
			// 431. The sixth icon and the partial second row each lower _last_y by 65, for 130 in
			// total.
			float fslot_w = 24;
			if (_icons != null && _icons.Count > 0) {
				for (int i = 0, iMax = _icons.Count; i < iMax; i++) {
					CAItemSlot ci = _icons[i];
					ci.AddChildTo(this);
					// Item slots are drawn at this fixed scale inside the panel.
					ci.SetScales(0.4477612f);
					ci.OnViewArea();
					ci.SetXY(BG_PADDING_W + (i % 6) * 63f + 30, _last_y - 30);

					fslot_w = Math.Max(fslot_w, ci.x + 30 + BG_PADDING_W);

					// Clicking an icon opens that item's own context through OnClickSubIcon.
					ci.SetContextCustom(OnClickSubIcon, ci);
					ci.ActiveOn();

					if (i % 6 == 5) _last_y -= 65;
				}
				if (_icons.Count % 6 != 0) _last_y -= 65;
				icontext_w = (int)Math.Max(fslot_w, icontext_w);
			}

			// Buttons are placed left to right starting at x 24, each centred on its half width.
			// Two 80-wide buttons are centred at 64 and 144, and the row width becomes 184 + 24 =
			// 208. Vertically, the row is lowered by half the first button's height, and below it
			// by that gap plus the tallest half height.
			float fbutton_w = 24;
			if (_buttons != null && _buttons.Count > 0) {
				float mbutton_h = 0;
				float mbutton_y_gap = 0;
				for (int i = 0, iMax = _buttons.Count; i < iMax; i++) {
					CAButton cb = _buttons[i];
					if(i == 0) {
						mbutton_y_gap = cb.button_img_height / 2;
						_last_y -= mbutton_y_gap;
					}

					fbutton_w += cb.button_img_width / 2;
					cb.SetXY(fbutton_w, _last_y);
					fbutton_w += cb.button_img_width / 2;

					mbutton_h = Math.Max(mbutton_h, cb.button_img_height / 2);
				}

				_last_y -= mbutton_y_gap;
				_last_y -= mbutton_h;

				fbutton_w += 24;
				icontext_w = (int)Math.Max(fbutton_w, icontext_w);
			}

			// Every gauge gets the panel width minus 56, so a 238-wide panel gives 182-unit
			// gauges.
			if(_gauges != null) {
				int w_for = icontext_w - 56;
				foreach (CA.UI.Haviour.CAGauge cg in _gauges) {
					cg.SetGaugeMax(w_for);
				}
				_gauges = null;
			}

			// Height is the deeper of the running bottom and the description's own bottom, plus
			// padding. The description's bottom still counts when the description was moved below
			// the layout start, for example under a gauge.
			int icontext_h = (int)Math.Max(Math.Abs(_last_y) + BG_PADDING_H, (Math.Abs(lb_desc.y()) + lb_desc.printedSize.y) + BG_PADDING_H);

			tx_bg.width = icontext_w;
			tx_bg.height = icontext_h;
			_bg_w = icontext_w;
			_bg_h = icontext_h;
			_bg_w_for_repos = _bg_w - 14;
			_bg_h_for_repos = _bg_h - BG_PADDING_H;
			// The panel is made fully opaque, and the background is then set to 85 percent of the
			// panel's alpha.
			this.SetAlpha(1);
			tx_bg.SetAlpha(alpha * 0.85f);
		}

		/// <summary>
		/// The clicked slot opens its own context. The grace counter is reset to 5 so that the
		/// touch-up from this click does not close this panel during the next four Update calls.
		/// </summary>
		void OnClickSubIcon(GEvent evt) {
			CAItemSlot ci = evt.GetTarget<CAItemSlot>();
			if (ci == null) return;
			ci.CreateContext(0, 0, false);
			_prevent_dispose = 5;
		}

		/// <summary>
		/// The same grace applies right after creation, so the touch that opened the panel does not
		/// immediately close it.
		/// </summary>
		int _prevent_dispose = 5;
		public bool isDisposeTouchUp = true;
		/// <summary>
		/// The order matters. The close check runs before layout, so a panel closed on a frame is
		/// never finalized. Layout happens on the first surviving Update, and the screen correction
		/// runs every frame after that unless isNotCorrectPos is set.
		/// </summary>
		public override void Update()
		{
			base.Update();

			if (_prevent_dispose > 0) _prevent_dispose--;
			if (isDisposeTouchUp && GUnity.isTouchUp && _prevent_dispose < 1) {
				Dispose();
				return;
			}
			FinalizeContext();

			if(isNotCorrectPos == false)
				CorrectPosIntoScreen(this, _bg_w_for_repos, _bg_h_for_repos + BG_PADDING_H / 2);
		}
		public bool isNotCorrectPos;

		#region Create Context UO or TID
		/// <summary>
		/// Returns this so the call can be chained. With no viewed haven, nothing is written. Raw
		/// and refined forms of the same resource share one index, from 0 to 3, into the haven's
		/// resource sets. Types not listed in the switch leave the panel unchanged.
		/// </summary>
		public CAContext SetBasicResouce(CAItemType t) {
			CAHaven hv = CAPlay.view_haven;
			if (hv == null) return this;

			switch (t) {
			case CAItemType.rscA:
			case CAItemType.rscA_raw:
				SetBasicResouceRsc(t, 0);
				break;
			case CAItemType.rscB:
			case CAItemType.rscB_raw:
				SetBasicResouceRsc(t, 1);
				break;
			case CAItemType.rscC:
			case CAItemType.rscC_raw:
				SetBasicResouceRsc(t, 2);
				break;
			case CAItemType.rscD:
			case CAItemType.rscD_raw:
				SetBasicResouceRsc(t, 3);
				break;
			case CAItemType.nyang:
				SetBasicResouceName(t, CALabel.GetColorText(CALabel.TextColor.nyang));
				AddDesc(CAText.Get("TOOLTIP_HELP_NYANG"));
				AddDesc(string.Empty);
				AddDesc(CAText.Get("TOOLTIP_STORAGE", hv.Nyang, hv.limit_nyang));
				break;
			case CAItemType.food:
				SetBasicResouceName(t, CALabel.GetColorText(CALabel.TextColor.food));
				AddDesc(CAText.Get("TOOLTIP_HELP_FOOD"));
				AddDesc(string.Empty);
				AddDesc(CAText.Get("TOOLTIP_STORAGE", hv.Food, hv.limit_food));
				// At altitudes of 50000 or less, the usage shown is double the base rate and comes
				// with an altitude note; above that, the base rate is shown alone.
				if (hv.Altitude <= 50000)
					AddDesc(string.Concat(CAText.Get("TOOLTIP_HELP_FOOD_USE", hv.Food_using_per_10_turn * 2), " ", CAText.Get("TOOLTIP_HELP_FOOD_USE_ALTITUDE_OVER")));
				else
				AddDesc(CAText.Get("TOOLTIP_HELP_FOOD_USE", hv.Food_using_per_10_turn));
				// The estimate is skipped when usage is zero, which avoids dividing by zero. For
				// example, 1000 food at 30 per 10 turns gives ceil(33.3) = 34, so 340 turns. The
				// minutes are turns times TURN_MINUTE, and FormatTime receives seconds.
				if (hv.Food_using_per_10_turn > 0) {
					int iTurn = (int)Math.Ceiling((double)hv.Food / hv.Food_using_per_10_turn) * 10;
					int iMin = iTurn * CaGameLib.CONSTANT.TURN_MINUTE;
					AddDesc(CAText.Get("TOOLTIP_HELP_FOOD_USAGE_TURN", iTurn, CAG.FormatTime(iMin * 60, "99FF00")));
				}
				break;
			case CAItemType.point_fame:
				SetBasicResouceName(t);
				AddDesc(CAText.Get("TOOLTIP_HELP_POINT_FAME"));
				AddDesc(string.Empty);
				AddDesc(CAText.Get("TOOLTIP_HOLDING_2", CAPlay.user.FamePoint.ToString("n0"), CACFG_Fame.GetMax(CAPlay.user.tier).ToString("n0")));
				break;
			case CAItemType.point_time:
				SetBasicResouceName(t);
				AddDesc(CAText.Get("TOOLTIP_HELP_POINT_TIME"));
				AddDesc(string.Empty);
				AddDesc(CAText.Get("TOOLTIP_HOLDING_1", CAPlay.user.TimePoint.ToString("n0")));
				break;
			}
			return this;
		}

		/// <summary>
		/// Switches the layout to name and description only before writing the name, so resource
		/// tooltips have no thumbnail or tier.
		/// </summary>
		void SetBasicResouceName(CAItemType t, string s_colorRGB = null) {
			SetNameDescOnly();
			SetName(CAG.GetItemTypeText(t), s_colorRGB);
		}
		/// <summary>
		/// Shows the help line for the raw or refined form, then the holding line for this resource
		/// index, then the storage totals, each after a blank line.
		/// </summary>
		void SetBasicResouceRsc(CAItemType t, int i_idx_of_rsc_set) {
			SetBasicResouceName(t, CALabel.GetColorText(CALabel.TextColor.rsc));

			AddDesc(CAG.GetItemTypeIsRaw(t) ? CAText.Get("TOOLTIP_HELP_RSC_RAW") : CAText.Get("TOOLTIP_HELP_RSC"));
			AddToolTipRscHolding(i_idx_of_rsc_set);
			AddToolTipRscStorage(true);
		}

		/// <summary>
		/// Shows the raw amount, refined amount and per-turn refine rate at one index, with
		/// thousands separators. With no viewed haven, nothing is written.
		/// </summary>
		public void AddToolTipRscHolding(int idx_rsc, bool bAddLineBreakAtFront = true) {
			CAHaven hv = CAPlay.view_haven;
			if (hv == null) return;

			if (bAddLineBreakAtFront) AddDesc(string.Empty);
			AddDesc(CAText.Get("TOOLTIP_HOLDING_RSC",
				hv.rsc_Raw.GetAt(idx_rsc).ToString("n0"),
				hv.rsc.GetAt(idx_rsc).ToString("n0"),
				hv.rsc_refine_per_turn.GetAt(idx_rsc).ToString("n0")));
		}
		/// <summary>
		/// Shows the sums of raw and refined resources against their limits.
		/// </summary>
		public void AddToolTipRscStorage(bool bAddLineBreakAtFront = true) {
			CAHaven hv = CAPlay.view_haven;
			if (hv == null) return;

			if (bAddLineBreakAtFront) AddDesc(string.Empty);
			AddDesc(CAText.Get("TOOLTIP_STORAGE_RSC",
				hv.rsc_Raw.sum.ToString("n0"), hv.limit_rscRaw.ToString("n0"),
				hv.rsc.sum.ToString("n0"), hv.limit_rsc.ToString("n0")));
		}

		/// <summary>
		/// Skips null or empty text, so it never adds the blank separator line that
		/// AddDesc(string.Empty) produces.
		/// </summary>
		public void AddDescNoEmpty(string s, string colorHexRGB = null, bool bNewLine = true) {
			if (string.IsNullOrEmpty(s)) return;
			AddDesc(s, colorHexRGB, bNewLine);
		}
		/// <summary>
		/// Appends to the description label. A newline goes in front only when the label already
		/// has text and bNewLine is true, so AddDesc(string.Empty) on an empty label leaves it
		/// empty instead of starting with a blank line. A color wraps only the new segment: with
		/// text A, adding B with color c gives A, a newline, then [c]B[-].
		/// </summary>
		public void AddDesc(string s, string colorHexRGB = null, bool bNewLine = true) {
			if (!string.IsNullOrEmpty(colorHexRGB)) {
				colorHexRGB = string.Format("[{0}]", colorHexRGB);
				if (string.IsNullOrEmpty(lb_desc.text)) {
					lb_desc.SetText(string.Format("{0}{1}[-]", colorHexRGB, s));
				} else {
					lb_desc.SetText(string.Format("{0}{1}{2}{3}[-]", lb_desc.text, bNewLine ? "\n" : string.Empty, colorHexRGB, s));
				}
			} else {
				if (string.IsNullOrEmpty(lb_desc.text)) {
					lb_desc.SetText(string.Format("{0}", s));
				} else {
					lb_desc.SetText(string.Format("{0}{1}{2}", lb_desc.text, bNewLine ? "\n" : string.Empty, s));
				}
			}
		}

		
		/// <summary>
		/// Ignores a missing skill, then forwards the skill's config and level as the required
		/// level.
		/// </summary>
		public void AddDescSkill(CAUO_Agent_Skill sk_m, int iAgentLv = 0) {
			if (sk_m == null || sk_m.sk == null) return;
			AddDescSkill(sk_m.sk, sk_m.lv, iAgentLv);
		}
		/// <summary>
		/// Shows the skill name. When the agent's level is known (above 0) and lower than the
		/// required level, a requirement note is appended on the same line. The rank label and rank
		/// value share one line. Active skills add cooldown, and MP only when above zero. Manager
		/// skills list their building groups, joined by commas, each in its own color tag.
		/// </summary>
		public void AddDescSkill(CACFG_Skill sk, int iReqLv = 0, int iAgentLv = 0) {
			if (sk == null) return;

			AddDesc(sk.Name, "638AFB");

			if(iAgentLv > 0 && iAgentLv < iReqLv) {
				AddDesc(" (" + CAText.Get("TXT_SKILL_LEARN_LV") + " : " + iReqLv + ")", "FF5555", false);
			}

			if (!string.IsNullOrEmpty(sk.Rank)) {
				AddDesc(CAText.Get("TXT_SKILL_RANK"), "BBBBBB");
				AddDesc(" " + sk.Rank, null, false);
			}

			AddDesc(sk.Desc);

			if (sk.sk_type == CASkillType.active) {
				// The cast depends on sk_type matching the config subclass. The manager branch
				// below relies on the same rule.
				CACFG_Skill_Active current = (CACFG_Skill_Active)sk;
				AddDesc(CAText.Get("TXT_SKILL_ACTIVE_COOL", current.CooltimeSec));
				if (current.MP > 0) AddDesc(CAText.Get("TXT_SKILL_ACTIVE_MP", current.MP));
			}
			if (sk.sk_type == CASkillType.manager) {
				CACFG_Skill_Manager current = (CACFG_Skill_Manager)sk;
				if (current.BuildingGroup != null && current.BuildingGroup.Length > 0) {
					StringBuilder sb = new StringBuilder();
					for (int i = 0, iMax = current.BuildingGroup.Length; i < iMax; i++) {
						if (i > 0) sb.Append(",");
						sb.Append(string.Format("[55FFCC]{0}[-]", CAG.GetBuildTgroupText(current.BuildingGroup[i])));
					}
					AddDesc(CAText.Get("TXT_SKILL_MANAGE_BUILD", sb.ToString()));
				}
			}
		}
		#endregion

		/// <summary>
		/// The panel closes when the target fires its dispose event.
		/// </summary>
		private void SetContextTarget(GMonoBehaviour mb) {
			eventManager.AddEventListener(mb, EVENT_DISPOSE, (ev) => Dispose());
		}

		/// <summary>
		/// Dispatches on the object's type. Buildings get their description but no command buttons.
		/// Gladia objects use the equipment path, and any other type falls back to its config row.
		/// </summary>
		public void SetUserObject(CAUO uo) {
			if (uo == null) return;

			this._user_object = uo;
			switch (uo.type) {
			case CAUO.TYPE.AGENT: SetAgent((CAUO_Agent)uo); break;
			case CAUO.TYPE.BUILD: SetBuild((CAUO_Building)uo, true, false); break;
			case CAUO.TYPE.GLADIA: SetItemEquip((CAUO_Gladia)uo); break;
			case CAUO.TYPE.ITEM_EQUIP: SetItemEquip((CAUO_Item_Equip)uo); break;
			case CAUO.TYPE.SHIP: SetShip((CAUO_Ship)uo); break;
			case CAUO.TYPE.ITEM_CANON:
			case CAUO.TYPE.ITEM_MATERIAL:
			case CAUO.TYPE.ITEM_USE: SetItem((CAUO_Item)uo); break;
			default: SetConfig(uo.config_row); break;
			}
		}
		/// <summary>
		/// _user_object is what the command handlers act on. _config is the row last shown by
		/// SetConfig, SetConfigEquip or SetShip.
		/// </summary>
		CAUO _user_object;
		CACFG_Row _config;

		/// <summary>
		/// The color wraps only the base name, and s_name_add is appended afterwards so its own
		/// color tags stay outside. The description is added only when requested and non-empty.
		/// </summary>
		void SetDefaultText(CAUO uo, bool bWriteDescription = true, string s_name_add = null, string s_name_color = null) {
			string s_name = uo.Name;
			if (!string.IsNullOrEmpty(s_name_color)) {
				s_name = string.Format("[{0}]{1}[-]", s_name_color, s_name);
			}
			if (s_name_add != null) s_name += s_name_add;
			SetName(s_name);
			SetTier(uo.Tier);
			if (bWriteDescription && !string.IsNullOrEmpty(uo.config_row.Desc)) AddDesc(uo.config_row.Desc);
		}

		public void SetTid(string sTid) {
			SetConfig(CACFG.GetConfig(sTid));
		}

		/// <summary>
		/// Equipable rows go entirely to SetConfigEquip. The tier comes from object or create rows;
		/// otherwise it is 0, which hides the badge. A cocoon shows its release time before the
		/// description, then help text and its possible result agents as icons. The ship, cannon
		/// and ownership sections each return early when they do not apply.
		/// </summary>
		public void SetConfig(CACFG_Row cfg, string s_name = null) {
			if (cfg == null) return;

			if(cfg is CACFG_Item_Equipable) {
				SetConfigEquip((CACFG_Item_Equipable)cfg);
				return;
			}

			_config = cfg;

			int tier = 0;
			if (cfg is CACFG_Object) tier = ((CACFG_Object)cfg).Tier;
			else if (cfg is CACFG_Create) tier = ((CACFG_Create)cfg).Tier;
			SetTier(tier);
			SetThumb(_config.ImgPathThumb);
			if(s_name == null) s_name = _config.Name;
			SetName(s_name);
			CACFG_Cocoon cc = cfg is CACFG_Cocoon ? (CACFG_Cocoon)cfg : null;
			if (cc != null) AddDesc(CAText.Get("TIME_COCOON_RELEASE", CAG.FormatTime((int)(cc.TimeMin * 60), "99FF00")));
			if (!string.IsNullOrEmpty(_config.Desc)) AddDesc(_config.Desc);
			if(cc != null) {
				AddDesc(CAText.Get("HELP_COCOON_DEFAULT", cc.Tier));
				AddItemSlots(cc.ResultAgents);
			}

			AddDescShip(cfg);
			AddDescCannon(cfg);
			AddDescOwnCount(cfg);

			if(cfg is CACFG_Research) AddItemSlots(((CACFG_Research)cfg).GetTid);
			if(cfg is CACFG_Create) AddItemSlots(((CACFG_Create)cfg).ResultsAll);
		}

		/// <summary>
		/// Accepts either a ship row or a ship recipe, in which case the produced ship's row is
		/// looked up. A slot count of zero or less gets a color tag; attack and defence appear only
		/// when positive.
		/// </summary>
		protected void AddDescShip(CACFG_Row cfg) {
			if (cfg == null) return;
			CACFG_Ship cs = cfg is CACFG_Ship ? (CACFG_Ship)cfg : null;
			if(cs == null && cfg is CACFG_Create_Ship) {
				CACFG_Create_Ship ccs = (CACFG_Create_Ship)cfg;
				cs = CACFG_Ship.Get(ccs.ResultTid);
			}
			if (cs == null) return;

			AddDesc(string.Empty);
			AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("SHIP_TYPE"),
				CAG.GetShipTypeText(cs.type)));
			AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("SHIP_CAPACITY"),
				CAG.FormatNum(cs.Capacity)));
			AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("SHIP_SIZE"),
				CAG.FormatNum(cs.Size)));
			AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("SHIP_LIMIT_SEC"),
				CAG.FormatTime(cs.TimeLimitSec, "99FF00")));
			AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("SHIP_CANNON_EQUIPABLE"),
				cs.EnableCannon ? string.Format("[55FF55]{0}[-]", CAText.Get("ENABLE")) : string.Format("[FF0000]{0}[-]", CAText.Get("DISABLE"))));
			AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("SHIP_LIMIT_SLOT_ITEM"),
				cs.SlotCount <= 0 ? string.Format("[55FF55]{0}[-]", cs.SlotCount) : cs.SlotCount.ToString()));
			AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("SHIP_LIMIT_SLOT_AGENT"),
				cs.SlotCountAgent));
			AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("SHIP_HP"),
				cs.Hp));
			if (cs.Atk > 0)
				AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("SHIP_ATK"),
				cs.Atk));
			if (cs.Def > 0)
				AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("SHIP_DEF"),
				cs.Def));
		}

		/// <summary>
		/// Accepts a cannon row or a cannon recipe, like AddDescShip. Attack, defence and ship-type
		/// lines appear only when they apply.
		/// </summary>
		protected void AddDescCannon(CACFG_Row cfg) {
			if (cfg == null) return;
			CACFG_Item_Canon ci = cfg is CACFG_Item_Canon ? (CACFG_Item_Canon)cfg : null;
			if (ci == null && cfg is CACFG_Create_Canon) {
				CACFG_Create_Canon cci = (CACFG_Create_Canon)cfg;
				ci = CACFG_Item_Canon.Get(cci.ResultTid);
			}
			if (ci == null) return;
			
			AddDesc(string.Empty);
			AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("CANNON_ATK_ACT"), ci.CannonAtk));
			AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("CANNON_COOL"), CAG.FormatTime(ci.CannonCd, "99FF00")));
			AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("CANNON_TYPE"), CAG.GetAttackTypeText(ci.CannonType)));
			if (ci.Atk > 0)
				AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("CANNON_ATK"), ci.Atk));
			if (ci.Def > 0)
				AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("CANNON_DEF"), ci.Def));
			if(ci.hasShipType)
				AddDesc(string.Format(FORMAT_SUB_STATUS, CAText.Get("CANNON_SHIPTYPE"), CAG.GetShipTypesText(ci.ShipType)));
		}

		/// <summary>
		/// Applies only to material and use items. Items flagged IsUser show the owned count
		/// against the maximum stack; others show the owned count alone.
		/// </summary>
		private void AddDescOwnCount(CACFG_Row cfg) {
			if (cfg == null || !(cfg is CACFG_Item)) return;
			if (cfg.config_type == CACFG.Type.item_material || cfg.config_type == CACFG.Type.item_use) {
				CACFG_Item ci = (CACFG_Item)cfg;
				int iOwnCount = CAPlay.view_haven.GetOwnCount(cfg.Tid);
				if (ci.IsUser) {
					int iMax = ci.MaxStackCount;
					AddDesc(CAText.Get("TOOLTIP_HOLDING_2_LINE_1", iOwnCount.ToString("n0"), iMax.ToString("n0")));
				} else {
					AddDesc(CAText.Get("TOOLTIP_HOLDING_1", iOwnCount.ToString("n0")));
				}
			}
		}

		/// <summary>
		/// Builds an agent thumbnail with the fatigue display off. Gender and tribe lines are
		/// always added, and the config description follows a blank line only when bWriteDesc is
		/// set.
		/// </summary>
		public void SetAgent(CAUO_Agent ag, bool bWriteDesc = false) {
			_user_object = ag;

			tx_unique.SetActive(ag.IsUnique);
			CAThumbAgent ta = CAThumbAgent.New(go_thumb_place.transform);
			ta.isUseContext = false;
			ta.isView_fatigue = false;
			ta.SetAgent(ag);
			ta.OnViewArea();
			SetThumbObject(ta,64,128);
			SetName(ag.NameAgent);
			SetTier(ag.Tier);

			AddDesc(string.Format("{0} : [55CCFF]{1}[-]", CAText.Get("GENDER"), CAG.GetGenderText(ag.config.Gender)));
			CACFG_Tribe cft = CACFG_Tribe.Get(ag.config.TribeTid);
			if (cft != null) {
				AddDesc(string.Format("{0} : [55CCFF]{1}[-]", CAText.Get("TRIBE"), cft.Name));
			}

			if (bWriteDesc && !string.IsNullOrEmpty(ag.config_row.Desc)) {
				AddDesc(string.Empty);
				AddDesc(ag.config_row.Desc);
			}
		}
		/// <summary>
		/// Builds a ship thumbnail with button behaviour off and the tier visible. The ship stat
		/// block is then added from its config.
		/// </summary>
		public void SetShip(CAUO_Ship sh) {
			_user_object = sh;
			CAThumbShip ta = GMonoBehaviour.New<CAThumbShip>("Scenes/Sim/Thumb/CAThumbShip", go_thumb_place.transform);
			ta.isUseContext = false;
			ta.isView_tier = true;
			ta.SetShip(sh);
			ta.DisableButtonMode();
			ta.OnViewArea();
			SetThumbObject(ta,64,128);
			SetName(sh.NameShip);
			SetTier(sh.Tier);

			_config = sh.config;
			if (sh.config != null && !string.IsNullOrEmpty(sh.config.Desc)) AddDesc(sh.config.Desc);
			AddDescShip(sh.config);
		}
		/// <summary>
		/// The build button appears when the item places a building. The use-on-ship and no-target
		/// use buttons exclude each other, and the ship case is checked first.
		/// </summary>
		void SetItem(CAUO_Item uo, bool bWriteDesc = true) {
			_user_object = uo;
			SetThumbAsItemSlot(uo);
			SetDefaultText(uo, bWriteDesc);
			if(uo is CAUO_Item_Canon) {
				AddDescCannon(uo.config_row);
			}
			AddDescOwnCount(uo.config_row);

			if (uo == null || uo.config_item == null) return;

			if (uo.config_item.BuildWhenUse != null) {
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("ITEM_CMD_BUILD"), OnClickItemCmdBuild);
			}
			if (uo.isUseShipFatigue) {
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("TEXT_USE"), (ev) => {
					CAUIUtil.ProcUseItemToShip(uo);
				});
			} else if (uo.config_item.isUseNoneTarget) {
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("TEXT_USE"), (ev) => {
					CAPlay.net.Req_Haven_ItemUse(uo.Id);
				});
			}
		}

		/// <summary>
		/// Re-checks that the current object is an item with a building to place. It then opens the
		/// placement menu and announces it through the user's OnUIBuildLocatePrepare event.
		/// </summary>
		void OnClickItemCmdBuild(GEvent evt) {
			if (_user_object == null || !(_user_object is CAUO_Item)) return;
			CAUO_Item ci = (CAUO_Item)_user_object;
			if (ci.config_item == null || ci.config_item.BuildWhenUse == null) return;
			CA.Sim.CAUISimBuildPlace sel_pos = GMonoBehaviour.New<CA.Sim.CAUISimBuildPlace>("Scenes/Sim/menu/CAUISimBuildPlace", CAPlay.trans);
			sel_pos.SetItem(ci);
			sel_pos.SetText(CAText.Get("MSG_SELECT_BUILD_PLACE_NEW"));
			CAPlay.user.dispatchEvent("OnUIBuildLocatePrepare", sel_pos);
		}

		/// <summary>
		/// Wonders get a colored name, the unique badge and a note. The manager line shows the
		/// agent's name or a missing notice, with the two parts on one line. Capacity bonus lines
		/// appear only when positive, and food use appears when it is non-zero. The four refinery
		/// groups show their per-turn refine value. Command buttons follow only when bWriteUI is
		/// set.
		/// </summary>
		public void SetBuild(CAUO_Building bd, bool bWriteDesc = true, bool bWriteUI = true) {
			_user_object = bd;
			SetThumb(bd.ImgPathThumb);
			SetName(bd.Name_Build, bd.IsWonder ? CALabel.GetColorText(CALabel.TextColor.wonder) : null);
			SetTier(bd.Tier);
			tx_unique.SetActive(bd.IsWonder);
			if(bd.IsWonder) AddDesc(CAText.Get("TEXT_BUILD_WONDER"), CALabel.GetColorText(CALabel.TextColor.wonder));

			if (bd.config.UseManager) {
				CAUO_Agent agManager = CAPlay.GetAgent(bd.AgentId, bd.Id_Haven);
				AddDesc(CAText.Get("TEXT_BUILD_MANAGER") + " : ");
				AddDesc(agManager != null ? agManager.NameAgent : CAText.Get("NO_EXIST"), agManager != null ? "55CCFF" : "FF5555", false);
			}
			if (bd.isWorking && bd.work_main != null) {
				AddDesc(CAText.Get("WORK_IN_PROGRESS") + string.Format(" : [55CCFF]{0}[-]", bd.work_main.NameWork));
			}
			AddDesc(CAText.Get("BUILD_HP") + string.Format(" : {0} / {1}", bd.Hp, bd.MaxHp));
			if (bd.config.UseFood != 0)
				AddDesc(CAText.Get("CREATE_BUILD_FOOD") + string.Format(" [FFCC55]{0}[-]", bd.config.UseFood));
			if (bd.value_MaxNyang > 0)
				AddDesc(CAText.Get("BUILD_MAX_NYANG") + string.Format(" [55FFCC]+{0}[-]", bd.value_MaxNyang));
			if (bd.value_MaxShipCount > 0)
				AddDesc(CAText.Get("BUILD_MAX_SHIP") + string.Format(" [55FFCC]+{0}[-]", bd.value_MaxShipCount));
			if (bd.value_MaxAgentCount > 0)
				AddDesc(CAText.Get("BUILD_MAX_AGENT") + string.Format(" [55FFCC]+{0}[-]", bd.value_MaxAgentCount));
			if (bd.value_MaxResourceRaw > 0)
				AddDesc(CAText.Get("BUILD_MAX_RSCRAW") + string.Format(" [55FFCC]+{0}[-]", bd.value_MaxResourceRaw));
			if (bd.value_MaxResource > 0)
				AddDesc(CAText.Get("BUILD_MAX_RSC") + string.Format(" [55FFCC]+{0}[-]", bd.value_MaxResource));
			if (bd.value_MaxFood > 0)
				AddDesc(CAText.Get("BUILD_MAX_FOOD") + string.Format(" [55FFCC]+{0}[-]", bd.value_MaxFood));
			if (bd.value_MaxInventory > 0)
				AddDesc(CAText.Get("BUILD_MAX_INVEN") + string.Format(" [55FFCC]+{0}[-]", bd.value_MaxInventory));
			if (bd.value_MaxWeight > 0)
				AddDesc(CAText.Get("BUILD_MAX_WEIGHT") + string.Format(" [55FFCC]+{0}[-]", bd.value_MaxWeight));

			switch (bd.Tgroup) {
			case BUILD_TGROUP.REFINERY_A:
				AddDesc(CAText.Get("BUILD_REFINE_A") + string.Format(" [55FFCC]+{0}[-] / {1}", bd.config.GetBuildValue(BD_VALUE_TYPE.REFINE, 0), CAText.Get("TURN")));
				break;
			case BUILD_TGROUP.REFINERY_B:
				AddDesc(CAText.Get("BUILD_REFINE_B") + string.Format(" [55FFCC]+{0}[-] / {1}", bd.config.GetBuildValue(BD_VALUE_TYPE.REFINE, 0), CAText.Get("TURN")));
				break;
			case BUILD_TGROUP.REFINERY_C:
				AddDesc(CAText.Get("BUILD_REFINE_C") + string.Format(" [55FFCC]+{0}[-] / {1}", bd.config.GetBuildValue(BD_VALUE_TYPE.REFINE, 0), CAText.Get("TURN")));
				break;
			case BUILD_TGROUP.REFINERY_D:
				AddDesc(CAText.Get("BUILD_REFINE_D") + string.Format(" [55FFCC]+{0}[-] / {1}", bd.config.GetBuildValue(BD_VALUE_TYPE.REFINE, 0), CAText.Get("TURN")));
				break;
			}

			if (bWriteDesc && !string.IsNullOrEmpty(bd.config_row.Desc)) {
				AddDesc(string.Empty);
				AddDesc(bd.config_row.Desc);
			}

			if(bd.Tgroup == BUILD_TGROUP.POST) {
				CAHaven hv = CAPlay.GetHaven(bd.Id_Haven);
				if (hv != null) {
					int iLv = hv.GetLvFinance();
					if(iLv > 0) {
						AddDesc(CAText.Get("HELP_HAVEN_LV_FINANCE", iLv));
					}
				}
			}

			if(bWriteUI)
				CreateBuildUI();
		}

		/// <summary>
		/// Haven id and haven are captured for the button handlers. Each production group gets one
		/// button that opens the matching creation popup. The HOL building gets a detail button,
		/// and every other group gets a move button. Delete appears only when the haven allows it.
		/// </summary>
		public void CreateBuildUI() {
			CAUO_Building bd = build;
			if (bd == null) return;
			long iHaven = bd.Id_Haven;
			CAHaven hv = CAPlay.GetHaven(iHaven);
			if (hv == null) return;

			switch (bd.Tgroup) {
			case BUILD_TGROUP.WORKSHOP:
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("CONTEXT_NEW_WORK"), (ev) => {
					PopCreate.New(iHaven, SelectorCreate.MODE.item_use);
				});
				break;
			case BUILD_TGROUP.FORGE:
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("CONTEXT_NEW_WORK"), (ev) => {
					PopCreate.New(iHaven, SelectorCreate.MODE.item_equip);
				});
				break;
			case BUILD_TGROUP.BUILDER:
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("CONTEXT_NEW_WORK"), (ev) => {
					PopCreate.New(iHaven, SelectorCreate.MODE.build);
				});
				break;
			case BUILD_TGROUP.DOCKYARD:
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("CONTEXT_NEW_WORK"), (ev) => {
					PopCreate.New(iHaven, SelectorCreate.MODE.shipyard_all);
				});
				break;
			case BUILD_TGROUP.HOSPITAL:
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("CONTEXT_NEW_WORK"), (ev) => {
					CAUIUtil.CocoonReleasePrepare(this.transform, iHaven);
				});
				break;
			case BUILD_TGROUP.POST:
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("MENU_TRADE"), (ev) => {
					if (hv.is_shop_exist) {
						CA.UI.Trade.PopTrade pt = GMonoBehaviour.New<CA.UI.Trade.PopTrade>("Scenes/Sim/Pop/PopTrade", CAPlay.trans);
						pt.Init(CAPlay.view_haven_Id);
					}
					else {
						PopBasic.Alert(null, CAText.Get("MSG_NO_TRADER"));
					}
				});
				break;
			}

			if(bd.Tgroup == BUILD_TGROUP.HOL)
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("TEXT_VIEW_DETAIL"), OnClickBuildCmdViewHavenInfo);

			if (bd.Tgroup != BUILD_TGROUP.HOL) CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("BUILD_CMD_MOVE"), OnClickBuildCmdMove);
			if(hv.CheckBuildDeleteable(bd)) CreateButton("UICommon/Button/btn_small_red_124x41", CAText.Get("BUILD_CMD_DELETE"), OnClickBuildCmdDelete);
			// The upgrade button is created without a handler. When the haven has no upgrade
			// recipe for this building it stays greyed and unhooked; otherwise the click listener
			// is attached here.
			CAButton cb = CreateButton("UICommon/Button/btn_small_yellow_124x41", CAText.Get("BUILD_CMD_UPGRADE"));
			if(cb != null) {
				int _c = hv.GetCreatesBuildUpgrade(bd).Count;
				if(_c <= 0) {
					cb.color = new Color( 0.5f, 0.5f, 0.5f, 0.5f);
				} else {
					eventManager.AddEventListener(cb, EVENT_CLICK, OnClickBuildCmdUpgrade);
				}
			}
		}
		/// <summary>
		/// The list is created before the isUseSubButton check, so a disabled panel still has an
		/// empty list. The requested width is also stored as the image width used by the row
		/// layout, while the height is passed only to SetButtonSize.
		/// </summary>
		private CAButton CreateButton(string button_prefab, string s_text, Zenbenia.Unity.GEvent.EventFunction OnClick = null, int i_w = 80, int i_h = 40) {
			if (_buttons == null) _buttons = new List<CAButton>();
			if (isUseSubButton == false) return null;
			CAButton cb = CAButton.New(button_prefab, transform);
			cb.button_img_width = i_w;
			cb.SetButtonSize(i_w, i_h);
			cb.SetButtonText(s_text);
			cb.DisableButtonTween();
			_buttons.Add(cb);

			if (OnClick != null) eventManager.AddEventListener(cb, EVENT_CLICK, OnClick);

			return cb;
		}

		/// <summary>
		/// When the haven reports that an upgrade is possible but no worker is free, the cheapest
		/// recipe starting from this building is chosen by lowest MinBdLv. If no free builder at
		/// that level exists, an alert is shown and nothing more happens. Every other status opens
		/// the upgrade popup.
		/// </summary>
		void OnClickBuildCmdUpgrade(GEvent evt) {
			CAUO_Building bd = build;
			if (bd == null) return;
			CAHaven hv = CAPlay.GetHaven(bd.Id_Haven);
			if (hv == null) return;

			CAHaven.ExcuteStatus _excute_status = hv.CheckBuildUpgradable(bd);
			if (_excute_status == CAHaven.ExcuteStatus.S5_EXCUTE_BUT_NO_WORKER) {
				List<CACFG_Create_Building> cbds = CACFG_Create_Building.GetList().FindAll((ccbd) => ccbd.BeforeTid == this.build.Tid);
				if (cbds.Count > 0) {
					cbds.Sort((s1,s2) => s1.MinBdLv.CompareTo(s2.MinBdLv));
					CACFG_Create_Building ccbd = cbds[0];

					CAUO_Building bd_target = hv.GetBuildFreeFirst(BUILD_TGROUP.BUILDER, ccbd.MinBdLv);
					if (bd_target == null) {
						PopBasic.Alert(CAText.Get("CREATE_NO_WORKER_TITLE"), CAText.Get("MSG_CANNOT_UPGRADE_BUILD", ccbd.MinBdLv));
						return;
					}
				}
			}

			PopCreate.NewForUpgrade(hv.Id, SelectorCreate.MODE.build, build);
		}

		/// <summary>
		/// Refuses removal when the ships would no longer fit. For example, with a limit of 20 and
		/// a building adding 5, a total ship size of 18 exceeds 15 and shows a toast. Id and
		/// display name are captured first for use in the popup callbacks.
		/// </summary>
		void OnClickBuildCmdDelete(GEvent evt) {
			if (build == null) return;
			CAHaven hv = CAPlay.GetHaven(build.Id_Haven);
			if (hv == null) return;

			// 건물을 지우거나 하여 가용가능 용량 작아짐 체크
			if(build.value_MaxShipCount > 0 && hv.GetShipsTotalSize() > hv.limit_ship - build.value_MaxShipCount) {
				// 에러
				CAToast.New(CAText.Get("MSG_BUILD_DELETE_NEED_SHIP_DELETE"), 240);
				return;
			}
			long l_build_Id = build.Id;
			string s_build_name = "Lv." + build.config.Lv + " " + build.Name;

			// A damaged building made from an item must be repaired first. The popup offers the
			// repair cost and does not continue to removal.
			if(build.config.SourceItem != null && build.Hp < build.MaxHp) {
				// 수리 해야 해체가 가능함 (복구를 위해서)
				PopBasic popb = PopSinglePrice.NewForNyang(
					CAText.Get("TITLE_BUILD_REPAIR_PREV_REMOVE"), CAText.Get("MSG_BUILD_REPAIR_PREV_REMOVE"),
					build.HpRepairCost, false);
				popb.addEventListener("OnYes", (evt_yes) => {
					CAUIUtil.BuildRepairExec(l_build_Id);
				});
				return;
			}

			// Buildings made from an item are collected back through a confirm popup. Others need
			// a typed confirmation code.
			if (build.config.SourceItem != null) {
				string s_name_src_item = build.config.SourceItem.Name;
				PopBasic popb = new CAPopFactory(CAText.Get("CONFIRM_COLLECT_BUILD_TITLE", s_build_name),
					CAText.Get("CONFIRM_COLLECT_BUILD_TEXT", s_name_src_item))
					.AddIcon(build.config.SourceItem.Tid)
					.EndWithConfirm();
				popb.addEventListener("OnYes", (e) => {
					CAPlay.net.Req_Build_Delete(l_build_Id).Add((wrlt) =>
					{
						if (wrlt.CheckError(true)) return;
						CAToast.New(CAText.Get("MSG_COLLECT_BUILD", s_build_name, s_name_src_item), 240);
					});
				});
			}
			else {
				PopTextInput poptext = PopTextInput.New();
				// Next(1000, 9999) gives a four-digit code from 1000 to 9998, which the user must
				// type back.
				string s_rand_delete_code = new System.Random().Next(1000, 9999).ToString();
				poptext.SetTexts(CAText.Get("CONFIRM_DELETE_BUILD_TITLE", s_build_name), CAText.Get("CONFIRM_DELETE_BUILD_TEXT", s_rand_delete_code), string.Empty);
				poptext.SetButtonTexts(CAText.Get("TEXT_CONFIRM"), CAText.Get("TEXT_CANCEL"));
				if (poptext.item_slot != null) {
					poptext.item_slot.SetByUserObject(build);
					poptext.item_slot.OnViewArea();
				}
				poptext.addEventListener("OnOk", (e) => {
					// A wrong code shows a toast and keeps the popup open. A match closes the
					// popup and sends the delete request.
					PopTextInput pt = e.GetTarget<PopTextInput>();
					string s_input = pt.text_input;
					if (s_input != s_rand_delete_code) {
						CAToast.New(CAText.Get("MSG_RAND_CODE_INCORRECT"), 240);
					}
					else {
						pt.Dispose();
						CAPlay.net.Req_Build_Delete(l_build_Id).Add((wrlt) =>
						{
							if (wrlt.CheckError(true)) return;
							CAToast.New(CAText.Get("MSG_DELETE_BUILD", s_build_name), 240);
						});
					}
				});
			}
		}

		/// <summary>
		/// Opens the placement menu in move mode and announces it like the build-from-item command.
		/// </summary>
		void OnClickBuildCmdMove(GEvent evt) {
			CAUO_Building bd = build;
			if (bd == null) return;

			CA.Sim.CAUISimBuildPlace sel_pos = GMonoBehaviour.New<CA.Sim.CAUISimBuildPlace>("Scenes/Sim/menu/CAUISimBuildPlace", CAPlay.trans);
			sel_pos.SetMove(bd);
			sel_pos.SetText(CAText.Get("MSG_SELECT_BUILD_PLACE_MOVE"));
			CAPlay.user.dispatchEvent("OnUIBuildLocatePrepare", sel_pos);
		}

		/// <summary>
		/// Does nothing unless the current object is a building; otherwise it asks the user object
		/// to show haven info.
		/// </summary>
		void OnClickBuildCmdViewHavenInfo(GEvent evt) {
			if (build == null) {
				return;
			}

			CAPlay.user.dispatchEvent("OnViewHavenInfo");
		}

		/// <summary>
		/// Positive values get a plus sign in one color tag. Zero and negative values appear as
		/// they are in another, so 5 becomes +5 and -3 stays -3.
		/// </summary>
		static string GetEQStatString(int v) {
			return v > 0 ? string.Format(" [55FFCC]+{0}[-]", v) : string.Format(" [FF5555]{0}[-]", v.ToString());
		}
		/// <summary>
		/// Equal bounds collapse to one value. Otherwise the result is min ~ max, each colored by
		/// its own sign, with the leading space only before the minimum.
		/// </summary>
		static string GetEQStatStringRange(int v_min, int v_max) {
			if (v_min == v_max) return GetEQStatString(v_min);
			return (v_min > 0 ? string.Format(" [55FFCC]+{0}[-]", v_min) : string.Format(" [FF5555]{0}[-]", v_min.ToString())) + " ~ " + (v_max > 0 ? string.Format("[55FFCC]+{0}[-]", v_max) : string.Format("[FF5555]{0}[-]", v_max.ToString()));
		}

		/// <summary>
		/// Builds the equipment text as a string with no panel needed. It starts with the owner, or
		/// the bound agent when unequipped, then fixed MP, total stats, the parsed second
		/// description, requirements and description, and finally the power score when positive. An
		/// owner id whose agent is not found adds no owner line.
		/// </summary>
		public static string GetDescEquip(CAUO_Item_Equipable uo, bool bWriteDesc = true) {
			CAUO_Item_Equip uo_eq = uo is CAUO_Item_Equip ? (CAUO_Item_Equip)uo : null;
			StringBuilder sb = new StringBuilder();

			CAUO_Agent ag = uo.AgentId > 0 ? CAPlay.GetAgent(uo.AgentId) : null;
			// 에이젼트가 장비 중일 수 있음
			if (uo.AgentId > 0) {
				if (ag != null) {
					AddString(sb, CAText.Get("ITEM_EQUIP_OWNER_AGENT") + " : ");
					AddString(sb, ag.NameAgent, "55CCFF", false);
					if (uo_eq != null && uo_eq.IsBind && uo_eq.BindAgentId > 0) AddString(sb, string.Format("({0})",CAText.Get("ITEM_EQUIP_BINDED")), "CCCCCC", false);
				}
			}
			else {
				// 귀속 되어 있을 수 있음
				if (uo_eq != null && uo_eq.IsBind && uo_eq.BindAgentId > 0) {
					CAUO_Agent ag_bind = CAPlay.GetAgent(uo_eq.BindAgentId, 0);
					if(ag_bind != null) {
						AddString(sb, CAText.Get("ITEM_EQUIP_BIND_AGENT") + " : ");
						AddString(sb, ag_bind.NameAgent, "55CCFF", false);
					}
					else {
						AddString(sb, CAText.Get("ITEM_EQUIP_BIND_AGENT") + " : ");
						AddString(sb, CAText.Get("TXT_UNKNOWN_AGENT"), "FF5555", false);
					}
				}
			}
			// FixedMP
			if(uo.FixMP > 0)
				AddString(sb, CAText.Get("EQStat.MP") + " : " + GetEQStatString(uo.FixMP));

			// 옵션들
			Dic<CAEquipStat.EquipStatType, int> stats = uo.stat_total.GetStats();
			AddStringNoEmpty(sb, GetDescEqStats(stats));
			AddStringNoEmpty(sb, uo.GetDesc2Parsed("55FF55"));

			// CACFG
			AddStringNoEmpty(sb, GetDescConfigEquip(uo.config, bWriteDesc));

			if (uo.stat_total.Score > 0)
				AddString(sb, string.Format("[BB8800]{0}[-] [{1}]{2}[-]", CAText.Get("POWER_EQUIP"), CALabel.GetColorText(CALabel.TextColor.power), uo.stat_total.Score));

			return sb.ToString();
		}

		/// <summary>
		/// Skips null or empty text, so no blank line is added.
		/// </summary>
		public static void AddStringNoEmpty(StringBuilder sb, string s, string colorHexRGB = null, bool bNewLine = true) {
			if (string.IsNullOrEmpty(s)) return;
			AddString(sb, s, colorHexRGB, bNewLine);
		}
		/// <summary>
		/// Matches AddDesc but appends to a StringBuilder. On an empty builder, the text goes in
		/// without a newline, so AddString(sb, string.Empty) adds nothing there.
		/// </summary>
		public static void AddString(StringBuilder sb, string s, string colorHexRGB = null, bool bNewLine = true) {
			if (!string.IsNullOrEmpty(colorHexRGB)) {
				colorHexRGB = string.Format("[{0}]", colorHexRGB);
				if (sb.Length <= 0) {
					sb.Append(string.Format("{0}{1}[-]", colorHexRGB, s));
				} else {
					sb.Append(string.Format("{0}{1}{2}[-]", bNewLine ? "\n" : string.Empty, colorHexRGB, s));
				}
			} else {
				if (sb.Length <= 0) {
					sb.Append(s);
				} else {
					sb.Append(string.Format("{0}{1}", bNewLine ? "\n" : string.Empty, s));
				}
			}
		}

		/// <summary>
		/// The quality suffix uses a grey level of 100 + 15 × quality, written as two hex digits
		/// repeated for R, G and B. Quality 2 gives 130, which is 82 in hex, so the tag is
		/// [828282]. Name color comes from rarity, and the description is left to GetDescEquip.
		/// </summary>
		void SetItemEquip(CAUO_Item_Equipable uo, bool bWriteDesc = true) {
			_user_object = uo;
			SetThumbAsItemSlot(uo);
			string quality_text = CAUO_Item_Equipable.GetQulityText(uo.Quality);
			if(!string.IsNullOrEmpty(quality_text)) {
				string s_hex = string.Format("{0:x2}", 100 + 15 * uo.Quality);
				quality_text = string.Format(" [{0}{0}{0}]({1})[-]", s_hex, quality_text);
			}
			SetDefaultText(uo, false, quality_text, CALabel.GetRarityColor(uo.config.Rare));
			CAUO_Item_Equip uo_eq = uo is CAUO_Item_Equip ? (uo as CAUO_Item_Equip) : null;
			CAUO_Gladia uo_gd = uo is CAUO_Gladia ? (uo as CAUO_Gladia) : null;
			if(uo_eq != null && uo_eq.CanEnhance) {

				// The gauge takes the description's current spot, and the description moves down
				// 30 to make room. The 150 width is provisional, because FinalizeContext resets it
				// to the panel width minus 56.
				CAContextGauge cg = GMonoBehaviour.New<CAContextGauge>("UICommon/Component/CAContextGauge", transform);
				cg.SetGaugeMax(150);
				cg.SetTextName(CAText.Get("TXT_EQUIP_EXP"));
				cg.SetText(Math.Max(uo_eq.EquipExp_Min, uo_eq.EquipExp) + "/" + uo_eq.EquipExp_Max);
				cg.SetGauge(uo_eq.Exp_rate);

				cg.SetXY(lb_desc.x(), lb_desc.y());
				lb_desc.SetXY(lb_desc.x(), lb_desc.y() - 25 - 5);

				AddGauge(cg);
			}

			if(uo_gd != null) {
				CAContextGauge cg = GMonoBehaviour.New<CAContextGauge>("UICommon/Component/CAContextGauge", transform);
				cg.SetGaugeMax(150);
				cg.SetTextName(CAText.Get("TXT_GLADIA_EXP"));
				cg.SetText(uo_gd.Exp + "/" + uo_gd.MaxExp);
				cg.SetGauge(uo_gd.Exp_rate);

				cg.SetXY(lb_desc.x(), lb_desc.y());
				lb_desc.SetXY(lb_desc.x(), lb_desc.y() - 25 - 5);
				AddGauge(cg);
			}

			string s_option_and_conf_cfg = GetDescEquip(uo, bWriteDesc);
			if (!string.IsNullOrEmpty(s_option_and_conf_cfg)) AddDesc(s_option_and_conf_cfg);

			// Offers direct equipping only when the panel allows it, the item is a regular equip
			// item, and no agent currently holds it.
			CAUO_Agent ag = uo.AgentId > 0 ? CAPlay.GetAgent(uo.AgentId) : null;
			if (isUseEquipDirect && ag == null && uo_eq != null) {
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("AGENT_EQUIP_SET"), (ev) => {
					CAUIUtil.ViewEquipToAgent(uo_eq, null);
				});
			}

			tx_unique.SetActive(uo_eq != null ? uo_eq.IsUnique : false);
			if(uo_eq != null && uo_eq.CanEnhance)
				CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("EQUIP_QUALUP"), (ev) => {
					PopEquipUpgrade.New(uo_eq);
				});
			// The gladia upgrade button is greyed unless experience is full and a recipe exists;
			// the click handler is attached in both cases.
			if (uo_gd != null) {
				bool b_upgradable = CACFG_Create_Gladia.Has(uo_gd.Tid);
				int i = uo_gd.Exp;
				int m = uo_gd.MaxExp;

				Zenbenia.Unity.GEvent.EventFunction gev = null;
				bool b_enable = i >= m && b_upgradable == true;

				gev = (ev) => {
					PopCreate.NewForUpgrade(uo_gd.Id_Haven, SelectorCreate.MODE.gladia_upgrade, uo_gd);
				};

				CAButton cb = CreateButton("UICommon/Button/btn_small_blue_124x41", CAText.Get("TXT_UPGRADE_GRADIA"), gev);
				if (!b_enable && cb != null) {
					cb.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
				}
			}
			// Applies when the item sits in an agent's slot. An agent that is acting or in
			// transport gets a greyed button that only shows an alert. Otherwise, equip items are
			// unequipped by a network request and gladia go through their own unset flow.
			if(uo.AgentId > 0 && uo.AgentSlotNo > 0) {
				CAUO_Agent ag_check = CAPlay.GetAgent(uo.AgentId);

				if(ag_check != null && ag_check.isActing) {
					CAButton cb = CreateButton("UICommon/Button/btn_small_red_124x41", CAText.Get("RELEASE_EQUIP"), (ev) =>
					{
						PopBasic.Alert(string.Empty, CAText.Get("IS_ACTING_AGENT"));
					}, 100, 40);
					if(cb != null)
						cb.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
				}
				else if(ag_check != null && ag_check.isTransport) {
					CAButton cb = CreateButton("UICommon/Button/btn_small_red_124x41", CAText.Get("RELEASE_EQUIP"), (ev) =>
					{
						PopBasic.Alert(string.Empty, CAText.Get("IS_TRANSPORT_AGENT"));
					}, 100, 40);
					if (cb != null)
						cb.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
				}
				else {
					CreateButton("UICommon/Button/btn_small_red_124x41", CAText.Get("RELEASE_EQUIP"), (ev) =>
					{
						if(uo_eq != null) {
							CAPlay.net.Req_Agent_EquipUnset(uo.AgentId, uo.AgentSlotNo);
						}
						else {
							CAUIUtil.GladiaUnsetPrepare(uo.Name, uo.AgentId, uo.AgentSlotNo);
						}
					}, 100, 40);
				}
			}
		}

		/// <summary>
		/// Adds one line per stat in the dictionary's order. Stat types not listed in the switch
		/// are left out.
		/// </summary>
		static string GetDescEqStats(Dic<CAEquipStat.EquipStatType, int> stats) {
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<CAEquipStat.EquipStatType, int> kv in stats) {
				CAEquipStat.EquipStatType t = kv.Key;
				int v = kv.Value;
				switch (t) {
				case CAEquipStat.EquipStatType.def: AddString(sb, CAText.Get("EQStat.def") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.def_attr_6_dark: AddString(sb, CAText.Get("EQStat.def_attr_dark") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.def_attr_5_divine: AddString(sb, CAText.Get("EQStat.def_attr_divine") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.def_attr_2_fire: AddString(sb, CAText.Get("EQStat.def_attr_fire") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.def_attr_3_ice: AddString(sb, CAText.Get("EQStat.def_attr_ice") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.def_attr_4_lightning: AddString(sb, CAText.Get("EQStat.def_attr_lightning") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.def_attr_1_slash: AddString(sb, CAText.Get("EQStat.def_attr_slash") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.def_attr_0_strike: AddString(sb, CAText.Get("EQStat.def_attr_strike") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.dps: AddString(sb, CAText.Get("EQStat.dps") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.hp: AddString(sb, CAText.Get("EQStat.hp") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.move_speed: AddString(sb, CAText.Get("EQStat.move_speed") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.pulse: AddString(sb, CAText.Get("EQStat.pulse") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.tech: AddString(sb, CAText.Get("EQStat.tech") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.tough_regist: AddString(sb, CAText.Get("EQStat.tough_regist") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.tough_stiff: AddString(sb, CAText.Get("EQStat.tough_stiff") + GetEQStatString(v)); break;
				case CAEquipStat.EquipStatType.weight: AddString(sb, CAText.Get("EQStat.weight") + GetEQStatString(v)); break;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// The fixed-option header appears only when there is fixed MP, any fixed stat or a second
		/// description. Regular equip rows then add a random-option header with NumRandom, followed
		/// by each stat's possible range.
		/// </summary>
		public void SetConfigEquip(CACFG_Item_Equipable cfg) {
			if (cfg == null) return;

			_config = cfg;

			SetThumb(_config.ImgPathThumb);
			SetTier(cfg.Tier);
			SetName(_config.Name, CALabel.GetRarityColor(cfg.Rare));
			string s_desc_2 = cfg.GetDesc2Parsed("55FF55");
			Dic<CAEquipStat.EquipStatType, int> stats_fix = null;
			if (cfg.stat_fix != null) stats_fix = cfg.stat_fix.GetStats();
			if (cfg.FixMP > 0 || (stats_fix != null && stats_fix.Count > 0) || !string.IsNullOrEmpty(s_desc_2)) {
				AddDesc("- " + CAText.Get("ITEM_EQUIP_FIXED_OPTION"));
			}
			if (cfg.FixMP > 0) {
				AddDesc(CAText.Get("EQStat.MP") + " : " + GetEQStatString(cfg.FixMP));
			}
			if (stats_fix != null) AddDesc(GetDescEqStats(stats_fix));
			if(!string.IsNullOrEmpty(s_desc_2)) AddDesc(s_desc_2);

			if (cfg is CACFG_Item_Equip) {
				CACFG_Item_Equip cf = (CACFG_Item_Equip)cfg;

				Dic<CAEquipStat.EquipStatType, GRangeInt> stat_ranges = cf.GetStatRanges();
				if (stat_ranges != null && stat_ranges.Count > 0) {
					AddDesc("- " + CAText.Get("ITEM_EQUIP_NUM_RANDOM_OPTION", cf.NumRandom));

					foreach (KeyValuePair<CAEquipStat.EquipStatType, GRangeInt> kv in stat_ranges) {
						CAEquipStat.EquipStatType t = kv.Key;
						GRangeInt r = kv.Value;
						switch (t) {
						case CAEquipStat.EquipStatType.def: AddDesc(CAText.Get("EQStat.def") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.def_attr_6_dark: AddDesc(CAText.Get("EQStat.def_attr_dark") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.def_attr_5_divine: AddDesc(CAText.Get("EQStat.def_attr_divine") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.def_attr_2_fire: AddDesc(CAText.Get("EQStat.def_attr_fire") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.def_attr_3_ice: AddDesc(CAText.Get("EQStat.def_attr_ice") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.def_attr_4_lightning: AddDesc(CAText.Get("EQStat.def_attr_lightning") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.def_attr_1_slash: AddDesc(CAText.Get("EQStat.def_attr_slash") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.def_attr_0_strike: AddDesc(CAText.Get("EQStat.def_attr_strike") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.dps: AddDesc(CAText.Get("EQStat.dps") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.hp: AddDesc(CAText.Get("EQStat.hp") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.move_speed: AddDesc(CAText.Get("EQStat.move_speed") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.pulse: AddDesc(CAText.Get("EQStat.pulse") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.tech: AddDesc(CAText.Get("EQStat.tech") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.tough_regist: AddDesc(CAText.Get("EQStat.tough_regist") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.tough_stiff: AddDesc(CAText.Get("EQStat.tough_stiff") + GetEQStatStringRange(r.min, r.max)); break;
						case CAEquipStat.EquipStatType.weight: AddDesc(CAText.Get("EQStat.weight") + GetEQStatStringRange(r.min, r.max)); break;
						}
					}
				}
			}

			tx_unique.SetActive(cfg is CACFG_Item_Equip ? ((CACFG_Item_Equip)cfg).IsUnique: false);
			AddDescNoEmpty(GetDescConfigEquip(cfg, true));
		}

		/// <summary>
		/// The builder starts empty, so the leading AddString(sb, string.Empty) calls add nothing
		/// at the start. The requirement header therefore opens the text, and AddDescNoEmpty places
		/// it on a new description line. Each requirement line is added only when its text is
		/// non-empty, and the level line only when LimitLv is above 0.
		/// </summary>
		static string GetDescConfigEquip(CACFG_Item_Equipable cfg, bool bWriteDesc) {
			if (cfg == null) return string.Empty;
			StringBuilder sb = new StringBuilder();
			CARequireForAgent rfa = cfg.require;
			if (rfa != null && !rfa.isEmpty) {
				AddString(sb, string.Empty);
				AddString(sb, CAText.Get("ITEM_EQUIP_REQUIRE"), "FF5555");

				string s = rfa.GetStringAttackType();
				if (!string.IsNullOrEmpty(s)) {
					AddString(sb, CAText.Get("ReqAgent.attack_type") + " : ");
					AddString(sb, s, "FFCC55", false);
				}

				s = rfa.GetStringRange();
				if (!string.IsNullOrEmpty(s)) {
					AddString(sb, CAText.Get("ReqAgent.range") + " : ");
					AddString(sb, s, "FFCC55", false);
				}

				s = rfa.GetStringGender();
				if (!string.IsNullOrEmpty(s)) {
					AddString(sb, CAText.Get("ReqAgent.gender") + " : ");
					AddString(sb, s, "FFCC55", false);
				}

				s = rfa.GetStringTribe();
				if (!string.IsNullOrEmpty(s)) {
					AddString(sb, CAText.Get("ReqAgent.tribe_tid") + " : ");
					AddString(sb, s, "FFCC55", false);
				}

				s = rfa.GetStringGroupTid();
				if (!string.IsNullOrEmpty(s)) {
					AddString(sb, CAText.Get("ReqAgent.group_tid") + " : ");
					AddString(sb, s, "FFCC55", false);
				}

				s = rfa.GetStringTid();
				if (!string.IsNullOrEmpty(s)) {
					AddString(sb, CAText.Get("ReqAgent.tid") + " : ");
					AddString(sb, s, "FFCC55", false);
				}

				if (rfa.LimitLv > 0) {
					AddString(sb, string.Format("{0} : {1}", CAText.Get("ReqAgent.LimitLv"), rfa.LimitLv));
				}
			}

			if (bWriteDesc && !string.IsNullOrEmpty(cfg.Desc)) {
				AddString(sb, string.Empty);
				AddString(sb, cfg.Desc);
			}

			return sb.ToString();
		}
		#endregion
	}
}
