/*
 * Button that, after the normal click effect and sound, opens a context view for the resource type
 * set in the inspector.
 */
using UnityEngine;
using Zenbenia.Unity;

namespace CA.UI{
	public class CAButtonRscTooltip : CAButton {
		public CAItemType type;
		public CAButtonRscTooltip()
		{
		}
		public override void Awake ()
		{
			base.Awake ();
			EnableButtonMode(100,100);
		}
		public override void Start ()
		{
			base.Start ();
			var widget = GetComponent<UIWidget>();
			if(widget != null) {
				if(transform != null && transform.parent != null && transform.parent.gameObject != null) {
					// Takes the parent's depth so it draws in its parent's layer; with no parent
					// it falls back to 10000.
					widget.depth = transform.parent.gameObject.GetDepth();
				}else{
					widget.depth = 10000;
				}
			}
		}
		public override void OnButtonClick ()
		{
			base.OnButtonClick ();
			CAContext.New(this, 0,0,true).SetBasicResouce(type);
		}
	}
}
