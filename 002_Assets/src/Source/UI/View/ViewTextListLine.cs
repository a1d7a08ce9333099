/*
 * Scroll row showing either one title/text pair or two pairs. The static New overloads instantiate
 * the prefab and store the text. SetContents activates go_set_1 or go_set_2 and writes the stored
 * strings into the matching labels. A later SetText on a row whose _hasView is set clears that
 * flag and calls OnViewArea.
 */
using UnityEngine;

using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using UI = Zenbenia.Unity.GNGUI;

using CA;
using CA.Graphic;


public class ViewTextListLine : GScrollItem
{
	public const string PREFAB = "Scenes/Sim/View/ViewTextListLine";


	public GameObject go_set_1;
	public UILabel    lb_title;
	public UILabel    lb_text;

	public GameObject go_set_2;
	public UILabel    lb_title_1;
	public UILabel    lb_text_1;

	public UILabel    lb_title_2;
	public UILabel    lb_text_2;

	private string _title;
	private string _text;

	private string _title_2;
	private string _text_2;

	/// <summary>
	/// True by default. The four-argument SetText sets it to false, and SetContents picks the
	/// layout from it.
	/// </summary>
	private bool _isOneLine = true;

	//=========================================================================
	public static ViewTextListLine New(object s_title, object s_text)
	{
		var line = GMonoBehaviour.New<ViewTextListLine>(PREFAB);
		line.SetText(s_title, s_text);

		return line;
	}

	public static ViewTextListLine New(object s_title_1, object s_text_1, object s_title_2, object s_text_2)
	{
		var line = GMonoBehaviour.New<ViewTextListLine>(PREFAB);
		line.SetText(s_title_1, s_text_1, s_title_2, s_text_2);

		return line;
	}

	//=================================================
	public override void SetContents()
	{
		if (_isOneLine)
		{
			GUnity.ActiveOn(go_set_1);
			GUnity.ActiveOff(go_set_2);

			UI.SetText(lb_title, _title);
			UI.SetText(lb_text,  _text);
		}
		else
		{
			GUnity.ActiveOff(go_set_1);
			GUnity.ActiveOn(go_set_2);


			// In the two-pair layout the first pair goes to lb_title_1 and lb_text_1, and lb_title
			// and lb_text are left as they were.
			UI.SetText(lb_title_1, _title);
			UI.SetText(lb_text_1,  _text);

			UI.SetText(lb_title_2, _title_2);
			UI.SetText(lb_text_2,  _text_2);
		}
	}
	//=========================================================
	public void SetText(object s_title_1, object s_text_1, object s_title_2, object s_text_2)
	{
		_isOneLine = false;

		// Null arguments become empty strings, and any other object uses ToString. For example, an
		// int 1500 becomes "1500".
		_title    = s_title_1 != null ? s_title_1.ToString() : string.Empty;
		_text     = s_text_1  != null ? s_text_1.ToString()  : string.Empty;

		_title_2  = s_title_2 != null ? s_title_2.ToString() : string.Empty;
		_text_2   = s_text_2  != null ? s_text_2.ToString()  : string.Empty;

		if (_hasView)
		{
			_hasView = false;
			OnViewArea();
		}
	}

	public void SetText(object s_title, object s_text)
	{
		// Switches the row back to the single-pair layout. _title_2 and _text_2 keep their earlier
		// values but are not shown.
		_isOneLine = true;

		_title = s_title != null ? s_title.ToString() : string.Empty;
		_text  = s_text  != null ? s_text.ToString()  : string.Empty;

		if (_hasView)
		{
			_hasView = false;
			OnViewArea();
		}
	}
}
