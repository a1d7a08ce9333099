/*
 * Button that turns '#'-prefixed text keys into CAText strings before showing them. On click it
 * spawns a click effect and plays a sound, then runs the base click handling.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;

namespace CA.UI{
	public class CAButton : GSimpleButton {
		public bool isDisplayShockWave;
		public bool isDisplayFX = true;
		public bool isPlaySound = true;

		public CAButton(){}
		public static CAButton New(string button_prefab, Transform tf_mother)
		{
			return LoadResource<CAButton>(button_prefab, tf_mother);
		}
		public override void SetButtonText (string s)
		{
			// Every '#' is stripped, so '#TEXT_NEXT' looks up 'TEXT_NEXT'. Found text goes back
			// through the virtual SetButtonText; a missing key passes the '#' string on unchanged.
			if(s != null && s.StartsWith("#")){
				var idt = s.Replace("#", string.Empty);
				if(CAText.Has(idt)) {
					s = CAText.Get(idt);
					SetButtonText(s);
					return;
				}
			}
			base.SetButtonText (s);
		}
		public override void OnButtonClick ()
		{
			if(transform.root != null) {
				if(isDisplayFX) {
					var fx = CAButtonFX.New(CAPlay.trans, null);
					if(fx != null) {
						if(GUnity.isTouchUp) fx.PositionInScreen = GUnity.firstTouch;
						else fx.transform.position = transform.position;
						fx.transform.localScale = new Vector3(2,2,1);
						NGUITools.AdjustDepth(fx.gameObject, 10000);
					}
				}
				if (isPlaySound) {
					CAPlay.snd.SFXPlay("Snd/button_normal.mp3",0.5f);
				}
			}
			base.OnButtonClick ();
		}
	}
}
