/*
 * Short-lived click effect: the prefab is loaded once and cached in _org, and each instance counts
 * its own frames and then disposes itself.
 */
using UnityEngine;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity;

namespace CA.UI{
	public class CAButtonFX : GMonoBehaviour {
		public const string PREFAB = "UICommon/Common/CAButtonFX";
		private static Object _org = null;
		private int _count;
		public CAButtonFX()
		{
		}
		public static CAButtonFX New(Transform parent_transform, string name_of_object = null)
		{
			if(_org == null) _org = Resources.Load(PREFAB);
			return _org != null ?  Instantiate<CAButtonFX>((GameObject)_org, parent_transform) : null;
		}
		public override void Update ()
		{
			base.Update ();
			_count++;
			// Disposes on the 21st Update after creation.
			if(_count >= 20+1) Dispose();
		}
	}
}
