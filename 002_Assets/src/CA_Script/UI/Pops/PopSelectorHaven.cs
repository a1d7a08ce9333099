/*
 * A popup that lists every haven in the user's havenList as a SelectorHavenLine row. It passes on
 * each row's move or transport event as its own event carrying that row's CAHaven. Callers may set
 * the title and command_button_text before calling Init, which builds the list. The close button
 * disposes the popup.
 */
namespace CA.UI
{
	using System.Collections.Generic;
	using UnityEngine;
	using Zenbenia.Unity;
	using CA.App;
	using CA.ServerData;

	public class PopSelectorHaven : GMonoBehaviour
	{
		public const string PREFAB = "Scenes/Sim/Pop/PopSelectorHaven";
		/// <summary>
		/// These strings equal SelectorHavenLine's event names, so listeners on the popup hear the
		/// same names the lines use.
		/// </summary>
		public const string EVENT_MOVE_HAVEN = "OnMoveHaven";
		public const string EVENT_TRANSPORT = "OnTransport";

		public UILabel lb_title;
		public CAButton btn_close;
		public GScrollView list_view;

		public string command_button_text;
		public bool isDisableViewHaven = true;

		public override void Awake()
		{
			base.Awake();

			eventManager.AddEventListener(btn_close, EVENT_CLICK, 
				(e) => {
					Dispose();
				});
		}

		public void SetTitle(string s)
		{
			GNGUI.SetText(lb_title, s);
		}
		public void Init()
		{
			RefreshList();
		}

		private void RefreshList()
		{
			if (list_view == null)
				return;

			// Clearing first keeps a repeated Init from doubling the rows.
			list_view.ClearLines(eventManager);

			List<CAHaven> havens = CAPlay.user.havenList;
			for (int i = 0, count = havens.Count; i < count; ++i)
			{
				SelectorHavenLine line = New<SelectorHavenLine>(SelectorHavenLine.PREFAB);
				line.Init(havens[i]);

				// Only a non-empty text replaces the line's own button label.
				if (!string.IsNullOrEmpty(command_button_text))
					line.SetCommandButtonText(command_button_text);

				eventManager.AddEventListener(line, EVENT_MOVE_HAVEN, OnLineMoveHaven);
				eventManager.AddEventListener(line, EVENT_TRANSPORT, OnLineTransport);

				list_view.AddLine(line, false);
			}

			list_view.ResetPosition(true);
		}

		/* HAVEN MOVE */
		private void OnLineMoveHaven(GEvent evt)
		{
			SelectorHavenLine line = evt.GetTarget<SelectorHavenLine>();
			if (line == null || line.haven == null)
				return;

			// Listeners receive the haven as the payload; lines with no haven are dropped.
			dispatchEvent<CAHaven>(PopSelectorHaven.EVENT_MOVE_HAVEN, line.haven);
		}
		private void OnLineTransport(GEvent evt)
		{
			SelectorHavenLine line = evt.GetTarget<SelectorHavenLine>();
			if (line == null || line.haven == null)
				return;

			dispatchEvent<CAHaven>(PopSelectorHaven.EVENT_TRANSPORT, line.haven);
		}

		private void OnLineSelect(GEvent evt)
		{
			SelectorHavenLine line = evt.GetTarget<SelectorHavenLine>();

			if (line == null)
				return;

			// With isDisableViewHaven set, clicking the haven now being viewed clears all marks
			// instead of selecting it.
			if (this.isDisableViewHaven && line.haven != null && line.haven.Id == CAPlay.view_haven_Id)
				line = null;

			List<SelectorHavenLine> lines = list_view.GetLines<SelectorHavenLine>();
			for (int i = lines.Count - 1; i >= 0; --i)
			{
				// Marks only the clicked line, or no line when it was cleared above.
				lines[i].isSelected = line == lines[i];
			}
		}
	}
}
