/*
 * Keeps a sign attached to its linked haven building: after the base update each frame, it moves
 * to the building's world position and then lifts itself in local space by the building config's
 * UIPointY.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using CA.UI;

namespace CA.Sim
{
	public class CASign : CAHavenDisplayUI
{
		protected CAHavenBuild _haven_build;
		
		public void SetLinkedBuild(CAHavenBuild bd) {
			_haven_build = bd;
		}
		
		public override void Update ()
		{
			base.Update ();
			
			if (_haven_build != null && _haven_build.build != null) {
				transform.position = _haven_build.transform.position;
				
				Vector2 v = (Vector2)transform.localPosition;
				v.y += _haven_build.build.config.UIPointY;
				
				transform.localPosition = v;
			}
		}
	}
}
