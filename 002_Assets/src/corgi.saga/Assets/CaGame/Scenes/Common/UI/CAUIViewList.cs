/*
 * Base for views that wrap a scroll list in a clipped panel. Awake finds the panel, or adds one
 * with soft clipping, and looks up the scroll view on the same object. It then calls the
 * subclass's CreateListView, so the override runs after both lookups are done.
 */
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI
{
	public abstract class CAUIViewList:GMonoBehaviour, IHaveSubWindow
	{
		public UIPanel				panel;
		public GScrollView 			list_view;
		public UILabel				lb_no_list;

		protected CAUIWindow	_link_window;

		public abstract void CreateListView();
		public float lineScale = 1.0f;
		public bool isSelectWithDoubleClick = true;

		public void SetLinkWindow(CAUIWindow win) {
			_link_window = win;
		}

		public int CountLine {
			get {
				return list_view == null ? 
				0 : list_view.CountLine;
			}
		}

		public override void Dispose (EventManager evtm = null)
		{
			base.Dispose (evtm);

			// The references are dropped after disposal, so CountLine returns 0 and the sizing and
			// clearing methods do nothing.
			panel = null;
			list_view = null;
		}



		public override void Awake ()
		{
			base.Awake ();

			panel = GetComponent<UIPanel>();
			if(panel == null) {
				panel = this.gameObject.AddComponent<UIPanel>();
				panel.clipping = UIDrawCall.Clipping.SoftClip;
			}

			list_view = GetComponent<GScrollView>();

			CreateListView();
		}

		public void SetSizeListView(int iW, int iH)
		{
			if(list_view == null) {
				return;
			}
			
			list_view.AreaWidth	= iW;
			list_view.AreaHeight = iH;

			list_view.SetDragArea();
		}

		public void SetSizeListViewByColCount(int iColumnPerRow, int iH)
		{
			if(list_view == null) {
				return;
			}
			
			// The width comes from the cell width: 4 columns of 120 give an area 480 wide.
			list_view.AreaWidth	= iColumnPerRow * list_view.CellWidth;
			list_view.AreaHeight = iH;

			list_view.SetDragArea();			
		}

		public virtual void ClearLines() {
			if(list_view != null) {
				list_view.ClearLines(eventManager);
			}
		}

		public virtual CAUIWindow RemoveSubWindow() {
			if(list_view == null) {
				return null;
			}
			
			for(int i = 0, iC = list_view.CountLine; i < iC; i++) {
				IHaveSubWindow has =  list_view.GetLineAt<IHaveSubWindow>(i);
				if(has != null) {
					has.RemoveSubWindow();
				}
			}
			// Each line that has sub windows is told to remove them; this level has no window of
			// its own to report, so it returns null.
			return null;
		}
	}
}
