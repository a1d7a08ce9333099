/*
 * Work sign made through New, which returns null for a null building and otherwise instantiates
 * the prefab under the given parent and attaches a work displayer for the building. Dispose
 * releases that displayer before the base teardown, and the scale factor is 0.7.
 */
using UnityEngine;
using Zenbenia.Unity;
using CA.UI;
using CA.Sim;

namespace CA.Sim{
	public class CASignWork : CASign
	{
		public const string PREFAB = "Scenes/Sim/HavenDisplay/CASignWork";
		
		private CAWorkDisplayer _dp_work;
		
		public static CASignWork New(CAUO_Building bd, Transform parent) {
			if (bd == null) return null;
			
			CASignWork slt = GMonoBehaviour.New<CASignWork>(PREFAB, parent);
			slt.Init(bd);
			
			return slt;
		}
		
		public override void Dispose (EventManager evtm = null)
		{
			if (_dp_work != null) _dp_work.Dispose();
			_dp_work = null;
			
			base.Dispose(evtm);
		}
		
		public override void Awake ()
		{
			base.Awake ();
			_base_size = 0.7f;
		}
		
		private void Init(CAUO_Building bd) {
			_dp_work = CAWorkDisplayer.New(bd, transform);
		}
	}
}
