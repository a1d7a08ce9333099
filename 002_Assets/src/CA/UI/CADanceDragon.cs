/*
 * Shows a two-sprite dragon animation driven by a frame count from outside: Awake freezes both
 * sprite animations, and SetFrame either picks their shared frame or, past FRAME_STOP, swaps them
 * for a static stop object.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Unity.NGUI;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity.UI;
using Zenbenia.Util;
using CA.App;
using CA.App.UI;

namespace CA.UI
{
	public class CADanceDragon : Zenbenia.Unity.GMonoBehaviour
	{
		public const string PREFAB = "UICommon/Downloading/CADanceDragon";
		
		public const int FRAME_STOP = 120;
		public const int FRAME_MAX = 180;
		
		public GameObject go_dragon_stop;
		public GUISpriteAnimation sp_dragon_r;
		public GUISpriteAnimation sp_dragon_y;
		
		public override void Awake()
		{
			sp_dragon_r.Pause();
			sp_dragon_y.Pause();
		}
		
		public void SetFrame( int iFrame )
		{
			if (iFrame <= FRAME_STOP)
			{
				GUnity.ActiveOff( go_dragon_stop );
				GUnity.ActiveOn( sp_dragon_r );
				GUnity.ActiveOn( sp_dragon_y );
				
				// Cycles through indices 1 to 7, one step about every 8.57 frames: frame 30 gives
				// (int)3.5 = 3, so index 4; frame 60 wraps back to index 1.
				int iFrameWithDragon = ((int)(iFrame / 8.571428f) % 7) + 1;
				
				sp_dragon_r.SetFrameIndex( iFrameWithDragon );
				sp_dragon_y.SetFrameIndex( iFrameWithDragon );
			}
			else
			{
				GUnity.ActiveOn( go_dragon_stop );
				GUnity.ActiveOff( sp_dragon_r ); GUnity.ActiveOff( sp_dragon_y );
			}
		}
	}
}
