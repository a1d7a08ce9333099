/*
 * Runs a quest stage by stage: Init builds one StagePro per configured stage into the static
 * stageProcess list, QuestInit starts a stage, and the battle loop calls UpdateByAC each frame
 * plus CheckStageGoal in quest mode or CheckStageGoalWar in PVP. A met goal starts either the walk
 * to the next stage or the clear countdown, and the clear and every game-over route end in Exit,
 * which leaves the act only once. nowQuestStep and stageProcess are static and shared, and Init
 * must run before the other calls because they read the rosters, environment and AC it stores.
 */
using System.Collections;
using System.Collections.Generic;
using Zenbenia.Unity;
using UnityEngine;

namespace CA.Act
{
	/// <summary>
	/// 퀘스트의 스테이지 진행 : 스테이지 시작, 클리어 조건 검사, 다음 스테이지로의 이동 연출, 퀘스트 클리어, 게임 오버.
	/// 이벤트 : onActStageChange, onActStageDirectingStart/End, onActCamera*View.
	/// </summary>
	public class CsStageManager : GMonoBehaviour
	{
		public const string EVENT_STAGE_CHANGE = "onActStageChange";
		public const string EVENT_STAGE_DIRECTING_START = "onActStageDirectingStart";
		public const string EVENT_STAGE_DIRECTING_END = "onActStageDirectingEnd";
		public const string EVENT_CAMERA_PLAYER_VIEW = "onActCameraPlayerView";
		public const string EVENT_CAMERA_ENEMY_VIEW = "onActCameraEnemyView";

		/// <summary> 다음 스테이지로 걸어가는 최대 프레임 </summary>
		private const int FRAME_DIRECT_MOVE_MAX = 240;
		/// <summary> 새 스테이지의 시작점에서 이만큼 들어가면 도착 </summary>
		private const int DIRECT_MOVE_ARRIVE_OFFSET = 200;
		/// <summary> 퀘스트 클리어 후 나가기까지 (클리어 연출 180 + 페이드 60) </summary>
		private const int FRAME_CLEAR_EXIT = 300;

		/// <summary>
		/// 스테이지 하나의 진행 상태
		/// </summary>
		public class StagePro
		{
			public string clearType = ExQuestData.CLEAR_TYPE_NORMAL;
			public int[] clearValue;
			public int questEnemyDie;
			public int questGoal;
			public bool questClear;
		}

		public static int nowQuestStep;
		public static List<StagePro> stageProcess = new List<StagePro>();
		/// <summary>
		/// Sentinel that nowStagePro returns when the step has no entry; CheckStageGoal compares
		/// against this reference and then does nothing.
		/// </summary>
		private static readonly StagePro __stage_pro_none = new StagePro();

		public static StagePro nowStagePro
		{
			get
			{
				if (stageProcess != null && nowQuestStep >= 0 && nowQuestStep < stageProcess.Count)
				{
					return stageProcess[nowQuestStep];
				}
				return __stage_pro_none;
			}
		}

		/// <summary>
		/// 스테이지 이동 연출로 캐릭터를 직접 움직이는 중.
		/// </summary>
		public bool is_direct_chr_move { get; private set; }

		private ExQuestData _exQuestData;
		private CsEnvironmentManager _env;
		private CsChrSet _chr_set;
		private AC _ac;
		private BOUT_USER[] _bout_users;
		private int _frame_direct_move;
		private bool _is_quest_clear;
		private int _frame_after_clear;
		private bool _has_exit;

		public void Init(ExQuestData exQuestData, CsEnvironmentManager env, CsChrSet chr_set, AC ac)
		{
			_exQuestData = exQuestData;
			_env = env;
			_chr_set = chr_set;
			_ac = ac;

			// A fresh list replaces the static one, so progress from an earlier quest is dropped;
			// a null or empty stage array leaves it empty.
			stageProcess = new List<StagePro>();
			if (exQuestData != null && exQuestData.stage != null)
			{
				for (int i = 0; i < exQuestData.stage.Length; i++)
				{
					ExQuestData.Stage st = exQuestData.stage[i];
					StagePro stp = new StagePro();
					// An empty clear type falls back to the normal one, and questGoal starts from
					// the stage's spawn count.
					stp.clearType = string.IsNullOrEmpty(st.clearType) ? ExQuestData.CLEAR_TYPE_NORMAL : st.clearType;
					stp.clearValue = st.clearValue;
					stp.questGoal = st.SpawnCount;
					stageProcess.Add(stp);
				}
			}
		}

		public void SetBoutUser(BOUT_USER[] users)
		{
			_bout_users = users;
		}

		public int GetMaxStageCnt()
		{
			if (_exQuestData != null && _exQuestData.stage != null && _exQuestData.stage.Length > 0)
			{
				return _exQuestData.stage.Length;
			}
			// A quest with no stage data counts as one stage, so step 0 is treated as the last.
			return 1;
		}

		private ExQuestData.Stage GetStage(int step)
		{
			if (_exQuestData == null || _exQuestData.stage == null || step < 0 || step >= _exQuestData.stage.Length)
			{
				return null;
			}
			return _exQuestData.stage[step];
		}

		/// <summary>
		/// 스테이지 시작. 0 이면 퀘스트의 시작(배경은 로딩에서 이미 읽었다).
		/// </summary>
		public IEnumerator QuestInit(int step)
		{
			nowQuestStep = step;
			AC.nowStageNum = step;

			ExQuestData.Stage st = GetStage(step);
			if (st != null)
			{
				if (step > 0)
				{
					// Later stages load their own background, and the coroutine yields each frame
					// until the environment reports it set.
					_env.LoadingBackGround(st.backGroundFile, st.backGroundSkyFile, st.stageWidth, false);
					while (!_env.isSetBG)
					{
						yield return null;
					}
				}
				ACSetting.disableLightUp = st.disableLightUp;
				ACSetting.disablePause = st.disablePause;
				_env.SetZoomOut(st.zoomOutStage);
				// A stage BGM always wins; the environment's default BGM is started only on step 0
				// when the stage names none.
				if (!string.IsNullOrEmpty(st.actBgm))
				{
					CAPlay.snd.BGMPlay(st.actBgm);
				}
				else if (step == 0)
				{
					_env.ActBgmStart();
				}
			}
			else if (step == 0)
			{
				_env.ActBgmStart();
			}

			// Initial placement happens only on the first stage of a non-PVP quest; later stages
			// keep the positions left by the walk.
			if (step == 0 && !ACSetting.isPVP)
			{
				SetPlayersOnStart();
			}

			AC.frameStageCount = 0;
			// Lowers the flag StartDirectMove raised so the new stage runs normally.
			AC.IsCleaningStage = false;
			is_direct_chr_move = false;
			ACStatus.SetOutOfGameProcess(false);

			// The events go out after all state is reset, so listeners see the new step.
			dispatchEvent(EVENT_STAGE_CHANGE);
			dispatchEvent(EVENT_CAMERA_PLAYER_VIEW);
			dispatchEvent(EVENT_STAGE_DIRECTING_END);
		}

		/// <summary>
		/// 처음 나가는 아군(state 0)을 스테이지 시작점에 세운다 (아군의 낙하는 UI_CharacterDrop 의 연출로만 끝난다).
		/// </summary>
		private void SetPlayersOnStart()
		{
			int i_order = 0;
			for (int i = 0; i < _chr_set.CountPlayer; i++)
			{
				ChrState cs = _chr_set.GetPlayer(i);
				if (cs == null || cs.empty || cs.state != STATE.NormalAlive)
				{
					continue;
				}
				// Characters line up 80 apart backward from the arrival point. Example:
				// stageStartPoint 0 puts the first at 200, the second at 120 and the third at 40;
				// i_order counts only placed characters, so skipped slots leave no gap.
				cs.SetPlayer(AC.stageStartPoint + DIRECT_MOVE_ARRIVE_OFFSET - i_order * 80, AC.GetRandomY());
				cs.SetAction(ACTION.IDLE, 0);
				i_order++;
			}
		}

		public void UpdateByAC()
		{
			// The clear countdown takes precedence and suppresses the stage walk.
			if (_is_quest_clear)
			{
				UpdateQuestClear();
				return;
			}
			if (is_direct_chr_move)
			{
				UpdateDirectMove();
			}
		}

		/// <summary>
		/// 퀘스트 모드 : 스테이지 클리어 조건 검사.
		/// </summary>
		public void CheckStageGoal()
		{
			// No goal check runs while clearing or walking, which keeps one met goal from firing
			// twice.
			if (_ac == null || _is_quest_clear || is_direct_chr_move)
			{
				return;
			}
			// StartQuestClear sets clearTimeOverFailed, so this guard also stops checks after a
			// clear.
			if (ACStatus.clearTimeOverFailed || CsEnvironmentManager.nowGameOver || ACStatus.nowOutOfGameProcess)
			{
				return;
			}
			StagePro stp = nowStagePro;
			if (stp == __stage_pro_none || stp.questClear)
			{
				return;
			}
			if (!_ac.GetStageGoal(stp))
			{
				return;
			}
			// Marked before branching so this stage's goal cannot trigger again.
			stp.questClear = true;

			// Example: with three stages, step 1 walks on to step 2, while step 2 goes to quest
			// clear.
			if (nowQuestStep + 1 < GetMaxStageCnt())
			{
				StartDirectMove();
			}
			else
			{
				StartQuestClear();
			}
		}

		/// <summary>
		/// PVP(침공, 전면전, 대전) : 한쪽이 모두 쓰러졌는가.
		/// </summary>
		public void CheckStageGoalWar()
		{
			if (_is_quest_clear || CsEnvironmentManager.nowGameOver)
			{
				return;
			}
			// Players are checked first, so when both sides are empty the result is a game over,
			// not a clear.
			if (!HasRemain(_chr_set.ChrsPlayer))
			{
				_env.StartGameOverEffect();
				return;
			}
			if (!HasRemain(_chr_set.ChrsEnemy))
			{
				nowStagePro.questClear = true;
				StartQuestClear();
			}
		}

		/// <summary>
		/// 아직 싸울 수 있는(살아 있거나 대기 중인) 캐릭터가 있는가.
		/// </summary>
		private static bool HasRemain(List<ChrState> list)
		{
			for (int i = 0; i < list.Count; i++)
			{
				ChrState cs = list[i];
				// Summoned and destroyed characters never keep a side in play.
				if (cs == null || cs.empty || cs.isSummoned || cs.hasDestroy)
				{
					continue;
				}
				// Any character with HP left and not in the Die state counts, including ones not
				// yet on the field.
				if (cs.hpNow > 0 && cs.state != STATE.Die)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 침공 스테이지 클리어의 서버 응답 : 다음 스테이지의 적이 있으면 다시 로딩, 아니면 클리어.
		/// </summary>
		public void OnRecvAowStageClear(CsLoadingManager.AowClear clear)
		{
			// Any missing piece, a non-zero error code or an empty StageAgent list ends the quest
			// as cleared.
			if (clear == null || clear.actData == null || clear.actData.ErrCode != 0 || clear.actData.Result == null ||
				clear.actData.Result.StageAgent == null || clear.actData.Result.StageAgent.Length <= 0)
			{
				StartQuestClear();
				return;
			}
			// The step advances before reloading so the loader sees the new stage number.
			nowQuestStep++;
			AC.nowStageNum = nowQuestStep;
			StartCoroutine(_ac.mng_load.AowStageChange());
		}

		private void StartDirectMove()
		{
			AC.IsCleaningStage = true;
			is_direct_chr_move = true;
			_frame_direct_move = 0;
			// Pending time pauses and reserved player actions are dropped so nothing carries into
			// the walk.
			ACStatus.timePauseCaster.Clear();
			for (int i = 0; i < _chr_set.CountPlayer; i++)
			{
				ChrState cs = _chr_set.GetPlayer(i);
				if (cs != null && !cs.empty)
				{
					cs.ClearReserveAction();
				}
			}
			dispatchEvent(EVENT_STAGE_DIRECTING_START);
		}

		/// <summary>
		/// 살아 있는 아군이 다음 스테이지의 시작점까지 걸어간다. 모두 도착하면(또는 시간이 지나면) 다음 스테이지.
		/// </summary>
		private void UpdateDirectMove()
		{
			_frame_direct_move++;
			// The target is 200 past the current stage end, which equals the new start point plus
			// the same offset once stageStartPoint is moved below.
			float f_arrive = AC.stageEndPoint + DIRECT_MOVE_ARRIVE_OFFSET;
			bool b_all_arrived = true;
			for (int i = 0; i < _chr_set.CountPlayer; i++)
			{
				ChrState cs = _chr_set.GetPlayer(i);
				if (cs == null || !cs.isAlive || cs.chaCon == null)
				{
					continue;
				}
				if (cs.x < f_arrive)
				{
					b_all_arrived = false;
					// Requests the remaining distance every frame until the character reaches the
					// target.
					cs.chaCon.MoveRequest(f_arrive - cs.x, 0f);
				}
				else if (cs.nowAction == ACTION.RUN)
				{
					// Characters that have arrived but are still running are stopped.
					cs.SetAction(ACTION.IDLE, 0);
				}
			}
			// Keeps walking until everyone arrives or FRAME_DIRECT_MOVE_MAX frames pass.
			if (!b_all_arrived && _frame_direct_move < FRAME_DIRECT_MOVE_MAX)
			{
				return;
			}
			// Example: stageEndPoint 1000 gives a target of 1200; on timeout a character still at
			// 900 is placed at 1200, while one at 1100 stays where it is.
			AC.stageStartPoint = AC.stageEndPoint;
			for (int i = 0; i < _chr_set.CountPlayer; i++)
			{
				ChrState cs = _chr_set.GetPlayer(i);
				if (cs != null && cs.isAlive && cs.x < AC.stageStartPoint)
				{
					cs.x = AC.stageStartPoint + DIRECT_MOVE_ARRIVE_OFFSET;
				}
			}
			// The flag drops before the next stage starts so UpdateByAC stops the walk.
			is_direct_chr_move = false;
			StartCoroutine(QuestInit(nowQuestStep + 1));
		}

		private void StartQuestClear()
		{
			if (_is_quest_clear)
			{
				return;
			}
			_is_quest_clear = true;
			_frame_after_clear = 0;
			// Setting this blocks any further CheckStageGoal work.
			ACStatus.clearTimeOverFailed = true;
			CAPlay.snd.BGMStop(true);
		}

		private void UpdateQuestClear()
		{
			_frame_after_clear++;
			// The equality test makes the exit fire on one frame only, 300 frames after the clear.
			if (_frame_after_clear == FRAME_CLEAR_EXIT)
			{
				// PVP exits without reporting; otherwise the result is sent with
				// AC.frameTotalCount / 60, and Exit runs in the response callback whatever the
				// result.
				if (ACSetting.isPVP)
				{
					Exit();
					return;
				}
				// 결과 보고 : 응답의 ACT_PLAY_RESULT 는 로비가 보상으로 보인다.
				CAPlay.net.Req_Act_Play(ACSetting.actId, ACSetting.actTid, true, AC.frameTotalCount / 60).Add((CAWebResult wrlt) => Exit());
			}
		}

		public void GameOverBout()
		{
			Exit();
		}

		public void GameOverRaid()
		{
			Exit();
		}

		public void GameOverAllOutWar()
		{
			Exit();
		}

		private void Exit()
		{
			// Guards against a second ExitAct when a clear and a game over both arrive.
			if (_has_exit)
			{
				return;
			}
			_has_exit = true;
			AC.ExitAct();
		}
	}
}
