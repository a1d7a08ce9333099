/*
 * Base for haven overlay buttons: each frame it scales by its base size times the camera's
 * orthographic size and sets its panel depth to minus its y, so lower widgets draw on top.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;

namespace CA.Sim
{
	public class CAHavenDisplayUI : CA.UI.CAButton
	{
		private UIPanel _panel;
		
		protected float _base_size = 1f;
		
		public override void Awake ()
		{
			base.Awake ();
			_panel = gameObject.GetComponent<UIPanel>();
		}
		
		public override void Update ()
		{
			base.Update ();
			SetScales(_base_size * cameraG.orthographicSize);
			_panel.depth = (int)y*-1;
		}
	}
}
