/*
 * Runs the act scene's camera, scrolling background, timer and screen effects, driven by
 * UpdateByAC being called once per frame. Init links the character set, quest data, AC and stage
 * manager, and subscribes to stage manager events that switch the camera view mode or the map
 * limits. Each unpaused UpdateByAC call first advances the fades, cut-in, quake, game-over and
 * timer. It then eases nowCameraX/Y toward the current view mode's target and writes the camera
 * position. Last, it recomputes totalMidX and enemyFrontX from the characters, which the next
 * frame uses. LoadingBackGround starts a download whose completion callback builds or reuses
 * background texture objects and lays them out for wrapping. Static fields such as the map limits,
 * zoom, quake and game-over flag are shared across instances and reset in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenbenia.Unity;

namespace CA.Act{
	public class CsEnvironmentManager : Zenbenia.Unity.GMonoBehaviour {

		/// <summary>
		///  카메라 페이드 아웃 이펙트 이벤트
		/// </summary>
		public const string	EVENT_ACT_FIRE_CAMERA_FIX_EFFECT	= "onActFireCameraFixEffect";
		/// <summary>
		///  카메라 크기 변경됨
		/// </summary>
		public const string	EVENT_CHANGE_CAMERA_SIZE	= "onChangeCameraSize";

		// ----------------------------------------------------------------------
		/// 이벤트를 받는 스테이지 매니저
		[HideInInspector]
		public CsStageManager	_stageManager_listen	= null;

		// ----------------------------------------------------------------------
		/// 컷 인 연출일 때의 공용 FX 오브젝트
		public GameObject		cutInFxObj;
		public GameObject		cutIn_BackPat;
		public GameObject		cutIn_LineLight;
		public GameObject		cutIn_Texture;
		/// <summary>
		/// Fetched from cutIn_Texture in Awake; it stays hidden until a cut-in image has finished
		/// loading.
		/// </summary>
		private UITexture		cutIn_TextureTex;
		/// <summary>
		/// Counts down from 60 in CutInFX; zero means no cut-in is running.
		/// </summary>
		private int				cutInFrame	= 0;

		// ----------------------------------------------------------------------
		/// 카메라
		private const float		Z_MAIN_CAMERA	= -100;
		/// <summary>
		/// Its orthographic size is set only through CameraSize, and its position is rewritten on
		/// every unpaused UpdateByAC.
		/// </summary>
		public Camera  			mainCamera;
		/// <summary>
		/// May be null: UpdateByAC then stops after placing the camera, and ZoomUpdate treats the
		/// player spread as 0.
		/// </summary>
		private CsChrSet		_chr_set_linked;

		private AC				_ac;

		/// <summary>
		/// Chosen by the stage manager camera events; UpdateByAC uses it to pick where the camera's
		/// x eases to.
		/// </summary>
		private enum CameraViewMode {
			TOTAL_MID,
			ENEMY_VIEW,
			PLAYER_VIEW,
			DONT_MOVE,
			PLAYER_FRONT,
		}



		private ExQuestData		exQuestData;


		/// <summary>
		/// Static limits that Awake resets to these values; SetMapMoveLimit(false) widens them and
		/// MapMaxSetting_Position rebuilds them from the stage.
		/// </summary>
		public static int		mapMaxRightX		= 1750;
		public static int		mapMaxLeftX			= -450;

		/// <summary>
		/// Clamp for camera x in TOTAL_MID mode and TouchDrag; MapMaxSetting_Camera pulls it in as
		/// zoom grows.
		/// </summary>
		public 	static int		cameraMaxRight	= 1300;

		public GameObject		detailViewPrf;
		private GameObject		detailViewObj;
		private CsDetailView	detailViewScr;


		/// <summary>
		/// Set by StartGameOverEffect and cleared only in Awake; while true, every unpaused
		/// UpdateByAC advances GameOverFXAni.
		/// </summary>
		public static bool		nowGameOver		= false;

		public static int		cameraMaxLeft	= 0;	


		/// <summary>
		/// While positive, UpdateByAC only decrements it and skips every automatic camera move; the
		/// drop landing sets it to 30.
		/// </summary>
		private int				cameraMoveBlockFrame	= 0;

		private bool			debugControllerState;
		public	GameObject		debugController;

		private GameObject		backGroundObj;
		private GameObject		backGroundObj_Sky;

		public  GameObject		timePauseEffect;

		public	GameObject		blindAllBlack;

		public	GameObject		go_drop_shadow;

		// 클리어 페이드 아웃
		public	GameObject		gameClearFadeOutObjPrf;
		/// <summary>
		/// Created lazily, either at the clear close frame or by FadeInRequest; once it exists
		/// UpdateByAC calls UpdateManual on it every frame.
		/// </summary>
		private CsActFade		_fadeout_gameClear;

		// 페이드 아웃
		public  GameObject		fadeOutObj;
		private UISprite		fadeOutSpr;
		/// <summary>
		/// Runs 0 to 100 in UpdateFadeOut; the sprite alpha is fadeOutFrame / 100.
		/// </summary>
		private int				fadeOutFrame		= 0;

		// 퍼즈 UI
		public	GameObject		PauseUIPrf;
		private GameObject		PauseUIObj;
		public	GameObject		UiObjectControls;

		// 게임 오버 UI
		public	GameObject		GameOverPrf;
		private GameObject		GameOverObj;

		/// <summary>
		/// Resets the static quake state and snaps the zoom to 1 before anything reads them.
		/// </summary>
		public void Init(CsChrSet chr_set, ExQuestData exQuestData, AC actCore, CsStageManager sma) {
			_chr_set_linked = chr_set;
			this.exQuestData = exQuestData;
			_ac = actCore;

			// shake
			earthPower	= 0;
			earthFrameMax = 0;
			earthFrameNow = 0;

			// camera 배율 초기화
			this.SetZoomNormal();

			// Listeners are added only while no stage manager is linked, so a repeated Init keeps
			// the first manager and does not register the handlers twice.
			if (null == this._stageManager_listen) {
				this._stageManager_listen	= sma;

				this.eventManager.AddEventListener(this._stageManager_listen, "onActStageDirectingStart", StageManaCameraLimitOff);
				this.eventManager.AddEventListener(this._stageManager_listen, "onActStageDirectingEnd", StageManaCameraLimitOn);
				this.eventManager.AddEventListener(this._stageManager_listen, "onActCameraEnemyView", StageManaCameraEventEnemy);
				this.eventManager.AddEventListener(this._stageManager_listen, "onActCameraPlayerView", StageManaCameraEventPlayer);
				this.eventManager.AddEventListener(this._stageManager_listen, "onActCameraDontMove", StageManaCameraEventDont);
				this.eventManager.AddEventListener(this._stageManager_listen, "onActCameraPlayerFront", StageManaCameraEventPFront);
				this.eventManager.AddEventListener(this._stageManager_listen, "onActCameraTotalView", StageManaCameraEventTotal);
			}
		}
		// ----------------------------------------------------------------------
		public void StageManaCameraLimitOff(Zenbenia.Unity.GEvent evt) {
			SetMapMoveLimit(false);
		}
		public void StageManaCameraLimitOn(Zenbenia.Unity.GEvent evt) {
			SetMapMoveLimit(true);
		}
		public void StageManaCameraEventEnemy(Zenbenia.Unity.GEvent evt) {
			// The leftmost enemy x is captured once here, not every frame; ENEMY_VIEW then eases
			// toward this fixed value.
			SetEnemySleepPosition();
			cameraViewMode = CameraViewMode.ENEMY_VIEW;
		}
		public void StageManaCameraEventPlayer(Zenbenia.Unity.GEvent evt) {
			// Captures the rightmost living player x once; PLAYER_VIEW eases toward this snapshot
			// until another event refreshes it.
			SetPlayerAlivePosition();
			cameraViewMode = CameraViewMode.PLAYER_VIEW;
		}
		public void StageManaCameraEventDont(Zenbenia.Unity.GEvent evt) {
			cameraViewMode = CameraViewMode.DONT_MOVE;
		}
		public void StageManaCameraEventPFront(Zenbenia.Unity.GEvent evt) {
			// Same snapshot as PLAYER_VIEW, but PLAYER_FRONT sets camera x to it plus 900
			// directly, with no easing.
			SetPlayerAlivePosition();
			cameraViewMode = CameraViewMode.PLAYER_FRONT;
		}
		public void StageManaCameraEventTotal(Zenbenia.Unity.GEvent evt) {
			cameraViewMode = CameraViewMode.TOTAL_MID;
		}

		// ----------------------------------------------------------------------
		/// 컷인 처리.
		public void CutInStart(ChrState cs) {
			// Hiding the texture first keeps the previous character's image off screen until the
			// callback confirms the new one has a texture.
			GUnity.ActiveOff(this.cutIn_TextureTex);
			// The effect stays visible for 60 CutInFX calls; paused frames do not count because
			// UpdateByAC returns early.
			this.cutInFrame = 60;

			// Uses tid as the image name unless imgName is set.
			string imgName = cs.tid;
			if (!string.IsNullOrEmpty(cs.imgName)) {
				imgName = cs.imgName;
			}
			CAPlay.rsc.SetTextureBigImage(this.cutIn_TextureTex, imgName, delegate(Zenbenia.Unity.IO.GLoaderTexture gtx) {
				if(gtx.hasTexture) {
					GUnity.ActiveOn(this.cutIn_TextureTex);
				}
			}, 0, 0);

			this.cutInFxObj.SetActive(true);
		} 
		private void CutInFX() {
			// Does nothing at zero. Otherwise it decrements and hides the effect on the call that
			// reaches zero; from 60, that is the 60th call after CutInStart.
			if (this.cutInFrame == 0) {
				return;
			}
			this.cutInFrame--;
			if (this.cutInFrame == 0) {
				this.cutInFxObj.SetActive(false);
			}
		}

		// ----------------------------------------------------------------------
		/// 디테일 뷰 온오프
		public void SetDetailView(ChrState cs) {
			// Null or empty characters are ignored. The view is instantiated only once and later
			// calls just swap the shown character.
			if (cs == null || cs.empty) {
				return;
			}
			if (this.detailViewObj == null) {
				this.detailViewObj = GameObject.Instantiate(this.detailViewPrf, Vector3.zero, Quaternion.identity) as GameObject;
				this.detailViewObj.transform.SetParent(UiObjectControls.transform);
				ChangePos(this.detailViewObj.transform, Vector3.zero);
				ChangeScale(this.detailViewObj.transform, Vector3.one);

				this.detailViewScr = this.detailViewObj.GetComponentInChildren<CsDetailView>();
			}
			if (this.detailViewScr != null) {
				this.detailViewScr.SetChr(cs);
			}

			// Remembers which character's detail is open; SetDetailViewOff clears it.
			_ac.nowPauseSelectedChaConName = cs.chaCon.name;

		}
		public void SetDetailViewOff() {
			// Dropping both references makes the next SetDetailView build a fresh instance.
			Destroy(this.detailViewObj);
			this.detailViewObj	= null;
			this.detailViewScr	= null;

			_ac.nowPauseSelectedChaConName = string.Empty;

		}

		// ----------------------------------------------------------------------
		/// 디버그 컨트롤러
		public void DebugController() {
			// Does nothing when no controller object is assigned; otherwise AC.disableAI follows
			// the controller's visibility.
			if (this.debugController != null) {
				if (this.debugControllerState) {
					this.debugControllerState	= false;
					this.debugController.SetActive(false);
					AC.disableAI				= false;
				} else {
					this.debugControllerState	= true;
					this.debugController.SetActive(true);
					AC.disableAI				= true;
				}
			}
		}

		// ----------------------------------------------------------------------
		/// 배경 좌우로 2배로 늘림.
		private void SetBackGroundMultiple() {
			// Places each ground slot 2048 apart at double scale. With three ground files, slots
			// 0–2 and 3–5 hold the same images, so the pattern repeats every 3 × 2048 = 6144
			// units.
			for (int i = 0; i < this.backGroundTex.Length; ++i) {
				Zenbenia.Unity.GMonoBehaviour.ChangePos(this.backGroundTex[i].transform, new Vector3(2048 * i, 0, 0));
				Zenbenia.Unity.GMonoBehaviour.ChangeScale(this.backGroundTex[i].transform, new Vector3(2.0f, 2.0f, 1.0f));
			}
			for (int i = 0; i < this.backGroundTex_Sky.Length; ++i) {
				// Sky slots are also 2048 apart but shifted left 512; two sky files give a 2 ×
				// 2048 = 4096 period.
				Zenbenia.Unity.GMonoBehaviour.ChangePos(this.backGroundTex_Sky[i].transform, new Vector3(-512 + 2048 * i, 0, 0));
				Zenbenia.Unity.GMonoBehaviour.ChangeScale(this.backGroundTex_Sky[i].transform, new Vector3(2.0f, 2.0f, 1.0f));
			}
			// 한 장 크기 * 2
			this.backImgSizeX		= 3072 * 2;
			// These periods are the step sizes UpdateCamearPerBackGround uses to jump the
			// background roots.
			this.backSkyImgSizeX	= 2048 * 2;
		}

		// ----------------------------------------------------------------------
		/// 카메라-사이즈 변경
		public	float CameraSize {
			set{
				// A zero or negative size is raised to 0.01, because an orthographic size must
				// stay positive; listeners receive the value actually applied.
				if (value <= 0f) {
					value = 0.01f;
				}
				this.mainCamera.orthographicSize = value;

				// 이벤트 발송
				this.dispatchEvent<float>(EVENT_CHANGE_CAMERA_SIZE, value);
			}
		}
		public void SetZoomOut(float zo) {
			// Only the target changes; ZoomUpdate eases zoomOutNow toward it. The y offset grows
			// 200 per unit of zoom, for example 1.5 gives 100.
			zoomOutTarget	= zo;
			zoomCameraY		= (zoomOutTarget - 1.0f) * 200;
		}
		public void SetZoomNormal() {
			// Snaps the current zoom to 1 at once without touching zoomOutTarget, so the next
			// ZoomUpdate eases back toward the target.
			zoomOutNow = 1f;
			this.CameraSize = 1;
		}

		/// 배율 업데잇트
		private void ZoomUpdate(bool isNormal) {
			// Normal mode zooms out further when the players spread past 412 units, but never
			// closer than zoomOutTarget. Example: spread 824 and target 1 give closeup 2; from
			// zoom 1 one call adds (2 − 1) × 0.06, giving 1.06.
			if (isNormal) {
				float closeup = zoomOutTarget;
				float considScale = (null == _chr_set_linked) ? 0f : _chr_set_linked.maxDistance_PL;
				if (considScale > MAX_DIST_PLAYER_CHRS_FOR_CAMERA) {
					closeup = considScale / MAX_DIST_PLAYER_CHRS_FOR_CAMERA;
					if (zoomOutTarget > closeup) {
						closeup = zoomOutTarget;
					}
				}
				zoomOutNow += (closeup - zoomOutNow) * CAMERA_ZOOM_SPEED_NORMAL;
			} else if (System.Math.Abs(AC.cameraWork.z) > 0.01f) {
				zoomOutNow += (AC.cameraWork.z - zoomOutNow) * CAMERA_ZOOM_SPEED_STATIC;
			}
			// The cap applies after either branch; there is no lower bound here apart from the
			// CameraSize clamp.
			zoomOutNow = System.Math.Min(MAX_CAMERA_ZOOM, zoomOutNow);
			this.CameraSize = zoomOutNow;
			// 카메라 범위
			this.MapMaxSetting_Camera();
		}

		// ----------------------------------------------------------------------
		/// 카메라 흔들기
		private static	int	earthPower;
		/// <summary>
		/// Shared by every instance; a new SetEarthquake replaces a running quake instead of adding
		/// to it.
		/// </summary>
		private static	int earthFrameMax;
		private static	int earthFrameNow;	
		/// <summary>
		/// Amplitude decays linearly over the frames. For power 20 and frame 10, the first frame
		/// shakes within ±20 and the last within ±2. A frame count of 0 or less produces no shake.
		/// </summary>
		public static void SetEarthquake(int power, int frame) {
			earthPower		= power;
			earthFrameMax	= frame;
			earthFrameNow	= frame;
		}	

		public override void Awake() {
			this.blindAllBlack.SetActive(false);

			this.fadeOutObj.SetActive(false);

			// 컷 인 이펙트
			cutInFxObj.SetActive(false);

			this.cutIn_TextureTex = this.cutIn_Texture.GetComponent<UITexture>();

			// 첫 번째 바뀜 배율 세팅
			zoomOutTarget = 1f;

			// Static fields keep their values across scene loads, so a new act has to reset them
			// here.
			nowGameOver = false;
			// 양쪽 진짜 끝
			CsEnvironmentManager.mapMaxRightX = 1750;
			CsEnvironmentManager.mapMaxLeftX = -450;
			cameraMaxLeft = 0;
			cameraMaxRight = 1300;

			this.timePauseEffect.SetActive(false);

			this.go_drop_shadow.SetActive(false);

			// Found by name; the scene must contain objects with these exact names, because the
			// background code uses them without null checks.
			this.backGroundObj		= GameObject.Find("BackGroundTexture");
			this.backGroundObj_Sky	= GameObject.Find("BackGroundTexture_Sky");

			// The objects in RealTerminate are kept only when running in the Windows editor.
			if (Application.platform != RuntimePlatform.WindowsEditor) {
				foreach(GameObject go in this.RealTerminate) {
					Destroy(go);
				}
			}
		}

		// ----------------------------------------------------------------------
		public override void Start() {
			// 디버그 컨트롤러 끄고
			if (this.debugController != null) {
				this.debugController.SetActive(false);
			}
		}

		/// 어탁 BGM 시작
		public void ActBgmStart() {
			// Without quest data, or when it names no BGM, no music starts.
			if (null == exQuestData) {
				return;
			}
			if (!string.IsNullOrEmpty(exQuestData.actBgm)) {
				CAPlay.snd.BGMPlay(exQuestData.actBgm);
			}
		}
		/// <summary>
		/// False from LoadingBackGround until its download callback has placed the textures;
		/// callers can poll it.
		/// </summary>
		public bool	isSetBG { get; private set; }

		/// 배경 다운로드
		public void LoadingBackGround(
			string[] backGroundFileName, 
			string[] backGroundSkyFildName, 
			int mapLength,
			bool bClearMemory
		) {
			AC.stageLength	= mapLength;

			this.isSetBG = false;

			// Only the first ground file name decides reuse, so a change in later names alone
			// keeps the old textures.
			bool b_equal_prev_bg = this.beforeBackGroundFileName.Equals(backGroundFileName[0]);

			if (!b_equal_prev_bg) {
				// 저장된 거 모두 클리어
				for (int i = 0; i < this.backGroundTex.Length; ++i) {
					if (this.backGTex[i] != null) {
						this.backGTex[i].Dispose();
					}
				}
				for (int i = 0; i < this.backGroundTex_Sky.Length; ++i) {
					if (this.backGTex_Sky[i] != null) {
						this.backGTex_Sky[i].Dispose();
					}
				}

				if (bClearMemory) {
					CAPlay.rsc.ClearTexturePool(true);
					Resources.UnloadUnusedAssets();
				}
			}

			this.beforeBackGroundFileName = backGroundFileName[0];

			// Short stages are raised to a 3276 minimum, for example 2000 becomes 3276.
			if(AC.stageLength < 3276) {
				AC.stageLength = 3276;
			}

			// Stays true until OnEndDownloadBackground finishes.
			AC.miniFileDownloading = true;
			List<string> fileNameList	= new List<string>();
			fileNameList.AddRange(backGroundFileName);
			fileNameList.AddRange(backGroundSkyFildName);

			// 원본 넣기 
			for (int i = 0, iMax = fileNameList.Count; i < iMax; ++i) {
				// Only the download list gets the folder prefix; the callback still receives the
				// bare names and adds the full data path itself.
				fileNameList[i] = string.Format("ActBackGround/{0}", fileNameList[i]);
			}

			UI.DisplayFileDownloadMini mini =  UI.DisplayFileDownloadMini.NewOnline(fileNameList, delegate() {
				// The captured reuse flag tells the callback whether to build new texture objects
				// or reposition the kept ones.
				OnEndDownloadBackground(backGroundFileName, backGroundSkyFildName, b_equal_prev_bg);
			});
			GNGUI.BringForward(mini);
		}

		private void OnEndDownloadBackground(
			string[] backGroundFileName,
			string[] backGroundSkyFildName,
			bool b_equal_bg
		) {
			List<Zenbenia.Unity.IO.GLoaderTexture> load_list = new List<Zenbenia.Unity.IO.GLoaderTexture>();
			Zenbenia.Unity.IO.GLoaderTexture gltBg = null;
			for (int i = 0; i < backGroundFileName.Length; ++i) {

				if (!b_equal_bg) {
					// One loaded texture per file, shared by both slots built in the inner loop.
					gltBg = CAPlay.rsc.GetTexture(CAPath.data_path + "ActBackGround/" + backGroundFileName[i], true);
					load_list.Add(gltBg);
				}

				// 카메라 왼쪽 배경
				// 카메라 오른쪽 배경
				int[] iIter	= { i, (i + backGroundFileName.Length) };
				for (int k = 0, kMax = iIter.Length; k < kMax; ++k) {

					Zenbenia.Unity.GTextureObject gtx;

					if (!b_equal_bg) {
						gtx = Zenbenia.Unity.GTextureObject.NewWith(gltBg, "backGround_" + iIter[k]);
						Zenbenia.Unity.GUnity.AddChildTo(gtx.gameObject, this.backGroundTex[iIter[k]], true);
						this.backGTex[iIter[k]] = gtx;
					} else {
						gtx = this.backGTex[iIter[k]];
					}

					// 고정 위치 값은 이 시점에서는 여기에
					Zenbenia.Unity.GMonoBehaviour.ChangePos(gtx.transform, new Vector3(0, 0, 110));
					Zenbenia.Unity.GMonoBehaviour.ChangeScale(gtx.transform, Vector3.one);
				}
			}

			for (int i = 0; i < backGroundSkyFildName.Length; ++i) {

				if (!b_equal_bg) {
					gltBg	= CAPlay.rsc.GetTexture(CAPath.data_path + "ActBackGround/" + backGroundSkyFildName[i], true);
					load_list.Add(gltBg);
				}

				// 카메라 왼쪽 배경
				// 카메라 오른쪽 배경
				int[] iIter	= { i, (i + backGroundSkyFildName.Length) };
				for (int k = 0, kMax = iIter.Length; k < kMax; ++k) {

					Zenbenia.Unity.GTextureObject gtx;

					if (!b_equal_bg) {
						gtx = Zenbenia.Unity.GTextureObject.NewWith(gltBg, "backGround_Sky_" + iIter[k]);
						Zenbenia.Unity.GUnity.AddChildTo(gtx.gameObject, this.backGroundTex_Sky[iIter[k]], true);
						this.backGTex_Sky[iIter[k]] = gtx;
					} else {
						gtx = this.backGTex_Sky[iIter[k]];
					}

					// 고정 위치 값은 이 시점에서는 여기에
					Zenbenia.Unity.GMonoBehaviour.ChangePos(gtx.transform, new Vector3(0, 0, 112));
					// Scales the sky so it renders 1024 wide, for example a 512-wide texture gets
					// scale 2; a width of 0 falls back to 1.
					float scaleXY = gtx.width == 0 ? 1 : 1024.0f / gtx.width;
					Zenbenia.Unity.GMonoBehaviour.ChangeScale(gtx.transform, new Vector3(scaleXY, scaleXY, 1));
				}
			}

			// 메모리에서 삭제
			foreach (Zenbenia.Unity.IO.GLoaderTexture gl in load_list) {
				CAPlay.rsc.RemoveTextureFromPool(gl);
			}
			Resources.UnloadUnusedAssets();

			// Applies the 2048 spacing and the wrap periods after each slot's local position and
			// scale are set.
			this.SetBackGroundMultiple();

			Zenbenia.Unity.GMonoBehaviour.ChangePos(this.backGroundObj.transform, new Vector3(-1024.0f, BG_Y, 0.0f));
			Zenbenia.Unity.GMonoBehaviour.ChangeScale(this.backGroundObj.transform, Vector3.one);

			AC.miniFileDownloading = false;
			this.isSetBG = true;
		}

		/// 사이드 이펙트. 스테이지의 앞 뒤 범위 지정. 어탁의 좌우 끝 을 지정한다.
		public void MapMaxSetting_Camera() {
			// Skipped while the stage manager moves characters directly, or before Init links AC.
			if ((_ac == null) || (_ac.mng_stage.is_direct_chr_move)) {
				return;
			}
			if (AC.cameraWork.z == 0.0f) {
				// Each edge moves inward by 512 per unit of zoom above 1. With start 0, length
				// 3276 and zoom 1.5, the limits become 256 and 3020. A nonzero cameraWork.z takes
				// precedence over zoomOutNow.
				cameraMaxLeft = (int)(AC.stageStartPoint + 512 * (zoomOutNow - 1.0f));
				cameraMaxRight = (int)(AC.stageStartPoint + AC.stageLength - 512 * (zoomOutNow - 1.0f));
			} else {
				cameraMaxLeft = (int)(AC.stageStartPoint + 512 * (AC.cameraWork.z - 1.0f));
				cameraMaxRight = (int)(AC.stageStartPoint + AC.stageLength - 512 * (AC.cameraWork.z - 1.0f));
			}
		}
		public void MapMaxSetting_Position() {
			// Characters may go 512 past either end of the stage.
			mapMaxLeftX		= AC.stageStartPoint - 512;
			mapMaxRightX	= AC.stageStartPoint + AC.stageLength + 512;

			Debug.LogWarning("============================================= mapMaxRightX : " + mapMaxRightX + " ( AC.stageStartPoint : " + AC.stageStartPoint + " , AC.stageLength : " + AC.stageLength + " ) ");
		}
		/// 카메라 움직이는 방향에 따라서 배경 연산
		public void UpdateCamearPerBackGround() {
			// Integer division snaps the ground root by whole periods. Example: camera x 13000 and
			// period 6144 give multiX 2, so the root moves to −1024 + 12288 = 11264. Truncation
			// toward zero keeps negative x in period 0.
			int multiX = (int)this.nowCameraX / (int)this.backImgSizeX;
			Zenbenia.Unity.GMonoBehaviour.ChangePos(this.backGroundObj.transform, new Vector3(-1024.0f + this.backImgSizeX * multiX, BG_Y, 0));

			// The sky scrolls at 0.8 of camera speed and jumps one period every five periods of
			// camera travel. Example: x 25000 and period 4096 give 20000 + 4096.
			float offsetSkyBg = this.nowCameraX * 0.8f;
			int multiSkyX = (int)this.nowCameraX / (int)(this.backSkyImgSizeX * 5);
			Zenbenia.Unity.GMonoBehaviour.ChangePos(this.backGroundObj_Sky.transform, new Vector3(offsetSkyBg + this.backSkyImgSizeX * multiSkyX, BG_Y, 0));
		}


		private void UpdateClearAnimation() {
			// Runs only after the stage is marked failed; the counter is never reset here.
			if (!ACStatus.clearTimeOverFailed) {
				return;
			}
			this.clearAniFrame++;
			if (!ACSetting.isBout) {
				if (this.clearAniFrame == CLEAR_CLOSE_START_FRAME) {
					this._fadeout_gameClear = CsActFade.New(this.gameClearFadeOutObjPrf, this.UiObjectControls.transform);
				}
				// From frame 180 the white overlay's alpha rises over 60 frames, for example frame
				// 210 gives 0.5, and stays at 1 afterwards. Bout mode skips all of this.
				if (this.clearAniFrame >= CLEAR_CLOSE_START_FRAME) {
					// 페이드아웃을 시작하는 타이밍이 되었음... 60프레임 동안 페이드아웃
					float trans = (this.clearAniFrame - CLEAR_CLOSE_START_FRAME) / 60.0f;
					if (trans > 1.0f) {
						trans = 1.0f;
					}

					if (this._fadeout_gameClear != null && this._fadeout_gameClear.sprite != null) {
						this._fadeout_gameClear.sprite.color = new Color(1, 1, 1, trans);
					}
				}
			}
		}

		/// 페이드 인의 요청.
		public void FadeInRequest() {
			// Creates the fade object if needed, so a fade-in works even before any clear.
			if (null == this._fadeout_gameClear) {
				this._fadeout_gameClear = CsActFade.New(this.gameClearFadeOutObjPrf, this.UiObjectControls.transform);
			}
			this._fadeout_gameClear.FadeInRequest();
		}

		/// 페이드 아웃의 요청.
		public void FadeOutRequest() {
			// Does nothing if no fade object exists yet.
			if (this._fadeout_gameClear != null) {
				this._fadeout_gameClear.FadeOutRequest();
			}
		}

		/// 특별한 페이드 아웃
		public void SetFadeOutSpecial() {
			// One-way switch; from then on every unpaused UpdateByAC advances UpdateFadeOut.
			this.specialFadeOut = true;
		}
		private bool	specialFadeOut = false;
		/// 페이드 아웃 효과
		private void UpdateFadeOut() {
			try {
				// The first call shows the object, caches the sprite and starts at alpha 0; each
				// later call adds 0.01 until the 100th call reaches full white.
				if (this.fadeOutFrame == 0) {
					this.fadeOutObj.SetActive(true);
					this.fadeOutSpr = this.fadeOutObj.GetComponentInChildren<UISprite>();
					Color c = Color.white;
					c.a = this.fadeOutFrame / 100.0f;
					this.fadeOutSpr.color = c;
				}
				if (this.fadeOutFrame < 100) {
					this.fadeOutFrame++;
					Color c = Color.white;
					c.a = this.fadeOutFrame / 100.0f;
					this.fadeOutSpr.color = c;
				}
			} catch {
			}
		}

		// ----------------------------------------------------------------------
		public void UpdateByAC() {
			// Pause 상태면 패스
			if (AC.hitAllPause > 0) {
				// Returning here freezes every per-frame effect below, including the cut-in
				// countdown, quake, game-over frames, timer and camera easing.
				return;
			}

			// Specail Fade Out
			if (this.specialFadeOut) {
				this.UpdateFadeOut();
			}

			// 클리어 대기중
			this.UpdateClearAnimation();

			// 카메라에 따라서 배경 옮기기
			this.UpdateCamearPerBackGround();

			// 컷 인 이펙트 업데이트
			this.CutInFX();

			// Records the position written on the previous frame, before this frame's move.
			AC.mainCameraPosition	= mainCamera.transform.localPosition;

			float earthQuakeDeltaX = 0.0f;
			// 카메라 흔들기
			if (CsEnvironmentManager.earthFrameNow > 0) {
				// The amplitude shrinks as earthFrameNow counts down; because earthFrameNow > 0 is
				// checked first, earthFrameMax is never 0 here.
				earthQuakeDeltaX = CsEnvironmentManager.earthPower * ((float)CsEnvironmentManager.earthFrameNow / (float)CsEnvironmentManager.earthFrameMax);
				// The same random offset is later added to both camera x and y.
				earthQuakeDeltaX = UnityEngine.Random.Range(earthQuakeDeltaX * -1.0f, earthQuakeDeltaX);
				CsEnvironmentManager.earthFrameNow--;
				if (CsEnvironmentManager.earthFrameNow == 0) {
					// The state is cleared once the last frame is used, ending the shake.
					CsEnvironmentManager.earthPower		= 0;
					CsEnvironmentManager.earthFrameMax	= 0;
					CsEnvironmentManager.earthFrameNow	= 0;
				}
			}

			if (CsEnvironmentManager.nowGameOver) {
				this.GameOverFXAni();
			}

			// 타이머 업데이트
			this.UpdateMainTimmer();

			// The clear or fade object is driven manually every unpaused frame once it exists.
			if (this._fadeout_gameClear != null) {
				this._fadeout_gameClear.UpdateManual();
			}

			if (this.cameraMoveBlockFrame > 0) {
				this.cameraMoveBlockFrame--;
			} else if (this.cameraAutoX && !ACStatus.nowPause) {
				// P 캐릭터가 후퇴할 때 = 적들이 침체 상태일 때
				if (this.cameraViewMode == CameraViewMode.ENEMY_VIEW) {
					// Both branches move 10% of the remaining gap per frame. For example, x 1000
					// toward 500 becomes 950 and then 905.
					if (this.nowCameraX > CsEnvironmentManager.enemySleepLeft) {
						this.nowCameraX -= (this.nowCameraX - CsEnvironmentManager.enemySleepLeft) * 0.1f;
					} else if (this.nowCameraX < CsEnvironmentManager.enemySleepLeft) {
						this.nowCameraX += (CsEnvironmentManager.enemySleepLeft - this.nowCameraX) * 0.1f;
					}
				// P 캐릭터가 전진할 때 = 한 방향 전진 중 일 때
				} else if (this.cameraViewMode == CameraViewMode.PLAYER_VIEW) {
					if (this.nowCameraX > CsEnvironmentManager.playerMostRight) {
						this.nowCameraX -= (this.nowCameraX - CsEnvironmentManager.playerMostRight) * 0.1f;
					} else if (this.nowCameraX < CsEnvironmentManager.playerMostRight) {
						this.nowCameraX += (CsEnvironmentManager.playerMostRight - this.nowCameraX) * 0.1f;
					}
				// 배전 조절 같은거.
				} else if (this.cameraViewMode == CameraViewMode.TOTAL_MID) {
					// Scripted camera work eases x and y at 0.14 per frame, and the zoom follows
					// cameraWork.z.
					if (AC.cameraWork != Vector3.zero) {
						if (this.nowCameraX > AC.cameraWork.x) {
							this.nowCameraX -= (this.nowCameraX - AC.cameraWork.x) * 0.14f;
						} else if (this.nowCameraX < AC.cameraWork.x) {
							this.nowCameraX += (AC.cameraWork.x - this.nowCameraX) * 0.14f;
						}

						if (this.nowCameraY > AC.cameraWork.y) {
							this.nowCameraY -= (this.nowCameraY - AC.cameraWork.y) * 0.14f;
						} else if (this.nowCameraY < AC.cameraWork.y) {
							this.nowCameraY += (AC.cameraWork.y - this.nowCameraY) * 0.14f;
						}

						this.ZoomUpdate(false);
					} else {
						if (this.nowCameraX > this.totalMidX) {
							this.nowCameraX -= (this.nowCameraX - this.totalMidX) * 0.1f;
						} else if (this.nowCameraX < this.totalMidX) {
							this.nowCameraX += (this.totalMidX - this.nowCameraX) * 0.1f;
						}

						if (this.nowCameraY > this.defaultY) {
							this.nowCameraY -= (this.nowCameraY - this.defaultY) * 0.1f;
						} else if (this.nowCameraY < this.defaultY) {
							this.nowCameraY += (this.defaultY - this.nowCameraY) * 0.1f;
						}

						// Vector3 equality is approximate, so tiny leftovers are zeroed;
						// MapMaxSetting_Camera compares z to exactly 0 and then uses zoomOutNow.
						AC.cameraWork = Vector3.zero;
						this.ZoomUpdate(true);
					}
					// The edge clamp is applied only in TOTAL_MID mode.
					if (this.nowCameraX < CsEnvironmentManager.cameraMaxLeft) {
						this.nowCameraX = CsEnvironmentManager.cameraMaxLeft;
					} else if (this.nowCameraX > CsEnvironmentManager.cameraMaxRight) {
						this.nowCameraX = CsEnvironmentManager.cameraMaxRight;
					}
				// 움직이지 않 고정
				} else if (this.cameraViewMode == CameraViewMode.DONT_MOVE) {
				// P 캐릭터 맨 앞만 보기
				} else if (this.cameraViewMode == CameraViewMode.PLAYER_FRONT) {
					// Jumps straight to 900 ahead of the snapshot with no easing or clamp.
					this.nowCameraX = CsEnvironmentManager.playerMostRight + PLAYER_FRONT_ADD;
				}
			}

			// 배율 보정
			float zoomFixOffsetY = 0.0f;
			// Past zoom 2.1 the camera rises by 309.0909 per extra unit, for example zoom 3.2
			// gives about 340.
			if (zoomOutNow > 2.1f) {
				float fixZ = zoomOutNow - 2.1f;
				zoomFixOffsetY = fixZ * 309.0909f;
			}

			// This frame's camera position; DropEffectAnimation may overwrite it below.
			ChangePos(mainCamera.transform, new Vector3(this.nowCameraX + earthQuakeDeltaX, this.nowCameraY + this.zoomCameraY + earthQuakeDeltaX + zoomFixOffsetY, Z_MAIN_CAMERA));
			// Without a character set, totalMidX and enemyFrontX keep their old values.
			if (_chr_set_linked == null) {
				// 리턴
				return;
			}

			#region x축 여백 

			float enemyX = 999999f; 
			bool enemyNotF = true;
			
			for (int i = 0, max = this._chr_set_linked.CountEnemy; i < max; ++i) {
				ChrState cs = this._chr_set_linked.GetEnemy(i);
				if (cs.empty) {
					continue;
				}
				// Only characters in states 0 and 3 count toward the camera targets.
				if (cs.state != 0 && cs.state != 3) {
					continue;
				}
				if (cs.x < enemyX) {
					enemyX = cs.x - cs.damageRange.x;
					enemyNotF = false;
				}
			}
			
			// Starts below any real x so the first counted player wins.
			float playerX = -999999f; 
			bool playerNotF = true;

			for (int i = 0, iMax = this._chr_set_linked.CountPlayer; i < iMax; ++i) {
				ChrState cs = this._chr_set_linked.GetPlayer(i);
				if (cs.empty) {
					continue;
				}
				if (cs.state != 0 && cs.state != 3) {
					continue;
				}
				if (cs.x > playerX) {
					playerX = cs.x;
					playerNotF = false;
				}
			}
			// Positions outside −1000..99000, including the sentinel when no player counted, are
			// replaced by enemyX.
			if (playerX < -1000 || playerX > 99000) {
				playerX = enemyX;
			}

			// When nothing counts, totalMidX keeps its last value.
			if (enemyNotF && playerNotF) {

			} else if(enemyNotF) {
				this.totalMidX = playerX;
			} else if (playerNotF) {
				this.totalMidX = enemyX;
			} else {
				// Far apart means following the player; close means the midpoint. Player 400 and
				// enemy 1000 give 700; player 0 and enemy 2000 give 0.
				if (System.Math.Abs(enemyX - playerX) > 1024) {
					this.totalMidX = playerX;
				} else {
					this.totalMidX = (playerX + enemyX) * 0.5f;
				}
			}

			// The smallest front edge (x minus damageRange.x) among counted enemies;
			// DropEffectAnimation uses it.
			this.enemyFrontX = 999999;
			for (int i = 0; i < this._chr_set_linked.CountEnemy; ++i) {
				ChrState cs = this._chr_set_linked.GetEnemy(i);
				if (cs.empty) {
					continue;
				}
				if (cs.state != 0 && cs.state != 3) {
					continue;
				}
				if (this.enemyFrontX > cs.x - cs.damageRange.x) {
					this.enemyFrontX = cs.x - cs.damageRange.x;
				}
			}
			if (this.enemyFrontX > 999999) {
				this.enemyFrontX = this.mainCamera.transform.localPosition.x;
			}

			// While a drop runs, automatic camera x is turned off for the next frame.
			if (ACStatus.timePauseCaster.isDrop) {
				this.DropEffectAnimation();
				this.cameraAutoX = false;
			} else {
				this.cameraAutoX = true;
			}
			#endregion
		}

		private void DropEffectAnimation() {
			// Runs a timeline keyed on the caster's time. The camera is placed with SetXYZ after
			// UpdateByAC's ChangePos, so these positions win for the frame.
			int nowTime = ACStatus.timePauseCaster.time;
			ChrState cs = ACStatus.timePauseCaster.cs;
			if (cs == null) {
				return;
			}
			if (nowTime == 1) {
				// At time 1 the character is placed at camera x, high in the air, and two
				// camera-fixed effects start 100 left and right.
				this.go_drop_shadow.SetActive(true);
				cs.x = this.nowCameraX;
				cs.y = -60;
				cs.air = 6000.0f;
				this.dispatchEvent(EVENT_ACT_FIRE_CAMERA_FIX_EFFECT, new CsFxManager.EvtEffectCamFix(20025, -100));
				this.dispatchEvent(EVENT_ACT_FIRE_CAMERA_FIX_EFFECT, new CsFxManager.EvtEffectCamFix(20026, 100));
				CAPlay.snd.SFXPlay(string.Format("Snd/{0}.mp3", "flame_long_01"));
			} else if (4 <= nowTime && nowTime <= 14) {
				// Times 4–14 slide the character right and down while the camera looks 3420
				// higher. At 4 the offset is (−300, z 3717); at 14 it is (400, z 2917).
				float offsetX = -300 + 70 * (nowTime - 4);
				float offsetZ = 358 - 80 * (nowTime - 4);
				GUnity.SetXYZ(
					mainCamera, 
					this.nowCameraX, 
					this.nowCameraY + 3420, 
					Z_MAIN_CAMERA);
				cs.SetPos(this.nowCameraX + offsetX, -60, 3359 + offsetZ);
			} else if (nowTime <= 27) {
				GUnity.SetXYZ(
					mainCamera, 
					this.nowCameraX, 
					this.nowCameraY + 3420, 
					Z_MAIN_CAMERA);
				cs.SetPos(this.nowCameraX, -60, 5000);
				if (nowTime == 27) {
					go_drop_shadow.SetActive(false);
				}
			} else if (nowTime <= 53) {
				GUnity.SetXYZ(
					mainCamera, 
					this.nowCameraX, 
					this.nowCameraY, 
					Z_MAIN_CAMERA);
				if (nowTime <= 34) {
					cs.SetPos(this.nowCameraX, -60, 3000);
				} else if (nowTime == 35) {
					cs.SetPos(this.nowCameraX - 280, -60, 260);
				} else if (nowTime == 36) {
					cs.SetPos(this.nowCameraX - 240, -60, 225);
				} else if (nowTime == 37) {
					cs.SetPos(this.nowCameraX - 200, -60, 175);
				} else if (nowTime == 38) {
					cs.SetPos(this.nowCameraX - 160, -60, 135);
				} else if (nowTime == 39) {
					cs.SetPos(this.nowCameraX - 120, -60, 100);
				} else if (nowTime == 40) {
					cs.SetPos(this.nowCameraX - 80, -60, 65);
				} else if (nowTime == 41) {
					cs.SetPos(this.nowCameraX - 40, -60, 30);
				} else {
					cs.SetPos(this.nowCameraX, -60, 1.1f);	// cam work 불가능한 좌표
				}
			} else if (nowTime == 54) {
				GUnity.SetXYZ(
					mainCamera, 
					this.nowCameraX, 
					this.nowCameraY + 300, 
					Z_MAIN_CAMERA);
				cs.coolTimeAI = 50;
				cs.SetPos(this.nowCameraX, -60, 0);
				cs.frameDisableControl = 40;
				this.cameraMoveBlockFrame = 30;

				float x = GUnity.x(cs.chaCon);
				float y = GUnity.y(cs.chaCon);
				CsFxManager.EvtEffect evt = new CsFxManager.EvtEffect(20004, "start:ef1,cb0,d20,xs220,ys200", true, x, y);
				
				this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", evt);
				cs.SetAction(ACTION.DROP2, 0);

				ACStatus.timePauseCaster.Clear();
				go_drop_shadow.SetActive(false);
				this.timePauseEffect.SetActive(false);
			}

			if (nowTime > 28) {	// Camera 범위 밖일 때 좌표 갱신
				// After time 28, if the enemy front is within 200 of the left map limit, the
				// character is kept from standing past it.
				if (enemyFrontX < mapMaxLeftX + 200) {
					if (enemyFrontX < cs.x) {
						cs.x = enemyFrontX;
					}
				}
			}
		}


		// ----------------------------------------------------------------------
		/// 화면 스크롤
		public void TouchDrag(float x, float y) {
			// Drag scrolling works only while paused, and the y movement is ignored.
			if (!ACStatus.nowPause) {
				return;
			}

			// A positive drag moves the camera left, then it is clamped to the camera limits.
			this.nowCameraX -= x;
			
			if (this.nowCameraX < cameraMaxLeft) {
				this.nowCameraX = cameraMaxLeft;
			} else if (this.nowCameraX > cameraMaxRight) {
				this.nowCameraX = cameraMaxRight;
			}
		}

		// ----------------------------------------------------------------------
		/// 클릭 - Debug
		public void Click_DebugModeOnOff() {
			// Flips the global debug flag and shows a toast with 240 as its second argument.
			if (CAApp.DebugMode) {
				CA.UI.CAToast.New("Debug Mode [ff0000]OFF[-]", 240);
				CAApp.DebugMode = false;
			} else {
				CAApp.DebugMode	= true;
				CA.UI.CAToast.New("Debug Mode [00ff00]ON[-]", 240);
			}
		}
		/// 클릭 - Pause
		public void Click_PauseButton() {
			if (this._ac != null) {
				this._ac.UI_Click_Pause();
			}
		}
		public void Click_BattlePauseButton() {
			if (this._ac != null) {
				this._ac.UI_Click_PauseBattle();
			}
		}

		/// 퍼즈 UI 온
		public void OnACPause() {
			// Each call creates a new pause UI; PauseUIObj keeps only the latest, which Continue
			// or GiveUp destroy.
			this.PauseUIObj = Instantiate(this.PauseUIPrf, Vector3.zero, Quaternion.identity) as GameObject;
			GUnity.AddChildTo(this.PauseUIObj, this.UiObjectControls, true);

			CsPauseUI pauseUiScr = this.PauseUIObj.GetComponent<CsPauseUI>();

			string nowQuestGroup = string.Empty;
			string nowQuestName	 = string.Empty;
			// Bout and PVP show fixed labels, otherwise the quest's group and name; an unknown
			// quest id gives empty text. The stage number is shown starting at 1.
			if (ACSetting.isBout) {
				nowQuestGroup = "[FF0000]BATTLE[-]";
				nowQuestName = CAText.Get("TXT_BOUT");
			} else if (ACSetting.isPVP) {
				nowQuestGroup = "[FF0000]PVP[-]";
				// Mode 11 uses one text key and every other PVP mode uses the other.
				nowQuestName = ACSetting.MODE == 11 ? CAText.Get("WAR_PILLAGE") : CAText.Get("WAR_GENERAL");
			} else {
				CACFG_Quest cq = CACFG_Quest.Get(this._ac.mng_load.nowSelectedQuestTid);
				nowQuestGroup	= (cq != null) ? CACFG_Quest.GetQuestGroupText(cq.Group) : string.Empty;
				nowQuestName	= (cq != null) ? cq.Name : string.Empty;
			}
			pauseUiScr.SetText(nowQuestGroup,
				nowQuestName,
				AC.nowStageNum + 1,
				this._ac.mng_stage.GetMaxStageCnt());
		}
		public void OnACPauseBattle() {
			this.PauseUIObj = Instantiate(this.PauseUIPrf, Vector3.zero, Quaternion.identity) as GameObject;
			GUnity.AddChildTo(this.PauseUIObj, this.UiObjectControls, true);

			CsPauseUI pauseUiScr = this.PauseUIObj.GetComponent<CsPauseUI>();

			string nowQuestGroup = string.Empty;
			string nowQuestName	 = string.Empty;
			// Outside bout mode the battle pause shows empty group and name.
			if (ACSetting.isBout) {
				nowQuestGroup = "[FF0000]BATTLE[-]";
				nowQuestName = CAText.Get("TXT_BOUT");
			}
			pauseUiScr.SetText(nowQuestGroup,
				nowQuestName,
				AC.nowStageNum + 1,
				this._ac.mng_stage.GetMaxStageCnt());
		}

		/// 퍼즈 UI - 컨티뉴
		public void OnACPauseContinue() {
			// Closes any open detail view first so its selection name is cleared.
			this.SetDetailViewOff();
			Destroy(this.PauseUIObj);
		}

		/// 백그라운드 클릭
		public void Click_BackGround() {
			this.SetDetailViewOff();
		}

		/// 퍼즈 UI - 기브업
		public void OnACPauseGiveUp() {
			// Unpausing and marking failure make UpdateByAC run the failure fade and game-over
			// timeline.
			ACStatus.nowPause = false;
			this.SetDetailViewOff();
			ACStatus.clearTimeOverFailed = true;
			Destroy(this.PauseUIObj);

			this.StartGameOverEffect();
		}

		/// 게임 모드별 게임오버 처리
		public void GameOver() {
			// Modes not listed here do nothing.
			switch(ACSetting.MODE) {
				case 0:
				case 1:
				case 2:
					AC.ExitAct();
					break;
				case 21:
					_ac.mng_stage.GameOverBout();
					break;
				case 3:
					_ac.mng_stage.GameOverRaid();
					break;
				case 11:
				case 12:
					_ac.mng_stage.GameOverAllOutWar();
					break;
			}
		}

		/// 클리어 못하고 게임오버 시작
		public void StartGameOverEffect() {
			// UpdateMainTimmer calls this on every frame once time runs out, so the flags and BGM
			// stop are applied repeatedly.
			CsEnvironmentManager.nowGameOver		= true;
			ACStatus.clearTimeOverFailed	= true;

			CAPlay.snd.BGMStop(true);
		}

		/// 게임오버 연출
		public void GameOverFXAni() {
			if (!CsEnvironmentManager.nowGameOver) {
				return;
			}
			// Counted in unpaused frames since the counter was last zero: at 120 the game-over UI
			// appears (except in bout mode) and at 280 GameOver runs.
			if (this.nowGameOverFrame == 120 && !ACSetting.isBout) {
				this.GameOverObj = Instantiate(this.GameOverPrf, Vector3.zero, Quaternion.identity) as GameObject;

				this.GameOverObj.transform.SetParent(UiObjectControls.transform);
				ChangePos(this.GameOverObj.transform, Vector3.zero);
				ChangeScale(this.GameOverObj.transform, Vector3.one);
			}
			if (this.nowGameOverFrame == 280) {
				this.GameOver();
			}

			// 끝으로
			this.nowGameOverFrame++;
		}

		/// 타이머 업데이트
		private void UpdateMainTimmer() {

			// The limit multiplied by 60 is compared with the frame count. Example: limit 180 at
			// frame 3000 leaves 7800, shown as minute 2 and second 10.
			int timmerRemain = AC.questTimeLimit * 60 - AC.frameTotalCount;

			if (timmerRemain <= 0) {
				// Once time is out the text is cleared and game over is requested on every frame.
				this.MainTimmer.text = string.Empty;
				this.StartGameOverEffect();
			} else {

				float scaleXY = 1;
				string colorName = "[ffffff]";
				// Below 1800 frames, 30 shown seconds, the text turns red; below 3600 it turns
				// orange.
				if (timmerRemain < 1800) {
					colorName = "[ff1212]";
				} else if (timmerRemain < 3600) {
					colorName = "[ff7133]";
				}

				// Scale is always 1 here.
				ChangeScale(this.MainTimmer_obj.transform, new Vector3(scaleXY, scaleXY, scaleXY));

				int minute	= timmerRemain / 60 / 60;
				int second	= (timmerRemain / 60) % 60;

				this.MainTimmer.text = string.Format( "{2}{0}:{1}",
				                                     Zenbenia.Util.GString.AddString(minute.ToString(),	"0", 2, true),
				                                     Zenbenia.Util.GString.AddString(second.ToString(),	"0", 2, true),
				                                     colorName);
			}
		}

		/// 적 결정!
		private void SetEnemySleepPosition() {
			// Leftmost enemy in state 5 or 0; if none qualifies, the large start value is kept.
			enemySleepLeft = 9999999.0f;
			for (int i = 0; i < this._chr_set_linked.CountEnemy; ++i) {
				ChrState cs = this._chr_set_linked.GetEnemy(i);
				if (cs == null) {
					continue;
				}
				
				if (cs.state == 5 || cs.state == 0) {
					if (cs.x < enemySleepLeft) {
						enemySleepLeft = cs.x;
					}
				}
			}
		}

		/// P 캐릭 결정!
		private void SetPlayerAlivePosition() {
			// Falls back to 0 when no player is alive.
			playerMostRight = 0;
			if (_chr_set_linked.countAlive_PL > 0) {
				playerMostRight = _chr_set_linked.maxX_PL;
			}
		}

		/// 맵 이동 범위 지정
		private void SetMapMoveLimit(bool on) {
			// Off gives huge movement limits for stage directing; on rebuilds the camera and
			// position limits from the stage.
			if (!on) {
				CsEnvironmentManager.mapMaxRightX	= 100000000;
				CsEnvironmentManager.mapMaxLeftX	= -20000;
			} else {
				this.MapMaxSetting_Camera();
				this.MapMaxSetting_Position();
			}
		}


		/// <summary>
		/// Static zoom: the target comes from SetZoomOut or Awake; the current value is eased in
		/// ZoomUpdate and read by the camera limits.
		/// </summary>
		public static float		zoomOutTarget	= 1.0f;
		public static float		zoomOutNow		= 0.1f;

		/// <summary>
		/// PLAYER_FRONT places the camera this far ahead of the rightmost player.
		/// </summary>
		private const int									PLAYER_FRONT_ADD= 900;

		// ========================================================================
		private static	float	enemySleepLeft;
		/// <summary>
		/// Static snapshots taken when the view-mode events arrive.
		/// </summary>
		private static	float	playerMostRight;
		/// <summary>
		/// Starts as TOTAL_MID, the first enum value.
		/// </summary>
		private CameraViewMode	cameraViewMode;

		// ========================================================================
		/// 카메라 x 를 직접 조정하면 이 변수를 FALSE를 한다. 카메라 오토움직이기 옵션
		private			bool	cameraAutoX = true;

		/// 내부 메인타이틀 Meter Scripts
		public	UILabel			MainTimmer;
		/// <summary>
		/// Rescaled every timer update.
		/// </summary>
		public	GameObject		MainTimmer_obj;
		
		/// 게임 오버
		public 	GameObject[]		RealTerminate	= new GameObject[2];

		// 배경화면 - TEXTURE
		public	GameObject[]		backGroundTex		= new GameObject[6];
		public	GameObject[]		backGroundTex_Sky	= new GameObject[4];
		/// <summary>
		/// Texture objects kept per slot so an unchanged background can be repositioned instead of
		/// reloaded.
		/// </summary>
		Zenbenia.Unity.GTextureObject[]	backGTex			= new Zenbenia.Unity.GTextureObject[6];
		Zenbenia.Unity.GTextureObject[]	backGTex_Sky		= new Zenbenia.Unity.GTextureObject[4];
		[HideInInspector]
		public	float			enemyFrontX			= 620f;
		/// 기존의 배경화면
		private string			beforeBackGroundFileName = string.Empty;
		/// <summary>
		/// Wrap periods used before SetBackGroundMultiple replaces them with doubled values.
		/// </summary>
		private float			backImgSizeX			= 3072;
		private float			backSkyImgSizeX			= 2048;


		/// <summary>
		/// Frames after failure before the clear fade starts.
		/// </summary>
		private const int CLEAR_CLOSE_START_FRAME = 180;

		private const double BACK_GROUND_MULTI = 2;

		private int clearAniFrame;
		
		/// <summary>
		/// Fraction of the remaining zoom gap closed per frame in normal and static mode.
		/// </summary>
		private const float CAMERA_ZOOM_SPEED_NORMAL = 0.06f;
		private const float CAMERA_ZOOM_SPEED_STATIC = 0.09f;

		private const float BG_Y = 330;
		/// <summary>
		/// Player spread beyond which ZoomUpdate zooms out in proportion.
		/// </summary>
		private const float MAX_DIST_PLAYER_CHRS_FOR_CAMERA = 412f;

		private const float MAX_CAMERA_ZOOM = 3.2f;

		/// <summary>
		/// Never reset, so the game-over timeline runs only once per instance.
		/// </summary>
		private int nowGameOverFrame;

		/// <summary>
		/// Camera x before shake is added; written by the view modes, TouchDrag and the drop
		/// timeline.
		/// </summary>
		[HideInInspector]
		public 	float				nowCameraX		= 0f;
		[HideInInspector]
		public 	float				nowCameraY		= 0f;
		/// <summary>
		/// Target x for TOTAL_MID without camera work, computed at the end of each UpdateByAC.
		/// </summary>
		[HideInInspector]
		private	float				totalMidX		= 0f;
		[HideInInspector]
		private	float				defaultY		= 0f;
		/// <summary>
		/// Added to camera y every frame; set by SetZoomOut.
		/// </summary>
		public	float				zoomCameraY		= 0f;	// 카메라 배율 준비
	}
}
