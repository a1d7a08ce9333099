/*
 * Slides a UI window on and off screen and links windows into a mother/sub chain. A window moves
 * on X when it is LEFT or RIGHT and on Y when it is CENTER, between an appear and a disappear
 * coordinate, using GMotion over _move_frame frames. StartAppear and StartDisappear snap the start
 * coordinate and pass the call down to the sub window when asked. Setting window_sub also points
 * the sub back at this window, so the chain can be walked down (LastSubWindow, OnBackbutton) and
 * unlinked from below (StartDispose). StartDispose cascades down the chain, then either disposes
 * at once or starts a final exit motion.
 */
using UnityEngine;

using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using UI = Zenbenia.Unity.GNGUI;

using CA;
using CA.App;

namespace CA.UI
{
	public abstract class CAUIWindow : GMonoBehaviour, IHaveSubWindow
	{
		//------------------------------------------------------------------
		// DEFINE
		//

		public enum VIEW_POSITION
		{
			LEFT = 0,
			CENTER,
			RIGHT,
		}


		public const string EVENT_PREPARE_SUB_WINDOW = "OnPrepareSubWindow";
		public const string EVENT_REMOVE_SUB_WINDOW = "OnRemoveSubWindow";

		public const string EVENT_START_DISPOSE = "OnStartDispose";


		
		//------------------------------------------------------------------
		// STATIC
		//

		// view_position의 다음 포지션
		public static VIEW_POSITION GetNextViewPosition(VIEW_POSITION pos)
		{
			// LEFT and RIGHT swap and CENTER stays CENTER. Any value outside the three cases also
			// falls through to CENTER.
			switch(pos) {
			case VIEW_POSITION.LEFT:
				return VIEW_POSITION.RIGHT;

			case VIEW_POSITION.RIGHT:
				return VIEW_POSITION.LEFT;

			case VIEW_POSITION.CENTER:
				return VIEW_POSITION.CENTER;
			}

			return VIEW_POSITION.CENTER;
		}


		//------------------------------------------------------------------
  		// Member Variable
  		//

		protected CAUIWindow _window_mother;
		/// <summary>
		/// Next window down the chain. Assign it through window_sub so the sub gets its
		/// _window_mother link; RemoveSubWindow and Dispose clear it directly.
		/// </summary>
		private CAUIWindow   _window_sub;


		/// <summary>
		/// Set to true by StartAppear and to false by StartDisappear and StartDispose.
		/// </summary>
		private bool _isAppear = false;


		//------------------------------------------------------------------
		// Interface
		//

		public virtual VIEW_POSITION window_view_position
		{
			get { return _window_view_position; }
			set { this._window_view_position = value; }
		}
		// 화면 등장 시 위치
		protected VIEW_POSITION _window_view_position = VIEW_POSITION.RIGHT;

   		public CAUIWindow window_mother { get { return _window_mother; } }
   		public CAUIWindow window_sub {
			get {
				return _window_sub;
			}
			set {
				_window_sub = value;
				// Assigning null only drops this side of the link; the previous sub keeps its
				// _window_mother.
				if (_window_sub != null)
				{
					// window_sub의 mother 지정
					_window_sub._window_mother = this;
				}
			}
		}

		//------------------------------------------------------------------
		// Default Move Position
		// 

		protected const float POS_L_APPEAR_DEFAULT    = -256f; 
		protected const float POS_L_DISAPPEAR_DEFAULT = -1024f;
		// 화면에서 왼쪽 첫 자리 (LEFT)
		protected float _pos_left_appear = -256f; // UI 바의 시작점
	    /// <summary>
	    /// These field defaults differ from the DEFAULT constants (±768 against ±1024).
	    /// SetAppearPos replaces them with constant-based values.
	    /// </summary>
	    protected float _pos_left_disappear = -768f; // 화면 밖 왼쪽

		protected const float POS_R_APPEAR_DEFAULT    = 256f;
		protected const float POS_R_DISAPPEAR_DEFAULT = 1024f;
		// 화면에서 오른쪽 첫 자리 (RIGHT)
	    protected float _pos_right_appear = 256f; // UI 바의 시작점
	    protected float _pos_right_disappear = 768f; // 로비 프리팹 끝점

		protected const float POS_T_APPEAR_DEFAULT    = -768f;
		protected const float POS_T_DISAPPEAR_DEFAULT = 1024f;
		// 화면에서 위쪽 첫 자리 (CENTER)
	    protected float _pos_top_appear = -768f; 
	    protected float _pos_top_disappear = 768f; 



	    /// <summary>
	    /// Frame count passed to every GMotion here, with _move_easing passed alongside each
	    /// target.
	    /// </summary>
	    protected int _move_frame = 8;
	    protected float _move_easing = 0.5f;

	    /// <summary>
	    /// Moves left and right positions outward by the same amount i. For example, i = 64 gives
	    /// right 320/1088 and left -320/-1088. The top positions are untouched.
	    /// </summary>
	    protected void SetAppearPos(int i) { 
	    	this._pos_right_appear = POS_R_APPEAR_DEFAULT + i; 
	    	this._pos_right_disappear = POS_R_DISAPPEAR_DEFAULT + i; 
	    	this._pos_left_appear = POS_L_APPEAR_DEFAULT - i; 
	    	this._pos_left_disappear = POS_L_DISAPPEAR_DEFAULT - i;       
	    }

		public bool isAppear { get { return _isAppear; } }
		public virtual void StartAppear(bool bWithSub = true)
		{
			_isAppear = true;
			// The sub starts first, so the whole chain animates together.
			if (bWithSub
				&& _window_sub != null)
			{
				_window_sub.StartAppear(true);
			}

			// The start position is snapped before the motion, so the window slides in from
			// off-screen. CENTER moves on Y from _pos_top_appear (-768) to 0.
			switch (this.window_view_position)
			{
			case VIEW_POSITION.LEFT:
				this.SetX(_pos_left_disappear);

				GMotion.New(this, _move_frame, false)
				.SetMotionX(_pos_left_appear, _move_easing);
				break;

			case VIEW_POSITION.RIGHT:
				this.SetX(_pos_right_disappear);

				GMotion.New(this, _move_frame, false)
				.SetMotionX(_pos_right_appear, _move_easing);
				break;

			case VIEW_POSITION.CENTER:
				this.SetY(_pos_top_appear);

				GMotion.New(this, _move_frame, false)
				.SetMotionY(0, _move_easing);
				break;
			}
		}

		/// <summary>
		/// When true, StartDispose calls Dispose immediately and skips the exit motion.
		/// </summary>
		[HideInInspector]
		public bool isDisposeAtOnce = false;
		public virtual void StartDisappear(bool bWithSub = true)
		{
			_isAppear = false;
			if (bWithSub
				&& _window_sub != null)
			{
				_window_sub.StartDisappear(true);
			}

			// Reverse of StartAppear: snaps to the resting place, then slides to the disappear
			// coordinate. CENTER goes from y 0 to _pos_top_disappear (768).
			switch (this.window_view_position)
			{
			case VIEW_POSITION.LEFT:
				this.SetX(_pos_left_appear);

				GMotion.New(this, _move_frame, false)
				.SetMotionX(_pos_left_disappear, _move_easing);
				break;

			case VIEW_POSITION.RIGHT:
				this.SetX(_pos_right_appear);

				GMotion.New(this, _move_frame, false)
				.SetMotionX(_pos_right_disappear, _move_easing);
				break;

			case VIEW_POSITION.CENTER:
				this.SetY(0);

				GMotion.New(this, _move_frame, false)
				.SetMotionY(_pos_top_disappear, _move_easing);
				break;
			}
		} 

		public VIEW_POSITION GetNextViewPosition()
		{
			return GetNextViewPosition(window_view_position);
		}

		public bool hasSubWindow { get { return _window_sub != null; } }

		/// <summary>
		/// Follows sub links down to the deepest window and returns this when there is no sub. The
		/// counter allows at most 99 steps, so a chain that loops back still returns.
		/// </summary>
		public CAUIWindow LastSubWindow
		{
			get {

				int i = 0;
				var win = this;
				while (++i < 100)
				{
					if (!win.hasSubWindow) break;

					win = win.window_sub;
				}

				return win;
			}
		}

		/// <summary>
		/// Starts disposal of the sub with this window's eventManager and returns the detached sub,
		/// or null if there was none.
		/// </summary>
		public CAUIWindow RemoveSubWindow()
		{
			CAUIWindow result = null;
			if (_window_sub != null)
			{
				result = _window_sub;

				_window_sub.StartDispose(eventManager);				
			}
			_window_sub = null;

			return result;			
		}

		/// <summary>
		/// Disposes the whole sub chain depth-first, passing this window's eventManager rather than
		/// evtm, and clears both links before the base dispose.
		/// </summary>
		public override void Dispose(EventManager evtm = null)
		{		
			if (_window_sub != null)
			{
				_window_sub.Dispose(eventManager);
			}
			_window_sub = null;
			_window_mother = null;			

			base.Dispose(evtm);
		}

		/// <summary>
		/// Order: mark hidden, fire EVENT_START_DISPOSE, cascade to the sub, detach from the
		/// mother, drop the listeners on evtm, then dispose now or animate out.
		/// </summary>
		public virtual void StartDispose(EventManager evtm) 
		{
			_isAppear = false;
			dispatchEvent(EVENT_START_DISPOSE);

			if (_window_sub != null) 
			{
				_window_sub.StartDispose(eventManager);				
			}

			// Unlinks only if the mother still points here, so a mother that has already moved on
			// to another sub keeps it.
			if (window_mother != null
				&& window_mother.window_sub == this)
			{
				_window_mother.window_sub = null;
			}
			
			if (evtm != null)
			{				
				evtm.RemoveEventListener(this);
			}


			if (isDisposeAtOnce)
			{
				Dispose();
			}
			else
			{
				// Unlike StartDisappear, no start position is snapped, so the exit begins from
				// wherever the window currently is.
				var motion = GMotion.New(this, _move_frame, true);

				switch (window_view_position)
				{
				case VIEW_POSITION.LEFT:
					motion.SetMotionX(_pos_left_disappear, _move_easing);
					break;


				case VIEW_POSITION.RIGHT:
					motion.SetMotionX(_pos_right_disappear, _move_easing);
					break;


				case VIEW_POSITION.CENTER:
					motion.SetMotionY(_pos_top_disappear, _move_easing);
					break;
				}
			} 
		}

		// OnBackButton : back 버튼 눌렀을때
		public virtual CAUIWindow OnBackbutton()
		{
			CAUIWindow r = window_sub != null ? window_sub.OnBackbutton() : null;
			if (r != null) return r;

			StartDispose(window_mother != null ? window_mother.eventManager : null);
			return this;
		}
	}
}
