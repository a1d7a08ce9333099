/*
 * CAUIWindow showing a titled scroll list of rows with one or two title/text pairs. Callers add
 * rows with AddLine, then call RefreshList to optionally reset the scroll and toggle the empty
 * label. The close button dispatches EVENT_CLOSE and, when isSelfDispose is set, starts disposal
 * without an event manager.
 */
using UnityEngine;

using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.Tween;
using UI = Zenbenia.Unity.GNGUI;

using CA;
using CA.UI;


public class ViewTextList : CAUIWindow
{
	public const string PREFAB = "Scenes/Sim/View/ViewTextList";

	public CAButton    btn_close;

	public UILabel    lb_title;
	public UILabel    lb_no_list;
	public GScrollView view_list;

	/// <summary>
	/// When false, closing is left to whoever listens for EVENT_CLOSE.
	/// </summary>
	public bool isSelfDispose = true;

	public string title { set { UI.SetText(lb_title, value); } }
	public string text_no_list { set { UI.SetText(lb_no_list, value); } }

	public override VIEW_POSITION window_view_position
	{
		get { return base.window_view_position; }
		set
		{
			base.window_view_position = value;

			// The close button sits at x 233 for RIGHT and at -233 for LEFT or CENTER.
			this.btn_close.SetX(window_view_position == VIEW_POSITION.RIGHT ? 233 : -233);
		}
	}

	public override void Awake()
	{
		base.Awake();

		eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
	}

	public void AddLine(object s_title, object s_text)
	{
		if (view_list == null) return;

		var line = ViewTextListLine.New(s_title, s_text);
		view_list.AddLine(line);
	}

	public void AddLine(object s_title_1, object s_text_1, object s_title_2, object s_text_2)
	{
		if (view_list == null) return;

		var line = ViewTextListLine.New(s_title_1, s_text_1, s_title_2, s_text_2);
		view_list.AddLine(line);
	}


	/// <summary>
	/// AddLine does not call this, so lb_no_list keeps its old state until RefreshList runs.
	/// </summary>
	public void RefreshList(bool bRefreshPos = false)
	{
		if (view_list == null) return;

		if (bRefreshPos)
		{
			view_list.ResetPosition();
		}

		GUnity.SetActive(lb_no_list, view_list.CountLine <= 0);
	}

	public void ClearLines()
	{
		if (view_list != null)
		{
			view_list.ClearLines(eventManager);
		}
	}

	//---------------------------------------
	private void OnClickClose(GEvent evt = null)
	{
		dispatchEvent(EVENT_CLOSE);

		if (isSelfDispose)
		{
			StartDispose(null);	
		}
	}
}
