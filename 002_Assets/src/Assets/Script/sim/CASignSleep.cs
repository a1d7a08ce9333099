/*
 * Sleep sign that uses 0.55 as its camera-relative scale factor. A click opens the linked
 * building's work selector at the sign's transform, but only when building data is present.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;

namespace CA.Sim
{
	public class CASignSleep : CASign
	{
		public const string PREFAB = "Scenes/Sim/HavenDisplay/CASignSleep";
		
		public override void Awake ()
		{
			base.Awake ();
			_base_size = 0.55f;
		}
		
		public override void OnButtonClick ()
		{
			base.OnButtonClick ();
			
			if(_haven_build==null || _haven_build.build == null) return;
			
			CA.CAUIUtil.DisplayBuildWorkSelector(transform, _haven_build.build);
		}
	}
}
