using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Unity.UI;
using Zenbenia.Unity.Talk;
using Zenbenia.Unity.SpineUtil;
using Zenbenia.Unity.Sound;
using Zenbenia.Unity.Xml;
using Zenbenia.Unity.Motion;
using Zenbenia.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CA.App;
using CA.Graphic;

namespace CA.UI.Talk
{
	/// <summary>
	/// 정식 Talk Player 
	/// </summary>
	public class CATalk : TalkPlayer
	{
		// prefab path
		public const string PREFAB = "UICommon/Talk/CATalk";
		// text sound
		private const string SFX_TEXT = "Snd/loop.mp3";
		// ui for talk
		public Camera camera_talk;
		/// <summary>
		/// Hidden in Awake and shown together in StartTalkPlay, once the script and its files are
		/// ready; go_log stays hidden until ShowLog.
		/// </summary>
		public UILabel lb_name;
		public GameObject go_bg_name;
		public UILabel lb_text;
		public GameObject go_bg_text;
		public GameObject go_touch_help;
		public CAButton btn_next;
		public CAButton btn_skip;
		public CAButton btn_log;
		public GameObject go_log;
		public GScrollView view_list_log;
		public CAButton btn_close_log;

		private enum PHASE { NONE, DOWNLOAD_SCRIPT }

		// State
		/// <summary>
		/// 스크립트 다운로드
		/// </summary>
		private DisplayFileDownloadMini _sp_downloader;
		/// <summary>
		/// 스크립트 이름.
		/// </summary>
		private string _fileNameScript;
		/// <summary>
		/// 스크립트 기록을 지울건지 여부
		/// </summary>
		private bool _isDeletePrevFile;
		private CAScreenBlock _blur_screen;
		private CAHelpFocus _help;

		// State (too)
		private PHASE _phase = PHASE.NONE;
		/// <summary>
		/// Count of _log entries already turned into log lines, so ShowLog only appends the entries
		/// added since the last time it opened.
		/// </summary>
		private int _log_index_last = 0;
		private int _count_retry_load_script = 0;
		//
		private GSoundManager.ReservePlay _bgm_last;

		// called when first
		private CATalk() { }

		/// <summary>
		/// create new instance.
		/// </summary>
		/// <param name="sFileNameScript">script text file name on download path. (REAL PATH IS FILES/ + $sFileNameScript)</param>
		/// <param name="bDeletePrev">should delete prev file.</param>
		/// <param name="parent">parent transform</param>
		/// <returns></returns>
		public static CATalk New(string sFileNameScript, bool bDeletePrev = false, Transform parent = null)
		{
			if (parent == null)
			{
				parent = CAPlay.trans;
			}

			// The blur is parented to CAPlay.trans rather than to the talk, so Dispose must
			// dispose it explicitly.
			CATalk spObj = New<CATalk>(CATalk.PREFAB, parent);

			// 화면을 많이 위에 올려 놓는다.
			spObj.SetY(-1000000.0f);
			spObj.initWithFileName(sFileNameScript, bDeletePrev);

			// drow blur to ui background
			CAScreenBlock sp_blur = CAScreenBlock.New(CAPlay.trans, true);
			sp_blur.SetTarget(spObj);
			spObj.SetScreenBlur(sp_blur);

			return spObj;
		}

		// execute to delegate
		public override void Dispose(EventManager evtm = null)
		{
			// The talk's own music is stopped before the music saved in StartTalkPlay is replayed,
			// so the earlier track takes over again.
			base.Dispose(evtm);

			if (_blur_screen != null)
			{
				_blur_screen.Dispose(null);
			}
			_blur_screen = null;
			if (_sp_downloader != null)
			{
				_sp_downloader.Dispose(null);
			}
			_sp_downloader = null;

			// script music check
			if (this.hasMusicFromTalkPlayer == true)
			{
				CAPlay.snd.BGMStop(true, true);
			}
			// last bgm
			if (_bgm_last != null)
			{
				CAPlay.snd.BGMPlay(_bgm_last.path, _bgm_last.volume);
			}
		}

		// delegate..
		protected override void StartDispose()
		{
			if (_blur_screen != null)
			{
				_blur_screen.Dispose(null);
			}
			Dispose(null);
		}

		// event listener registered do run Awake()
		public override void Awake()
		{
			// base: finalize sound resource load
			base.Awake();

			// script 다 읽기 전에 화면에 표시될 수 있기 때문에 end로 바로 가서 back을  그린다.
			isSkipToEnd = true;

			// set flat value
			btn_next.areaGTouch = new GScreenArea(1024f, 500f);
			// btn_next covers a 1024x500 touch area so a tap almost anywhere advances the text;
			// skip and log keep small 80x50 areas.
			btn_next.SetCameraG(this.camera_talk);
			btn_skip.areaGTouch = new GScreenArea(80, 50);
			btn_skip.SetCameraG(this.camera_talk);
			btn_log.areaGTouch = new GScreenArea(80, 50);
			btn_log.SetCameraG(this.camera_talk);

			// 대기중에는 보이지 않는다.
			this.lb_name.ActiveOff();
			this.go_bg_name.ActiveOff();
			this.lb_text.ActiveOff();
			this.go_bg_text.ActiveOff();
			this.go_touch_help.ActiveOff();
			this.btn_next.ActiveOff();
			this.btn_skip.ActiveOff();
			this.btn_log.ActiveOff();
			this.go_log.ActiveOff();
		}

		// execute main procedure - phase 1
		public override void Update()
		{
			// base: executing talk commands
			base.Update();

			// The first Update moves NONE to DOWNLOAD_SCRIPT, so the download starts exactly once;
			// no other phase has work here.
			switch (_phase)
			{
				case PHASE.NONE:
					this._phase = CATalk.PHASE.DOWNLOAD_SCRIPT;
					StartDownload_Script();

					break;
			}
		}

		// execute main procedure - phase 1
		/// <summary>
		/// talk을 초기화한다.
		/// </summary>
		/// <param name="sFileNameScript">script text file name on download path. (REAL PATH IS FILES/ + $sFileNameScript)</param>
		/// <param name="bDeletePrev">Delete previous file (DEFAULT: false)</param>
		protected void initWithFileName(string sFileNameScript, bool bDeletePrev)
		{
			// 이미지를 로딩하기 전에 script때문에 동작할 수도 있기 때문에 여기서 해주어야 문제가 없다.
			base.Init();

			this._fileNameScript = sFileNameScript;
			this._isDeletePrevFile = bDeletePrev;

			// The prompt sound is prepared here, before any text can trigger it in AddText.
			this.isAutoDispose = true;

			// soundmanager : reserve soundfx
			CAPlay.snd.Prepare(SFX_TEXT, true);
		}

		/// <summary>
		/// talk 중에 뒤에 블러 처리를 할 수 있도록 하기 위한 screenblock 설정.
		/// </summary>
		/// <param name="cbs"></param>
		private void SetScreenBlur(CAScreenBlock cbs)
		{
			_blur_screen = cbs;
		}

		/// <summary>
		/// download 삭제.
		/// </summary>
		private void ClearDownloader()
		{
			if (this._sp_downloader != null)
			{
				eventManager.RemoveEventListener(this._sp_downloader);
				this._sp_downloader.Dispose(null);
			}
			this._sp_downloader = null;
		}

		/// <summary>
		/// 1.script를 로드. 
		/// 1-1.스크립트 없을 경우 다운로드. 있을 경우 로딩.
		/// </summary>
		protected void StartDownload_Script()
		{
			ClearDownloader();

			// 이전 파일 지우기.
			if (_isDeletePrevFile)
			{
				string sPathLocal = CAPath.GetPathFile(this._fileNameScript);
				if (File.Exists(sPathLocal))
				{
					File.Delete(sPathLocal);
				}
			}

			XmlNode xml = null;

			// 로컬 파일 체크 후 로드.
			string sPath = CAPath.GetPathFile(this._fileNameScript);
			if (File.Exists(sPath))
			{
				xml = GUnityXML.Load(sPath);
				// An unreadable local script is deleted so the download below fetches a new copy
				// instead of loading the same file again.
				if (xml == null)
				{
					File.Delete(sPath);
				}
			}

			// 로드 완료? ok : no
			if (xml != null)
			{
				SetTalkXML(xml);
				StartDownload_Files();
			}
			else
			{
				// 다운 로드 받기. 받은 후에 이미지 처리 등을 체크하도록 한다.
				this._sp_downloader = DisplayFileDownloadMini.NewOnline(new string[] { this._fileNameScript }, OnDownloadCompleteScript);
			}
		}

		/// <summary>
		/// 다운로드 완료 처리.
		/// </summary>
		private void OnDownloadCompleteScript()
		{
			XmlNode xml = null;
			string sPath = CAPath.GetPathFile(_fileNameScript);
			if (File.Exists(sPath))
			{
				ClearDownloader();
				xml = GUnityXML.Load(sPath);
			}

			// 다음 단계 실행 (스크립트 로드)
			if (xml != null)
			{
				SetTalkXML(xml);
				StartDownload_Files();
			}
			else
			{
				// The talk is hidden while the popup is up. OnYes disposes the talk; OnNo resets
				// the retry count, shows the talk again and restarts from StartDownload_Script.
				gameObject.ActiveOff();

				this._count_retry_load_script++;

				if (_count_retry_load_script > 0)
				{
					var prefab_popup_confirm = PopBasic.Confirm(string.Empty, CAText.Get("MSG_ERROR_NETWORK_RETRY_SCRIPT"), null, null);
					eventManager.RemoveEventListener(prefab_popup_confirm, GMonoBehaviour.EVENT_DISPOSE, OnDisposeTarget);
					eventManager.AddEventListener(prefab_popup_confirm, "OnYes", ev => { Dispose(); });
					eventManager.AddEventListener(prefab_popup_confirm, "OnNo", ev =>
					{
						_count_retry_load_script = 0;
						gameObject.ActiveOn();
						OnDisposeTarget(ev);
						StartDownload_Script();
					});
				}
				else    // 자동으로 처리.
				{
					var prefab_popup_confirm = PopBasic.Alert(string.Empty, CAText.Get("MSG_ERROR_NETWORK_RETRY", string.Empty), null, null);
					eventManager.AddEventListener(prefab_popup_confirm, GMonoBehaviour.EVENT_DISPOSE, ev => { this.gameObject.ActiveOn(); OnDisposeTarget(ev); StartDownload_Script(); });
				}
			}
		}

		/// <summary>
		/// 2. Talk에서 참조하는 모든 file load. 
		/// </summary>
		protected void StartDownload_Files()
		{
			ClearDownloader();

			// list update. XML 파일에 표현되어 있는 리스트 정보로 재구축
			if (this._files_download == null || this._files_download.Length <= 0)
			{
				// start talk
				StartTalkPlay();
			}
			else
			{
				// start download
				this._sp_downloader = DisplayFileDownloadMini.NewOnline(this._files_download, () =>
				{
					StartTalkPlay();
				});
				this._sp_downloader.StartDownload(true);
			}
		}

		// UI Present. 
		private void StartTalkPlay()
		{
			// active
			this.lb_name.ActiveOn();
			this.go_bg_name.ActiveOn();
			this.lb_text.ActiveOn();
			this.go_bg_text.ActiveOn();
			this.go_touch_help.ActiveOn();
			this.btn_next.ActiveOn();
			this.btn_skip.ActiveOn();
			// The current BGM is saved before StartTalk, while script music has not yet replaced
			// it, so Dispose can restore it.
			this.btn_log.ActiveOn();

			// 현재 배경음 보관 (종료시 제 배경음 재생)
			this._bgm_last = CAPlay.snd.bgmLast;

			// clear
			ClearDownloader();

			// UI set for talk GSpine
			this.SetPlayerUI(go_bg_text, lb_text, go_bg_name, lb_name, btn_next, go_touch_help, btn_skip, btn_log, 4);

			// add to ui
			go_log.AddChildTo(this._layer_ui, false, true);
			GNGUI.SetDepthPanel(this.view_list_log, DEPTH_SELECTION);
			this.view_list_log.SetCameraG(this.camera_talk);
			eventManager.AddEventListener(btn_close_log, GButton.EVENT_CLICK, OnClickCloseLog);

			// start..
			StartTalk();
		}

		private void OnClickCloseLog(GEvent evt)
		{
			// Ignores a second UI click in the same frame and stamps this frame, so other handlers
			// checking _frame_last_click_ui skip it too.
			if (this._frame_last_click_ui == Time.frameCount)
			{
				return;
			}
			this._frame_last_click_ui = Time.frameCount;

			HideLog();
		}

		/// <summary>
		/// 문장이 완료된 후 SFX_TEXT을 실행 한다.
		/// </summary>
		/// <param name="s"></param>
		protected override void AddText(string s)
		{
			base.AddText(s);
			// No text sound while skipping or in fast text mode.
			if (this.isSkipMode == false && this.isFastText == false)
			{
				CAPlay.snd.SFXPlay(SFX_TEXT, 1.0f);
			}
		}

		/// <summary>
		/// .png/.jpg로 끝나면 파일 경로에서, 아니면 큰 이미지 경로에서 로드.
		/// </summary>
		/// <param name="value_of_chr"></param>
		/// <returns></returns>
		protected override GameObject CreateCharacter(string value_of_chr)
		{
			// A null value is treated as empty, so the extension checks below cannot throw.
			if (value_of_chr == null)
			{
				value_of_chr = string.Empty;
			}

			// Extension match ignores case: "A.PNG" and "a.png" both load from the file path.
			bool bIsInFile = (value_of_chr.ToLower().EndsWith(".png") == true || value_of_chr.ToLower().EndsWith(".jpg") == true);

			string sFilePath = string.Empty;
			if (bIsInFile == true)
			{
				sFilePath = CAPath.GetPathFile(value_of_chr);
			}
			else
			{
				sFilePath = (value_of_chr == "HOI" ? CAPlay.view_haven.HOI_ImgPath : CAPath.GetPathFullBigImage(value_of_chr));
			}

			GLoaderTexture glt = CAPlay.rsc.GetTexture(sFilePath);
			GTextureObject gtx = GTextureObject.NewWith(glt);

			CACFG_Grp_Chr cfc = CACFG_Grp_Chr.Get(sFilePath);
			// 화면상에 표시되는 정보는 meta에는 실제 image로 원본 가로/세로 기준으로 저장된다.
			if (cfc != null)
			{
				// Config values are in original image pixels. Example: ScaleTalk 0.5, ScreenY 312,
				// ImgCenterX 412 gives Y = (512 - 312) * 0.5 - 50 = 50 and X = (512 - 412) * 0.5 =
				// 50.
				float ratio = cfc.ScaleTalk;
				gtx.sprite_object.SetScales(ratio);
				gtx.sprite_object.SetY((512.0f - cfc.ScreenY) * ratio - 50.0f);
				gtx.sprite_object.SetX((512.0f - cfc.ImgCenterX) * ratio);
			}
			else if (bIsInFile == true)
			{
				gtx.SetScales(0.5f);
			}
			else
			{
				gtx.SetScales(0.75f);
				gtx.sprite_object.SetY(-131.0f);
			}

			return gtx.gameObject;
		}
		protected override GameObject CreateImg(string fileName)
		{
			GLoaderTexture glt = CAPlay.rsc.GetTexture(CAPath.GetPathFile(fileName));
			GTextureObject gtx = GTextureObject.NewWith(glt);

			return gtx.gameObject;
		}

		/// <summary>
		/// 스파인 개체 노상 생성.
		/// </summary>
		/// <param name="ssc"></param>
		protected override void ProcScript_ADD_SPINE(TalkSubScriptAddSpine ssc)
		{
			// spine load will be deleay..!
			this._isWaitingCoroutine = true;
			// _isWaitingCoroutine stays true until the spine is added; every exit of the coroutine
			// must clear it, or the script waits forever.
			this.StartCoroutine(CoroutineAddSpine(ssc));
		}
		private System.Collections.IEnumerator CoroutineAddSpine(TalkSubScriptAddSpine ssc)
		{
			// create empty spine
			GSpine sp = GSpine.New();

			// spine load
			GSpineDataSet sds = CAPlay.rsc.LoadSpineData(ssc.path);
			// Waits one frame at a time until the spine texture has loaded.
			while (sds.isLoadedTexture == false)
			{
				yield return null;
			}

			if (sp == null)
			{
				this._isWaitingCoroutine = false;
				yield break;
			}

			// loaded.. init spine
			sp.InitFromData(sds, ssc.animate);

			// add object
			AddSpine(sp, ssc);

			this._isWaitingCoroutine = false;
		}

		/// <summary>
		/// 스파인 개체 생성.
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="animate"></param>
		/// <returns></returns>
		protected override GSpine CreateSpine(string filePath, string animate)
		{
			// 生成
			GSpine sp = GSpine.New();

			// init 
			GSpineDataSet sds = CAPlay.rsc.LoadSpineData(filePath);
			sp.InitFromData(sds, animate);
			return sp;
		}

		/// <summary>
		/// 선택창 개체 생성
		/// </summary>
		/// <param name="sTitle"></param>
		/// <param name="count"></param>
		/// <param name="select_texts"></param>
		/// <param name="indexs"></param>
		/// <returns></returns>
		protected override TalkUISelection CreateSelectionUI(string sTitle, int count, string[] select_texts, int[] indexs)
		{
			CATalkUISelection sp = CATalkUISelection.New(this.transform);
			sp.SetSelection(sTitle, count, select_texts, indexs);
			return sp;
		}

		/// <summary>
		/// text로 사용할 UilabelG 개체
		/// </summary>
		/// <returns></returns>
		protected override UILabel CreateTextField()
		{
			return CALabel.GetLabel("UICommon/Label/text_normal", null);
		}

		/// <summary>
		/// mp3 voice object
		/// </summary>
		/// <param name="voice"></param>
		/// <returns></returns>
		protected override GSound CreateVoice(string voice)
		{
			// 파일명에 경로가 없는 것 같기도 하다.
			return GSound.NewFromFile(CAPath.data_path + voice, this.transform);
		}

		/// <summary>
		/// 파일 경로의 텍스처 개체
		/// </summary>
		/// <param name="s_custom"></param>
		/// <returns></returns>
		protected override GameObject GetTexture(string s_custom)
		{
			GLoaderTexture glt = CAPlay.rsc.GetTexture(CAPath.GetPathFile(s_custom));
			GTextureObject gtx = GTextureObject.NewWith(glt);

			return gtx.gameObject;
		}

		// music play
		protected override void MusicPlay(string fileName, float volume)
		{
			base.MusicPlay(fileName, volume);
			CAPlay.snd.BGMPlay(fileName, volume);
		}

		// music volume (fade)
		protected override void MusicSetVolume(float f)
		{
			CAPlay.snd.StartFadeIn(f, 0.005f);
		}

		// music stop
		protected override void MusicStop()
		{
			CAPlay.snd.BGMStop(true, false);
		}

		// sound effect
		protected override void SoundPlay(string fileName, float volume)
		{
			CAPlay.snd.SFXPlay(fileName, volume);
		}

		// full screen movie
		protected override void MoviePlay(string fileName)
		{
			try
			{
				// A failed movie only logs a warning, so the talk keeps running.
				Handheld.PlayFullScreenMovie(CAPath.GetPathFile(fileName), Color.black, FullScreenMovieControlMode.CancelOnInput);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Error. " + e.ToString());
			}
		}

		//===================================================================================
		// customs
		//===================================================================================
		private const string CUSTOM_ACT_SCREENON = "SCREENON"; // [#ACT]["SCREENON"]
		private const string CUSTOM_ACT_SCREENOFF = "SCREENOFF"; // [#ACT]["SCREENOFF"]
		private const string CUSTOM_ACT_DARKON = "DARKON"; // [#ACT]["DARKON"]
		private const string CUSTOM_ACT_DARKOFF = "DARKOFF"; // [#ACT]["DARKOFF"]
		private const string CUSTOM_ACT_FULLTEXT = "FULLTEXT"; // [#ACT]["FULLTEXT|{text}"]
		private const string CUSTOM_ACT_BLURON = "BLURON"; // [#ACT]["BLURON"]
		private const string CUSTOM_ACT_BLUROFF = "BLUROFF"; // [#ACT]["BLUROFF"]
		private const string CUSTOM_ACT_HELP_ON = "HELPON";
		private const string CUSTOM_ACT_HELP_OFF = "HELPOFF";
		private const string CUSTOM_ACT_DISPATCH_EVENT = "DISPATCH_EVENT";

		/// <summary>
		/// 사용자 정의 화면 연출 구현
		/// FULLTEXT, SCREENON+{name}, SCREENOFF, DARKON, DARKOFF
		/// </summary>
		/// <param name="custom"></param>
		/// <returns></returns>
		protected override int RunScriptActCustom(string custom)
		{
			// Only the prefix is matched, so trailing arguments such as "SCREENON+{name}" still
			// select the action.
			int nResult = base.RunScriptActCustom(custom);
			if (custom == null)
			{
				return nResult;
			}

			if (custom.StartsWith(CATalk.CUSTOM_ACT_SCREENON) == true)
			{
				RunScriptActCustom(CATalk.CUSTOM_ACT_SCREENON, null);
			}
			else if (custom.StartsWith(CATalk.CUSTOM_ACT_SCREENOFF) == true)
			{
				RunScriptActCustom(CATalk.CUSTOM_ACT_SCREENOFF, null);
			}
			else if (custom.StartsWith(CATalk.CUSTOM_ACT_DARKON) == true)
			{
				RunScriptActCustom(CATalk.CUSTOM_ACT_DARKON, null);
			}
			else if (custom.StartsWith(CATalk.CUSTOM_ACT_DARKOFF) == true)
			{
				RunScriptActCustom(CATalk.CUSTOM_ACT_DARKOFF, null);
			}
			else if (custom.StartsWith(CATalk.CUSTOM_ACT_FULLTEXT) == true)
			{
				try
				{
					// Skips the 8-letter "FULLTEXT" plus one separator: "FULLTEXT|Hello" gives
					// "Hello". A shorter string throws and is ignored by the catch.
					string sText = custom.Substring(9);
					RunScriptActCustom(CATalk.CUSTOM_ACT_FULLTEXT, sText);
				}
				catch { }
			}
			else if(custom.StartsWith(CATalk.CUSTOM_ACT_DISPATCH_EVENT) == true)
			{
				try
				{
					// Skips the 14-letter "DISPATCH_EVENT" plus one separator:
					// "DISPATCH_EVENT|done" gives "done".
					string sText = custom.Substring(15);
					RunScriptActCustom(CATalk.CUSTOM_ACT_DISPATCH_EVENT, sText);
				}
				catch { }
			}

			return nResult;
		}
		protected override int RunScriptActCustom(string cmd, string cmd_text)
		{
			// A non-zero return is the length of the act's effect in frames; unknown commands and
			// DISPATCH_EVENT return 0.
			switch (cmd)
			{
				case CATalk.CUSTOM_ACT_SCREENON:
					{
						// Any existing "sc_curtain" is removed first, so only one curtain carries
						// that name for SCREENOFF to find.
						GameObject obj_layer = GetLayer(TalkPlayer.LAYER_POP);

						if (obj_layer != null)
						{
							// script changed!
							RemoveObject("sc_curtain", 0.1f);

							CATalkCurtain curtain = New<CATalkCurtain>(CATalkCurtain.PREFAB, obj_layer.transform);
							curtain.name = "sc_curtain";
							// The curtain starts at X 1154 and slides to 0 over 40 frames.
							curtain.SetX(1154);
							GMotion.New(curtain, 40, false).SetMotionX(0, -0.9f);
							AddObject(curtain.gameObject);
						}
						return 40;
					}
				case CATalk.CUSTOM_ACT_SCREENOFF:
					{
						// The curtain is dropped from the object list so later lookups of
						// "sc_curtain" no longer find it.
						GameObject curtain = GetObject("sc_curtain");
						if (curtain != null)
						{
							GMotion.New(curtain, 40, true).SetMotionX(-1154, -0.9f);
							RemoveObjectFromList(curtain.gameObject);
						}
						return 40;
					}
				case CATalk.CUSTOM_ACT_DARKON:
					{
						GameObject obj_front = GetLayer(TalkPlayer.LAYER_FRONT);//ui_front;
						if (obj_front != null)
						{
							// create dark image
							CATalkCurtain dark = New<CATalkCurtain>("UICommon/Talk/CATalkCurtain", obj_front.transform);
							dark.name = "sc_dark";
							dark.SetAlpha(0.0f, true);
							GMotion.New(dark, 40, false).SetMotionAlpha(1f, 0f);
							AddObject(dark.gameObject);

							// set new ui.
							OnAddUIObject();
						}
						return 40;
					}
				case CATalk.CUSTOM_ACT_DARKOFF:
					{
						GameObject dark = GetObject("sc_dark");
						if (dark != null)
						{
							GMotion.New(dark, 40, true).SetMotionAlpha(0f, 0f);
							RemoveObjectFromList(dark.gameObject);
						}
						return 40;
					}
				case CATalk.CUSTOM_ACT_FULLTEXT:
					{
						// 생성
						CATalkFulltext obj = New<CATalkFulltext>("UICommon/Talk/CATalkFulltext");
						GNGUI.SetText(obj.lb_text, cmd_text);

						GameObject layer = GetLayer(TalkPlayer.LAYER_POP);
						if (layer != null)
						{
							obj.gameObject.AddChildTo(layer, true);
						}
						obj.SetAlpha(0.0f, true);

						// 연출
						int frame = 120 + (cmd_text.Length * 4);
						GMotion motion = GMotion.New(obj, frame, true);
						motion.SetMotionAlpha(1.0f, 0, 0, 40);
						motion.SetMotionAlpha(0f, 0, frame - 60, 60);
						OnAddUIObject();
						return frame;
					}
				case CATalk.CUSTOM_ACT_BLURON:
					{
						if (this._blur_screen != null)
						{
							// Any running blur fade is cleared first so the new fade does not
							// fight an unfinished one.
							GMotion.RemoveAllMotion(this._blur_screen);
							GMotion.New(this._blur_screen, 40, false).SetMotionAlpha(1, 0f);
						}
						return 30;
					}
				case CATalk.CUSTOM_ACT_BLUROFF:
					{
						if (this._blur_screen != null)
						{
							GMotion.RemoveAllMotion(this._blur_screen);
							GMotion.New(this._blur_screen, 40, false).SetMotionAlpha(0, 0f);
						}
						return 30;
					}

				case CATalk.CUSTOM_ACT_HELP_ON:
					try
					{
						GameObject obj_front = GetLayer(TalkPlayer.LAYER_FRONT);//ui_front;
						if (obj_front != null)
						{
							// Only one help focus exists at a time; the previous one is disposed
							// before a new one is made.
							if (this._help != null)
							{
								this._help.StartDispose();
								this._help = null;
							}
							CAHelpFocus cah = New<CAHelpFocus>("UICommon/Component/CAHelpFocus", obj_front.transform);

							// cmd_text must be a JSON object with x, y, w, h and text; a parse
							// failure lands in the empty catch and the act still returns 60.
							JObject jo_playinfo = (JObject)JsonConvert.DeserializeObject(cmd_text);

							int x = GJSConvert.ToInt32(jo_playinfo, "x");
							int y = GJSConvert.ToInt32(jo_playinfo, "y");
							int w = GJSConvert.ToInt32(jo_playinfo, "w");
							int h = GJSConvert.ToInt32(jo_playinfo, "h");
							string sText = GJSConvert.ToString(jo_playinfo, "text");

							cah.SetText(sText);
							cah.Width = w;
							cah.Height = h;
							this._help = cah;

							GUnity.SetXY(cah, x, y);

							OnAddUIObject();
						}
					}
					catch { }
					return 60;

				case CATalk.CUSTOM_ACT_HELP_OFF:
					if (this._help != null)
					{
						this._help.StartDispose();
						this._help = null;
					}
					return 60;
				case CATalk.CUSTOM_ACT_DISPATCH_EVENT:
					// Null or empty event names dispatch nothing.
					if (string.IsNullOrEmpty(cmd_text) == false)
					{
						dispatchEvent(cmd_text);
					}
					break;
			}
			return 0;
		}

		static Dictionary<string, int> bsi = new Dictionary<string, int>();
		protected override void HideLog()
		{
			this._isShowLog = false;
			this.go_log.ActiveOff();
		}
		protected override void ShowLog()
		{
			if (this._log == null)
			{
				return;
			}
			if (this.view_list_log == null)
			{
				return;
			}

			this._isShowLog = true;
			this.go_log.ActiveOn();

			// 하나도 만들어지지 않았을 경우 빈 것을 만들어 준다.
			if (this.view_list_log.CountLine <= 0)
			{
				GameObject emty = new GameObject();
				GScrollItemEmpty gsie = emty.AddComponent<GScrollItemEmpty>();
				this.view_list_log.AddLine(gsie);
			}

			// 새로 업데이트 한다.
			for (int i = this._log_index_last, n = _log.Count; i < n; i++)
			{
				TalkLog tl = _log[i];
				UILabel label_name;
				UILabel label_text;

				// create base game object
				GameObject line = new GameObject();

				// update data			
				label_name = CALabel.GetLabel("UICommon/Label/text_normal", line.transform);
				label_name.pivot = UIWidget.Pivot.TopLeft;
				label_name.fontSize = 20;
				label_name.depth = 40;
				label_name.width = 100;
				label_name.overflowMethod = UILabel.Overflow.ShrinkContent;
				GNGUI.SetText(label_name, string.Format("[86EFFE]{0}[-]", tl.Name));
				label_name.SetX(0);

				label_text = CALabel.GetLabel("UICommon/Label/text_normal", line.transform);
				label_text.pivot = UIWidget.Pivot.TopLeft;
				label_text.fontSize = 20;
				label_text.depth = 40;
				label_text.width = 800;
				label_text.overflowMethod = UILabel.Overflow.ResizeHeight;
				GNGUI.SetText(label_text, string.Format("{0}", tl.Text));
				label_text.SetX(110);

				// Line height is the printed text height, at least 23, plus 8: a 60-high text
				// gives 68, a 15-high one gives 31.
				this.view_list_log.AddLineFreeSize(line, Math.Max(label_text.printedSize.y, 23) + 8, 0, -14);

				this._log_index_last = i + 1;
			}

			// update scorll ui
			this.view_list_log.ResetPosition(true, -4f);
		}
	}
}
