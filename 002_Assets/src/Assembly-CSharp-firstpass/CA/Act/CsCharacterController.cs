/*
 * Runs one combat character each tick and shows it on screen. It loads the character's action data
 * from JSON and then its Spine skeleton. Each tick it advances an action frame counter and applies
 * movement, knockdown, aerial, rush, charge and back-dash physics to the shared ChrState. It then
 * writes position, shadow, gauges and skeleton pose to the scene. The owner calls Init, then
 * SetStartInLoad or SetStartInPlay to run LoadData, and UpdateManual does nothing until
 * OnLoadComplete sets the load flag. Each tick, UpdateByAC chooses a pause, blackout or normal
 * path, UpdateView refreshes the gauges, SetAction switches actions, and effects are sent through
 * the onActFireEffect event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CA;
using CA.Act;
using CA.GActData;
using CA.GActObject;
using CA.GActType;
using CA.UI;
using Zenbenia.Unity;
using Zenbenia.Unity.SpineUtil;
using Newtonsoft.Json;
using Spine.Unity;
using UnityEngine;

namespace CA.Act
{
	public class CsCharacterController : GMonoBehaviour
	{
		/// <summary>
		/// Every effect dispatch in this class uses this event name, but the dispatch calls write
		/// the same string out literally, so both must change together.
		/// </summary>
		public const string EVENT_ACT_FIRE_EFFECT = "onActFireEffect";

		/// <summary>
		/// Replaces the character's own moveSpeed while ACStatus.nowOutOfGameProcess is set; RUN
		/// divides it by 60, so each tick moves 10 units.
		/// </summary>
		public const float MOVESPEED_ON_STAGE_INIT = 600f;

		/// <summary>
		/// Peak shadow alpha during the enemy death fade; DieDoIt multiplies it by the fading
		/// alpha, so at alpha 0.5 the shadow sits at 0.2.
		/// </summary>
		private const float ALPHA_BOTTOM_SHADOW = 0.4f;

		/// <summary>
		/// The shadow is placed at this y minus the current height, so it stays on the floor while
		/// the body rises.
		/// </summary>
		private const float SHADOW_DEFAULT_Y = 0f;

		private const float SHADOW_DEFAULT_DEPTH = 2f;

		/// <summary>
		/// Length in ticks of the fade-out that SyuaRecoveryDestroy runs once super armor recovery
		/// finishes.
		/// </summary>
		private const int FRAME_SUPERARMOR_RECOVERY = 60;

		/// <summary>
		/// Value of _clearAniFrame at which PlayerClearAnimation fires its effect or fade.
		/// </summary>
		private const int FRAME_CLEAR_LIGHT_UP = 180;

		/// <summary>
		/// Full-width x scale of the HP, red and shield bars; each bar uses this times a 0..1
		/// ratio, so half HP gives 3.8.
		/// </summary>
		private const float W_GAUGE_SCALE = 7.6f;

		private const float W_GAUGE_GUARD_SCALE = 7.6f;

		/// <summary>
		/// Pause tints: every character except the selected one is drawn at half brightness.
		/// </summary>
		private static Color COLOR_IN_PAUSE_NORMAL = new Color(0.5f, 0.5f, 0.5f);

		private static Color COLOR_IN_PAUSE_SELECTED = Color.white;

		/// <summary>
		/// Applied to the red trailing bar once redNow reaches zero, which makes it invisible.
		/// </summary>
		private static Color COLOR_ALPHA_ZERO = new Color(1f, 1f, 1f, 0f);

		/// <summary>
		/// Units passed to AddX on each rush tick from frame 2 on; SetRushFrame overwrites this
		/// default with the value from the action data.
		/// </summary>
		private int _rush_speed = 40;

		/// <summary>
		/// Action code currently played; it is compared with ACTION constants and used as the key
		/// into aniMaxFrame.
		/// </summary>
		[HideInInspector]
		public int nowAction;

		/// <summary>
		/// Sub-action 1 marks a rush and 2 marks a charge, as SetAction and UpdateManual read it.
		/// </summary>
		[HideInInspector]
		public int nowSubAction;

		/// <summary>
		/// Maps an action code to the frame count of its Spine animation, filled by SetMaxFrame
		/// after loading; GetAniMaxFrame reads a missing key as 0.
		/// </summary>
		public Dic<int, int> aniMaxFrame = new Dic<int, int>();

		public GameObject agentHeightObject;

		public GameObject fxPlace;

		public GameObject bottomShadow;

		public GameObject superArmorRecoveryObj;

		public SpriteRenderer superArmorRecoveryBack;

		public SpriteRenderer superArmorRecoveryGauge;

		public SpriteRenderer superArmorRecoveryEnd;

		public GameObject hpGaugeObj;

		public SpriteRenderer hpGaugeG;

		public SpriteRenderer hpGaugeR;

		public SpriteRenderer redGauge;

		public SpriteRenderer shildGauge;

		public GameObject guardGaugeObj;

		public SpriteRenderer guardGauge;

		private UILabel debugLabel;

		/// <summary>
		/// Owning battle controller, set by Init; used for the managers, the UI and queries across
		/// characters.
		/// </summary>
		private AC _ac;

		/// <summary>
		/// Counts UpdateByAC calls that pass the empty check; used to run dead agents only on every
		/// third call.
		/// </summary>
		private int _count_update_by_ac;

		/// <summary>
		/// Shared state of the driven character; most tick logic reads and writes it here, and
		/// TheEnd sets it to null.
		/// </summary>
		private ChrState _cs;

		private bool _isLoadCompleted;

		/// <summary>
		/// Rush progress: _rush_frame_now counts ticks toward _rush_frame_max, and _rush_push
		/// chooses whether enemies in front are shoved along.
		/// </summary>
		private int _rush_frame_max;

		private int _rush_frame_now;

		private bool _rush_push;

		/// <summary>
		/// Frame index into the running animation; UpdateManual and the DOWN bounce advance it, and
		/// ResetNowFrame zeroes it.
		/// </summary>
		private int _frame;

		/// <summary>
		/// Ticks since the last accepted switch to RUN; SetAction rejects RUN until this reaches
		/// 15.
		/// </summary>
		private int _count_frame_action_run;

		/// <summary>
		/// Charge countdown: UpdateManual increments the current value and ends the special
		/// movement when it equals the max, which comes from CHARGE_TYPE.time.
		/// </summary>
		private int _charge_frame_max;

		private int _charge_frame_now;

		/// <summary>
		/// Ticks left in the super armor fade-out; 0 means no fade is running.
		/// </summary>
		private int syuaRecoveryDestroyFrame;

		/// <summary>
		/// Last colour pushed to the skeleton, so SetSkeletonColor can skip repeated SetColor
		/// calls.
		/// </summary>
		private Color _color_last = Color.white;

		private GameObject _go_spine;

		/// <summary>
		/// Set when SetAction cannot reset the pose on this tick; UpdateSkelAni performs the reset
		/// before its next advance.
		/// </summary>
		private bool SetToSetupPoseRequest;

		/// <summary>
		/// Displacement requested by MoveRequest; each RUN tick moves by it or by the speed cap,
		/// whichever is smaller in size.
		/// </summary>
		private float movingX;

		private float movingY;

		/// <summary>
		/// Ticks counted by PlayerClearAnimation since ACStatus.clearTimeOverFailed became true for
		/// this character.
		/// </summary>
		private int _clearAniFrame;

		/// <summary>
		/// Set by SetDie; once set, IDLE and a finished DOWN hand control to DieDoIt.
		/// </summary>
		public bool isReseredToDie;

		public int frameLastRunEvents = -1;

		private int _beforeAction = -1;

		/// <summary>
		/// Last root position written; SetFinalPosition touches the transform and shadow only when
		/// x or the combined height changes.
		/// </summary>
		private float _x_prev;

		private float _y_prev;

		/// <summary>
		/// Cached bar scales that start at -1, so the first SetHPGauge call always writes them;
		/// later writes happen only when a scale changes.
		/// </summary>
		private float _scale_hp_gauge_red = -1f;

		private float _scale_hp_gauge_shild = -1f;

		public bool isLoadCompleted
		{
			get
			{
				return _isLoadCompleted;
			}
		}

		public bool nowActionIsAtk
		{
			get
			{
				return _cs.nowActionIsAtk;
			}
		}

		public bool nowActionIsSk
		{
			get
			{
				return _cs.nowActionIsSk;
			}
		}

		/// <summary>
		/// True once the frame reaches the animation's frame count; an action with no entry has max
		/// 0, so it reads true at once.
		/// </summary>
		public bool nowLastFrame
		{
			get
			{
				return frame >= GetAniMaxFrame(nowAction);
			}
		}

		public bool nowActionIsSkSP
		{
			get
			{
				return _cs.nowActionIsSkSP;
			}
		}

		public int frame
		{
			get
			{
				return _frame;
			}
		}

		/// <summary>
		/// Frame value at the start of the latest UpdateManual; EventHandler and the DOWN check
		/// compare it with frame to find ticks where the frame did not move.
		/// </summary>
		[HideInInspector]
		public int pastFrame { get; private set; }

		public void SetChr(ChrState cs)
		{
			_cs = cs;
		}

		public override void Awake()
		{
			// The recovery gauge stays hidden until SuperArmorRecoveryAnimation shows it.
			base.Awake();
			GUnity.ActiveOff(superArmorRecoveryObj);
		}

		public override void Start()
		{
			// Parks the root at x -3456 until the first position write; TheEnd and the state-1
			// branch of UpdateManual use the same x.
			ChangePos(base.transform, new Vector3(-3456f, 0f, 0f));
			Transform debugLabelTransform = base.transform.Find("agentHeight/DebugLabel");
			if (debugLabelTransform != null)
			{
				debugLabel = debugLabelTransform.GetComponentInChildren<UILabel>();
				// The debug label is kept only in the Windows editor; on every other platform it
				// is passed to GUnity.DestroyGameObject.
				if (Application.platform != RuntimePlatform.WindowsEditor)
				{
					GUnity.DestroyGameObject(debugLabel);
				}
			}
			guardGaugeObj.SetActive(false);
			// Every SpriteRenderer below this object, inactive ones included, gets
			// GTextureObject.default_shader; reading .material gives each renderer its own
			// material instance.
			SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>(true);
			if (renderers != null)
			{
				for (int i = 0; i < renderers.Length; i++)
				{
					SpriteRenderer spriteRenderer = renderers[i];
					if (spriteRenderer != null && spriteRenderer.material != null)
					{
						spriteRenderer.material.shader = GTextureObject.default_shader;
					}
				}
			}
		}

		/// <summary>
		/// Starts a rush by resetting progress and storing limits from the action data; SetAction
		/// calls it for sub-action 1.
		/// </summary>
		public void SetRushFrame(int maxFrame, int rushSpeed, bool rush_push)
		{
			_rush_frame_max = maxFrame;
			_rush_frame_now = 0;
			_rush_speed = rushSpeed;
			_rush_push = rush_push;
		}

		/// <summary>
		/// Copies the table entry by entry, so later SetAniMaxFrame writes leave the source
		/// unchanged.
		/// </summary>
		public void AniMaxFrameClone(Dic<int, int> _aniMaxFrame)
		{
			Dic<int, int> clone = new Dic<int, int>();
			foreach (int key in _aniMaxFrame.Keys)
			{
				clone.Add(key, _aniMaxFrame[key]);
			}
			aniMaxFrame = clone;
		}

		public int GetAniMaxFrame(int ac)
		{
			// Returns 0 when the table is null or has no entry, which makes every frame >= max
			// check true immediately.
			int value = 0;
			if (aniMaxFrame != null)
			{
				aniMaxFrame.TryGetValue(ac, out value);
			}
			return value;
		}

		public override void OnGTouchUp(Vector2 pos)
		{
			base.OnGTouchUp(pos);
			// During pause, a touch opens the detail view for this character.
			if (ACStatus.nowPause)
			{
				_ac.mng_env.SetDetailView(_cs);
			}
		}

		/// <summary>
		/// Per-tick entry. When paused, it only recolours characters not in state 1 or 2 to mark
		/// the selection. During a blackout, the time-pause caster and characters in DOWN, aerial
		/// or KBACK keep animating, while other characters not in state 1 only take strong push and
		/// a position sync. Otherwise it runs UpdateManual, except in state 1.
		/// </summary>
		public void UpdateByAC()
		{
			if (_cs == null || _cs.empty)
			{
				return;
			}
			_count_update_by_ac++;
			if (ACStatus.nowPause)
			{
				if (_cs.state == 2 || _cs.state == 1)
				{
					return;
				}
				SetSkeletonColor((!(base.name == _ac.nowPauseSelectedChaConName)) ? COLOR_IN_PAUSE_NORMAL : COLOR_IN_PAUSE_SELECTED);
			}
			else if (ACStatus.nowBlackOut)
			{
				if (ACStatus.timePauseCaster.cs == _cs)
				{
					UpdateManual();
				}
				else if (nowAction == ACTION.DOWN || nowAction == ACTION.AERIAL_UP || nowAction == ACTION.AERIAL_DOWN || nowAction == ACTION.KBACK)
				{
					UpdateManual();
				}
				else if (_cs.state != 1)
				{
					_cs.MoveXByStrongPush();
					SetFinalPosition();
				}
			}
			else
			{
				if (_cs.state == 1)
				{
					return;
				}
				bool doUpdate = false;
				// Dead AGENT-type characters update only when the call count is a multiple of 3,
				// or while frame is below 2; every other character updates on each call. For
				// example, counts 3 and 6 run, while 4 and 5 skip.
				doUpdate = ((_cs.tid_type != ChrState.TidType.AGENT || _cs.isAlive) ? true : ((_count_update_by_ac % 3 == 0 || frame < 2) ? true : false));
				if (doUpdate)
				{
					UpdateManual();
				}
			}
		}

		/// <summary>
		/// Fills the recovery gauge by elapsed share: with superArmorRecoveryTime 120 and
		/// stiffStateFrame 30, the ratio is (120-30)/120 = 0.75. When stiffStateFrame reaches 0, it
		/// starts the 60-tick fade.
		/// </summary>
		public void SuperArmorRecoveryAnimation()
		{
			if (superArmorRecoveryObj != null)
			{
				superArmorRecoveryObj.SetActive(true);
			}
			if (superArmorRecoveryBack != null)
			{
				superArmorRecoveryBack.color = Color.white;
			}
			float ratio = 0f;
			if (_cs != null && _cs.exData != null && _cs.exData.superArmorRecoveryTime > 0)
			{
				ratio = (float)(_cs.exData.superArmorRecoveryTime - _cs.stiffStateFrame) / (float)_cs.exData.superArmorRecoveryTime;
			}
			if (superArmorRecoveryGauge != null)
			{
				superArmorRecoveryGauge.color = Color.white;
				GUnity.SetScales(superArmorRecoveryGauge, ratio);
			}
			if (_cs != null && _cs.stiffStateFrame == 0)
			{
				syuaRecoveryDestroyFrame = FRAME_SUPERARMOR_RECOVERY;
			}
		}

		/// <summary>
		/// Each UpdateView call during the fade lowers alpha from 1 toward 1/60 and grows the end
		/// sprite from scale 1 toward almost 2. With 30 ticks left, alpha is 0.5 and scale is 1.5.
		/// On the last tick, the end sprite and the whole gauge object are hidden.
		/// </summary>
		private void SyuaRecoveryDestroy()
		{
			if (syuaRecoveryDestroyFrame == 0)
			{
				return;
			}
			Color color = Color.white;
			color.a = (float)syuaRecoveryDestroyFrame / FRAME_SUPERARMOR_RECOVERY;
			if (superArmorRecoveryGauge != null)
			{
				superArmorRecoveryGauge.color = color;
			}
			if (superArmorRecoveryBack != null)
			{
				superArmorRecoveryBack.color = color;
			}
			if (superArmorRecoveryEnd != null)
			{
				superArmorRecoveryEnd.color = color;
				GUnity.SetScales(superArmorRecoveryEnd, 1f + (float)(FRAME_SUPERARMOR_RECOVERY - syuaRecoveryDestroyFrame) / FRAME_SUPERARMOR_RECOVERY);
			}
			syuaRecoveryDestroyFrame--;
			if (syuaRecoveryDestroyFrame <= 0)
			{
				color.a = 0f;
				if (superArmorRecoveryEnd != null)
				{
					superArmorRecoveryEnd.color = color;
				}
				if (superArmorRecoveryObj != null)
				{
					superArmorRecoveryObj.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Pushes the colour only when it differs from the last one; exceptions such as a missing
		/// skeleton are swallowed, and _color_last changes only after a successful call.
		/// </summary>
		public void SetSkeletonColor(Color c)
		{
			try
			{
				if (_color_last != c)
				{
					_cs.skeleton.SetColor(c);
				}
				_color_last = c;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Creates a CsItemUseEffect under the head anchor and gives it the item id; an empty id or
		/// a missing anchor does nothing.
		/// </summary>
		public void SetUseItemIcon(string s_tid)
		{
			if (string.IsNullOrEmpty(s_tid) || agentHeightObject == null || agentHeightObject.transform == null)
			{
				return;
			}
			CsItemUseEffect csItemUseEffect = GMonoBehaviour.New<CsItemUseEffect>(CsItemUseEffect.PREFAB, agentHeightObject.transform);
			csItemUseEffect.SetUseItemIcon(s_tid);
		}

		/// <summary>
		/// Stores the skeleton object and applies the current facing and scale at once.
		/// </summary>
		public void SetSpineObject(GameObject spineObject)
		{
			_go_spine = spineObject;
			SetSpineScale();
		}

		/// <summary>
		/// a is a 0..1 ratio, so 1 gives the full width of 7.6.
		/// </summary>
		public void SetGuardGauge(float a)
		{
			GUnity.SetScaleX(guardGauge, W_GAUGE_GUARD_SCALE * a);
		}

		public void SetDebugLabel(string a)
		{
			if (debugLabel != null)
			{
				debugLabel.text = a;
			}
		}

		/// <summary>
		/// Faces left for negative x, stores the displacement and asks for RUN; the facing and
		/// displacement are kept even when SetAction rejects RUN.
		/// </summary>
		public void MoveRequest(float x, float y)
		{
			_cs.SetLeftView(x < 0f);
			movingX = x;
			movingY = y;
			SetAction(ACTION.RUN);
		}

		/// <summary>
		/// Runs only for non-enemy characters while ACStatus.clearTimeOverFailed is true, counting
		/// ticks; bout mode only counts. With light-up disabled, the environment fades at tick 180.
		/// Otherwise, tick 180 grants 120 immortal ticks and requests effect removal unless
		/// exData.suicideBomb is set. It also fires an effect, and from that tick on it hides the
		/// skeleton, shadow and HP bar.
		/// </summary>
		private void PlayerClearAnimation()
		{
			if (_cs == null || _cs.enemy || !ACStatus.clearTimeOverFailed)
			{
				return;
			}
			_clearAniFrame++;
			if (ACSetting.isBout)
			{
				return;
			}
			if (ACSetting.disableLightUp)
			{
				if (_clearAniFrame == FRAME_CLEAR_LIGHT_UP && _ac != null && _ac.mng_env != null)
				{
					_ac.mng_env.SetFadeOutSpecial();
				}
				return;
			}
			if (_clearAniFrame == FRAME_CLEAR_LIGHT_UP)
			{
				_cs.frameImmortal = 120;
				if (_cs.exData != null && !_cs.exData.suicideBomb)
				{
					_cs.fxRemoveRequestAll = true;
				}
				CsFxManager.EvtEffect evt = new CsFxManager.EvtEffect(20029, "start:ef_2_AgentGotoSky", true).SetFixedPosToChr(_cs);
				this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", evt);
			}
			if (_clearAniFrame >= FRAME_CLEAR_LIGHT_UP)
			{
				if (_cs.skeleton != null)
				{
					_cs.skeleton.a = 0f;
				}
				bottomShadow.GetComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, 0f);
				hpGaugeObj.SetActive(false);
			}
		}

		/// <summary>
		/// Marks death with HP 0, 240 immortal ticks and state 2, cancels any pull and hides the
		/// guard bar. hpChangeFrame is raised to at least 120, so the HP bar stays visible until it
		/// shrinks from 180 and hides at 200. DieDoIt removes the character later.
		/// </summary>
		public void SetDie()
		{
			_cs.hpNow = 0;
			_cs.frameImmortal = 240;
			SetHPGauge();
			_cs.state = 2;
			isReseredToDie = true;
			_cs.pullingX = null;
			guardGaugeObj.SetActive(false);
			if (_cs.isBoss)
			{
				_ac.con_ui.SetBossDie();
			}
			if (_cs.hpChangeFrame < 120)
			{
				_cs.hpChangeFrame = 120;
			}
		}

		/// <summary>
		/// Advances dieFrame once per call. Enemies dim from frame 50 to black at 80, so frame 65
		/// gives brightness 0.5. They then fade alpha and shadow from 80 to 100, so frame 90 gives
		/// alpha 0.5. Any non-FINISH_DOWN character ends at 100, and FINISH_DOWN waits until 240.
		/// </summary>
		private void DieDoIt()
		{
			_cs.dieFrame++;
			if (_cs.nowAction != ACTION.FINISH_DOWN)
			{
				if (_cs.enemy && _cs.dieFrame >= 50 && _cs.dieFrame < 80)
				{
					float brightness = 1f - (float)(_cs.dieFrame - 50) / 30f;
					if (_cs.skeleton != null)
					{
						_cs.skeleton.r = brightness;
						_cs.skeleton.g = brightness;
						_cs.skeleton.b = brightness;
					}
				}
				if (_cs.enemy && _cs.dieFrame >= 80 && _cs.dieFrame < 100)
				{
					float alpha = 1f - (float)(_cs.dieFrame - 80) / 20f;
					if (_cs.skeleton != null)
					{
						_cs.skeleton.a = alpha;
					}
					bottomShadow.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, ALPHA_BOTTOM_SHADOW * alpha);
				}
				if (_cs.dieFrame == 100)
				{
					TheEnd();
				}
			}
			else if (_cs.nowAction == ACTION.FINISH_DOWN && _cs.dieFrame == 240)
			{
				TheEnd();
			}
		}

		/// <summary>
		/// Parks the root, sets state 1 and fires an effect for non-summoned players. It then
		/// unlinks the Spine controller, calls MarkToEnd, sets _cs to null and destroys this
		/// GameObject. After it returns, _cs is null, so callers must check it again.
		/// </summary>
		private void TheEnd()
		{
			ChangePos(base.transform, new Vector3(-3456f, 0f, 0f));
			_cs.state = 1;
			guardGaugeObj.SetActive(false);
			if (_cs.isPlayer && !_cs.isSummoned)
			{
				CsFxManager.EvtEffect evt = new CsFxManager.EvtEffect(20029, "start:ef_2_AgentGotoSky", true).SetFixedPosToChr(_cs);
				this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", evt);
				_cs.x = -3456f;
			}
			if (_cs != null)
			{
				if (_cs.spiCon != null)
				{
					_cs.spiCon.skelAni = null;
				}
				_cs.spiCon = null;
				_cs.MarkToEnd();
			}
			_cs = null;
			UnityEngine.Object.Destroy(base.gameObject);
		}

		/// <summary>
		/// Starts loading without waiting; poll isLoadCompleted to know when it is done.
		/// </summary>
		public void SetStartInLoad()
		{
			StartCoroutine(LoadData());
		}

		/// <summary>
		/// Coroutine version that yields until LoadData finishes.
		/// </summary>
		public IEnumerator SetStartInPlay()
		{
			yield return StartCoroutine(LoadData());
		}

		/// <summary>
		/// Must run before loading, because SetJson passes _ac to InitSpec. It also registers this
		/// controller with the effect manager through AddEventListenChr.
		/// </summary>
		public void Init(AC ac)
		{
			_ac = ac;
			_ac.mng_fx.AddEventListenChr(this);
		}

		private void SetNowFrame(int i)
		{
			_frame = i;
		}

		/// <summary>
		/// frameLastRunEvents is cleared together with the frame.
		/// </summary>
		private void ResetNowFrame()
		{
			_frame = 0;
			frameLastRunEvents = -1;
		}

		/// <summary>
		/// Spine event callback added by SetSpineEvent. Events are ignored while paused, while this
		/// character's hit pause holds the frame, or while AC.hitAllPauseAdd is non-zero. A blank
		/// string with Int below 10000 shows a toast. Strings without a sound: tag become effect
		/// events with the trimmed string, this character as target and its facing.
		/// </summary>
		private void EventHandler(Spine.TrackEntry trackEntry, Spine.Event e)
		{
			if (!ACStatus.nowPause)
			{
				if (_cs.pauseTimeFrame >= 0 && pastFrame == frame)
				{
					return;
				}
				if (AC.hitAllPauseAdd != 0)
				{
					return;
				}
				if (string.IsNullOrEmpty(e.String) && e.Int < 10000)
				{
					CAToast.New("WTF Spine data continues to be blank data. int:" + e.Int + " ,str:" + e.String, 240);
				}
				else if (e.String.IndexOf("sound:") == -1)
				{
					CsFxManager.EvtEffect evt = new CsFxManager.EvtEffect(e.Int, e.String.Trim(), _cs.leftView);
					evt.targetCs = _cs;
					this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", evt);
				}
			}
		}

		public void SetAction(int actionType, int subAction = 0)
		{
			// Asking again for the action last passed here does nothing. _beforeAction is recorded
			// before the RUN throttle, so a rejected RUN also blocks later RUN requests until
			// another action is passed in.
			if (_beforeAction == actionType)
			{
				return;
			}
			_beforeAction = actionType;
			if (actionType == ACTION.RUN)
			{
				// RUN is accepted only after 15 or more UpdateManual ticks since the last accepted
				// RUN; accepting it restarts that count.
				if (_count_frame_action_run < 15)
				{
					return;
				}
				_count_frame_action_run = 0;
			}
			else if (actionType == ACTION.IDLE)
			{
				// IDLE clears the aerial pulse count; a non-enemy going DOWN drops its queued
				// actions.
				_cs.count_aerial_pulsed = 0;
			}
			else if (actionType == ACTION.DOWN && !_cs.enemy)
			{
				_cs.ClearReserveAction();
			}
			nowAction = actionType;
			nowSubAction = subAction;
			// AI cooldown: a plain attack or skill locks the AI for its action's max_frame, while
			// rush and charge sub-actions set it to 999.
			if ((_cs.nowActionIsSk || _cs.nowActionIsAtk) && subAction == 0)
			{
				_cs.coolTimeAI = _cs.exData.GetAction(nowAction).max_frame;
			}
			else if (nowAction == ACTION.DEATH_SPECIAL)
			{
				try
				{
					_cs.coolTimeAI = _cs.exData.GetAction(nowAction).max_frame;
				}
				catch
				{
				}
			}
			else if (subAction == 1)
			{
				_cs.coolTimeAI = 999;
				try
				{
					// Rush limits come from the mother action's data; if they cannot be read, a
					// toast reports it and the previous limits stay.
					ExData.ActionData rushData = _cs.exData.GetAction(ACTION.GetMotherAction(nowAction));
					SetRushFrame(rushData.rush_max_frame, rushData.rush_speed, rushData.rush_push);
				}
				catch
				{
					CAToast.New("RUSH TYPE 공격에 필요한 부수 데이터가 없습니다.");
				}
			}
			else if (subAction == 2)
			{
				_cs.coolTimeAI = 999;
				// A missing charge definition returns here with nowAction already switched but
				// before any animation starts.
				CHARGE_TYPE charge_type = _cs.exData.GetAction(ACTION.GetMotherAction(nowAction)).charge_type;
				if (charge_type == null)
				{
					CAToast.New("CHARGE TYPE 공격에 필요한 부수 데이터가 없습니다.");
					return;
				}
				_charge_frame_max = charge_type.time;
				_charge_frame_now = 0;
			}
			// Starting a back dash fires every passive factor flagged on_back_dash.
			if (_cs != null && actionType == ACTION.BDASH)
			{
				_cs.Util_RunChrFactors(delegate(GAOFactor of)
				{
					if (of.factor.when.on_back_dash)
					{
						_ac.Func_ActivePassiveFx(of, _cs);
					}
				});
			}
			SpineScaleReset();
			if (_cs.spiCon == null)
			{
				return;
			}
			Spine.Unity.SkeletonAnimation skelAni = _cs.spiCon.skelAni;
			if (skelAni == null)
			{
				return;
			}
			_cs.spiCon.SetSpineDepth();
			// These codes set the normal attack turn back to 1.
			switch (actionType)
			{
			case 0:
			case 1:
			case 2:
			case 3:
			case 4:
			case 5:
			case 6:
			case 7:
			case 31:
			case 32:
			case 35:
			case 39:
			case 43:
				_cs.normalAttackTurn = 1;
				break;
			}
			// Hit counters are reset from the new action's data so its hit limits start fresh.
			if (_cs.exData.HasAction(nowAction))
			{
				_cs.ResetHitCount(_cs.exData.GetAction(nowAction));
			}
			if (skelAni.skeleton != null)
			{
				// Without MODEx2, the skeleton advances only on even AC.UpdateCount, so the pose
				// is reset now only on those ticks. In every other case UpdateSkelAni performs the
				// reset before its next advance.
				if (!ACOption.MODEx2 && AC.UpdateCount % 2 == 0)
				{
					skelAni.skeleton.SetToSetupPose();
				}
				else
				{
					SetToSetupPoseRequest = true;
				}
				bool actionIsLoop = ACTION.GetActionIsLoop(actionType);
				try
				{
					// Errors from setting the animation are ignored, and the rest of the setup
					// still runs.
					skelAni.state.SetAnimation(0, ACTION.ConvertActionToZCode(nowAction), actionIsLoop);
				}
				catch
				{
				}
				// These two codes make the character immortal for the animation's full frame
				// count; the second also sets a 50-tick AI cooldown.
				switch (actionType)
				{
				case 33:
					_cs.frameImmortal = GetAniMaxFrame(nowAction);
					break;
				case 34:
					_cs.frameImmortal = GetAniMaxFrame(nowAction);
					_cs.coolTimeAI = 50;
					break;
				}
				skelAni.state.isNotAutoUpdate = true;
			}
			_cs.spriteRotate = 0f;
			// IDLE and RUN keep their frame unless it is past the end. DOWN and FINISH_DOWN also
			// keep it, fire effect 20001 at -10 and -20 from this object's x and y, and reset
			// push. KBACK and AERIAL_UP zero the frame and down timers, and every other action
			// restarts at frame 0.
			if (actionType == ACTION.IDLE || actionType == ACTION.RUN)
			{
				if (frame > GetAniMaxFrame(nowAction))
				{
					ResetNowFrame();
				}
			}
			else if (actionType == ACTION.DOWN || actionType == ACTION.FINISH_DOWN)
			{
				CsFxManager.EvtEffect evt = new CsFxManager.EvtEffect(20001, string.Empty, true, x - 10f, y - 20f);
				this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", evt);
				_cs.ResetPushAerial(false, true);
			}
			else if (actionType == ACTION.KBACK || actionType == ACTION.AERIAL_UP)
			{
				ResetNowFrame();
				_cs.downKeepTime = 0;
				_cs.nowDownFrame = 0;
			}
			else
			{
				ResetNowFrame();
			}
			if (actionType == ACTION.KBACK || actionType == ACTION.AERIAL_UP || actionType == ACTION.AERIAL_DOWN)
			{
				_cs.nowDownFrame = 0;
			}
		}

		/// <summary>
		/// Presentation pass separate from UpdateManual: super armor fade, HP and guard bars, clear
		/// animation and Spine depth.
		/// </summary>
		public void UpdateView()
		{
			SyuaRecoveryDestroy();
			SetHPGauge();
			UpdateGuardGauge();
			PlayerClearAnimation();
			if (_cs != null && _cs.spiCon != null)
			{
				_cs.spiCon.SetSpineDepth();
			}
		}

		/// <summary>
		/// The red bar shows redNow/hpMax and trails HP. While hpNow is below redNow and
		/// redStopFrame is 0, redNow drops by 1 per call when hpMax is 100 or less, otherwise by
		/// 0.5% of hpMax. With hpMax 2000, that is 10 per call.
		/// </summary>
		private void SetHPGauge()
		{
			if (_cs == null || _cs.empty || ACStatus.nowPause)
			{
				return;
			}
			float scale = 0f;
			scale = W_GAUGE_SCALE * (_cs.redNow / (float)_cs.hpMax);
			if (_scale_hp_gauge_red != scale)
			{
				_scale_hp_gauge_red = scale;
				if (!float.IsNaN(_scale_hp_gauge_red))
				{
					GUnity.SetScaleX(redGauge, _scale_hp_gauge_red);
				}
			}
			if (_cs.hpNow < _cs.redNow && _cs.redStopFrame == 0)
			{
				if (_cs.hpMax <= 100)
				{
					_cs.redNow--;
				}
				else
				{
					_cs.redNow -= (int)((float)_cs.hpMax * 0.005f);
				}
			}
			// The bar hides from 200 ticks after an HP change, and also for enemies during a
			// global blind. From tick 180 it flattens by 1/20 per tick, so tick 190 gives a y
			// scale of 0.5.
			if (_cs.hpChangeFrame >= 200 || (AC.globalBlindFrame > 0 && _cs.enemy))
			{
				hpGaugeObj.SetActive(false);
				return;
			}
			hpGaugeObj.SetActive(true);
			_cs.hpChangeFrame++;
			int shrinkFrame = 0;
			if (_cs.hpChangeFrame >= 180)
			{
				shrinkFrame = _cs.hpChangeFrame - 180;
			}
			ChangeScale(hpGaugeObj.transform, new Vector3(1f, 1f - (float)shrinkFrame / 20f, 1f));
			// With no shield, green follows hp_remain. If HP plus shield is under max, green is
			// HP/max and shield reaches (HP+shield)/max. Otherwise green is HP/(HP+shield) and
			// shield fills the width. For example, max 1000, HP 600 and shield 600 give green 0.5
			// and a full shield.
			if (_cs.shildNow == 0)
			{
				hp_remain_per = _cs.hp_remain;
				scale = 0f;
				if (_scale_hp_gauge_shild != scale)
				{
					_scale_hp_gauge_shild = scale;
					GUnity.SetScaleX(shildGauge.gameObject, 0f);
				}
			}
			else if (_cs.hpNow + _cs.shildNow < _cs.hpMax)
			{
				hp_remain_per = (float)_cs.hpNow / (float)_cs.hpMax;
				scale = W_GAUGE_SCALE * (((float)_cs.hpNow + (float)_cs.shildNow) / (float)_cs.hpMax);
				if (_scale_hp_gauge_shild != scale)
				{
					_scale_hp_gauge_shild = scale;
					GUnity.SetScaleX(shildGauge, _scale_hp_gauge_shild);
				}
			}
			else
			{
				hp_remain_per = (float)_cs.hpNow / ((float)_cs.hpNow + (float)_cs.shildNow);
				scale = W_GAUGE_SCALE;
				if (_scale_hp_gauge_shild != scale)
				{
					_scale_hp_gauge_shild = scale;
					GUnity.SetScaleX(shildGauge, _scale_hp_gauge_shild);
				}
			}
			// Bosses copy HP and red values to the boss UI on each call, or report death at 0 HP.
			if (_cs.isBoss)
			{
				if (_cs.hpNow > 0)
				{
					_ac.con_ui.SetBossGauge(_cs.hpNow, _cs.hpMax, _cs.redNow);
				}
				else
				{
					_ac.con_ui.SetBossDie();
				}
			}
			if (_cs.redNow <= 0f)
			{
				redGauge.color = COLOR_ALPHA_ZERO;
			}
		}

		/// <summary>
		/// Write-only: scales both the green and red fill sprites by the ratio, skipping NaN
		/// results such as 0/0.
		/// </summary>
		private float hp_remain_per
		{
			set
			{
				if (!float.IsNaN(value))
				{
					GUnity.SetScaleX(hpGaugeG, W_GAUGE_SCALE * value);
					GUnity.SetScaleX(hpGaugeR, W_GAUGE_SCALE * value);
				}
			}
		}

		private void UpdateGuardGauge()
		{
			// Only living characters in state 0 show the bar, and only in GUARD or GUARD_HIT;
			// guardNow is first clamped to guardMax so the ratio stays at or below 1.
			if (_cs == null || _cs.empty || _cs.state != 0)
			{
				return;
			}
			if (_cs.nowAction == ACTION.GUARD || _cs.nowAction == ACTION.GUARD_HIT)
			{
				guardGaugeObj.SetActive(true);
				if (_cs.guardNow > _cs.guardMax)
				{
					_cs.guardNow = _cs.guardMax;
				}
				SetGuardGauge((float)_cs.guardNow / (float)_cs.guardMax);
			}
			else
			{
				guardGaugeObj.SetActive(false);
			}
		}

		/// <summary>
		/// When a rush or charge special ends, this switches to the matching plain skill or attack;
		/// any other action is left as it is.
		/// </summary>
		private void OnEndSpecialMovement()
		{
			if (nowAction == ACTION.SK1_SPE)
			{
				SetAction(ACTION.SK1);
			}
			else if (nowAction == ACTION.SK2_SPE)
			{
				SetAction(ACTION.SK2);
			}
			else if (nowAction == ACTION.SK3_SPE)
			{
				SetAction(ACTION.SK3);
			}
			else if (nowAction == ACTION.SK4_SPE)
			{
				SetAction(ACTION.SK4);
			}
			else if (nowAction == ACTION.SK5_SPE)
			{
				SetAction(ACTION.SK5);
			}
			else if (nowAction == ACTION.SK6_SPE)
			{
				SetAction(ACTION.SK6);
			}
			else if (nowAction == ACTION.SK7_SPE)
			{
				SetAction(ACTION.SK7);
			}
			else if (nowAction == ACTION.SK8_SPE)
			{
				SetAction(ACTION.SK8);
			}
			else if (nowAction == ACTION.ATK1_SPECIAL)
			{
				SetAction(ACTION.ATK1);
			}
			else if (nowAction == ACTION.ATK2_SPECIAL)
			{
				SetAction(ACTION.ATK2);
			}
			else if (nowAction == ACTION.ATK3_SPECIAL)
			{
				SetAction(ACTION.ATK3);
			}
			else if (nowAction == ACTION.ATK4_SPECIAL)
			{
				SetAction(ACTION.ATK4);
			}
			else if (nowAction == ACTION.ATK5_SPECIAL)
			{
				SetAction(ACTION.ATK5);
			}
			else if (nowAction == ACTION.ATK6_SPECIAL)
			{
				SetAction(ACTION.ATK6);
			}
		}

		/// <summary>
		/// PVP styling: darkens the red bar to 0.25 grey, and for enemies shows only the red fill
		/// sprite.
		/// </summary>
		public void SetHPGaugePia()
		{
			Color color = Color.white;
			color.r = 0.25f;
			color.g = 0.25f;
			color.b = 0.25f;
			redGauge.color = color;
			if (_cs.enemy)
			{
				GUnity.ActiveOn(hpGaugeR);
				GUnity.ActiveOff(hpGaugeG);
			}
		}

		/// <summary>
		/// For a non-enemy character, runs AntiPenetrate on each character that Util_RunChrs yields
		/// for false, if its state is not 5, 1 or 2 and its HP is above 0.
		/// </summary>
		public void CheckAntiPenetrate()
		{
			if (!_cs.enemy)
			{
				_ac.Util_RunChrs(false, delegate(ChrState cs)
				{
					if (cs.state != 5 && cs.state != 1 && cs.state != 2 && cs.hpNow > 0)
					{
						cs.chaCon.AntiPenetrate();
					}
				});
			}
		}

		/// <summary>
		/// Active when the character's data or the current skill has antiPenetrate. For each
		/// character from Util_RunChrs with a distance difference of 0 or less, an edge inside this
		/// body between its edge and centre is pushed out to that edge. Self x 100 and half-width
		/// 30, enemy right edge 90 inside 70..100: the enemy moves left by 20.
		/// </summary>
		public void AntiPenetrate()
		{
			bool antiPenetrate = false;
			if (_cs.exData.antiPenetrate)
			{
				antiPenetrate = true;
			}
			else if (_cs.nowActionIsSk && _cs.GetActionData(nowAction) != null && _cs.GetActionData(nowAction).antiPenetrate)
			{
				antiPenetrate = true;
			}
			if (antiPenetrate)
			{
				_ac.Util_RunChrs(!_cs.isPlayer, delegate(ChrState cs_en)
				{
					if (cs_en.state != 5 && cs_en.state != 1 && cs_en.isAlive && !(AC.Util_DistDiff(_cs, cs_en) > 0f))
					{
						int enemyRight = (int)(cs_en.x + cs_en.damageRange.x);
						int enemyLeft = (int)(cs_en.x - cs_en.damageRange.x);
						int selfRight = (int)(_cs.x + _cs.damageRange.x);
						int selfLeft = (int)(_cs.x - _cs.damageRange.x);
						int selfCenter = (int)_cs.x;
						if (selfLeft < enemyRight && enemyRight < selfCenter)
						{
							cs_en.x -= enemyRight - selfLeft;
						}
						if (selfCenter < enemyLeft && enemyLeft < selfRight)
						{
							cs_en.x += selfRight - enemyLeft;
						}
					}
				});
			}
		}

		public void UpdateManual()
		{
			// Core tick, run only after loading. In order it handles timers, hit pause, pulls, the
			// death hand-off, guard, stiffness, rush and charge, and frame advance. Then come the
			// DOWN bounce, end-of-animation switches, knockback and aerial arcs, gravity, run and
			// attack motion, camera, vibration and back dash. It ends with the map clamp, the
			// position write and the skeleton advance.
			if (!isLoadCompleted || _cs == null)
			{
				return;
			}
			bool updateSkeleton = true;
			_count_frame_action_run++;
			if (_cs.frame_ai_sk_block > 0)
			{
				_cs.frame_ai_sk_block--;
			}
			SetSkeletonColor(_cs.color);
			// A hard stop keeps only strong-push movement, the position sync and scale for this
			// tick.
			if (_cs.cc_1_stop)
			{
				_cs.MoveXByStrongPush();
				SetFinalPosition();
				SetSpineScale();
				return;
			}
			// While movement is locked, the current position is saved, and SetFinalPosition
			// restores it after all the movement below.
			if (_cs.cc_3_move)
			{
				_cs.nowHoldingX = _cs.x;
				_cs.nowHoldingY = _cs.y;
			}
			// pastFrame records the frame before this tick changes it.
			pastFrame = frame;
			if (_cs.coolTimeAI > 0)
			{
				_cs.coolTimeAI--;
			}
			if (_cs.jumpSpawn)
			{
				JumpSpawnUpdate();
				SetSpineScale();
				return;
			}
			if (_cs.fadeSpawn)
			{
				FadeSpawnUpdate();
				SetSpineScale();
				return;
			}
			// When the pull delay runs out and the attacker is not in state 2, this builds
			// pullingMaxFrame straight-line points from x toward the attacker's x_left when it
			// faces left, or x_right otherwise. For x 0, target 100 and 4 frames, the points are
			// 0, 25, 50 and 75.
			if (_cs.pullingRestFrame > 0)
			{
				_cs.pullingRestFrame--;
				if (_cs.pullingRestFrame == 0 && _cs.pullingAttacker != null && _cs.pullingAttacker.state != 2)
				{
					_cs.pullingX = new List<int>();
					float targetX = ((!_cs.pullingAttacker.leftView) ? _cs.pullingAttacker.x_right : _cs.pullingAttacker.x_left);
					for (int i = 0; i < _cs.pullingMaxFrame; i++)
					{
						_cs.pullingX.Add((int)(_cs.x + (targetX - _cs.x) / (float)_cs.pullingMaxFrame * (float)i));
					}
				}
			}
			// Takes one path point per tick; an index error drops the path.
			if (_cs.pullingX != null && _cs.pullingNowFrame < _cs.pullingMaxFrame)
			{
				try
				{
					_cs.x = _cs.pullingX[_cs.pullingNowFrame];
					_cs.pullingNowFrame++;
					if (_cs.pullingNowFrame >= _cs.pullingMaxFrame)
					{
						_cs.pullingX = null;
					}
				}
				catch
				{
					_cs.pullingX = null;
				}
			}
			bool isDeathAction = false;
			if (nowAction == ACTION.DEATH || nowAction == ACTION.DEATH_SPECIAL)
			{
				isDeathAction = true;
			}
			// In bout mode, HOLD_BACK cancels guarding by writing nowAction directly, which skips
			// the setup in SetAction.
			if (ACSetting.isBout && _cs.nowPattern == CsActorController.PATTERN.HOLD_BACK && (nowAction == ACTION.GUARD || nowAction == ACTION.GUARD_HIT))
			{
				nowAction = ACTION.IDLE;
			}
			// A character reserved to die only runs DieDoIt while in IDLE.
			if (nowAction == ACTION.IDLE && isReseredToDie)
			{
				DieDoIt();
				return;
			}
			// When the reset timer reaches 0, the combo returns to turn 1.
			if (_cs.normalAttackResetFrame > 0)
			{
				_cs.normalAttackResetFrame--;
				if (_cs.normalAttackResetFrame == 0)
				{
					_cs.normalAttackTurn = 1;
				}
			}
			if (_cs.frameImmortal > 0)
			{
				_cs.frameImmortal--;
			}
			if (_cs.frameDisableControl > 0)
			{
				_cs.frameDisableControl--;
			}
			if (_cs.ultiGaugeNotUpFrame > 0)
			{
				_cs.ultiGaugeNotUpFrame--;
			}
			if (_cs == null)
			{
				return;
			}
			AntiPenetrate();
			// Every 60 ticks of continuous guarding, factors whose on_keep_guard threshold has
			// been reached fire. A threshold of 120 fires at ticks 120, 180 and so on.
			if (_cs.nowActionIsGuard)
			{
				_cs.keepGuardTime++;
				if (_cs.keepGuardTime % 60 == 0)
				{
					_cs.Util_RunChrFactors(delegate(GAOFactor f)
					{
						int on_keep_guard = f.factor.when.on_keep_guard;
						if (on_keep_guard != 0 && on_keep_guard <= _cs.keepGuardTime)
						{
							_ac.Func_ActivePassiveFx(f, _cs);
						}
					});
				}
			}
			else
			{
				_cs.keepGuardTime = 0;
			}
			if (_cs.guardOnFrame > 0)
			{
				_cs.guardOnFrame--;
				// While guardOnFrame stays positive, GUARD switches to GUARD_HIT if that animation
				// has frames.
				if (nowAction == ACTION.GUARD && _cs.guardOnFrame > 0 && aniMaxFrame[ACTION.GUARD_HIT] != 0)
				{
					SetAction(ACTION.GUARD_HIT);
				}
			}
			// State 1 keeps the root and x parked at -3456 and stops the tick.
			if (_cs.state == 1)
			{
				ChangePos(base.transform, new Vector3(-3456f, 0f, 0f));
				if (_cs != null)
				{
					_cs.x = -3456f;
				}
				return;
			}
			// Damage reactions last stiffTime ticks, then return to IDLE from frame 0.
			if (nowAction == ACTION.DMG1 || nowAction == ACTION.DMG2)
			{
				_cs.stiffTime--;
				if (_cs.stiffTime <= 0)
				{
					ResetNowFrame();
					SetAction(ACTION.IDLE);
				}
			}
			if (nowActionIsSkSP)
			{
				// A rush passes _rush_speed to AddX from frame 2 on. It ends at the last animation
				// frame or at the rush limit, and a non-pushing rush also ends when the nearest
				// enemy diff is within specialApproach. A pushing rush shoves enemies on every
				// tick. No rush ends before frame 2.
				if (nowSubAction == 1)
				{
					if (frame >= 2)
					{
						int rushSpeed = _rush_speed;
						_cs.AddX(rushSpeed);
					}
					int specialApproach = _cs.exData.specialApproach;
					_rush_frame_now++;
					if (!_rush_push)
					{
						if (frame == GetAniMaxFrame(nowAction) || (int)_ac.Util_GetNearEnemyDiff(_cs) <= specialApproach || _rush_frame_max == _rush_frame_now)
						{
							if (frame >= 2)
							{
								_rush_frame_max = 0;
								_rush_frame_now = 0;
								OnEndSpecialMovement();
								return;
							}
						}
					}
					else if (_rush_push)
					{
						MoveEnemysByRush();
						if (frame == GetAniMaxFrame(nowAction) || _rush_frame_max == _rush_frame_now)
						{
							if (frame >= 2)
							{
								_rush_frame_max = 0;
								_rush_frame_now = 0;
								OnEndSpecialMovement();
								return;
							}
						}
					}
				}
				else if (nowSubAction == 2)
				{
					// A charge ends on the tick its counter equals the charge time.
					_charge_frame_now++;
					if (_charge_frame_now == _charge_frame_max)
					{
						OnEndSpecialMovement();
					}
				}
			}
			// The frame advances unless a later tick of hit pause is holding a damage reaction. A
			// non-enemy in DROP2 with AI cooldown waits for cooldown 1, then back dashes or idles.
			// DOWN and a hard stop never advance here, and the DOWN block sets the frame itself.
			if (!(_cs.pauseTimeFrame > 0 && (nowAction == ACTION.DMG1 || nowAction == ACTION.DMG2) && !_cs.pauseTimeFirst))
			{
				if (nowAction == ACTION.DROP2 && _cs.coolTimeAI != 0 && !_cs.enemy)
				{
					if (_cs.coolTimeAI <= 1)
					{
						if (_ac.Util_GetUseBackDashAfterDrop(_cs))
						{
							_ac.Func_BackDash(_cs, BACK_DASH_METHOD.BACK);
						}
						else
						{
							SetAction(ACTION.IDLE);
						}
					}
				}
				else if (nowAction != ACTION.DOWN && !_cs.cc_1_stop)
				{
					_frame++;
				}
			}
			// In DOWN, a no_down buff makes a living character wake at once. Otherwise a bounce of
			// bound_air ticks, capped at 25, follows a sine arc with decaying push, and its
			// progress sets the frame. With bound_air 20, tick 10 gives sin(pi/2) = 1 and frame
			// max/2 + 1. Afterwards the last frame is held until WAKE, or DieDoIt runs.
			if (nowAction == ACTION.DOWN)
			{
				if (_cs.hpNow > 0)
				{
					bool noDown = false;
					for (int j = 0; j < _cs.buffCount; j++)
					{
						GAOBuff buff = _cs.GetBuffAt(j);
						if (buff != null && buff.factor.fx_always != null && buff.factor.fx_always.no_down)
						{
							noDown = true;
							break;
						}
					}
					if (noDown)
					{
						_cs.nowDownFrame = 0;
						_cs.bound_air = 0;
						SetAction(ACTION.WAKE);
						return;
					}
				}
				if (_cs.bound_air >= 25)
				{
					_cs.bound_air = 25;
				}
				if (_cs.nowDownFrame < _cs.bound_air)
				{
					float boundWave = ((_cs.bound_air != 0) ? ((float)Math.Sin(Math.PI / (double)_cs.bound_air * (double)_cs.nowDownFrame)) : 0f);
					_cs.x += _cs.bound_push;
					_cs.bound_push *= 0.95f;
					_cs.air = boundWave * _cs.bound_upper * 2f;
					_frame = (((_cs.bound_air != 0) ? ((int)((float)_cs.nowDownFrame / (float)_cs.bound_air * (float)GetAniMaxFrame(nowAction))) : 0) + 1);
				}
				_cs.nowDownFrame++;
				if (_cs.nowDownFrame >= _cs.bound_air)
				{
					if (_cs.downKeepTime == 0)
					{
						CsFxManager.EvtEffect evt = new CsFxManager.EvtEffect(20001, string.Empty, true).SetFixedPosToChr(_cs);
						this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", evt);
					}
					_cs.downKeepTime++;
					_frame = GetAniMaxFrame(nowAction);
					if (isReseredToDie)
					{
						DieDoIt();
					}
					else if (_cs.downKeepTime >= _cs.downKeepTimeMax)
					{
						_cs.downKeepTime = 0;
						_cs.nowDownFrame = 0;
						SetAction(ACTION.WAKE);
					}
				}
			}
			// DieDoIt can reach TheEnd, which sets _cs to null, so the rest of the tick checks it
			// again.
			if (_cs == null)
			{
				return;
			}
			// At the animation end with AI cooldown 0: 44 switches to GUARD, 37 and 47 run
			// DieDoIt, and one group of codes only restarts the frame. The listed codes hold, and
			// the rest restart and go to IDLE, or back dash when endBackDash is set and guard is
			// off. With cooldown left, the frame stays on the last one, except that DEATH_SPECIAL
			// restarts.
			if (frame >= GetAniMaxFrame(nowAction))
			{
				if (_cs.coolTimeAI == 0)
				{
					switch (nowAction)
					{
					case 44:
						_frame = 0;
						SetAction(ACTION.GUARD);
						break;
					case 37:
					case 47:
						DieDoIt();
						break;
					case 29:
					case 33:
					case 35:
					case 36:
					case 39:
					case 40:
					case 43:
						ResetNowFrame();
						break;
					case 8:
					case 9:
					case 10:
					case 11:
					case 12:
					case 13:
					case 14:
					case 15:
					case 22:
					case 23:
					case 24:
					case 25:
					case 26:
					case 27:
					case 30:
					case 31:
					case 32:
					case 41:
					case 46:
						break;
					default:
						{
							ResetNowFrame();
							bool endBackDash = false;
							if (_cs.HasAction(nowAction))
							{
								endBackDash = _cs.GetActionData(nowAction).endBackDash;
							}
							if ((nowActionIsAtk || nowActionIsSk) && endBackDash && !AC.guardOn)
							{
								_cs.state = 3;
								_cs.SetAction(ACTION.BDASH);
								_cs.backDashFrame = _cs.backDashFrameMax;
							}
							else
							{
								SetAction(ACTION.IDLE);
							}
							break;
						}
					}
				}
				else if (nowAction == ACTION.DEATH_SPECIAL)
				{
					ResetNowFrame();
				}
				else
				{
					_frame = GetAniMaxFrame(nowAction);
				}
			}
			if (!isDeathAction && _cs != null)
			{
				_cs.MoveXByStrongPush();
			}
			// In both aerial states the character drifts by a tenth of push each tick.
			if (nowAction == ACTION.AERIAL_UP || nowAction == ACTION.AERIAL_DOWN)
			{
				_cs.x += _cs.push / 10f;
			}
			// FINISH lands into FINISH_DOWN when air reaches 0, carrying a quarter of push as
			// bounce push.
			if (nowAction == ACTION.FINISH)
			{
				_cs.bound_air++;
				if (_cs.air <= 0f)
				{
					_cs.ResetPushAerial(true, true);
					_cs.air = 0f;
					_cs.bound_push = (int)((float)_cs.push * 0.25f);
					ResetNowFrame();
					SetAction(ACTION.FINISH_DOWN);
				}
			}
			// KBACK lands into DOWN when air reaches 0.
			if (nowAction == ACTION.KBACK)
			{
				_cs.bound_air++;
				if (_cs.air <= 0f)
				{
					_cs.ResetPushAerial(true, true);
					_cs.air = 0f;
					SetAction(ACTION.DOWN);
				}
			}
			else if (nowAction == ACTION.AERIAL_UP)
			{
				_cs.bound_air++;
				// While rising, the tilt goes from -45 degrees at push_aerial_y 0 to 0 at 20, so
				// 10 gives -22.5. Falling mirrors this, from 45 at 0 down to 0 at -20.
				if (_cs.push_aerial_y < 20f)
				{
					_cs.spriteRotate = -45f + 2.25f * _cs.push_aerial_y;
				}
				else
				{
					_cs.spriteRotate = 0f;
				}
				// At the top of the arc, the character falls if still airborne, otherwise it lands
				// straight into DOWN.
				if (_cs.push_aerial_y <= 0f)
				{
					if (_cs.air > 0f)
					{
						SetAction(ACTION.AERIAL_DOWN);
					}
					else
					{
						_cs.OnAerialDownEnd();
						SetAction(ACTION.DOWN);
					}
				}
			}
			else if (nowAction == ACTION.AERIAL_DOWN)
			{
				_cs.bound_air++;
				if (_cs.push_aerial_y > -20f)
				{
					_cs.spriteRotate = 45f + 2.25f * _cs.push_aerial_y;
				}
				else
				{
					_cs.spriteRotate = 0f;
				}
				if (_cs.air <= 0f)
				{
					_cs.OnAerialDownEnd();
					SetAction(ACTION.DOWN);
				}
			}
			if (_cs == null)
			{
				return;
			}
			// Above 0.5 air, the character also drifts by push_aerial_x.
			if (_cs.air > 0.5f)
			{
				_cs.x += _cs.push_aerial_x;
			}
			// Gravity is skipped only for a non-enemy in DROP1 outside PVP; only an enemy or PVP
			// DROP1 lands into DROP2 once air drops below 0.1.
			if (nowAction != ACTION.DROP1 || _cs.enemy || ACSetting.isPVP)
			{
				_cs.ProcGravity();
			}
			if ((nowAction == ACTION.DROP1 && _cs.enemy && _cs.air < 0.1f) || (nowAction == ACTION.DROP1 && _cs.air < 0.1f && ACSetting.isPVP))
			{
				SetAction(ACTION.DROP2);
				_cs.coolTimeAI = 0;
				if (_cs.isBoss)
				{
					CsFxManager.EvtEffect evt2 = new CsFxManager.EvtEffect(20004, "start:ef1,cb0,d20,xs220,ys200", true).SetFixedPosToChr(_cs);
					this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", evt2);
				}
			}
			else
			{
				if (nowAction == ACTION.RUN)
				{
					// The RUN step per tick is moveSpeed/60, or 0 under cc_3_move or when
					// negative, or 10 outside game process. y moves at half that rate. With
					// moveSpeed 300 and movingX 12, each tick moves 5 units.
					float speed = _cs.moveSpeed;
					if (_cs.cc_3_move)
					{
						speed = 0f;
					}
					if (speed < 0f)
					{
						speed = 0f;
					}
					if (ACStatus.nowOutOfGameProcess)
					{
						speed = MOVESPEED_ON_STAGE_INIT;
					}
					if (movingX > 0f)
					{
						if (movingX > speed / 60f)
						{
							_cs.x += speed / 60f;
						}
						else
						{
							_cs.x += movingX;
						}
					}
					else if (movingX < 0f)
					{
						if (movingX < (0f - speed) / 60f)
						{
							_cs.x -= speed / 60f;
						}
						else
						{
							_cs.x += movingX;
						}
					}
					if (movingY > 0f)
					{
						if (movingY > speed / 60f / 2f)
						{
							_cs.y += speed / 60f / 2f;
						}
						else
						{
							_cs.y += movingY;
						}
					}
					else if (movingY < 0f)
					{
						if (movingY < (0f - speed) / 60f / 2f)
						{
							_cs.y -= speed / 60f / 2f;
						}
						else
						{
							_cs.y += movingY;
						}
					}
				}
				// Frame points of attacks and skills set air from addY and pass -addX to AddX. x
				// is not moved once hitNoMoveX is set and the hit count has reached hitMaxCount.
				// When several events are of type attack, the last one counts.
				if (!_cs.pauseTimeFirst && (nowActionIsAtk || nowActionIsSk))
				{
					ExData.ActionData actionData = _cs.GetActionData(nowAction);
					if (actionData != null && actionData.frame_point != null)
					{
						float addX = 0f;
						FRAME_POINT framePoint = actionData.GetFramePoint(frame);
						if (framePoint != null)
						{
							_cs.air = framePoint.addY;
							FRAME_EVENT attackEvent = null;
							for (int k = 0; k < actionData.frame_event.Length; k++)
							{
								if (actionData.frame_event[k].type.Equals("attack"))
								{
									attackEvent = actionData.frame_event[k];
								}
							}
							int hitCount = _cs.GetHitCount(attackEvent);
							if (attackEvent == null || !attackEvent.hitNoMoveX || hitCount < attackEvent.hitMaxCount)
							{
								addX = framePoint.addX * -1f;
							}
						}
						_cs.AddX(addX);
					}
				}
				// Camera points place AC.cameraWork on the character's facing side, adding half
				// body height and air and subtracting the environment zoom offset.
				if (_ac != null && !ACStatus.nowOutOfGameProcess)
				{
					ExData.ActionData actionData2 = _cs.GetActionData(nowAction);
					if (actionData2 != null && actionData2.camera_point != null)
					{
						CAMERA_POINT cameraPoint = actionData2.GetCameraPoint(frame);
						if (cameraPoint != null)
						{
							if (!_cs.leftView)
							{
								AC.cameraWork.x = _cs.x - cameraPoint.x;
							}
							else
							{
								AC.cameraWork.x = _cs.x + cameraPoint.x;
							}
							AC.cameraWork.y = _cs.y + (float)_cs.damageRange.y + _cs.air - cameraPoint.y - _ac.mng_env.zoomCameraY;
							AC.cameraWork.z = cameraPoint.z;
						}
					}
				}
				// The vibration offset is +vibFrame when vibFrame is an exact even value,
				// otherwise -vibFrame. vibFrame then drops by 0.7 per tick with a floor of 0, so 4
				// gives +4, then 3.3 gives -3.3.
				float vibOffset = 0f;
				if (_cs.vibFrame > 0f && _cs.pauseTimeFrame == 0 && !isDeathAction)
				{
					if (_cs.vibFrame % 2f == 0f)
					{
						vibOffset = _cs.vibFrame;
					}
					else
					{
						vibOffset = 0f - _cs.vibFrame;
					}
					_cs.vibFrame -= 0.7f;
					if (_cs.vibFrame < 0f)
					{
						_cs.vibFrame = 0f;
					}
				}
				// DEATH_SPECIAL hands over to DEATH once its AI cooldown runs out.
				if (nowAction == ACTION.DEATH_SPECIAL && _cs.coolTimeAI == 0)
				{
					ResetNowFrame();
					SetAction(ACTION.DEATH);
					return;
				}
				// backDashFrame counts down, and each value from 31 to 0 picks a preset height and
				// distance. Distance uses exData.backDashScale, unless on_back_dash factors add
				// dist_backdash; their sum then replaces the scale with 1 + sum/500, so a sum of
				// 100 gives 1.2.
				if (_cs.backDashFrame != 0)
				{
					float dashDist = 0f;
					float airScale = 1f;
					float distScale = 1f;
					if (_cs.exData.backDashScale != 0f)
					{
						distScale = _cs.exData.backDashScale;
					}
					if (_cs != null)
					{
						int i_add_dist = 0;
						_cs.Util_RunChrFactors(delegate(GAOFactor of)
						{
							GADFactor factor = of.factor;
							if (factor.when.on_back_dash && factor.fx_always != null && factor.fx_always.dist_backdash != null && _ac.Util_CheckStatus(_cs, factor.status_owner))
							{
								i_add_dist += factor.fx_always.dist_backdash.Caculate(_cs, of, true);
							}
						});
						if (i_add_dist != 0)
						{
							distScale = 1f + (float)i_add_dist / 500f;
						}
					}
					switch (_cs.backDashFrame)
					{
					case 31:
						_cs.backDashAir = 7.752f;
						dashDist = 45.54901f;
						break;
					case 30:
						_cs.backDashAir = 16.539f;
						dashDist = 49.69214f;
						break;
					case 29:
						_cs.backDashAir = 25.148f;
						dashDist = 48.454407f;
						break;
					case 28:
						_cs.backDashAir = 33.182f;
						dashDist = 45.208538f;
						break;
					case 27:
						_cs.backDashAir = 40.329f;
						dashDist = 40.332386f;
						break;
					case 26:
						_cs.backDashAir = 46.234f;
						dashDist = 33.550907f;
						break;
					case 25:
						_cs.backDashAir = 50.391f;
						dashDist = 24.024254f;
						break;
					case 24:
						_cs.backDashAir = 52f;
						dashDist = 9.744289f;
						break;
					case 23:
						_cs.backDashAir = 52.05f;
						dashDist = 4.6732f;
						break;
					case 22:
						_cs.backDashAir = 52.1f;
						dashDist = 2.6704f;
						break;
					case 21:
						_cs.backDashAir = 52.2f;
						dashDist = 1.3352f;
						break;
					case 20:
						_cs.backDashAir = 52.366f;
						dashDist = 1.8305593f;
						break;
					case 19:
						_cs.backDashAir = 52.725f;
						dashDist = 2.7919033f;
						break;
					case 18:
						_cs.backDashAir = 53.104f;
						dashDist = 3.6130512f;
						break;
					case 17:
						_cs.backDashAir = 53.422f;
						dashDist = 4.332724f;
						break;
					case 16:
						_cs.backDashAir = 53.583f;
						dashDist = 4.9696145f;
						break;
					case 15:
						_cs.backDashAir = 53.473f;
						dashDist = 5.5050297f;
						break;
					case 14:
						_cs.backDashAir = 52.964f;
						dashDist = 5.933629f;
						break;
					case 13:
						_cs.backDashAir = 51.918f;
						dashDist = 6.2393894f;
						break;
					case 12:
						_cs.backDashAir = 50.211f;
						dashDist = 6.360893f;
						break;
					case 11:
						_cs.backDashAir = 47.769f;
						dashDist = 6.284786f;
						break;
					case 10:
						_cs.backDashAir = 44.597f;
						dashDist = 6.025758f;
						break;
					case 9:
						_cs.backDashAir = 40.722f;
						dashDist = 5.655907f;
						break;
					case 8:
						_cs.backDashAir = 36.425f;
						dashDist = 5.251342f;
						break;
					case 7:
						_cs.backDashAir = 31.687f;
						dashDist = 4.893508f;
						break;
					case 6:
						_cs.backDashAir = 26.676f;
						dashDist = 4.621127f;
						break;
					case 5:
						_cs.backDashAir = 21.51f;
						dashDist = 4.4301934f;
						break;
					case 4:
						_cs.backDashAir = 16.298f;
						dashDist = 4.319372f;
						break;
					case 3:
						_cs.backDashAir = 11.166f;
						dashDist = 4.2552824f;
						break;
					case 2:
						_cs.backDashAir = 6.288f;
						dashDist = 4.2713046f;
						break;
					case 1:
						_cs.backDashAir = 2f;
						dashDist = 3.8480463f;
						break;
					case 0:
						_cs.backDashAir = 0f;
						dashDist = 0f;
						break;
					}
					_cs.backDashAir *= airScale;
					dashDist *= distScale;
					// Only the NORMAL back dash type leaves the ground.
					if (!_cs.exData.backDashType.Equals("NORMAL"))
					{
						_cs.backDashAir = 0f;
					}
					// Weight 0 gives 1.1666 and heavier weights give less. A negative weight takes
					// the default 0.1666 then times 1.3, and a weight above 6 takes 0.1666 then
					// times 0.1.
					switch (_cs.weight)
					{
					case 0:
						dashDist *= 1.1666f;
						break;
					case 1:
						dashDist *= 1f;
						break;
					case 2:
						dashDist *= 0.8333f;
						break;
					case 3:
						dashDist *= 0.6666f;
						break;
					case 4:
						dashDist *= 0.5f;
						break;
					case 5:
						dashDist *= 0.3333f;
						break;
					default:
						dashDist *= 0.1666f;
						break;
					}
					if (_cs.weight < 0)
					{
						dashDist *= 1.3f;
					}
					else if (_cs.weight > 6)
					{
						dashDist *= 0.1f;
					}
					if (_cs.backDashFrame == 30)
					{
						CsFxManager.EvtEffect evt3 = new CsFxManager.EvtEffect(20001, string.Empty, true).SetFixedPosToChr(_cs);
						this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", evt3);
					}
					if (_cs.backDashFrame == 1)
					{
						CsFxManager.EvtEffect evt4 = new CsFxManager.EvtEffect(20001, string.Empty, true).SetFixedPosToChr(_cs);
						this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", evt4);
					}
					// A back dash reserved for a drop scales its distance by backForDrop percent.
					if (_cs.backForDropReservation)
					{
						dashDist *= (float)_cs.backForDrop / 100f;
					}
					// The dash moves away from the facing direction: a character not facing left
					// moves to lower x.
					if (!_cs.leftView)
					{
						_cs.x -= dashDist;
					}
					else
					{
						_cs.x += dashDist;
					}
					_cs.backDashFrame--;
					// When the counter reaches 0 in state 3, the character idles with a 10-tick AI
					// cooldown and returns to state 0.
					if (_cs.backDashFrame == 0 && _cs.state == 3)
					{
						_cs.coolTimeAI = 10;
						SetAction(ACTION.IDLE);
						_cs.state = 0;
						_cs.backForDropReservation = false;
					}
				}
				// Clamp to the map and write the position. The skeleton is offset by vibration and
				// spineZ, or moved to y 30000 for enemies during a global blind.
				KeepTheMapLimit();
				SetFinalPosition();
				try
				{
					if (_cs.enemy && AC.globalBlindFrame > 0)
					{
						ChangePos(_go_spine.transform, new Vector3(0f, 30000f, 0f));
					}
					else
					{
						ChangePos(_go_spine.transform, new Vector3(vibOffset, 0f, _cs.spineZ));
					}
				}
				catch
				{
					Debug.Log("스파인 NULL 에러? : " + _cs.tid + "," + base.transform.name);
				}
				SetSpineScale();
				// After the first tick of hit pause, the skeleton freezes, the frame steps back
				// and the AI cooldown is held, so the action resumes where it stopped.
				if (_cs.pauseTimeFrame <= 0 || _cs.pauseTimeFirst)
				{
					_cs.pauseTimeFirst = false;
					updateSkeleton = true;
				}
				else if (nowAction != ACTION.DOWN)
				{
					updateSkeleton = false;
					if (frame > 0)
					{
						_frame--;
					}
					if (_cs.coolTimeAI != 0)
					{
						_cs.coolTimeAI++;
					}
				}
				// Stun forces DMG1 once the character is near the ground and alive.
				if (_cs.cc_1_stun && _cs.air < 1f && _cs.hpNow > 0)
				{
					SetAction(ACTION.DMG1);
				}
				if (_cs.pauseTimeFrame > -1)
				{
					_cs.pauseTimeFrame--;
				}
				// DOWN advances the skeleton only when the frame moved or has reached the end of
				// the DOWN animation.
				if (nowAction == ACTION.DOWN && frame == pastFrame)
				{
					updateSkeleton = false;
				}
				if (nowAction == ACTION.DOWN && frame == aniMaxFrame[ACTION.DOWN])
				{
					updateSkeleton = true;
				}
				// The skeleton advances one 1/60 step every tick under MODEx2, otherwise two steps
				// but only on even AC.UpdateCount.
				if (updateSkeleton && !_cs.cc_1_stop && _cs.state != 1 && (_cs.state != 5 || nowAction == ACTION.DROP1 || nowAction == ACTION.DROP2))
				{
					if (ACOption.MODEx2)
					{
						UpdateSkelAni(1);
					}
					else if (AC.UpdateCount % 2 == 0)
					{
						UpdateSkelAni(2);
					}
				}
			}
		}

		/// <summary>
		/// Makes 10 passes. In each, if the nearest enemy is within this half-width, it is placed
		/// just ahead, 10 units clear for size up to 3 and 2 for larger, and clamped to the map.
		/// This character is pulled back if the clamp left them overlapping. Rush-immune and fixed
		/// targets are not moved.
		/// </summary>
		private void MoveEnemysByRush()
		{
			for (int i = 0; i < 10; i++)
			{
				if (Math.Abs((int)_ac.Util_GetNearEnemyDiff(_cs)) >= _cs.damageRange.x)
				{
					continue;
				}
				ChrState target = (ChrState)_ac.Util_GetNearEnemyDiff(_cs, true);
				if (!_cs.leftView)
				{
					int selfFront = (int)(_cs.x + _cs.damageRange.x);
					if (target.HasImmune("rush") || (target.exData != null && target.exData.fixedObject))
					{
					}
					else if (target.exData != null && target.size <= 3)
					{
						target.x = (float)selfFront + target.damageRange.x + 10f;
					}
					else if (target.exData != null && target.size > 3)
					{
						target.x = (float)selfFront + target.damageRange.x + 2f;
					}
					target.chaCon.KeepTheMapLimit();
					int targetBack = (int)(target.x - target.damageRange.x);
					if (selfFront > targetBack)
					{
						_cs.x = (float)targetBack - _cs.damageRange.x;
					}
				}
				else
				{
					int selfFront = (int)(_cs.x - _cs.damageRange.x);
					if (target.HasImmune("rush") || (target.exData != null && target.exData.fixedObject))
					{
					}
					else if (target.exData != null && target.size <= 3)
					{
						target.x = (float)selfFront - target.damageRange.x - 10f;
					}
					else if (target.exData != null && target.size > 3)
					{
						target.x = (float)selfFront - target.damageRange.x - 2f;
					}
					target.chaCon.KeepTheMapLimit();
					int targetBack = (int)(target.x + target.damageRange.x);
					if (selfFront < targetBack)
					{
						_cs.x = (float)targetBack + _cs.damageRange.x;
					}
				}
			}
		}

		/// <summary>
		/// Applies any setup-pose reset deferred by SetAction, then advances the state and the
		/// skeleton by i_rate steps of 1/60 second.
		/// </summary>
		private void UpdateSkelAni(int i_rate)
		{
			if (_cs == null)
			{
				return;
			}
			if (_cs.spiCon == null)
			{
				return;
			}
			Spine.Unity.SkeletonAnimation skelAni = _cs.spiCon.skelAni;
			if (SetToSetupPoseRequest)
			{
				skelAni.skeleton.SetToSetupPose();
				SetToSetupPoseRequest = false;
			}
			skelAni.state.UpdateManual(0.016666f * (float)i_rate);
			skelAni.UpdateManual(0.016666f * (float)i_rate);
		}

		/// <summary>
		/// Clamps only during game process and for characters not in state 1.
		/// </summary>
		public void KeepTheMapLimit()
		{
			if (!ACStatus.nowOutOfGameProcess && _cs.state != 1)
			{
				_cs.KeepTheMapLimit();
			}
		}

		/// <summary>
		/// The root sits at x and at y plus air plus back-dash height. The shadow offsets the
		/// height and shrinks 0.1% per unit, down to 25%, scaled by width/75. For example, height
		/// 300 with damageRange.x 75 gives 0.7, so the shadow is 42 by 31.5.
		/// </summary>
		private void SetFinalPosition()
		{
			if (_cs.cc_3_move)
			{
				_cs.x = _cs.nowHoldingX;
				_cs.y = _cs.nowHoldingY;
			}
			if (_x_prev != _cs.x || _y_prev != _cs.y + _cs.air + _cs.backDashAir)
			{
				_x_prev = _cs.x;
				_y_prev = _cs.y + _cs.air + _cs.backDashAir;
				ChangePos(base.transform, new Vector3(_x_prev, _y_prev));
				ChangePos(bottomShadow.transform, new Vector3(0f, SHADOW_DEFAULT_Y - (_cs.air + _cs.backDashAir), SHADOW_DEFAULT_DEPTH));
				float shadowScale = 1f - (_cs.air + _cs.backDashAir) * 0.001f;
				if (shadowScale < 0.25f)
				{
					shadowScale = 0.25f;
				}
				shadowScale *= _cs.damageRange.x / 75f;
				ChangeScale(bottomShadow.transform, new Vector3(shadowScale * 60f, shadowScale * 45f));
			}
		}

		/// <summary>
		/// Spawn drop over 40 ticks: air is the truncated value of 600*sin(pi*t/60) - 529.1, so it
		/// is -529 at tick 0, 70 at tick 30 and 5 at tick 39. The shadow shrinks 0.3% per unit with
		/// a floor of 0.1, and the flag clears at tick 40.
		/// </summary>
		private void JumpSpawnUpdate()
		{
			int period = 60;
			float wave = (float)Math.Sin(Math.PI / (double)period * (double)_cs.jumpSpawnFrame);
			_cs.air = (int)(wave * 600f - 529.1f);
			ChangePos(bottomShadow.transform, new Vector3(0f, SHADOW_DEFAULT_Y - (_cs.air + _cs.backDashAir), SHADOW_DEFAULT_DEPTH));
			float shadowScale = 1f - (_cs.air + _cs.backDashAir) * 0.003f;
			shadowScale *= _cs.damageRange.x / 75f;
			if (shadowScale < 0.1f)
			{
				shadowScale = 0.1f;
			}
			ChangeScale(bottomShadow.transform, new Vector3(shadowScale * 60f, shadowScale * 45f));
			ChangePos(base.transform, new Vector3(_cs.x, _cs.y + _cs.air + _cs.backDashAir));
			_cs.jumpSpawnFrame++;
			if (_cs.jumpSpawnFrame == 40)
			{
				_cs.jumpSpawn = false;
				_cs.jumpSpawnFrame = 0;
			}
		}

		/// <summary>
		/// Fade-in over 60 ticks: alpha is fadeSpawnFrame/60, so tick 30 gives 0.5; at 60 the flag
		/// clears and alpha becomes 1.
		/// </summary>
		private void FadeSpawnUpdate()
		{
			float alpha = (float)_cs.fadeSpawnFrame / 60f;
			if (_cs.skeleton != null)
			{
				_cs.skeleton.a = alpha;
			}
			ChangePos(bottomShadow.transform, new Vector3(0f, SHADOW_DEFAULT_Y - (_cs.air + _cs.backDashAir), SHADOW_DEFAULT_DEPTH));
			float shadowScale = 1f - (_cs.air + _cs.backDashAir) * 0.003f;
			if (shadowScale < 0.1f)
			{
				shadowScale = 0.1f;
			}
			ChangeScale(bottomShadow.transform, new Vector3(shadowScale * 60f, shadowScale * 45f));
			ChangePos(base.transform, new Vector3(_cs.x, _cs.y + _cs.air + _cs.backDashAir));
			_cs.fadeSpawnFrame++;
			if (_cs.fadeSpawnFrame == 60)
			{
				_cs.fadeSpawn = false;
				_cs.fadeSpawnFrame = 0;
				if (_cs.skeleton != null)
				{
					_cs.skeleton.a = 1f;
				}
			}
		}

		/// <summary>
		/// Clears scaleAdd once the skeleton object exists.
		/// </summary>
		public void SpineScaleReset()
		{
			if (_cs != null && !(_go_spine == null))
			{
				_cs.scaleAdd = 0f;
			}
		}

		/// <summary>
		/// Reads the frame count of the named animation from the Spine controller.
		/// </summary>
		private void SetAniMaxFrame(int ac, string aniname)
		{
			if (_cs.spiCon == null)
			{
				Debug.LogWarning("[ALEX] cs.spiCon is NULL");
				return;
			}
			int animationFrame = _cs.spiCon.GetAnimationFrame(aniname);
			SetAniMaxFrame(ac, animationFrame);
		}

		/// <summary>
		/// Inserts or overwrites the entry; without a state or a table it does nothing.
		/// </summary>
		private void SetAniMaxFrame(int ac, int i_frame)
		{
			if (!(_cs == null) && aniMaxFrame != null)
			{
				if (aniMaxFrame.ContainsKey(ac))
				{
					aniMaxFrame[ac] = i_frame;
				}
				else
				{
					aniMaxFrame.Add(ac, i_frame);
				}
			}
		}

		/// <summary>
		/// Parses AgentCache/&lt;tid&gt;.json into ExData. On failure it shows an alert, logs the
		/// error, starts ErrorBack and returns false. On success it sets element, patterns, PVP
		/// skill cooldowns, MP, head anchor, scale, damage range, ultimate gauges and super armor,
		/// then calls InitSpec.
		/// </summary>
		private bool SetJson()
		{
			try
			{
				ExData exData = JsonConvert.DeserializeObject<ExData>(ActDataFile.GetActFile(string.Format("AgentCache/{0}.json", _cs.tid)));
				exData.Init();
				_cs.SetExData(exData);
			}
			catch (Exception ex)
			{
				PopBasic.Alert(_cs.tid + ".json DATA ERROR", "요원 데이터 파일의 무결성을 확인하십시오.");
				Debug.LogError("e : " + ex);
				StartCoroutine(ErrorBack());
				return false;
			}
			if (_cs.exData.elementType > 0)
			{
				_cs.SetElementAttackType(_cs.exData.elementType);
			}
			if (_cs.antPulLv != 0)
			{
				_cs.exData.antiPulseLv = _cs.antPulLv;
			}
			_cs.InitPatternFromExData();
			if (ACSetting.isPVP)
			{
				_cs.InitSkillCoolByADSkill("3", 0);
				_cs.InitSkillCoolByADSkill("4", 1);
				_cs.InitSkillCoolByADSkill("5", 2);
			}
			if (_cs.exData.hasSkillMpUse)
			{
				// MP starts at 100 plus each equipped item's MP, so two items giving 20 each make
				// 140.
				int totalMp = 100;
				List<AD_ITEM> equipItems = ((_cs.agentServerData == null) ? null : _cs.agentServerData.equipItem);
				if (equipItems != null)
				{
					int i = 0;
					for (int count = equipItems.Count; i < count; i++)
					{
						totalMp += CACFG_Item_Equipable.GetMP(equipItems[i].Tid);
					}
				}
				_cs.mpMax = totalMp;
				_cs.mpNow = _cs.mpMax;
			}
			ChangePos(agentHeightObject.transform, new Vector3(0f, _cs.y_head));
			_cs.scale = _cs.exData.characterSize;
			_cs.damageRange.x = _cs.exData.agentWidth / 2;
			_cs.damageRange.y = _cs.exData.agentHeight / 2;
			_cs.ultiGaugeMax[0] = _cs.exData.ultimateGaugeMax_1;
			_cs.ultiGaugeMax[1] = _cs.exData.ultimateGaugeMax_2;
			_cs.ultiGaugeMax[2] = _cs.exData.ultimateGaugeMax;
			// The super armor bonus applies only when fixedSuperArmor is -1.
			if (_cs.exData.addSuperArmorGauge != 0 && _cs.fixedSuperArmor == -1)
			{
				_cs.superArmorNow += _cs.exData.addSuperArmorGauge;
				_cs.superArmorMax += _cs.exData.addSuperArmorGauge;
			}
			// Damage range is first half of width and height, then scaled, so width 100 at scale
			// 1.5 gives 75.
			_cs.damageRange.x *= _cs.scale;
			_cs.damageRange.y *= _cs.scale;
			_cs.InitSpec(_ac);
			return true;
		}

		/// <summary>
		/// Order matters: data first, then the spine texture and the skeleton, each polled one
		/// frame at a time. Then CsSpine is attached, one more frame passes, and the frame table,
		/// events, scale, IDLE animation (looping only in PVP) and touch area are set before
		/// completion. A data failure marks completion at once with no skeleton.
		/// </summary>
		private IEnumerator LoadData()
		{
			bool b_set_json = SetJson();
			if (!b_set_json)
			{
				_isLoadCompleted = true;
				yield break;
			}
			// A non-empty spineFileName replaces the tid folder.
			string spineFileName = $"ChaSprite/{_cs.tid}/";
			if (!string.IsNullOrEmpty(_cs.spineFileName))
			{
				spineFileName = $"ChaSprite/{_cs.spineFileName}/";
			}
			GSpineDataSet sp_dt = CAPlay.rsc.LoadSpineData(spineFileName, "spine.atlas", "spine.json");
			while (!sp_dt.isLoadedTexture)
			{
				yield return null;
			}
			GSpine gs = GSpine.New(sp_dt, null);
			while (!gs.isLoaded)
			{
				yield return null;
			}
			gs.name = "SpineObject";
			gs.gameObject.AddChildTo(base.gameObject);
			_cs.spiCon = gs.gameObject.AddComponent<CsSpine>();
			_cs.spiCon.cs = _cs;
			_go_spine = gs.gameObject;
			yield return null;
			SetMaxFrame();
			SetSpineEvent();
			SetSpineScale();
			if (ACSetting.isPVP)
			{
				SetHPGaugePia();
				Spine.Unity.SkeletonAnimation skelAni = _cs.spiCon.skelAni;
				if (skelAni != null)
				{
					skelAni.state.SetAnimation(0, ACTION.ConvertActionToZCode(ACTION.IDLE), true);
				}
			}
			else
			{
				Spine.Unity.SkeletonAnimation skelAni2 = _cs.spiCon.skelAni;
				if (skelAni2 != null)
				{
					skelAni2.state.SetAnimation(0, ACTION.ConvertActionToZCode(ACTION.IDLE), false);
				}
			}
			SetTouchArea();
			OnLoadComplete();
		}

		public void OnLoadComplete()
		{
			_isLoadCompleted = true;
		}

		public void SetTouchArea()
		{
			areaGTouch = new GScreenArea(_cs.damageRange.x, (float)_cs.damageRange.y * 2f, (float)_cs.damageRange.x / -2f, (float)_cs.damageRange.y * 2f);
		}

		/// <summary>
		/// Scale comes from scaleLast and is flipped in x when not facing left, then flipped again
		/// for is_reverse_view, so the two together cancel out.
		/// </summary>
		public void SetSpineScale()
		{
			if (_cs != null && !(_go_spine == null))
			{
				float scale = _cs.scaleLast;
				float scaleX = scale;
				float scaleY = scale;
				if (!_cs.leftView)
				{
					scaleX *= -1f;
				}
				if (_cs.is_reverse_view)
				{
					scaleX *= -1f;
				}
				Vector3 s = new Vector3(scaleX, scaleY);
				ChangeScale(_go_spine.transform, s);
			}
		}

		/// <summary>
		/// Fills aniMaxFrame for each action code from its named animation; codes not listed here
		/// read a max frame of 0.
		/// </summary>
		public void SetMaxFrame()
		{
			SetAniMaxFrame(28, "z_idle");
			SetAniMaxFrame(29, "z_run");
			SetAniMaxFrame(16, "z_atk1");
			SetAniMaxFrame(17, "z_atk2");
			SetAniMaxFrame(18, "z_atk3");
			SetAniMaxFrame(19, "z_atk4");
			SetAniMaxFrame(20, "z_atk5");
			SetAniMaxFrame(22, "z_atk1_special");
			SetAniMaxFrame(23, "z_atk2_special");
			SetAniMaxFrame(24, "z_atk3_special");
			SetAniMaxFrame(25, "z_atk4_special");
			SetAniMaxFrame(26, "z_atk5_special");
			SetAniMaxFrame(30, "z_down");
			SetAniMaxFrame(31, "z_dmg1");
			SetAniMaxFrame(32, "z_dmg2");
			SetAniMaxFrame(33, "z_drop1");
			SetAniMaxFrame(34, "z_drop2");
			SetAniMaxFrame(35, "z_kback");
			SetAniMaxFrame(42, "z_ko");
			SetAniMaxFrame(0, "z_sk1");
			SetAniMaxFrame(1, "z_sk2");
			SetAniMaxFrame(2, "z_sk3");
			SetAniMaxFrame(3, "z_sk4");
			SetAniMaxFrame(4, "z_sk5");
			SetAniMaxFrame(5, "z_sk6");
			SetAniMaxFrame(6, "z_sk7");
			SetAniMaxFrame(7, "z_sk8");
			SetAniMaxFrame(8, "z_sk1_special");
			SetAniMaxFrame(9, "z_sk2_special");
			SetAniMaxFrame(10, "z_sk3_special");
			SetAniMaxFrame(11, "z_sk4_special");
			SetAniMaxFrame(12, "z_sk5_special");
			SetAniMaxFrame(13, "z_sk6_special");
			SetAniMaxFrame(14, "z_sk7_special");
			SetAniMaxFrame(15, "z_sk8_special");
			SetAniMaxFrame(38, "z_wake");
			SetAniMaxFrame(36, "z_bdash");
			SetAniMaxFrame(43, "z_guard");
			SetAniMaxFrame(44, "z_guard_hit");
			SetAniMaxFrame(45, "z_normal");
			SetAniMaxFrame(39, "z_aerial_up");
			SetAniMaxFrame(40, "z_aerial_down");
			SetAniMaxFrame(41, "z_finish_1");
			SetAniMaxFrame(47, "z_finish_2");
			SetAniMaxFrame(37, "z_death");
			SetAniMaxFrame(46, "z_death_special");
		}

		/// <summary>
		/// Needs spiCon and its skeleton already set, as LoadData arranges; each call adds another
		/// handler.
		/// </summary>
		public void SetSpineEvent()
		{
			_cs.spiCon.skelAni.state.Event += EventHandler;
		}

		/// <summary>
		/// Waits 4 seconds after a data error, then calls AC.ExitAct.
		/// </summary>
		private IEnumerator ErrorBack()
		{
			yield return new WaitForSeconds(4f);
			AC.ExitAct();
		}
	}
}
