/*
 * Runs a loading overlay whose percentage label and gauge ease toward a target set through SetPer.
 * Only the latest scene made by New is kept as instance, and an earlier one is hidden at once.
 * Update raises EVENT_READY_TO_NEXT once the start animation stops, and finishes a deferred Hide
 * once the display reaches 100.
 */
using System;
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Unity.NGUI;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity.UI;
using Zenbenia.Util;
using CA.App;
using CA.App.UI;
using CA.Graphic;

namespace CA.UI
{
	public class LoadingScene : Zenbenia.Unity.GMonoBehaviour, IDisplayPercent
	{
		public const string EVENT_READY_TO_NEXT = "OnReadyToNext";
		
		
		public const string PREFAB = "UICommon/Loading/LoadingScene";
		public const int DEPTH_DEFAULT = 10000000;

		public UnityEngine.Animation animate_start;
		public TweenPosition tween;
		public UILabel lb_count;
		public UILabel lb_tip;
		public UISprite sp_gauge;
		
		private float W_GAUGE = 846f;

		private LoadingScene(){}

		public static LoadingScene New(Transform parent_transform, string name_of_object = null)
		{
			LoadingScene ls = LoadResource<LoadingScene>( PREFAB, parent_transform, name_of_object );
			if (null != ls)
			{
				if (__instance != null)
					__instance.Hide(true);
				__instance = ls;
			}
			
			return ls;
		}
		
		//-------- instance.
		private static LoadingScene __instance = null;
		public static LoadingScene instance
		{
			get{ return __instance; }
		}
		
		//---------- bool -------------------------
		
		
		private bool _has_complete_start_animate = false;
		
		private int _per = 0;
		
		private int _per_display = 0;
		
		
		//============= Params for instance ======================
		
		
		private int per_display
		{
			get { return _per_display; }
			set
			{
				_per_display = value;
				
				// When the displayed value reaches 100 the count label is set to an empty string.
				GNGUI.SetText( lb_count, _per_display >= 100 ? string.Empty : GString.AddString( _per_display.ToString(), "0", 2, true ) );
				
				if (sp_gauge != null)
				{
					// Gauge width is 846 scaled by the percentage and capped at full width: 50
					// gives 423, 120 gives 846.
					sp_gauge.width = System.Math.Min( (int)W_GAUGE, (int)( W_GAUGE * ( ( (float)_per_display ) / 100.0f ) ) );
				}
			}
		}
		
		
		
		//==================== End of Params ==============
		
		
		public override void Awake ()
		{
			per_display = 0;
			
			GNGUI.SetText( lb_tip, CACFG_Grp_Tip.GetTip() );
		}
		
		
		public override void Update ()
		{
			base.Update ();
			
			if (!_has_complete_start_animate && !animate_start.isPlaying)
			{
				_has_complete_start_animate = true;
				dispatchEvent( EVENT_READY_TO_NEXT );
			}

			if (per_display < _per)
			{
				// The display climbs at most 2 per update, so 0 to 100 takes 50 updates; it never
				// moves down if the target falls.
				per_display = System.Math.Min( per_display + 2, _per );
			}

            if (_is_ready_to_hide &&
				!_is_start_to_hide &&
				per_display >= 100)
			{
				// The flag is set before Hide so this branch runs only once.
				_is_start_to_hide = true;
				Hide( true );
			}
		}
		
		public int GetPer()
		{
			return _per;
		}
		public void SetPer(int iPer)
		{
			_per = iPer;
		}

		bool _is_ready_to_hide = false;
		bool _is_start_to_hide = false;
		public void Hide(bool b_hide_immediately)
		{
			// Hide(false) while the display is below 100 only sets the target to 100 and arms the
			// flag Update checks; the real hide plays the tween and schedules Dispose with a delay
			// of 24, skipped if already disposed.
			if ( b_hide_immediately || per_display >= 100)
			{
				if (false == isDisposed)
				{
					if (tween != null) tween.PlayForward();
					GDelayFunction.New( this, 24, delegate(){ Dispose(); } );
				}
			}
			else
			{
				_is_ready_to_hide = true;
				SetPer( 100 );
			}
		}
	}
}
