/*
 * Builds a generic popup by stacking labels and other content downward from the origin while
 * tracking their bounding rectangle, then lays buttons in a row beneath, centres everything and
 * sizes the background around it. The usual order is New, SetAsBasic through CreatePopCommon,
 * AddButton calls, then FinalizePop; Alert and Confirm run this sequence and register the popup
 * for the back button. Button handlers dispatch OK, Yes, No or a button's id and, when
 * isAutoDispose is set, dispose the popup afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Unity.NGUI;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity.UI;
using CA.App;
using CA.App.Game;
using CA.App.UI;
using CA.Graphic;

namespace CA.UI
{
	public class PopBasic :  Zenbenia.Unity.GMonoBehaviour, IBackButton
	{
		public const string EVENT_BUTTON_CLICK = "OnButtonClick"; // param : button_id
		
		public const string EVENT_OK = "OnOK";
		public const string EVENT_YES = "OnYes";
		public const string EVENT_NO = "OnNo";
		
		
		public const string PREFAB = "UICommon/Popup/PopBasic";
		public const string PREFAB_SCREEN_BLOCKER = "UICommon/Common/screen_blocker";
		public const string PREFAB_POP_BG_TITLEBAR_NO = "UICommon/Background/bg_popup1";
		public const string PREFAB_POP_BG_TITLEBAR_YES = "UICommon/Background/bg_popup2";
		
		
		/// <summary>
		/// Bounding box of placed content in local coordinates with y up: yMax is the top and yMin
		/// the bottom where the next text goes. It starts as a zero rect at the origin and grows as
		/// content is added.
		/// </summary>
		private Rect _rect_contents = new Rect();
		
		public bool background_resize_at_finalize = true;
		
		private UITexture _background;
		
		/// <summary>
		/// Last depth handed out to a label; CreateText pre-increments it, so the first label gets
		/// 6.
		/// </summary>
		private int _depth_last = 5;
		
		public int term_buttons_from_contents = 10;
		public int term_buttons_x = 5;
		
		private int _background_margin;
		public int background_margin_top;
		public int background_margin_left;
		public int background_margin_bottom;
		public int background_margin_right;
		
		public bool isAutoDispose = false;
		
		public string button_type_default = "UICommon/Button/btn_toggleactive_117x38";
		
		public EmptyFunction onBackButton = null;

        /// <summary>
        /// Every transform placed through AddContents, shifted together by MoveChildsToCenter.
        /// </summary>
        private List<Transform> _childs = new List<Transform>();
        /// <summary>
        /// Buttons wait here unpositioned until FinalizePop lays them out.
        /// </summary>
        private List<CAButton> _buttons = new List<CAButton>();

		public UITexture tx_chr_place { get; private set; }
		
		public static PopBasic New(Transform parent_transform, string name_of_object = null)
		{
			return LoadResource<PopBasic>( PREFAB, parent_transform, name_of_object );
		}
		
		public static PopBasic CreatePopCommon(string s_title, string s_text)
		{
			return CreatePopCommon( CAPlay.trans, s_title, s_text );
		}
		
		public static PopBasic CreatePopCommon(Transform parent_transform, string s_title, string s_text, int i_title_bar_size = 34)
		{
			PopBasic pop = New( parent_transform );
			pop.SetAsBasic( s_title, s_text, i_title_bar_size );
			
			return pop;
		}
		
		protected void SetAsBasic(string s_title, string s_text, int i_title_bar_size = 34)
		{
			if (s_title != null &&
				s_title.Length > 0)
			{
				UILabel label_title = CreateText( s_title, "UICommon/Label/text_normal", 22 );
				AddText( label_title );
				// Leaves room below the title: with the default bar size of 34 the bottom moves 43
				// further down; without a title it moves 34.
				contents_bottom -= (i_title_bar_size + 9);
				
				this.label_title = label_title;
			}
			else
			{
				contents_bottom -= i_title_bar_size;
			}
			
			if (s_text != null)
			{
				UILabel label = CreateText( s_text, "UICommon/Label/text_normal", 20 );
				label.spacingY = 12;
				AddText( label );
			}
			
			// The margins are set after SetBackgroundDefault because it writes all four sides from
			// its margin argument.
			SetBackgroundDefault( (s_title != null && s_title.Length > 0), 0 );
			
			term_buttons_from_contents = 18;
			background_margin_top = 4;
			background_margin_left = background_margin_right = 38;
			background_margin_bottom = 37;
		}
		
		public static PopBasic Alert(string s_title, string s_text, string button_text = null, Transform parent_transform = null)
		{
			if (button_text == null)
				button_text = CAText.Get("TEXT_CONFIRM");
			
			if (parent_transform == null)
				parent_transform = CAPlay.trans;
			
			PopBasic pop = CreatePopCommon( parent_transform, s_title, s_text );
			
			CAButton bt = pop.AddButton( "UICommon/Button/btn_mid_yellow_154x63", button_text );
			pop.eventManager.AddEventListener( bt, EVENT_CLICK, pop.OnClickButtonOK );
			
			pop.FinalizePop();
			pop.isAutoDispose = true;
			
			// The back button follows the OK path, dispatching EVENT_OK and then disposing because
			// isAutoDispose is set.
			pop.onBackButton = delegate() { pop.OnClickButtonOK( null ); };
			
			CAPlay.RegistIBackButton( pop );
			
			return pop;
		}
		
		public static PopBasic Confirm(string s_title, string s_text, string s_button_text_ok = null, string s_button_text_cancel = null, Transform parent_transform = null)
		{
			if (s_button_text_ok == null)
				s_button_text_ok = CAText.Get( "TEXT_YES" );
			if (s_button_text_cancel == null)
				s_button_text_cancel = CAText.Get( "TEXT_NO" );
			
			if (parent_transform == null)
				parent_transform = CAPlay.trans;
			
			PopBasic pop = CreatePopCommon( parent_transform, s_title, s_text );
			
			// Cancel is added first, so FinalizePop places it on the left and Yes on the right;
			// back acts as No.
			CAButton bt = pop.AddButton( "UICommon/Button/btn_mid_blue_151x63", s_button_text_cancel );
			pop.eventManager.AddEventListener( bt, EVENT_CLICK, pop.OnClickButtonNo );
			
			bt = pop.AddButton( "UICommon/Button/btn_mid_yellow_154x63", s_button_text_ok );
			pop.eventManager.AddEventListener( bt, EVENT_CLICK, pop.OnClickButtonYes );
			
			pop.FinalizePop();
			
			pop.isAutoDispose = true;

			pop.onBackButton = delegate() { pop.OnClickButtonNo( null ); };

			CAPlay.RegistIBackButton( pop );
			
			return pop;
		}
		
		public static UITexture CreateScreenBlocker(Transform parent)
		{
			UITexture tx = LoadResource<UITexture>( PREFAB_SCREEN_BLOCKER, parent, null );
			if (tx != null)
			{
				// Depth 0 keeps the blocker under a background that SetBackground has set to depth
				// 1.
				tx.depth = 0;
			}
			
			return tx;
		}
		
		public float contents_bottom
		{
			get { return _rect_contents.yMin; }
			// Unity's yMin setter moves the bottom edge and keeps yMax, so lowering it reserves
			// empty space below the current content.
			set { _rect_contents.yMin = value; }
		}
		
		public int depth_next
		{
			get { return _depth_last; }
		}
		
		public List<CAButton> buttons
		{
			get { return _buttons; }
		}
		
		public UITexture background
		{
			get{ return _background; }
		}
		
		public int background_margin
		{
			get{ return _background_margin; }
			set
			{
				background_margin_top =
					background_margin_left =  background_margin_bottom =
						background_margin_right = value;
			}
		}
		
		public UILabel label_title { get; private set; }
		
		public override void Dispose (EventManager evtm = null)
		{
			// Calls CAItemSlot.GatherToPool on this popup before base disposal, then clears the
			// back-button handler.
			CAItemSlot.GatherToPool( this );
			base.Dispose (evtm);
			
			this.onBackButton = null;
		}
		
		public override void OnDestroy ()
		{
			base.OnDestroy ();
			
			_rect_contents = new Rect();
			// AddButton, FinalizePop and MoveChildsToCenter check these lists for null.
			_childs = null;
			_buttons = null;
			_background = null;
		}
		
		public void OnBackButton()
		{
			if (onBackButton != null)
				onBackButton();
		}
		
		public void AddScreenBlocker()
		{
			CreateScreenBlocker( transform );
		}
		
		public UILabel CreateText( string s_text, string label_type = "UICommon/Label/text_normal", int font_size = 20 )
		{
			return CreateText( s_text, _rect_contents.yMin, label_type, font_size );
		}
		
		public UILabel CreateText( string s_text, float f_y, string label_type = "UICommon/Label/text_normal", int font_size = 20 )
		{
			UILabel label = CALabel.GetLabel( label_type, transform );
			if (label == null)
				return null;
			
			label.fontSize = font_size;
			label.alignment = NGUIText.Alignment.Center;
			
			GNGUI.SetText( label, s_text );
			
			// Each new label sits one depth above the previous one, so later text draws on top.
			label.depth = ++_depth_last;
			
			return label;
		}
		
		public void AddText(UILabel label)
		{
			AddText( label, _rect_contents.yMin );
		}
		
		public void AddText(UILabel label, float f_y)
		{
			Vector2 v2 = label.printedSize;
			// Putting the left edge at minus half the printed width centres the label on x = 0: a
			// 200-wide label starts at -100.
			AddContents( label.transform, v2.x / -2.0f, f_y, v2.x, v2.y, label.pivot );
		}
		
		/// <summary>
		/// Takes a box given by its top-left corner and size, turns that into the position matching
		/// the widget's pivot, resets scale, records the transform and grows the content rectangle;
		/// a null transform is ignored.
		/// </summary>
		public void AddContents(Transform tf_go, float f_x, float f_y, float f_w, float f_h, UIWidget.Pivot pv = UIWidget.Pivot.TopLeft)
		{
			if (tf_go == null)
				return;
			
			
			float f_x_final	= f_x;
			float f_y_final	= f_y;
			
			
			// Centre pivots add half the width and right pivots the full width; centre rows
			// subtract half the height and bottom pivots the full height. A 200x24 box at (-100,
			// -43) with a Center pivot lands at (0, -55).
			if (pv == UIWidget.Pivot.Left ||
				pv == UIWidget.Pivot.BottomLeft ||
				pv == UIWidget.Pivot.TopLeft)
			{
			}
			else if (pv == UIWidget.Pivot.Center ||
				pv == UIWidget.Pivot.Bottom ||
				pv == UIWidget.Pivot.Top)
			{
				f_x_final += f_w / 2.0f;
			}
			else if (pv == UIWidget.Pivot.Right ||
				pv == UIWidget.Pivot.BottomRight ||
				pv == UIWidget.Pivot.TopRight)
			{
				f_x_final += f_w;
			}
			
			if (pv == UIWidget.Pivot.Top ||
				pv == UIWidget.Pivot.TopLeft ||
				pv == UIWidget.Pivot.TopRight)
			{
			}
			else if (pv == UIWidget.Pivot.Center ||
				pv == UIWidget.Pivot.Left ||
				pv == UIWidget.Pivot.Right)
			{
				f_y_final -= f_h / 2.0f;
			}
			else if (pv == UIWidget.Pivot.Bottom ||
				pv == UIWidget.Pivot.BottomLeft ||
				pv == UIWidget.Pivot.BottomRight)
			{
				f_y_final -= f_h;
			}
			
			
			
			tf_go.localScale = new Vector3( 1, 1, 1 );
			tf_go.localPosition = new Vector3(f_x_final, f_y_final);
			_childs.Add( tf_go );
			
			OnChangeContents( f_x, f_y, f_w, f_h );
		}
		
		private void OnChangeContents(float f_x, float f_y, float f_w, float f_h)
		{
			// Only expands: the box spans x to x+w and y-h to y, so that same box pushes yMin to
			// at least -67.
			if (_rect_contents.xMin > f_x)
				_rect_contents.xMin = f_x;
			if (_rect_contents.xMax < f_x + f_w)
				_rect_contents.xMax = f_x + f_w;
			
			if (_rect_contents.yMin > f_y - f_h)
				_rect_contents.yMin = f_y - f_h;
			if (_rect_contents.yMax < f_y)
				_rect_contents.yMax = f_y;
		}
		
		public void SetBackgroundDefault(bool bWithTitleBar, int i_margin = 30)
		{
			string s = (bWithTitleBar == true) ? PREFAB_POP_BG_TITLEBAR_YES : PREFAB_POP_BG_TITLEBAR_NO;
			GameObject go = LoadResource( s, transform, null );
			
			// Only SetBackgroundDefault assigns tx_chr_place, so SetChrImage does nothing without
			// it.
			tx_chr_place = go.transform.Find( "tx_chr_place" ).
				GetComponent<UITexture>();
			
			UITexture bg = go.transform.Find("bg").GetComponent<UITexture>();
			SetBackground(bg, false);
			
			NGUITools.AdjustDepth( go, 1 );
			
			background_margin = i_margin;
		}
		
		public void SetBackground(UITexture sp, bool bChangeDepth = true)
		{
			_background = sp;
			if (_background != null && bChangeDepth)
				_background.depth = 1; 
		}
		
		public void ResizeBackground()
		{
			if (_background == null)
				return;
			
			// Background covers content plus margins: 300x150 content with the SetAsBasic margins
			// (38+38, 4+37) gives 376x191.
			SetBackgroundSize( (int)(_rect_contents.width + (background_margin_left + background_margin_right)),
			                  (int)(_rect_contents.height + (background_margin_top + background_margin_bottom)) );
		}
		
		public void SetBackgroundSize(int i_w, int i_h)
		{
			if (_background == null)
				return;
			
			_background.width = i_w;
			_background.height = i_h;
		}
		
		/// <summary>
		/// Shifts every child so the content width is centred on x = 0 and its top sits margin_top
		/// above half its height. Content from x -100 to 200 gives x_left -150 and x_cancel -50,
		/// moving all children 50 left.
		/// </summary>
		public void MoveChildsToCenter()
		{
			if (_childs == null)
				return;
			
			float x_left                 = _rect_contents.width / -2.0f;
			float x_cancel = x_left - _rect_contents.xMin;
			
			// 사각형 아래를 0으로. 윗쪽이 + 이다.
			float y_top = _rect_contents.height / 2.0f + background_margin_top;
			float y_cancel = y_top - _rect_contents.yMax;
			
			
			foreach(Transform tf in _childs)
			{
				tf.localPosition = new Vector3( tf.localPosition.x + x_cancel, tf.localPosition.y + y_cancel );
			}
			
			_rect_contents.xMin -= x_cancel;
			_rect_contents.xMax -= x_cancel;
			_rect_contents.yMin -= y_cancel;
			_rect_contents.yMax -= y_cancel;
		}
		
		public CAButton AddButton(string button_prefab, string text, string button_id = null)
		{
			CAButton bt = CAButton.New( button_prefab, transform );
			// Returns null without recording anything if the button could not be created.
			if (bt == null) return bt;
			
			bt.isDisplayShockWave = false;
			bt.SetButtonText( text );
			
			// Only recorded here; FinalizePop sets the position later.
			if (_buttons != null) _buttons.Add( bt );
			
			bt.button_id = button_id;
			
			return bt;
		}
		
		public CAButton AddButtonOK(string button_text = null)
		{
			if (String.IsNullOrEmpty( button_text ))
				button_text = CAText.Get( "TEXT_CONFIRM" );
			
			CAButton ret = AddButton( "UICommon/Button/btn_mid_yellow_154x63", button_text );
			eventManager.AddEventListener( ret, EVENT_CLICK, OnClickButtonOK );
			
			return ret;
		}
		
		public void OnClickButtonOK(GEvent evt)
		{
			// Listeners receive the event before an auto-dispose removes the popup.
			dispatchEvent( EVENT_OK );
			
			if (isAutoDispose)
				Dispose();
		}
		
		public void OnClickButtonYes(GEvent evt)
		{
			dispatchEvent( EVENT_YES );
			
			if (isAutoDispose)
				Dispose();
		}
		
		public void OnClickButtonNo(GEvent evt)
		{
			dispatchEvent( EVENT_NO );
			
			if (isAutoDispose)
				Dispose();
		}
		
		public void OnClickButtonDispatch(GEvent evt) // 버튼 하나
		{
			// Re-dispatches with the clicked button's button_id as the event type.
			GSimpleButton bt = evt.GetTarget<GSimpleButton>();
			if (bt != null)
				dispatchEvent( bt.button_id );
			
			if (isAutoDispose)
				Dispose();
		}
		
		private void OnClickButton(GEvent evt)
		{
			string button_id = evt.currentTarget is CAButton ? ((CAButton)evt.currentTarget).button_id : evt.type;
			dispatchEvent( new GEvent<string>( EVENT_BUTTON_CLICK, button_id ) );
		}
		
		
		public void FinalizePop(bool bAppearAni = true)
		{
			if (_buttons != null)
			{
				// Row width is every button width plus one gap between each pair: widths 151 and
				// 154 with a gap of 5 give 310, so fx starts at -155 and the second button at 1.
				int iSumButtonImgW = _buttons.Sum( delegate(CAButton bt) { return bt.button_img_width; } ) +
					(_buttons.Count > 1 ? (_buttons.Count - 1) * term_buttons_x : 0 );
				
				// The integer division happens before the float conversion, so an odd total such
				// as 309 gives -154.
				float fx = (iSumButtonImgW) / -2;
				// Buttons go term_buttons_from_contents below the current bottom, and AddContents
				// folds them into the rectangle before centring and background sizing.
				float fy = _rect_contents.yMin - term_buttons_from_contents;
				
				for (int i = 0; i < _buttons.Count; i ++)
				{
					CAButton bt = _buttons[i];
					AddContents( bt.transform, fx, fy, bt.button_img_width, bt.button_img_height, bt.button_pivot );
					fx += bt.button_img_width + term_buttons_x;
				}
			}
			
			MoveChildsToCenter();
			if (background_resize_at_finalize)
				ResizeBackground();
			
			if (bAppearAni)
			{
				// The popup starts at half scale and the motion grows it back to full.
				SetScales( 0.5f );
				GMotion m = GMotion.New( this, 5, false );
				m.SetMotionScales( 1.0f, 0.2f );
			}
			
			if (_buttons != null)
			{
				for( int i = 0 ; i < _buttons.Count ; i++ )
				{
					var b = _buttons[i];
					// After centring, any button below -256 in local y is clamped up to -256.
					if( b.y < -256.0f )
					{
						GUnity.SetY(b, -256.0f);
					}
				}
			}
			
			GNGUI.BringForward( this, true );
		}
		
		
		public PopBasic SetChrImageHOI()
		{
			SetChrImage( CAPlay.view_haven.HOI_ImgPath );
			
			return this;
		}
		
		public void SetChrImage(string s_path)
		{
			if (tx_chr_place == null || String.IsNullOrEmpty( s_path ))
				return;
			
			CAPlay.rsc.SetTextureFullPath( tx_chr_place, s_path, delegate(GLoaderTexture gtx) 
			{
				// The callback checks again that a texture arrived and that tx_chr_place still
				// exists before animating.
				if (!gtx.hasTexture || tx_chr_place == null)
					return;
				
				// Starts 15 below its rest position, so the motion to y 0 slides it up.
				GUnity.SetY( tx_chr_place, -15 );
				
				GMotion.New( tx_chr_place, 30, false ).
					SetMotionY( 0.0f, 0.75f, 1, 30 ).
					SetMotionAlpha( 1.0f, 0.0f, 1, 15 ).
					SetMotionColorRGB( 0.85f, 1f, 1.0f, 0.0f, 1, 1 ).
					SetMotionColorRGB( 1f, 1f, 1.0f, 0.0f, 16, 14 ).
					SetDelay( 5 );
			}, 0, 0, false );
		}
		
		
		public PopBasic SetTitleAlertAni()
		{
			// Without a title label this does nothing and still returns the popup for chaining.
			if (label_title == null) return this;
			
			GMotion.New( label_title, 120, false ).
				SetMotionColorRGB( 1f, 0.25f, 0.25f, 0.3f, 0, 30 ).
					SetMotionColorRGB( 1f, 1f, 1f, 0.3f, 60, 30 ).
						SetLoop( true );
			return this;
		}
	}
}
