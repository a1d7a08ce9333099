/*
 * Plays a talk script as a per-frame state machine. SetTalkXML parses the script into ordered
 * lines plus a table of shared sub-scripts, Init builds the stacked layer panels, SetPlayerUI
 * wires up the text UI and buttons, and StartTalk begins at the first line. Each Update then runs
 * ProcTalk, which runs the current line's sub-scripts, types out its text character by character,
 * waits for a click, and moves to the next row or to a reserved index. Display objects sit in the
 * layers and are tracked by name in _objects, so later sub-scripts can find, move, fade or remove
 * them. Skip mode drops waits, fades, sound effects, movies and voices, while an open selection
 * UI, the log or a subclass coroutine flag pauses progress.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;
using Zenbenia.Xml;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity.Sound;
using Zenbenia.Unity.SpineUtil;

namespace Zenbenia.Unity.Talk
{
	/// <summary>
	/// Talk (会話スクリプト) プレイヤー。
	///
	/// スクリプト (xml):
	///   &lt;talk&gt;
	///     &lt;files&gt;&lt;file&gt;talk/bg_01.jpg&lt;/file&gt; ...&lt;/files&gt;            ... 事前にダウンロードするファイル
	///     &lt;table_sub_script&gt;                                          ... サブスクリプト (TalkSubScript) の表
	///       &lt;ssc_add_chr cd_subID="c1" name="cat" value_of_chr="AG0001" pos="1" pos_max="2" /&gt;
	///       ...
	///     &lt;/table_sub_script&gt;
	///     &lt;table_script&gt;                                              ... 台詞の表 (上から順に再生)
	///       &lt;script index="0" name="話者" voice="v/01.mp3" sub="c1 c2"&gt;台詞&lt;/script&gt;
	///       &lt;script&gt;&lt;ssc_bg file="talk/bg_02.jpg" /&gt;[#ACT]["SCREENON"]&lt;/script&gt;
	///     &lt;/table_script&gt;
	///   &lt;/talk&gt;
	/// 台詞 1 行 = sub (cd_subID を空白区切り) のサブスクリプト → 子ノードのサブスクリプト → 台詞の順に実行。
	/// index 省略時は行の並び順 (0 から)。選択肢 / ssc_reserve_idx は index で飛ぶ。
	/// 台詞が [#ACT]["命令"] なら台詞は出さず RunScriptActCustom(命令) を実行する。
	/// サブスクリプトの delay は実行後に待つフレーム数。
	///
	/// 画像・音・選択肢 UI などの生成は継承先が行う (Create*, Music*, SoundPlay, MoviePlay...)。
	/// </summary>
	public abstract class TalkPlayer : GMonoBehaviour
	{
		public const string EVENT_END = "OnTalkEnd";

		// レイヤー (奥から順)
		public const string LAYER_BG = "bg";
		public const string LAYER_CHR = "chr";
		public const string LAYER_IMG = "img";
		public const string LAYER_POP = "pop";
		public const string LAYER_FRONT = "front";
		public const string LAYER_UI = "ui";
		/// <summary>
		/// The order here is the stacking order: index i gets panel depth DEPTH_LAYER +
		/// DEPTH_LAYER_TERM * i, so bg is at 100 and ui at 150.
		/// </summary>
		private static readonly string[] LAYERS = { LAYER_BG, LAYER_CHR, LAYER_IMG, LAYER_POP, LAYER_FRONT, LAYER_UI };

		// パネルの depth
		protected const int DEPTH_LAYER = 100;
		protected const int DEPTH_LAYER_TERM = 10;
		/// <summary>
		/// Resolves to 100 + 10 * 7 = 170, which is above the ui layer's 150.
		/// </summary>
		protected const int DEPTH_SELECTION = DEPTH_LAYER + DEPTH_LAYER_TERM * 7;

		// 画面
		private const float SCREEN_WIDTH = 1024f;
		// 登場/背景切り替えのフェードのフレーム数
		private const int FRAME_FADE = 20;
		// 1 フレームに処理する命令の上限 (スキップ中の無限ループ防止)
		private const int MAX_PROC_PER_FRAME = 10000;

		/// <summary>
		/// Matches a whole line such as [#ACT]["SCREENON"] and captures SCREENON. Singleline lets
		/// the capture span newlines, and the greedy group runs to the last quote-bracket pair.
		/// </summary>
		private static readonly Regex REGEX_ACT = new Regex("^\\[#ACT\\]\\[\"(.*)\"\\]$", RegexOptions.Singleline);

		/// <summary> 台詞 1 行 </summary>
		private class TalkScript
		{
			public int index;
			public string name;
			public string text;
			public string voice;
			public List<TalkSubScript> subs = new List<TalkSubScript>();
		}

		/// <summary>
		/// These are the phases of one line, in order: SUB runs one sub-script per pass, TEXT types
		/// the text, CLICK waits for the next button, and NEXT picks the following line.
		/// </summary>
		private enum STEP { SUB, TEXT, CLICK, NEXT }

		#region state (継承先からも参照)
		/// <summary> 事前にダウンロードするファイル (スクリプトの files) </summary>
		protected string[] _files_download;
		/// <summary> テキスト UI のレイヤー </summary>
		protected GameObject _layer_ui;
		/// <summary> 表示し終わった台詞 </summary>
		protected List<TalkLog> _log = new List<TalkLog>();
		/// <summary> ログ表示中 (進行しない) </summary>
		protected bool _isShowLog;
		/// <summary> 継承先のコルーチン待ち (進行しない) </summary>
		protected bool _isWaitingCoroutine;
		/// <summary> 同じフレームで UI のクリックを二重に処理しない </summary>
		protected int _frame_last_click_ui = -1;
		#endregion

		/// <summary> スクリプトで音楽を鳴らした </summary>
		public bool hasMusicFromTalkPlayer { get; private set; }
		/// <summary> 最後まで行ったら自分で破棄する </summary>
		public bool isAutoDispose { get; set; }
		/// <summary> スキップ時: true = 残りを一気に実行して最後の画面を作る / false = その場で終了 </summary>
		public bool isSkipToEnd { get; set; }
		/// <summary> スキップ中 </summary>
		public bool isSkipMode { get; private set; }
		/// <summary> 今の台詞を一気に表示中 (クリックされた) </summary>
		public bool isFastText { get; private set; }
		/// <summary> 再生中 </summary>
		public bool isPlaying { get; private set; }

		private GameObject[] _layers;
		private Dictionary<string, GameObject> _objects = new Dictionary<string, GameObject>();

		private List<TalkScript> _scripts = new List<TalkScript>();
		private Dictionary<string, TalkSubScript> _sub_table = new Dictionary<string, TalkSubScript>();

		// UI
		private GameObject _go_bg_text;
		private UILabel _lb_text;
		private GameObject _go_bg_name;
		private UILabel _lb_name;
		private GSimpleButton _btn_next;
		private GameObject _go_touch_help;
		private GSimpleButton _btn_skip;
		private GSimpleButton _btn_log;
		private int _frame_per_char = 1;
		/// <summary>
		/// Remembers HIDE_BASE_UI and VIEW_BASE_UI so that StartText and ProcText do not bring back
		/// the name or the touch help while the base UI is hidden.
		/// </summary>
		private bool _isBaseUIVisible = true;

		// 進行
		private int _pos_script = -1;
		private TalkScript _script;
		private STEP _step = STEP.SUB;
		private int _pos_sub;
		/// <summary>
		/// Frames left to wait before the next pass. It counts down one per frame and is zeroed at
		/// once in skip mode.
		/// </summary>
		private int _wait;
		/// <summary>
		/// A jump target set by a selection or by ssc_reserve_idx. It is used at the next NEXT step
		/// and refers to an index attribute, not a list position.
		/// </summary>
		private bool _hasReserved;
		private int _index_reserved;
		/// <summary>
		/// Set by OnClickNext only during CLICK, and cleared when CLICK advances.
		/// </summary>
		private bool _isClickedNext;
		private bool _isSkipable = true;
		private string _text_full;
		/// <summary>
		/// _pos_text counts the characters of _text_full already shown; _count_text counts frames
		/// toward _frame_per_char.
		/// </summary>
		private int _pos_text;
		private int _count_text;
		/// <summary>
		/// Non-null while a selection UI is open. ProcTalk, the next button and the skip button all
		/// do nothing until OnSelect clears it.
		/// </summary>
		private TalkUISelection _selection;
		private GSound _voice;

		protected TalkPlayer() { }

		#region 継承先が作るもの
		protected abstract GameObject CreateCharacter(string value_of_chr);
		protected abstract GameObject CreateImg(string fileName);
		protected abstract GSpine CreateSpine(string filePath, string animate);
		protected abstract TalkUISelection CreateSelectionUI(string sTitle, int count, string[] select_texts, int[] indexs);
		protected abstract UILabel CreateTextField();
		protected abstract GSound CreateVoice(string voice);
		protected abstract GameObject GetTexture(string s_custom);
		protected abstract void MusicSetVolume(float f);
		protected abstract void MusicStop();
		protected abstract void SoundPlay(string fileName, float volume);
		protected abstract void MoviePlay(string fileName);
		protected abstract void ShowLog();
		protected abstract void HideLog();

		/// <summary>
		/// Only this base method sets hasMusicFromTalkPlayer, so an override that skips
		/// base.MusicPlay leaves the flag false.
		/// </summary>
		protected virtual void MusicPlay(string fileName, float volume)
		{
			hasMusicFromTalkPlayer = true;
		}

		/// <summary> [#ACT]["命令"] の台詞. 戻り値は待つフレーム数 </summary>
		protected virtual int RunScriptActCustom(string custom)
		{
			return 0;
		}

		/// <summary> ssc_custom. 戻り値は待つフレーム数 </summary>
		protected virtual int RunScriptActCustom(string cmd, string cmd_text)
		{
			return 0;
		}

		/// <summary> ssc_add_spine. 読み込みを待つなら _isWaitingCoroutine を立てて、後で AddSpine する </summary>
		protected virtual void ProcScript_ADD_SPINE(TalkSubScriptAddSpine ssc)
		{
			// Without an override, the spine is created and placed in the same frame.
			AddSpine(CreateSpine(ssc.path, ssc.animate), ssc);
		}

		/// <summary> 終了時. 基本はすぐ破棄 </summary>
		protected virtual void StartDispose()
		{
			Dispose(null);
		}
		#endregion

		/// <summary>
		/// Clears isPlaying first so that ProcTalk stops running, then releases the voice and the
		/// selection UI. It only empties the name table and does not destroy the registered objects
		/// here.
		/// </summary>
		public override void Dispose(EventManager evtm = null)
		{
			isPlaying = false;
			if (_voice != null)
			{
				_voice.Dispose(null);
			}
			_voice = null;
			if (_selection != null)
			{
				_selection.Dispose(null);
			}
			_selection = null;
			_objects.Clear();

			base.Dispose(evtm);
		}

		public override void Update()
		{
			base.Update();

			if (isPlaying)
			{
				ProcTalk();
			}
		}

		/// <summary>
		/// レイヤーを作る. スクリプトより先に呼ぶこと.
		/// </summary>
		public void Init()
		{
			// Each call creates a new set of layer objects. It must run before SetPlayerUI, which
			// parents the UI to _layer_ui, and before playback, because GetLayer returns null
			// until _layers exists.
			_layers = new GameObject[LAYERS.Length];
			for (int i = 0; i < LAYERS.Length; i++)
			{
				GameObject go = new GameObject("layer_" + LAYERS[i]);
				go.AddChildTo(gameObject, true, true);
				UIPanel panel = go.AddComponent<UIPanel>();
				panel.depth = DEPTH_LAYER + DEPTH_LAYER_TERM * i;
				_layers[i] = go;
			}
			_layer_ui = GetLayer(LAYER_UI);
		}

		/// <summary>
		/// スクリプト (xml のルート) を読む
		/// </summary>
		public void SetTalkXML(XmlNode xml)
		{
			// Reading a new script replaces both tables and rebuilds _files_download.
			_scripts.Clear();
			_sub_table.Clear();

			List<XmlNode> files = GXMLConvert.SelectNodes(xml, "files/file");
			_files_download = new string[files.Count];
			for (int i = 0; i < files.Count; i++)
			{
				_files_download[i] = GXMLConvert.GetNodeValue(files[i]).Trim();
			}

			XmlNode nd_sub_table = GXMLConvert.SelectSingleNode(xml, TalkSubScript.TABLE_NAME);
			if (nd_sub_table != null)
			{
				// Only element children are parsed. A later entry with the same cd_subID replaces
				// an earlier one, and entries without an id are dropped.
				foreach (XmlNode nd in nd_sub_table.ChildNodes)
				{
					if (nd.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					TalkSubScript ssc = TalkSubScript.New(nd);
					if (!string.IsNullOrEmpty(ssc.cd_subID))
					{
						_sub_table[ssc.cd_subID] = ssc;
					}
				}
			}

			List<XmlNode> rows = GXMLConvert.SelectNodes(xml, "table_script/script");
			for (int i = 0; i < rows.Count; i++)
			{
				XmlNode row = rows[i];
				TalkScript sc = new TalkScript();
				// Without an index attribute, the list position is used. For three rows where only
				// the second has index 10, the indexes are 0, 10 and 2. Jumps go to the first row
				// whose index matches.
				sc.index = GXMLConvert.HasAttrib(row, "index") ? GXMLConvert.ToInt32(row, "index") : i;
				sc.name = GXMLConvert.ToString(row, "name");
				sc.voice = GXMLConvert.ToString(row, "voice");

				// The sub attribute lists table ids separated by spaces or commas. Ids missing
				// from the table are ignored, which is why the table is read before the rows.
				string[] ids = GXMLConvert.ToString(row, "sub").Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
				for (int j = 0; j < ids.Length; j++)
				{
					TalkSubScript ssc;
					if (_sub_table.TryGetValue(ids[j], out ssc))
					{
						sc.subs.Add(ssc);
					}
				}

				string text = string.Empty;
				// Element children become inline sub-scripts that run after the table ones, in
				// document order. Text and CDATA pieces are joined into one string, even when
				// elements sit between them.
				foreach (XmlNode nd in row.ChildNodes)
				{
					if (nd.NodeType == XmlNodeType.Element)
					{
						sc.subs.Add(TalkSubScript.New(nd));
					}
					else if (nd.NodeType == XmlNodeType.Text || nd.NodeType == XmlNodeType.CDATA)
					{
						text += nd.Value;
					}
				}
				// Trimming gives a line that holds only sub-scripts an empty text, and StartText
				// then shows nothing for it.
				sc.text = text.Trim();

				_scripts.Add(sc);
			}
		}

		/// <summary>
		/// 台詞の UI を受け取る (テキスト UI のレイヤーに載せる)
		/// </summary>
		/// <param name="i_frame_per_char">1 文字を出すフレーム数</param>
		public void SetPlayerUI(GameObject go_bg_text, UILabel lb_text, GameObject go_bg_name, UILabel lb_name,
			GSimpleButton btn_next, GameObject go_touch_help, GSimpleButton btn_skip, GSimpleButton btn_log, int i_frame_per_char)
		{
			_go_bg_text = go_bg_text;
			// When no label is passed, the subclass creates one.
			_lb_text = lb_text != null ? lb_text : CreateTextField();
			_go_bg_name = go_bg_name;
			_lb_name = lb_name;
			_btn_next = btn_next;
			_go_touch_help = go_touch_help;
			_btn_skip = btn_skip;
			_btn_log = btn_log;
			// The clamp means a value of 0 or less still shows one character per frame.
			_frame_per_char = Math.Max(i_frame_per_char, 1);

			// Null entries are skipped, so any of these UI pieces may be left out. Each one that
			// is present is moved under the ui layer.
			GameObject[] arr = {
				_btn_next != null ? _btn_next.gameObject : null,
				_go_bg_text, _lb_text != null ? _lb_text.gameObject : null,
				_go_bg_name, _lb_name != null ? _lb_name.gameObject : null,
				_go_touch_help,
				_btn_skip != null ? _btn_skip.gameObject : null,
				_btn_log != null ? _btn_log.gameObject : null };
			for (int i = 0; i < arr.Length; i++)
			{
				if (arr[i] != null)
				{
					arr[i].AddChildTo(_layer_ui, false, true);
				}
			}

			// These handlers only set flags, such as isFastText, _isClickedNext and isSkipMode,
			// which ProcTalk reads on its next pass.
			eventManager.AddEventListener(_btn_next, GButton.EVENT_CLICK, OnClickNext);
			eventManager.AddEventListener(_btn_skip, GButton.EVENT_CLICK, OnClickSkip);
			eventManager.AddEventListener(_btn_log, GButton.EVENT_CLICK, OnClickLog);
		}

		/// <summary>
		/// 再生を始める
		/// </summary>
		public void StartTalk()
		{
			// Clears leftover text and shows or hides the skip button to match the current
			// skippable flag.
			GNGUI.SetText(_lb_text, string.Empty);
			GNGUI.SetText(_lb_name, string.Empty);
			GUnity.SetActive(_go_touch_help, false);
			GUnity.SetActive(_btn_skip, _isSkipable);

			isPlaying = true;
			// Starts at list position 0. With no rows, _script becomes null and the first ProcTalk
			// ends the talk at once.
			GoToScript(0);
		}

		#region 進行
		private void ProcTalk()
		{
			// Loops so that several zero-wait steps, such as consecutive sub-scripts with delay 0,
			// run in the same frame. Any step that must wait returns instead.
			for (int n = 0; n < MAX_PROC_PER_FRAME; n++)
			{
				// Any of these conditions freezes progress for the frame without counting down
				// _wait.
				if (!isPlaying || _isWaitingCoroutine || _selection != null || _isShowLog)
				{
					return;
				}
				// A wait of 3 takes three frames, since each frame decrements it once and returns.
				// In skip mode the whole wait is dropped.
				if (_wait > 0)
				{
					if (!isSkipMode)
					{
						_wait--;
						return;
					}
					_wait = 0;
				}

				switch (_step)
				{
					case STEP.SUB:
						// A null line means the position ran past the end or a jump found no
						// matching index. Either way, the talk ends.
						if (_script == null)
						{
							EndTalk();
							return;
						}
						if (_pos_sub < _script.subs.Count)
						{
							TalkSubScript ssc = _script.subs[_pos_sub++];
							// The wait is what the sub-script returns plus its own delay. Only
							// CUSTOM returns a nonzero value here.
							_wait = RunSubScript(ssc) + ssc.delay;
						}
						else
						{
							StartText();
						}
						break;

					case STEP.TEXT:
						// ProcText returns false while characters remain, which ends this frame's
						// loop.
						if (!ProcText())
						{
							return;
						}
						break;

					case STEP.CLICK:
						// Skip mode passes straight through; otherwise this waits for a click on
						// next.
						if (!isSkipMode && !_isClickedNext)
						{
							return;
						}
						_isClickedNext = false;
						_step = STEP.NEXT;
						break;

					case STEP.NEXT:
						// A reserved jump takes priority over the next row. A missing index makes
						// FindScript return -1, which ends the talk.
						if (_hasReserved)
						{
							_hasReserved = false;
							GoToScript(FindScript(_index_reserved));
						}
						else
						{
							GoToScript(_pos_script + 1);
						}
						break;
				}
			}
		}

		private int FindScript(int index)
		{
			return _scripts.FindIndex(sc => sc.index == index);
		}

		private void GoToScript(int pos)
		{
			_pos_script = pos;
			// Out-of-range positions, including -1 and one past the end, set _script to null, and
			// the SUB step treats that as the end.
			_script = (pos >= 0 && pos < _scripts.Count) ? _scripts[pos] : null;
			_pos_sub = 0;
			_step = STEP.SUB;
		}

		private void StartText()
		{
			string text = _script.text;
			// Empty text skips display, voice and log, and goes straight to NEXT.
			if (string.IsNullOrEmpty(text))
			{
				_step = STEP.NEXT;
				return;
			}

			Match m = REGEX_ACT.Match(text);
			if (m.Success)
			{
				// An act line shows nothing and adds no log entry, and the previous text stays on
				// screen. Its return value becomes the wait before NEXT.
				_wait = RunScriptActCustom(m.Groups[1].Value);
				_step = STEP.NEXT;
				return;
			}

			// The previous line's voice is released before a new one starts, so voices never
			// overlap across lines. In skip mode no new voice is created.
			if (_voice != null)
			{
				_voice.Dispose(null);
			}
			_voice = null;
			if (!isSkipMode && !string.IsNullOrEmpty(_script.voice))
			{
				_voice = CreateVoice(_script.voice);
			}

			bool bHasName = !string.IsNullOrEmpty(_script.name);
			GNGUI.SetText(_lb_name, _script.name);
			GUnity.SetActive(_lb_name, _isBaseUIVisible && bHasName);
			GUnity.SetActive(_go_bg_name, _isBaseUIVisible && bHasName);
			GUnity.SetActive(_go_touch_help, false);
			GNGUI.SetText(_lb_text, string.Empty);

			// The full text goes into the log as soon as the line starts, before it is typed out.
			_log.Add(new TalkLog(_script.name, text));

			_text_full = text;
			_pos_text = 0;
			_count_text = 0;
			isFastText = false;
			_step = STEP.TEXT;
		}

		/// <summary> 台詞を 1 文字ずつ出す. 出し終わったら true </summary>
		private bool ProcText()
		{
			// In skip mode, or after a click during typing, all remaining characters are added in
			// one call.
			if (isSkipMode || isFastText)
			{
				AddText(_text_full.Substring(_pos_text));
				_pos_text = _text_full.Length;
			}
			else
			{
				_count_text++;
				// With _frame_per_char 2, a character appears every second frame: the count
				// reaches 1 and returns, then reaches 2, shows a character and resets to 0.
				if (_count_text < _frame_per_char)
				{
					return false;
				}
				_count_text = 0;

				// [ff0000] [-] などの書式は一度に出す
				int len = 1;
				// A short bracket tag is added whole. In "[ff0000]red" the ']' is 7 characters
				// past the '[', so len is 8 and the tag appears in one step. A ']' more than 8
				// characters away is typed as normal text.
				if (_text_full[_pos_text] == '[')
				{
					int close = _text_full.IndexOf(']', _pos_text);
					if (close > 0 && close - _pos_text <= 8)
					{
						len = close - _pos_text + 1;
					}
				}
				AddText(_text_full.Substring(_pos_text, len));
				_pos_text += len;
			}

			if (_pos_text < _text_full.Length)
			{
				return false;
			}

			// The touch help appears only while the base UI is visible, and the line now waits in
			// CLICK.
			GUnity.SetActive(_go_touch_help, _isBaseUIVisible);
			_step = STEP.CLICK;
			return true;
		}

		/// <summary> 台詞の表示に文字を足す </summary>
		protected virtual void AddText(string s)
		{
			if (_lb_text != null)
			{
				GNGUI.SetText(_lb_text, _lb_text.text + s);
			}
		}

		private void EndTalk()
		{
			// Skip mode is reset so that a later StartTalk does not begin in skip mode. EVENT_END
			// is sent before any auto-dispose.
			isPlaying = false;
			isSkipMode = false;
			dispatchEvent(EVENT_END);
			if (isAutoDispose)
			{
				StartDispose();
			}
		}
		#endregion

		#region サブスクリプト
		/// <summary> サブスクリプトを実行. 戻り値は待つフレーム数 </summary>
		private int RunSubScript(TalkSubScript ssc)
		{
			switch (ssc.type)
			{
				case TalkSubScript.SCType.REMOVE:
					{
						TalkSubScriptObjectRemove s = (TalkSubScriptObjectRemove)ssc;
						// In skip mode, speed 0 destroys the object at once instead of fading it.
						RemoveObject(s.name, isSkipMode ? 0 : s.speed);
					}
					break;
				case TalkSubScript.SCType.CLEAR_LAYER:
					{
						TalkSubScriptClearLayer s = (TalkSubScriptClearLayer)ssc;
						GameObject layer = GetLayer(s.layer);
						// Names are collected first because RemoveObject edits _objects, which
						// cannot change during the foreach.
						List<string> names = new List<string>();
						foreach (KeyValuePair<string, GameObject> kv in _objects)
						{
							if (kv.Value != null && layer != null && kv.Value.transform.parent == layer.transform)
							{
								names.Add(kv.Key);
							}
						}
						for (int i = 0; i < names.Count; i++)
						{
							RemoveObject(names[i], isSkipMode ? 0 : s.speed);
						}
					}
					break;
				case TalkSubScript.SCType.PLACE:
					{
						TalkSubScriptPlace s = (TalkSubScriptPlace)ssc;
						GameObject go = GetObject(s.name);
						if (go != null)
						{
							float x = GetPosX(s.pos, s.pos_max);
							// With motion_frame set and skip mode off, the object slides to x over
							// that many frames; otherwise it jumps there.
							if (s.motion_frame > 0 && !isSkipMode)
							{
								GMotion.New(go, s.motion_frame, false).SetMotionX(x, 0f);
							}
							else
							{
								go.SetX(x);
							}
						}
					}
					break;
				case TalkSubScript.SCType.ADD_CHR:
					{
						TalkSubScriptAddChr s = (TalkSubScriptAddChr)ssc;
						GameObject go = CreateCharacter(s.value_of_chr);
						if (go != null)
						{
							// The name is the lookup key in _objects, so adding a character under
							// a name already in use makes AddObject destroy the earlier object.
							go.name = s.name;
							go.AddChildTo(GetLayer(LAYER_CHR), false, false);
							go.SetX(GetPosX(s.pos, s.pos_max));
							if (s.hasY)
							{
								go.SetY(s.y);
							}
							if (s.hasScale)
							{
								// The factor multiplies whatever scale the created character
								// already has.
								go.SetScale(go.scaleX() * s.scale, go.scaleY() * s.scale);
							}
							AddObject(go);
							// The fade-in is skipped for isDirectApproch or in skip mode.
							if (!s.isDirectApproch && !isSkipMode)
							{
								FadeIn(go);
							}
							OnAddUIObject();
						}
					}
					break;
				case TalkSubScript.SCType.ADD_IMG:
					{
						TalkSubScriptAddImg s = (TalkSubScriptAddImg)ssc;
						GameObject go = CreateImg(s.file);
						if (go != null)
						{
							go.name = s.name;
							go.AddChildTo(GetLayer(s.layer), false, false);
							go.SetXY(s.x, s.y);
							go.SetScales(s.scale);
							AddObject(go);
							if (!s.isDirectApproch && !isSkipMode)
							{
								FadeIn(go);
							}
							OnAddUIObject();
						}
					}
					break;
				case TalkSubScript.SCType.ADD_SPINE:
					ProcScript_ADD_SPINE((TalkSubScriptAddSpine)ssc);
					break;
				case TalkSubScript.SCType.CHANGE_NAME:
					{
						TalkSubScriptChangeName s = (TalkSubScriptChangeName)ssc;
						GameObject go = GetObject(s.name);
						if (go != null)
						{
							// The object is removed and added again so its key follows the new
							// name. Adding it again destroys any other object already under
							// name_new.
							RemoveObjectFromList(go);
							go.name = s.name_new;
							AddObject(go);
						}
					}
					break;
				case TalkSubScript.SCType.SET:
					{
						TalkSubScriptSet s = (TalkSubScriptSet)ssc;
						GameObject go = GetObject(s.name);
						if (go != null)
						{
							if (s.has_x) go.SetX(s.x);
							if (s.has_y) go.SetY(s.y);
							if (s.has_alpha) SetObjectAlpha(go, s.alpha);
							if (s.has_scaleX) go.SetScaleX(s.scaleX);
							if (s.has_scaleY) go.SetScaleY(s.scaleY);
							if (s.has_rotation) go.SetRotation(s.rotation);
							if (s.has_visible) go.SetActive(s.visible);
						}
					}
					break;
				case TalkSubScript.SCType.DELAY:
					break;
				case TalkSubScript.SCType.HIDE_BASE_UI:
					SetBaseUIVisible(false);
					break;
				case TalkSubScript.SCType.VIEW_BASE_UI:
					SetBaseUIVisible(true);
					break;
				case TalkSubScript.SCType.SET_SKIPABLE:
					// Takes effect on the button and on later skip clicks at once. A skip mode
					// already running is not stopped.
					_isSkipable = ((TalkSubScriptSetSkipable)ssc).isSkipable;
					GUnity.SetActive(_btn_skip, _isSkipable);
					break;
				case TalkSubScript.SCType.MOTION:
					{
						TalkSubScriptMotion s = (TalkSubScriptMotion)ssc;
						// When no object has the name, the layer itself is moved, and an unknown
						// layer name falls back to img.
						GameObject go = GetTarget(s.name, s.layer);
						if (go != null && s.motion_set != null)
						{
							GMotionDataSet.CreateMotionFromData(go, s.motion_set);
						}
					}
					break;
				case TalkSubScript.SCType.MOTION_SLIDER:
					{
						TalkSubScriptMotionSlider s = (TalkSubScriptMotionSlider)ssc;
						GameObject go = GetTarget(s.name, s.layer);
						if (go != null && s.motion != null)
						{
							if (isSkipMode)
							{
								// In skip mode the object jumps straight to the slide's end point.
								go.SetXY(s.motion.x, s.motion.y);
							}
							else
							{
								GMotion.New(go, s.motion.frame, false).SetMotionXY(s.motion.x, s.motion.y, s.motion.easing);
							}
						}
					}
					break;
				case TalkSubScript.SCType.MOTION_VIBRATE:
					{
						TalkSubScriptMotionVibrate s = (TalkSubScriptMotionVibrate)ssc;
						GameObject go = GetTarget(s.name, s.layer);
						if (go != null && s.motion != null && !isSkipMode)
						{
							// SetLast makes the shake end at the object's position from before it
							// started. In skip mode no shake happens.
							GMotionVibrate.New(go, s.motion.isAttenuate, s.motion.frame, s.motion.power).SetLast();
						}
					}
					break;
				case TalkSubScript.SCType.SELECTION:
					{
						TalkSubScriptSelection s = (TalkSubScriptSelection)ssc;
						// 選ぶまではスキップも止める
						isSkipMode = false;
						// If the subclass returns null, progress keeps running and no jump is
						// reserved.
						_selection = CreateSelectionUI(s.title, s.count, s.select_texts, s.indexs);
						if (_selection != null)
						{
							GNGUI.BringForward(_selection, true);
							// OnSelect reserves the chosen index. That jump is taken at this
							// line's NEXT step, after its remaining sub-scripts and text have
							// finished.
							eventManager.AddEventListener(_selection, TalkUISelection.EVENT_SELECT, OnSelect);
						}
					}
					break;
				case TalkSubScript.SCType.RESERVE_IDX:
					_hasReserved = true;
					// Only stored here, as with a selection; the jump happens at this line's NEXT
					// step. A later reserve in the same line overwrites it.
					_index_reserved = ((TalkSubScriptReserveIDX)ssc).index;
					break;
				case TalkSubScript.SCType.MUSIC:
					{
						TalkSubScriptMus s = (TalkSubScriptMus)ssc;
						// When isPlay is false the music stops. When isPlay is set with no file,
						// only the volume changes; otherwise a new track starts. Music still plays
						// in skip mode.
						if (!s.isPlay)
						{
							MusicStop();
							hasMusicFromTalkPlayer = false;
						}
						else if (string.IsNullOrEmpty(s.file))
						{
							MusicSetVolume(s.volume);
						}
						else
						{
							MusicPlay(s.file, s.volume);
						}
					}
					break;
				case TalkSubScript.SCType.SND:
					if (!isSkipMode)
					{
						TalkSubScriptSnd s = (TalkSubScriptSnd)ssc;
						SoundPlay(s.file, s.volume);
					}
					break;
				case TalkSubScript.SCType.MOVIE:
					if (!isSkipMode)
					{
						MoviePlay(((TalkSubScriptMovie)ssc).file);
					}
					break;
				case TalkSubScript.SCType.BG:
				case TalkSubScript.SCType.BG_DIRECT:
					{
						string file = ssc.type == TalkSubScript.SCType.BG ? ((TalkSubScriptBG)ssc).file : ((TalkSubScriptBGDirect)ssc).file;
						// BG fades the old background out and the new one in. BG_DIRECT and skip
						// mode swap them at once. The fade-out speed is 1/20 per frame, so the old
						// background fades over about FRAME_FADE frames.
						bool bFade = ssc.type == TalkSubScript.SCType.BG && !isSkipMode;
						RemoveObject(LAYER_BG, bFade ? 1f / FRAME_FADE : 0f);
						GameObject go = GetTexture(file);
						if (go != null)
						{
							// Every background is registered under the name bg, so the next
							// background change finds and removes it.
							go.name = LAYER_BG;
							go.AddChildTo(GetLayer(LAYER_BG), true, false);
							AddObject(go);
							if (bFade)
							{
								FadeIn(go);
							}
							OnAddUIObject();
						}
					}
					break;
				case TalkSubScript.SCType.REVERSE:
					{
						GameObject go = GetObject(((TalkSubScriptReverse)ssc).name);
						if (go != null)
						{
							// Flipping the sign of the x scale mirrors the object; doing it twice
							// restores it.
							go.SetScaleX(go.scaleX() * -1f);
						}
					}
					break;
				case TalkSubScript.SCType.FOCUS:
					{
						// 名前の者だけ明るく、同じレイヤーの他は暗く
						GameObject focus = GetObject(((TalkSubScriptFocus)ssc).name);
						// With no object under the name, every registered object in the chr layer
						// goes back to white. Otherwise the objects that share the focused
						// object's parent turn gray, apart from the focused one.
						GameObject layer = focus != null ? focus.transform.parent.gameObject : GetLayer(LAYER_CHR);
						foreach (KeyValuePair<string, GameObject> kv in _objects)
						{
							if (kv.Value != null && kv.Value.transform.parent == layer.transform)
							{
								SetObjectColor(kv.Value, focus == null || kv.Value == focus ? Color.white : Color.gray);
							}
						}
					}
					break;
				case TalkSubScript.SCType.CUSTOM:
					{
						TalkSubScriptCustom s = (TalkSubScriptCustom)ssc;
						// This is the only case whose return value adds to the wait.
						return RunScriptActCustom(s.cmd, s.text);
					}
			}
			return 0;
		}

		private void OnSelect(GEvent evt)
		{
			// The chosen value is an index attribute, not a list position; the NEXT step resolves
			// it with FindScript.
			eventManager.RemoveEventListener(evt.currentTarget);
			_selection = null;
			_hasReserved = true;
			_index_reserved = evt.GetValue<int>();
		}

		/// <summary> 左右に pos_max 人並べたときの pos 番目 (1 から) の x </summary>
		private static float GetPosX(int pos, int pos_max)
		{
			// A pos_max of 0 or less centers the object.
			if (pos_max <= 0)
			{
				return 0f;
			}
			// The width is split into pos_max + 1 gaps. For pos 1 and pos_max 2, x = 1024 * (1/3 -
			// 0.5) ≈ -170.7, and pos 2 gives +170.7.
			return SCREEN_WIDTH * ((float)pos / (pos_max + 1) - 0.5f);
		}

		private GameObject GetTarget(string s_name, string s_layer)
		{
			GameObject go = GetObject(s_name);
			return go != null ? go : GetLayer(s_layer);
		}

		private void FadeIn(GameObject go)
		{
			SetObjectAlpha(go, 0f);
			GMotion.New(go, FRAME_FADE, false).SetMotionAlpha(1f, 0f);
		}

		private static void SetObjectAlpha(GameObject go, float a)
		{
			// A GMonoBehaviour sets its own alpha. Otherwise every UIWidget below the object is
			// set, including inactive ones.
			GMonoBehaviour gm = go.GetComponent<GMonoBehaviour>();
			if (gm != null)
			{
				gm.SetAlpha(a, true);
				return;
			}
			UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
			for (int i = 0; i < widgets.Length; i++)
			{
				widgets[i].alpha = a;
			}
		}

		private static void SetObjectColor(GameObject go, Color c)
		{
			GMonoBehaviour gm = go.GetComponent<GMonoBehaviour>();
			if (gm != null)
			{
				gm.SetColor(c, true);
				return;
			}
			UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
			for (int i = 0; i < widgets.Length; i++)
			{
				// Only RGB is replaced, so each widget keeps its current alpha.
				widgets[i].color = new Color(c.r, c.g, c.b, widgets[i].color.a);
			}
		}

		private void SetBaseUIVisible(bool b)
		{
			_isBaseUIVisible = b;
			bool bHasName = _script != null && !string.IsNullOrEmpty(_script.name);
			GUnity.SetActive(_go_bg_text, b);
			GUnity.SetActive(_lb_text, b);
			GUnity.SetActive(_go_bg_name, b && bHasName);
			GUnity.SetActive(_lb_name, b && bHasName);
			// The touch help comes back only if the line is waiting for a click.
			GUnity.SetActive(_go_touch_help, b && _step == STEP.CLICK);
		}
		#endregion

		#region オブジェクトとレイヤー
		/// <summary> レイヤー. 名前が無い/違うときは LAYER_IMG </summary>
		protected GameObject GetLayer(string s_layer)
		{
			// Unknown or null names map to the img layer. Before Init this returns null.
			int i = Array.IndexOf(LAYERS, s_layer);
			if (i < 0)
			{
				i = Array.IndexOf(LAYERS, LAYER_IMG);
			}
			return _layers != null ? _layers[i] : null;
		}

		/// <summary> 名前 (GameObject.name) で登録. 同じ名前のものは消す </summary>
		protected void AddObject(GameObject go)
		{
			GameObject prev = GetObject(go.name);
			// Adding the same object again only rewrites its entry. A different object under that
			// name is destroyed, which keeps each name tied to a single object.
			if (prev != null && prev != go)
			{
				_objects.Remove(go.name);
				Destroy(prev);
			}
			_objects[go.name] = go;
		}

		protected GameObject GetObject(string s_name)
		{
			GameObject go;
			// A null name returns null rather than reaching the dictionary lookup.
			if (s_name != null && _objects.TryGetValue(s_name, out go))
			{
				return go;
			}
			return null;
		}

		/// <summary> 登録だけ外す (消すのは呼んだ側) </summary>
		protected void RemoveObjectFromList(GameObject go)
		{
			// Searches by value, so it works even after the object's name has changed.
			string key = null;
			foreach (KeyValuePair<string, GameObject> kv in _objects)
			{
				if (kv.Value == go)
				{
					key = kv.Key;
					break;
				}
			}
			if (key != null)
			{
				_objects.Remove(key);
			}
		}

		/// <summary> 消す. speed = 1 フレームに減らす alpha (0 以下はすぐ消す) </summary>
		protected void RemoveObject(string s_name, float speed)
		{
			GameObject go = GetObject(s_name);
			if (go == null)
			{
				return;
			}
			// The object is removed from the table first, so its name can be reused while it fades
			// out.
			_objects.Remove(s_name);
			if (speed <= 0f)
			{
				Destroy(go);
			}
			else
			{
				// A speed of 0.25 fades the object over Ceiling(1 / 0.25) = 4 frames.
				GMotion.New(go, (int)Math.Ceiling(1f / speed), true).SetMotionAlpha(0f, 0f);
			}
		}

		/// <summary> レイヤーに UI を足した後. レイヤーの奥行きの順を直す </summary>
		protected void OnAddUIObject()
		{
			if (_layers == null)
			{
				return;
			}
			for (int i = 0; i < _layers.Length; i++)
			{
				// Sets each layer's depth from its index again.
				GNGUI.SetDepthPanel(_layers[i], DEPTH_LAYER + DEPTH_LAYER_TERM * i);
			}
		}

		/// <summary> 読み込んだスパインを置く </summary>
		protected void AddSpine(GSpine sp, TalkSubScriptAddSpine ssc)
		{
			if (sp == null)
			{
				return;
			}
			sp.name = ssc.name;
			sp.gameObject.AddChildTo(GetLayer(ssc.layer), false, false);
			sp.SetXY(ssc.x, ssc.y);
			// A scale of 0 counts as unset and leaves the spine's scale as it is.
			if (ssc.scale != 0f)
			{
				sp.SetScales(ssc.scale);
			}
			sp.SetRotation(ssc.rotation);
			AddObject(sp.gameObject);
			OnAddUIObject();
		}
		#endregion

		#region UI
		private void OnClickNext(GEvent evt)
		{
			// All three buttons share this frame stamp, so only the first button click in a frame
			// is handled.
			if (_frame_last_click_ui == Time.frameCount)
			{
				return;
			}
			_frame_last_click_ui = Time.frameCount;

			if (!isPlaying || _isShowLog || _selection != null)
			{
				return;
			}
			// A click while typing shows the whole line, and a click in CLICK advances. Clicks
			// during SUB or NEXT are ignored.
			if (_step == STEP.TEXT)
			{
				isFastText = true;
			}
			else if (_step == STEP.CLICK)
			{
				_isClickedNext = true;
			}
		}

		private void OnClickSkip(GEvent evt)
		{
			if (_frame_last_click_ui == Time.frameCount)
			{
				return;
			}
			_frame_last_click_ui = Time.frameCount;

			if (!isPlaying || !_isSkipable || _isShowLog || _selection != null)
			{
				return;
			}
			// With isSkipToEnd, the remaining lines run through ProcTalk and still stop at
			// selections. Otherwise the talk ends at once and fires EVENT_END.
			if (isSkipToEnd)
			{
				isSkipMode = true;
			}
			else
			{
				EndTalk();
			}
		}

		private void OnClickLog(GEvent evt)
		{
			if (_frame_last_click_ui == Time.frameCount)
			{
				return;
			}
			_frame_last_click_ui = Time.frameCount;

			// _isShowLog is not set here; ProcTalk pauses only once it is set.
			if (_isShowLog)
			{
				return;
			}
			ShowLog();
		}
		#endregion
	}
}
