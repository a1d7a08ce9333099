/*
 * Shows pooled toast messages under CAPlay.trans that slide up, stack and fade. New reuses a
 * pooled toast or loads the prefab, then puts it at the front of a shared on-screen list capped at
 * six, pooling the oldest extras. Each toast counts down its frames in Update, the newest also
 * pushes older ones upward, and at zero a toast returns itself to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Unity.NGUI;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity.UI;
using CA.App;
using CA.App.UI;

namespace CA.UI
{
	public class CAToast : Zenbenia.Unity.GMonoBehaviour
	{
		public const string PREFAB = "UICommon/Popup/CAToast";
		
		private int frame = 180;
		public UILabel label;
		
		private const float TARGET_PLACE_Y = -180f;
		private const float TERM_IN_TOAST = 45f;
		private const float MAX_TOAST_IN_SCREEN = 6f;
		
		private static GPoolBehaviour<CAToast> __pool = new GPoolBehaviour<CAToast>();
		public static void ClearPool() { __pool.ClearPool(); }
		
		private static List<CAToast> __toasts_in_screen;
		
		
		public static CAToast New( string text, int iShowFrame = 240 )
		{
			CAToast toast = null;
			if (__pool.has)
			{
				toast = __pool.Get();
				GUnity.AddChildTo( toast, CAPlay.trans, true );
				
				// A reused toast is raised to the next free depth under CAPlay.trans so it draws
				// above existing siblings.
				int newDepth = NGUITools.CalculateNextDepth( CAPlay.trans.gameObject );
				NGUITools.AdjustDepth( toast.gameObject, newDepth );
			}
			else
			{
				toast = LoadResource<CAToast>( PREFAB, CAPlay.trans, null );
			}
			
			toast.Init( text, iShowFrame );
			
			if (__toasts_in_screen == null) __toasts_in_screen = new List<CAToast>();
			__toasts_in_screen.Insert(0, toast);
			// The newest toast sits at index 0, so trimming from the end drops the oldest; at most
			// six stay listed.
			while( __toasts_in_screen.Count > MAX_TOAST_IN_SCREEN )
			{
				CAToast toast_remove = __toasts_in_screen[ __toasts_in_screen.Count - 1 ];
				__toasts_in_screen.Remove( toast_remove );
				toast_remove.DisposeAndInsertToPool();
			}
			
			return toast;
		}
		
		private void Init( string s, int iShowFrame )
		{
			GNGUI.SetText( label, s );
			
			alpha = 1.0f;
			SetY( -288 );
			
			GMotion.New( this, 8, false ).
				SetMotionY( TARGET_PLACE_Y, 0.5f );
			
			frame = iShowFrame;
		}
		
		public override void Update ()
		{
			base.Update ();
			
			frame --;
			
			if (__toasts_in_screen != null &&
				__toasts_in_screen.IndexOf(this) == 0)
			{
				for (int i = 0; i < __toasts_in_screen.Count; i ++)
				{
					if (i == 0) continue;
					CAToast toast = __toasts_in_screen[i];
					if (toast == null) continue;
					
					// Older toast i is pulled to 45 units per slot above the newest, moving i*2
					// per update: with the newest at -180, toast 2 targets -90 and climbs 4 per
					// update.
					float target_y = this.y + i * TERM_IN_TOAST;
					if ( toast.y < target_y )
					{
						toast.SetY( System.Math.Min( toast.y + i * 2, target_y ) );
					}
				}
			}
			
			// Over the last ten frames alpha drops by 0.1 per update down to 0 while the toast
			// drifts up 2 units each update.
			if (frame < 10)
			{
				alpha = frame / 10.0f;
				GUnity.SetY( this, this.y + 2 );
			}
			
			if (frame == 0 && this != null && this.gameObject != null)
			{
				DisposeAndInsertToPool();
			}
		}
		
		public void DisposeAndInsertToPool()
		{
			__toasts_in_screen.Remove( this );
			__pool.Add( this );
		}
	}
}
