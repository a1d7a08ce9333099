/*
 * Runs one battle scene from start to finish. Awake and Start reset the shared static state and
 * set up the UI, effects and loading managers. Game logic waits for the loader's OnLoadFirst
 * event, which sets up the environment, stage and input controllers. After that, each Update runs
 * UpdateAC once, or twice in double-speed mode, and UpdateAC follows a fixed order each step:
 * promote loaded summons, update managers and spawns, read input, count down pause timers, retry
 * reserved actions, move cannon shots and missiles, run AI on alternate steps, update characters,
 * buffs, frame events and missiles, resolve queued damage, expire summons and check the stage
 * goal. Frame events, missiles, cannon frames and queued hits all feed ProcDamage, which resolves
 * guard, shields, super armor, passive factors, buffs and death; many counters are static fields
 * shared with other classes and cleared together by ResetAC.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Zenbenia.Unity;

using UnityEngine;

namespace CA.Act
{
    public class AC : GMonoBehaviour
    {
        /// <summary>
        /// Scene references for the component. Start initialises con_ui, mng_fx and mng_load.
        /// OnLoadFirst initialises mng_env, mng_stage and con_action only after the loader reports
        /// its first result, so nothing may call into those three before then.
        /// </summary>
        public CsManualActionController con_action;
        public CsUiController con_ui;
        public CsFxManager mng_fx;
        public CsLoadingManager mng_load;
        public CsEnvironmentManager mng_env;
        public CsStageManager mng_stage;
        public Transform Trans_Controls;
        public UILabel lb_debug_info;

        /// <summary>
        /// Width of the current stage in the same units as character x. stageEndPoint adds it to
        /// stageStartPoint, and ResetAC sets it back to 1024.
        /// </summary>
        public static int stageLength;

        /// <summary>
        /// Shared gameplay constants read by other classes. GRAVITY and GRAVITY_REVERSE_MINIMUM are
        /// not used in this class.
        /// </summary>
        public const float GRAVITY = 0.2f;
        public const float GRAVITY_REVERSE_MINIMUM = 4f;
        /// <summary>
        /// Fixed side indices, 0 and 1, for code that splits characters into two groups.
        /// </summary>
        public const int PLAYER = 0;
        public const int ENEMY = 1;
        /// <summary>
        /// Number of bottom character slots. The auto-drop loop and back-dash-all loop run over it,
        /// and GetSlot and OnChrDie use it to bounds-check slot numbers before indexing
        /// con_ui.bottomSlot.
        /// </summary>
        public const int COUNT_BOTTOM_SLOT = 4;
        public const int USE_ITEM_MAX_SLOT = 4;
        /// <summary>
        /// Length of one frame at 60 frames per second, in seconds.
        /// </summary>
        public const float ONE_FRAME_DELTA = 0.016666f;
        public const float PVP_HP_RATE_AGENT = 4f;
        public const float PVP_HP_RATE_OBJECT = 4f;
        public const float PVP_HP_RATE_SUMMON = 1.6f;

        /// <summary>
        /// Set once by OnLoadFirst. Until then UpdateAC returns at its first line, so no game step
        /// runs before the quest data and managers are initialised.
        /// </summary>
        private bool _has_load_first;
        /// <summary>
        /// frameTotalCount value at which the on-tick factor pass last ran. frameTotalCount stops
        /// advancing during blackout, time-over failure and similar holds. Without this guard, a
        /// step count that stays on a multiple of TERM_FRAME_SPAWN_CHECK would fire the tick on
        /// every step of the hold.
        /// </summary>
        private int _frame_last_tick;

        /// <summary>
        /// fps_num counts UpdateAC passes that got past the load check since the last sample.
        /// FpsChecker copies it to now_fps and the label once a second. In double-speed mode
        /// UpdateAC runs twice per Update, so the figure counts game steps, not rendered frames.
        /// </summary>
        public UILabel FPS_Label;
        private int fps_num;
        private int now_fps;

        /// <summary>
        /// State for the two cannon modes. Util_UseCannon starts them and Update_CannonShotAni
        /// advances them. The all-screen mode steps _cannon_all_frame_now up to
        /// _cannon_all_frame_max. The missile mode fires one missile every cannonTerm frames until
        /// _cannon_missile_restCnt reaches zero.
        /// </summary>
        private bool _cannon_all_on;
        private int _cannon_all_frame_now;
        private int _cannon_all_frame_max;
        private bool _cannon_missile_on;
        private int _cannon_missile_frame;
        private int _cannon_missile_restCnt;

        /// <summary>
        /// True between the stage manager's directing start and directing end events. While it is
        /// set, UpdateAC runs no AI and Update_ActFrame_FrameEvents processes no frame events.
        /// </summary>
        private bool _is_stage_directing;

        /// <summary>
        /// Spawn rules are checked once per this many steps. The same number sets the on-tick
        /// factor cadence, which fires when frameTotalCount is a multiple of it.
        /// </summary>
        private const int TERM_FRAME_SPAWN_CHECK = 20;

        /// <summary>
        /// Ordered agent lists for mode 21. When a character dies there, OnChrDie activates the
        /// entry at COUNT_BOTTOM_SLOT plus the number of deaths on that side minus one, so the
        /// first death brings in index 4.
        /// </summary>
        public List<AD_AGENT> aow_AgentPlayer = new List<AD_AGENT>();
        public List<AD_AGENT> aow_AgentEnemy = new List<AD_AGENT>();

        /// <summary>
        /// Every character of both sides. Nearly all per-step loops walk it through Util_RunChrs
        /// and Util_RunChrsAll, which skip null and empty entries.
        /// </summary>
        [HideInInspector]
        public CsChrSet chr_set = new CsChrSet();

        /// <summary>
        /// Stage ids of dead player characters in the PvP modes. In mode 21 its length picks the
        /// next replacement from aow_AgentPlayer.
        /// </summary>
        [HideInInspector]
        public List<int> list_die_pl = new List<int>();

        /// <summary>
        /// Stage ids of dead enemies. SOMEONE_DIED spawns and the PARTICULAR clear goal read this
        /// list, and OnStageChange replaces it with a fresh empty list.
        /// </summary>
        [HideInInspector]
        public List<int> list_die_en = new List<int>();

        /// <summary>
        /// Live missiles. Update_MissilePos moves them, Update_ActFrame_Missiles resolves their
        /// hits and removes dead ones, and the agent AI reads them to estimate incoming
        /// projectiles.
        /// </summary>
        [HideInInspector]
        public List<CsSpineMissile> missile = new List<CsSpineMissile>();

        /// <summary>
        /// Scratch target list that AI_RunCs clears and refills for one character at a time.
        /// AI_RunMob's WHEN checks read it, so its contents only mean something during that
        /// character's AI pass.
        /// </summary>
        private List<POSITION_DIFF> _ilst_pos_diff_for_ai = new List<POSITION_DIFF>();
        /// <summary>
        /// Spine effects updated every step. Walls in _effects can be attacked and targeted by AI
        /// and damage. _effects_free gets its own update pass before the character frame events
        /// run.
        /// </summary>
        private List<CsSpineEffect> _effects = new List<CsSpineEffect>();
        private List<CsSpineEffect> _effects_free = new List<CsSpineEffect>();
        /// <summary>
        /// Damage queued by Func_AddDamageNonAttacker. Update_ActFrame_DamageAdded resolves it and
        /// then clears the list.
        /// </summary>
        private List<SetDamageInfo> _list_damage_added = new List<SetDamageInfo>();
        /// <summary>
        /// Steps left until the next spawn check. Update_Spwan decrements it and refills it from
        /// TERM_FRAME_SPAWN_CHECK.
        /// </summary>
        private int _count_remain_spwan_check = TERM_FRAME_SPAWN_CHECK;
        /// <summary>
        /// Summoned characters whose views are still loading. They join chr_set only when loading
        /// completes, and UpdateAC skips the rest of the step while any remain.
        /// </summary>
        private List<ChrState> _list_chrs_summonning = new List<ChrState>();

        /// <summary>
        /// Integer form of UnityEngine.Random.Range, so max is exclusive: Random(0, 100) returns 0
        /// to 99. The percentage checks in the AI rely on this.
        /// </summary>
        public static int Random(int min, int max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// Right edge of the stage, derived from the two static fields. With start 0 and the
        /// default length 1024 it is 1024.
        /// </summary>
        public static int stageEndPoint
        {
            get
            {
                return stageStartPoint + stageLength;
            }
        }

        /// <summary>
        /// False while the game is paused or a talk script is showing.
        /// </summary>
        public static bool IsAllowStateFOE
        {
            get
            {
                return !(ACStatus.nowPause || ACStatus.nowTalkScript);
            }
        }

        public string nowPauseSelectedChaConName
        {
            get;
            set;
        }

        public ExQuestData exQuestData
        {
            get;
            private set;
        }

        /// <summary>
        /// Indexes exQuestData, so it needs OnLoadFirst to have run and nowStageNum to be within
        /// the stage array.
        /// </summary>
        public ExQuestData.Stage NowStageInfo
        {
            get
            {
                return exQuestData.stage[nowStageNum];
            }
        }

        /// <summary>
        /// The top limit is never returned because the integer Random excludes its max.
        /// </summary>
        public static int GetRandomY()
        {
            return Random(ACConst.KEEP_THE_LIMIT_BOTTOM, ACConst.KEEP_THE_LIMIT_TOP);
        }

        /// <summary>
        /// Appends one UseItem per dictionary key to the static myItem list with tid and count
        /// copied. Existing entries are kept, and only ResetAC empties the list. A null dictionary
        /// adds nothing.
        /// </summary>
        public static void SetMyItem(Dictionary<string, int> shipItem)
        {
            if (shipItem == null)
            {
                return;
            }

            foreach (string tid in shipItem.Keys)
            {
                UseItem item = new UseItem();
                item.tid = tid;
                item.count = shipItem[tid];
                myItem.Add(item);
            }
        }

        /// <summary>
        /// Samples the step counter once a second for the FPS label. Awake only starts this
        /// coroutine on the development server, where FPS_Label is expected to exist.
        /// </summary>
        private IEnumerator FpsChecker()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                now_fps = fps_num;
                fps_num = 0;
                FPS_Label.text = now_fps.ToString();
            }
        }

        /// <summary>
        /// Entry point for skill commands from input, AI and auto mode. Nothing happens while
        /// observerFrame counts down; Spawn_Run sets it to 180 when a boss appears. If the skill
        /// cannot start now, only player characters keep it as a reserved action.
        /// Update_ActionQueue retries that reservation on later steps and clears it once
        /// Func_SkillUse succeeds.
        /// </summary>
        public void Func_SkillUseOrReserve(ChrState cs, int idx_sk_from_0, bool coolPass = false)
        {
            if (observerFrame > 0)
            {
                return;
            }

            if (cs == null)
            {
                return;
            }

            // Func_SkillUse only spends costs when it returns true, so a failed attempt here
            // leaves the character untouched apart from the reservation.
            bool used = Func_SkillUse(cs, idx_sk_from_0, coolPass);
            if (!used && cs.isPlayer)
            {
                cs.SetReserveAction(ACTION.GetActionEnumSkill(idx_sk_from_0 + 1));
            }
        }

        /// <summary>
        /// Checks every reason a skill cannot start, in order, and spends costs only after all of
        /// them pass. A false return leaves gauges, cooldowns, MP and HP unchanged. idx_sk_from_0
        /// is zero-based, while the ACTION helpers take one-based skill numbers, hence the +1.
        /// </summary>
        public bool Func_SkillUse(ChrState cs, int idx_sk_from_0, bool coolPass)
        {
            // An IDLE result means there is no skill action for that index.
            int skillAction = ACTION.GetActionEnumSkill(idx_sk_from_0 + 1);
            if (skillAction == ACTION.IDLE)
            {
                return false;
            }

            if (!ACStatus.isEnableAction)
            {
                return false;
            }

            if (cs == null)
            {
                return false;
            }

            // cc_block_skill is a crowd-control block on skills and refuses the skill outright.
            if (cs.cc_block_skill)
            {
                return false;
            }

            // Skills cannot start during knockback, either aerial hit phase, while down, or during
            // a back dash.
            int nowAction = cs.nowAction;
            if (nowAction == ACTION.KBACK || nowAction == ACTION.AERIAL_UP || nowAction == ACTION.AERIAL_DOWN || nowAction == ACTION.DOWN)
            {
                return false;
            }

            if (nowAction == ACTION.BDASH)
            {
                return false;
            }

            // Characters mid-hit-reaction or at zero HP cannot act, and neither can characters
            // still in a drop.
            if (cs.nowActionIsUnderAtk || cs.hpNow <= 0)
            {
                return false;
            }

            if (cs.nowActionIsDrop)
            {
                return false;
            }

            // One skill can interrupt another only for agents, and only when the running action's
            // data allows cancelling at the controller's current animation frame.
            if (cs.nowActionIsSk)
            {
                if (cs.tid_type != ChrState.TidType.AGENT)
                {
                    return false;
                }

                ExData.ActionData nowData = cs.GetActionData(cs.nowAction);
                if (nowData == null || !nowData.CheckCancel(cs.chaCon.frame))
                {
                    return false;
                }
            }

            // The character must be in the normal alive state and must actually have this skill
            // action.
            if (cs.state != STATE.NormalAlive || !cs.HasAction(skillAction))
            {
                return false;
            }

            int skillIndex = idx_sk_from_0;
            // Player skills can be locked by level; sk_blocked holds one flag per skill index.
            if (cs.isPlayer && cs.sk_blocked[skillIndex])
            {
                Debug.LogError("Blocked Skill due to Require Level");
                return false;
            }

            // The debug cooldown skip bypasses readiness. It also lowers every configured ultimate
            // gauge maximum to 10, so ultimates refill almost at once on later uses.
            if (ACDebug.skillCoolTimeSkip)
            {
                coolPass = true;
                if (cs.exData.ultimateGaugeMax_1 != 0)
                {
                    cs.ultiGaugeMax[0] = 10;
                }
                if (cs.exData.ultimateGaugeMax_2 != 0)
                {
                    cs.ultiGaugeMax[1] = 10;
                }
                if (cs.exData.ultimateGaugeMax != 0)
                {
                    cs.ultiGaugeMax[2] = 10;
                }
            }

            bool isUlti = cs.GetSKIsUlti(skillIndex);
            int action = ACTION.GetActionEnumSkill(skillIndex + 1);
            // MP cost comes from the character data per skill index. A positive cost the character
            // cannot pay refuses the skill.
            int mpCost = cs.exData.mpCost[skillIndex];
            if (mpCost > 0 && cs.mpNow < mpCost)
            {
                return false;
            }

            // The HP cost is hp_cost_dps times the character's dps. The skill is refused unless
            // the character would keep some HP: hp_cost_dps 0.5 with dps 300 costs 150 and needs
            // hpNow above 150.
            int hpCost = 0;
            ExData.ActionData actionData = cs.GetActionData(action);
            float hpCostDps = actionData.hp_cost_dps;
            if (hpCostDps != 0f)
            {
                hpCost = (int)(hpCostDps * cs.dps);
                if (cs.hpNow <= hpCost)
                {
                    return false;
                }
            }

            // coolPass only skips this readiness check. The gauge or cooldown is still reset
            // below, so a forced use still puts the skill on cooldown.
            if (!coolPass)
            {
                if (isUlti)
                {
                    // An ultimate is ready when its gauge has reached its maximum, and any other
                    // skill when its remaining cooldown is 0.
                    if (cs.ultiGaugeNow[skillIndex] < cs.ultiGaugeMax[skillIndex])
                    {
                        return false;
                    }
                }
                else if (cs.skill_CoolTimeNow[skillIndex] > 0)
                {
                    return false;
                }
            }

            // An ultimate empties its gauge. Any other skill restarts its cooldown at the full
            // length from skill_CoolTime.
            if (isUlti)
            {
                cs.ultiGaugeNow[skillIndex] = 0;
            }
            else
            {
                cs.skill_CoolTimeNow[skillIndex] = cs.skill_CoolTime[skillIndex];
            }

            if (mpCost > 0)
            {
                cs.mpNow -= mpCost;
            }

            if (hpCost > 0)
            {
                // After the affordability check above, the HP cost cannot kill the caster; the
                // floor of 1 keeps it alive.
                cs.hpNow = Math.Max(cs.hpNow - hpCost, 1);
            }

            // A rush skill starts the special skill variant with 1 as the second SetAction
            // argument, and a charge skill does the same with 2. Any other skill starts the plain
            // skill action with 0.
            int specialAction = ACTION.GetActionEnumSkillSpe(skillIndex + 1);
            if (actionData.rush_type)
            {
                cs.SetAction(specialAction, 1);
            }
            else if (actionData.charge_type != null)
            {
                cs.SetAction(specialAction, 2);
            }
            else
            {
                cs.SetAction(action, 0);
            }

            // Starting a skill restarts the normal attack combo at its first hit. An ultimate also
            // blocks ultimate gauge gain for 300 frames, which ProcDamageDealToChr checks through
            // ultiGaugeNotUpFrame.
            cs.normalAttackTurn = 1;
            if (isUlti)
            {
                cs.ultiGaugeNotUpFrame = 300;
            }

            OnSkillActivated(cs, skillIndex);
            return true;
        }

        /// <summary>
        /// Fires passive effects on the caster's passives and buffs that trigger on any skill use,
        /// or on this skill's one-based number listed in on_use_sk_num. skillNum is zero-based
        /// here, hence the +1 in the lookup.
        /// </summary>
        private void OnSkillActivated(ChrState cs, int skillNum)
        {
            Util_RunChrFactors(cs, (GActObject.GAOFactor fo) =>
            {
                GActData.GADFactor factor = fo.factor;
                if (factor.@when.on_use_sk)
                {
                    Func_ActivePassiveFx(fo, cs);
                }
                else if (Zenbenia.Util.GArray.Vaild(factor.@when.on_use_sk_num) && Array.IndexOf(factor.@when.on_use_sk_num, skillNum + 1) >= 0)
                {
                    Func_ActivePassiveFx(fo, cs);
                }
            });
        }

        private void ToggleDebugLabel()
        {
            if (GUnity.GetActive(lb_debug_info))
            {
                GUnity.ActiveOff(lb_debug_info);
            }
            else
            {
                GUnity.ActiveOn(lb_debug_info);
            }
        }

        /// <summary>
        /// Only attack ranges 3 and 4 can return true, and only when the side has a non-hidden ally
        /// whose attack range is RANGE_1_TANKER or RANGE_2_DEALER. Ranges 1 and 2, and any other
        /// value, return false.
        /// </summary>
        public bool Util_GetUseBackDashAfterDrop(ChrState cs)
        {
            int range = cs.attackRange;
            if (range == 1)
            {
                return false;
            }

            if (range == 2)
            {
                return false;
            }

            if (range == 3 || range == 4)
            {
                if (Util_GetAllyTanker(cs) == null && Util_GetAllyMeleeAttacker(cs) == null)
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a temporary child object at the given offset under t, runs the shock wave from
        /// its transform, then destroys the object. size scales two of the wave arguments: size 2
        /// gives 0.24 and 0.8.
        /// </summary>
        public static void WavFx(Transform t, float size, float addX, float addY, Camera camera_wave = null)
        {
            GameObject waveObj = new GameObject();
            waveObj.transform.parent = t;
            GMonoBehaviour.ChangePos(waveObj.transform, new Vector3(addX, addY, 0f));
            CA.FX.CAShockWave.Run(waveObj.transform, 8f, 0.12f * size, 0.4f * size, 0.03f, camera_wave);
            Destroy(waveObj);
        }

        /// <summary>
        /// Shows or hides the main camera and the UI camera together. Either one is skipped when
        /// its manager or camera reference is missing.
        /// </summary>
        public void SetActiveCamera(bool v)
        {
            if (mng_env != null && mng_env.mainCamera != null)
            {
                Camera mainCamera = mng_env.mainCamera;
                if (mainCamera != null)
                {
                    GUnity.SetActive(mainCamera.gameObject, v);
                }
            }

            if (con_ui != null && con_ui.camera_ui != null)
            {
                GUnity.SetActive(con_ui.camera_ui.gameObject, v);
            }
        }

        /// <summary>
        /// Returns the statics the battle shares to their starting values. Start calls it before
        /// loading and ExitAct calls it after requesting the lobby scene. Static fields it does not
        /// list, such as watchTime, slowTime, hitAllPause, troopLevel and observerFrame, keep
        /// whatever values they last had.
        /// </summary>
        public static void ResetAC()
        {
            ACOption.MODEx2 = false;
            ACOption.MODE_AUTOSKILL = false;
            ACSetting.MODE = 0;
            ACSetting.detected = false;
            ACSetting.isPVP = false;
            ACSetting.isBout = false;
            ACSetting.actId = 0L;
            isReplay = false;
            // Default stage width until the stage data sets its own.
            stageLength = 1024;
            UIPanel.IS_UPDATE_PER_2_FRAME = false;
            Spine.Unity.SkeletonRenderer.IS_UPDATE_PER_2_FRAME = false;
            UpdateCount = 0;
            ACSetting.disableLightUp = false;
            ACSetting.disablePause = false;
            hitAllPauseBut = null;
            miniFileDownloading = false;
            cameraWork = Vector3.zero;
            SetDamageInfo.ResetClass();
            CsFxManager.ResetClass();
            nowStageNum = 0;
            // The field's declared default is 15, but every reset sets the time limit to 60.
            questTimeLimit = 60;
            frameTotalCount = 0;
            frameStageCount = 0;
            globalBlindFrame = 0;
            ACStatus.nowPause = false;
            ACStatus.nowTalkScript = false;
            ACStatus.SetOutOfGameProcess(false);
            ACStatus.clearTimeOverFailed = false;
            IsCleaningStage = false;
            guardOn = false;
            moveAiStop = false;
            disableAI = false;
            // A new list object, so anything still holding the old myItem list does not see later
            // items.
            myItem = new List<UseItem>();
            exCannon = null;
            CsStageManager.nowQuestStep = 0;
            // Starts the stage manager's process list empty for the new battle.
            CsStageManager.stageProcess = new List<CsStageManager.StagePro>();
            CsEnvironmentManager.nowGameOver = false;
            ACStatus.timePauseCaster.Clear();
            mainCameraPosition = Vector3.zero;
            stageStartPoint = 0;
        }

        /// <summary>
        /// When CAAccount.isLogin is false, the scene switches to the login scene and nothing else
        /// in Awake runs. The FPS counter only runs against the development server; elsewhere its
        /// label object is destroyed. Outside the Windows editor the debug cooldown skip is forced
        /// off so it cannot carry into play.
        /// </summary>
        public override void Awake()
        {
            if (!CA.Service.CAAccount.isLogin)
            {
                CAScene.LoadScene("00_LogIn");
                return;
            }

            if (CAApp.IS_DEV_SERVER)
            {
                StartCoroutine(FpsChecker());
            }
            else if (FPS_Label != null)
            {
                Destroy(FPS_Label.gameObject);
            }

            // The frame rate comes from CAScreen.FPS.
            Application.targetFrameRate = CAScreen.FPS;
            GUnity.ActiveOff(lb_debug_info);

            if (Application.platform != RuntimePlatform.WindowsEditor)
            {
                ACDebug.skillCoolTimeSkip = false;
            }
        }

        /// <summary>
        /// Order matters here. ResetAC clears statics first. The prepared act ids are copied in and
        /// the prepared act is cleared. The game is marked out of process and both cameras are
        /// hidden while loading runs. The OnLoadFirst listener is registered before mng_load.Init,
        /// so a result dispatched during Init is still caught.
        /// </summary>
        public override void Start()
        {
            ResetAC();
            ACSetting.actId = CAPlay.preparedActID;
            ACSetting.actTid = CAPlay.preparedActTID;
            CAPlay.preparedAct = null;
            ACStatus.SetOutOfGameProcess(true);
            SetActiveCamera(false);
            // Switches UIPanel and SkeletonRenderer to their every-second-frame update mode.
            // ResetAC switches both back.
            UIPanel.IS_UPDATE_PER_2_FRAME = true;
            Spine.Unity.SkeletonRenderer.IS_UPDATE_PER_2_FRAME = true;
            con_ui.Init(chr_set, this);
            mng_fx.Init(this);
            eventManager.AddEventListener(mng_load, "OnLoadFirst", new GEvent.EventFunction(OnLoadFirst));
            mng_load.Init(chr_set, this, mng_env);
        }

        /// <summary>
        /// Runs once. It sets _has_load_first so UpdateAC starts working and removes its own
        /// listener. It then stores the quest data, initialises the environment, stage and action
        /// controllers in this order (the stage manager receives mng_env), refreshes the UI,
        /// subscribes to stage events and starts quest setup at stage 0.
        /// </summary>
        private void OnLoadFirst(GEvent evt)
        {
            _has_load_first = true;
            eventManager.RemoveEventListener(evt.currentTarget, "OnLoadFirst");

            CsLoadingManager.LoadingCallbackData data = evt.GetValue<CsLoadingManager.LoadingCallbackData>();
            exQuestData = data.exQuestData;

            mng_env.Init(chr_set, exQuestData, this, mng_stage);
            mng_stage.Init(exQuestData, mng_env, chr_set, this);
            con_action.Init(chr_set, this);
            mng_fx.StartEventListen(this, mng_env, mng_stage);
            con_ui.SetData();
            con_ui.RefreshCannonUI();
            con_ui.RefreshViewItem();
            StartEventListen(mng_stage);
            StartCoroutine(mng_stage.QuestInit(0));
        }

        /// <summary>
        /// Removes the three listeners before adding them, so calling this again for the same stage
        /// manager does not register any handler twice.
        /// </summary>
        public void StartEventListen(CsStageManager sma)
        {
            eventManager.RemoveEventListener(sma, "onActStageChange");
            eventManager.RemoveEventListener(sma, "onActStageDirectingStart");
            eventManager.RemoveEventListener(sma, "onActStageDirectingEnd");
            // Stage changes clear crowd control on living player characters. The directing start
            // and end events toggle _is_stage_directing.
            eventManager.AddEventListener(sma, "onActStageChange", new GEvent.EventFunction(OnStageChange));
            eventManager.AddEventListener(sma, "onActStageDirectingStart", new GEvent.EventFunction(OnStageManagerCameraLimitOff));
            eventManager.AddEventListener(sma, "onActStageDirectingEnd", new GEvent.EventFunction(OnStageManagerCameraLimitOn));
        }

        /// <summary>
        /// Leaves the battle for the lobby scene. backToLobby is only set outside bout mode.
        /// ResetAC runs after the scene load has been requested.
        /// </summary>
        public static void ExitAct()
        {
            if (!ACSetting.isBout)
            {
                backToLobby = true;
            }
            CAScene.LoadScene("10_Lobby");
            ResetAC();
        }

        /// <summary>
        /// In double-speed mode the whole game step runs twice per rendered frame. Only the first
        /// pass reads touch input, so one tap is not handled twice. Debug keys are read once per
        /// rendered frame.
        /// </summary>
        public override void Update()
        {
            int updateTimes = ACOption.MODEx2 ? 2 : 1;
            for (int i = 0; i < updateTimes; i++)
            {
                UpdateAC(i == 0);
            }
            Update_DebugKeyboard();
        }

        private void Update_DebugKeyboard()
        {
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                if (Input.GetKeyDown(KeyCode.B))
                {
                    con_action.Click_BackDash();
                }
                if (Input.GetKeyDown(KeyCode.G))
                {
                    con_action.Click_GuardPc();
                }
                if (Input.GetKeyDown(KeyCode.D))
                {
                    mng_env.DebugController();
                }
                if (Input.GetKeyDown(KeyCode.P))
                {
                    UI_Click_Pause();
                }
                if (Input.GetKeyDown(KeyCode.I))
                {
                    ToggleDebugLabel();
                }
                if (Input.GetKeyDown(KeyCode.L))
                {
                    ACOption.MODEx2 = !ACOption.MODEx2;
                }
            }
        }

        /// <summary>
        /// One game step. The early returns decide what advances: nothing runs before the first
        /// load, and the step stops while summoned characters are loading. It also stops while the
        /// debug pause holds, while hitAllPause counts down and while hitAllPauseBut counts down.
        /// Counters below those points, such as watchTime, only advance on steps that get that far.
        /// </summary>
        private void UpdateAC(bool bTouchUpdate)
        {
            if (!_has_load_first)
            {
                return;
            }

            UpdateCount++;
            fps_num++;

            // Walks backwards so RemoveAt does not skip entries. Entries with no character or no
            // controller are dropped. Loaded summons become NormalAlive, start idle and join
            // chr_set.
            for (int i = _list_chrs_summonning.Count - 1; i >= 0; i--)
            {
                ChrState summoned = _list_chrs_summonning[i];
                if (summoned == null || summoned.chaCon == null)
                {
                    _list_chrs_summonning.RemoveAt(i);
                }
                else if (summoned.chaCon.isLoadCompleted)
                {
                    _list_chrs_summonning.RemoveAt(i);
                    summoned.state = STATE.NormalAlive;
                    summoned.SetAction(ACTION.IDLE, 0);
                    chr_set.Add(summoned);
                }
            }

            // While any summon is still loading, everything after this point is skipped for the
            // step, including frame counters, pauses and AI.
            if (_list_chrs_summonning.Count > 0)
            {
                return;
            }

            // These manager updates run every step, even while paused, so UI, camera, spawns and
            // stage logic keep updating during pauses.
            chr_set.UpdatePosInfo();
            con_ui.UpdateByAC();
            mng_env.UpdateByAC();
            // Spawn checks run here, before input and AI, so a character spawned by this step's
            // check goes through this step's later passes.
            Update_Spwan();
            mng_stage.UpdateByAC();

            // Touch input is only read on the first pass of a double-speed Update.
            if (bTouchUpdate)
            {
                con_action.UpdateTouch(this);
            }

            // observerFrame blocks skill use and character drops until it reaches 0.
            if (observerFrame > 0)
            {
                observerFrame--;
            }

            // Slow motion works through hit pause. While slowTime counts down, every second
            // decrement sets a two-step pause. From slowTime 10 the steps run full, skip, skip,
            // full, skip, skip, so about one step in three runs the game logic.
            if (slowTime > 0 && hitAllPause == 0)
            {
                slowTime--;
                if (slowTime % 2 == 0)
                {
                    hitAllPause = 2;
                }
                else
                {
                    hitAllPause = 0;
                }
            }

            // Frame-by-frame debug stepping. While the debug pause is on and no next-frame request
            // is pending, the game is held paused and the step ends here. A pending request
            // unpauses for exactly this step and is then consumed.
            if (ACDebug.debug_nowDebugPause && !ACDebug.debug_nextFrame)
            {
                ACStatus.nowPause = true;
                ACStatus.SetOutOfGameProcess(true);
                return;
            }

            if (ACDebug.debug_nowDebugPause && ACDebug.debug_nextFrame)
            {
                ACStatus.nowPause = false;
                ACStatus.SetOutOfGameProcess(false);
                ACDebug.debug_nextFrame = false;
            }

            // The frame counters only advance while nothing blocks play. Spawn timers, AI pattern
            // stage delays and the on-tick cadence all read them.
            if (!ACStatus.nowBlackOut && !ACStatus.nowPause && !ACStatus.nowOutOfGameProcess && !ACStatus.clearTimeOverFailed && !ACStatus.nowTalkScript)
            {
                frameTotalCount++;
                frameStageCount++;
            }

            // Guards the rest of the step; chr_set is assigned at construction and is not expected
            // to be null.
            if (chr_set == null)
            {
                return;
            }

            // Hit pause freezes everything below for hitAllPause steps. hitAllPauseAdd counts how
            // many steps in a row have been frozen and drops to 0 on the first full step.
            if (hitAllPause > 0)
            {
                hitAllPause--;
                hitAllPauseAdd++;
                return;
            }

            hitAllPauseAdd = 0;

            // hitAllPauseBut is a second kind of pause. It holds the remaining logic for its count
            // of steps, then clears itself, and hitAllPauseAdd keeps counting the frozen steps.
            if (hitAllPauseBut != null)
            {
                hitAllPauseBut.count--;
                if (hitAllPauseBut.count <= 0)
                {
                    hitAllPauseBut = null;
                }
                hitAllPauseAdd++;
                return;
            }

            hitAllPauseAdd = 0;

            // While watchTime is positive, AI_GetPassAI stops characters from attacking or
            // running.
            if (watchTime > 0)
            {
                watchTime--;
            }

            // cameraWork is cleared at the start of every full step.
            cameraWork = Vector3.zero;

            // Reserved actions are retried before AI so player commands get first use of a free
            // character.
            Update_ActionQueue();
            Update_CannonShotAni();
            Update_MissilePos();

            // AI runs only when UpdateCount is odd, so at normal speed it decides every second
            // step. It never runs during pause, blackout or stage directing.
            if (!ACStatus.nowPause && !ACStatus.nowBlackOut && !_is_stage_directing && UpdateCount % 2 == 1)
            {
                Update_AICheckAutoMode();
                AI_Run();
            }

            // Every character controller gets its per-step update before game processing.
            Util_RunChrsAll((ChrState cs) =>
            {
                cs.chaCon.UpdateByAC();
            });

            {
                // The time pause state advances here, and the time pause effect object is kept
                // visible exactly while blackout is on.
                ACStatus.timePauseCaster.Update();
                if (GUnity.GetActive(mng_env.timePauseEffect) != ACStatus.nowBlackOut)
                {
                    GUnity.SetActive(mng_env.timePauseEffect, ACStatus.nowBlackOut);
                }

                // b_tick is true at most once per frameTotalCount value that is a multiple of
                // TERM_FRAME_SPAWN_CHECK, for example at 20, 40 and 60.
                bool b_tick = false;
                if (frameTotalCount % TERM_FRAME_SPAWN_CHECK == 0 && _frame_last_tick < frameTotalCount)
                {
                    _frame_last_tick = frameTotalCount;
                    b_tick = true;
                }

                Util_RunChrsAll((ChrState cs) =>
                {
                    // Hidden characters get neither game processing nor view updates.
                    if (cs.state == STATE.Hide)
                    {
                        return;
                    }

                    // The once-per-frame damage mark is cleared at the start of each full step, so
                    // the guard in ProcDamageDeal applies per step.
                    if (cs.thisFrameDamageDisable != -1)
                    {
                        cs.thisFrameDamageDisable = -1;
                    }

                    // Game processing and on-tick factors stop while paused, out of process or in
                    // a talk script, but views still update below.
                    if (!ACStatus.nowPause && !ACStatus.nowOutOfGameProcess && !ACStatus.nowTalkScript)
                    {
                        cs.UpdateGameProcess();
                        if (b_tick)
                        {
                            Util_Factor_OnTick(cs);
                        }
                    }

                    if (cs.chaCon != null)
                    {
                        cs.chaCon.UpdateView();
                    }
                });
            }

            // Free effects update first. Their game logic is turned off while the game is out of
            // process.
            Update_ActFrame_Effects(true, !ACStatus.nowOutOfGameProcess);

            // Buffs, battle-entry passives, super armor, item and cannon cooldowns, frame events
            // and missiles all stop during pause or out-of-process time.
            if (!ACStatus.nowPause && !ACStatus.nowOutOfGameProcess)
            {
                Update_BuffState();
                Util_RunChrsAll((ChrState cs) =>
                {
                    if (cs.isAlive && cs.state != STATE.Sleep)
                    {
                        OnChrIntoBattle(cs);
                    }
                });
                Update_SuperArmorState();
                Update_ItemCool();
                Update_CannonCool();
                Update_ActFrame_FrameEvents();
                Update_ActFrame_Missiles();
            }

            // Regular effects, including walls, update after this step's frame events and missiles
            // have run.
            Update_ActFrame_Effects(false, !ACStatus.nowOutOfGameProcess);

            // Queued non-attacker damage resolves after frame events and missiles. AI pattern
            // cooldowns then tick for enemies and player summons, summons expire, and same-side
            // overlap is corrected.
            if (!ACStatus.nowPause && !ACStatus.nowOutOfGameProcess)
            {
                Update_ActFrame_DamageAdded();
                Util_RunChrs(false, (ChrState cs) =>
                {
                    cs.UpdateAIPatternCoolDecrease();
                });
                Util_RunChrs(true, (ChrState cs) =>
                {
                    if (cs.isSummoned)
                    {
                        cs.UpdateAIPatternCoolDecrease();
                    }
                });
                Update_ChrsSummonedEnd();
                OnEndFrame();
            }

            // Outside PvP the stage goal is checked at the end of every step, even while paused.
            // PvP goals are checked from OnChrDie instead.
            if (!ACSetting.isPVP)
            {
                mng_stage.CheckStageGoal();
            }
        }

        /// <summary>
        /// Counts down each living summon's lifetime. At 0 it sets HP to 0, launches the summon
        /// upward and runs OnChrDie. A dead summon is removed from chr_set once hasDestroy reports
        /// true.
        /// </summary>
        private void Update_ChrsSummonedEnd()
        {
            for (int side = 0; side < 2; side++)
            {
                for (int i = 0, count = chr_set.Count(side); i < count; i++)
                {
                    ChrState cs = chr_set.Get(side, i);
                    if (cs == null)
                    {
                        continue;
                    }

                    if (!cs.isSummoned)
                    {
                        continue;
                    }

                    if (cs.isAlive)
                    {
                        cs.frame_summon_alive--;
                        if (cs.frame_summon_alive <= 0)
                        {
                            cs.hpNow = 0;
                            cs.SetPush(cs.leftView, Vector2.zero, IMPACT_TYPE.Upper, new Vector2(0f, 10f), 0, true, false, 0);
                            OnChrDie(cs, true);
                        }
                    }
                    else if (cs.hasDestroy)
                    {
                        chr_set.Remove(cs);
                    }
                }
            }
        }

        /// <summary>
        /// Retries each living player character's reserved action. A back-dash reservation goes
        /// through Func_BackDash, and anything else is read as a skill action and mapped back to a
        /// zero-based index. The reservation is cleared only when the retry succeeds, so a blocked
        /// skill keeps trying on later steps.
        /// </summary>
        private void Update_ActionQueue()
        {
            if (!ACStatus.isEnableAction)
            {
                return;
            }

            if (chr_set == null)
            {
                return;
            }

            for (int i = 0, count = chr_set.CountPlayer; i < count; i++)
            {
                ChrState cs = chr_set.GetPlayer(i);
                if (cs == null || !cs.isAlive)
                {
                    continue;
                }

                ChrState.ActionReserve reserve = cs.GetReserveAction();
                if (reserve == null)
                {
                    continue;
                }

                bool done = false;
                if (reserve.act == ACTION.BDASH)
                {
                    done = Func_BackDash(cs, BACK_DASH_METHOD.BACK);
                }
                else
                {
                    int skillIndex = ACTION.GetSkillNum(reserve.act) - 1;
                    done = Func_SkillUse(cs, skillIndex, false);
                }

                if (done)
                {
                    cs.ClearReserveAction();
                }
            }
        }

        /// <summary>
        /// Missiles stop moving during pause, out-of-process time, blackout and hit pause. Missiles
        /// whose UpdateManual returns false are removed, walking backwards so removal is safe.
        /// </summary>
        private void Update_MissilePos()
        {
            if (missile == null || ACStatus.nowPause || ACStatus.nowOutOfGameProcess || ACStatus.nowBlackOut || hitAllPause > 0)
            {
                return;
            }

            for (int i = missile.Count - 1; i >= 0; i--)
            {
                if (!missile[i].UpdateManual())
                {
                    missile.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns false only in the middle of an attack animation. Outside an attack, on its first
        /// frame and on its last frame it returns true. AI_GetPassAI skips the AI when this returns
        /// false, so attacks are not interrupted by new decisions.
        /// </summary>
        private bool AI_GetDisableByAttack(ChrState cs)
        {
            if (!cs.nowActionIsAtk)
            {
                return true;
            }

            if (cs.chaCon.frame == 0)
            {
                return true;
            }

            if (cs.chaCon.GetAniMaxFrame(cs.nowAction) == cs.chaCon.frame)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs AI_RunCs for every non-empty character of both sides.
        /// </summary>
        public void AI_Run()
        {
            Util_RunChrsAll((ChrState cs) =>
            {
                AI_RunCs(cs);
            });
        }

        /// <summary>
        /// True means AI_RunCs does nothing for this character this step. Some branches also
        /// correct the current action: after game over, running or guarding characters go idle. A
        /// player guard command puts the character into guard when cancelling is allowed. During
        /// watchTime, attacks and runs stop.
        /// </summary>
        private bool AI_GetPassAI(ChrState cs)
        {
            // Stunned or stopped characters, and any state other than NormalAlive and Sleep, get
            // no AI.
            if (cs.cc_1_stun || cs.cc_1_stop)
            {
                return true;
            }

            if (cs.state != STATE.NormalAlive && cs.state != STATE.Sleep)
            {
                return true;
            }

            // Characters more than 1 unit in the air get no AI.
            if (cs.air > 1f)
            {
                return true;
            }

            if (cs.nowActionIsCannotRunAI)
            {
                return true;
            }

            int nowAction = cs.nowAction;
            if (CsEnvironmentManager.nowGameOver)
            {
                if (nowAction == ACTION.RUN || nowAction == ACTION.GUARD || nowAction == ACTION.GUARD_HIT)
                {
                    cs.SetAction(ACTION.IDLE, 0);
                }
                return true;
            }

            if (cs.nowActionIsSk)
            {
                return true;
            }

            if (!AI_GetDisableByAttack(cs))
            {
                return true;
            }

            // A player guard command overrides AI. Guard is only entered when the character is
            // controllable, can cancel its action, is not in a special skill and is not
            // guard-blocked.
            if (UI_GetUserCommandGuard(cs))
            {
                if (!cs.isDisableControl && cs.isEnableCancelAction && !cs.nowActionIsSkSP && !cs.cc_3_guard)
                {
                    cs.SetActionToGuard();
                }
                return true;
            }

            if (watchTime > 0)
            {
                if (cs.nowActionIsAtk || nowAction == ACTION.RUN)
                {
                    cs.SetAction(ACTION.IDLE, 0);
                }
                return true;
            }

            // During time-over failure or out-of-process time, only running or guarding characters
            // are stopped and skipped. Others fall through to the AI.
            if (ACStatus.clearTimeOverFailed || ACStatus.nowOutOfGameProcess)
            {
                if (nowAction == ACTION.RUN || nowAction == ACTION.GUARD || nowAction == ACTION.GUARD_HIT)
                {
                    cs.SetAction(ACTION.IDLE, 0);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// One character's AI step. It collects distances to candidate targets and attacks enemy
        /// walls in reach. The pattern logic then chooses nowPattern, and the step carries out that
        /// pattern against the nearest target.
        /// </summary>
        private void AI_RunCs(ChrState cs)
        {
            if (AI_GetPassAI(cs))
            {
                return;
            }

            bool isPlayer = cs.isPlayer;
            // The shared scratch list is rebuilt for this character, so AI_RunMob sees only this
            // character's targets.
            _ilst_pos_diff_for_ai.Clear();

            // A provoked character considers only its provoker as a target, and that entry's
            // on_back is not set here.
            if (cs.provoker != null)
            {
                POSITION_DIFF provokerDiff = new POSITION_DIFF(cs.provoker);
                provokerDiff.diff = ACUtil.Distance4Approach(cs.x, cs.damageRange.x, cs.provoker.x, cs.provoker.damageRange.x);
                _ilst_pos_diff_for_ai.Add(provokerDiff);
            }
            else
            {
                Util_RunChrs(!isPlayer, (ChrState cs_victim) =>
                {
                    if (!cs_victim.isAlive)
                    {
                        return;
                    }

                    POSITION_DIFF victimDiff = new POSITION_DIFF(cs_victim);
                    victimDiff.diff = ACUtil.Distance4Approach(cs.x, cs.damageRange.x, cs_victim.x, cs_victim.damageRange.x);
                    // on_back is true when the victim is behind the way the character faces. With
                    // leftView true, a victim on the right counts as behind.
                    bool victimOnRight = cs.x < cs_victim.x;
                    victimDiff.on_back = cs.leftView ? victimOnRight : !victimOnRight;
                    _ilst_pos_diff_for_ai.Add(victimDiff);
                });
            }

            // Walls from the other side within Approach are attacked at once when auto attack is
            // allowed and AI is enabled, and then added as targets. Walls belonging to this
            // character's own side are ignored.
            bool wallAttacked = false;
            for (int i = 0; i < _effects.Count; i++)
            {
                CsSpineEffect effect = _effects[i];
                if (!effect.isWall || effect.hpNow <= 0 || !effect.isAlive)
                {
                    continue;
                }

                if (effect.chr != null && effect.chr.enemy != cs.enemy)
                {
                    float wallDistance = ACUtil.Distance4Approach(cs.x, cs.damageRange.x, effect.x, effect.wallRangeX);
                    if (wallDistance > cs.Approach)
                    {
                        continue;
                    }

                    if (disableAI || !cs.autoAtk)
                    {
                        continue;
                    }

                    AI_RunNormalAttack(cs, null, effect);
                    wallAttacked = true;

                    POSITION_DIFF wallDiff = new POSITION_DIFF(effect);
                    wallDiff.diff = ACUtil.Distance4Approach(cs.x, cs.damageRange.x, effect.x, effect.wallRangeX);
                    _ilst_pos_diff_for_ai.Add(wallDiff);
                }
            }

            // Targets are sorted nearest first, so index 0 is the nearest. An enemy with no
            // targets stops running and ends its AI. A player with no targets goes on and later
            // walks forward.
            if (_ilst_pos_diff_for_ai.Count > 0 || wallAttacked)
            {
                if (_ilst_pos_diff_for_ai.Count > 1)
                {
                    _ilst_pos_diff_for_ai.Sort((POSITION_DIFF x, POSITION_DIFF y) => x.diff.CompareTo(y.diff));
                }
            }
            else if (cs.enemy)
            {
                if (cs.nowAction == ACTION.RUN)
                {
                    cs.SetAction(ACTION.IDLE, 0);
                }
                return;
            }

            POSITION_DIFF nearest = _ilst_pos_diff_for_ai.Count > 0 ? _ilst_pos_diff_for_ai[0] : null;

            // Fear overrides any pattern. When fear ends, a FEAR pattern goes back to NORMAL.
            if (cs.cc_2_fear)
            {
                cs.nowPattern = AI_PATTERN.FEAR;
            }
            else
            {
                if (cs.nowPattern == AI_PATTERN.FEAR)
                {
                    cs.nowPattern = AI_PATTERN.NORMAL;
                }

                // A summon, or an enemy mob, picks from its pattern table through AI_RunMob, but
                // only when no pattern is active and it has HP. Bout mode, war AI, and enemies
                // without a table that are agents or in PvP use the agent heuristic in AI_RunAgent
                // instead. Non-summoned players outside bout and war AI get no new pattern here.
                if (!disableAI)
                {
                    if (cs.isSummoned)
                    {
                        if (cs.nowPattern == 0 && cs.hpNow > 0)
                        {
                            AI_RunMob(cs, nearest);
                        }
                    }
                    else if (ACSetting.isBout || cs.useWarAI || !isPlayer && cs.pattern == null && (ACSetting.isPVP || cs.tid_type == ChrState.TidType.AGENT))
                    {
                        AI_RunAgent(cs, nearest);
                    }
                    else if (!isPlayer && cs.nowPattern == 0 && cs.hpNow > 0)
                    {
                        AI_RunMob(cs, nearest);
                    }
                }
            }

            if (_ilst_pos_diff_for_ai.Count > 0)
            {
                // A sleeping character wakes only when its nearest target comes within cognition,
                // and does nothing else this step.
                if (cs.state == STATE.Sleep)
                {
                    if (nearest.diff < cs.cognition)
                    {
                        cs.state = STATE.NormalAlive;
                    }
                    return;
                }

                // Skill-blocking crowd control turns skill patterns into NORMAL, and
                // guard-blocking crowd control does the same to KEEP_GUARD.
                AI_PATTERN pattern = cs.nowPattern;
                if (cs.cc_3_sk && ChaUtil.GetAIPatternIsSkill(pattern))
                {
                    pattern = AI_PATTERN.NORMAL;
                }

                if (cs.cc_3_guard && pattern == AI_PATTERN.KEEP_GUARD)
                {
                    pattern = AI_PATTERN.NORMAL;
                }

                // Moves away from the nearest target. The request is x minus the target's localX,
                // so a target on the right gives a negative request.
                if (pattern == AI_PATTERN.RUN_AWAY || pattern == AI_PATTERN.FEAR)
                {
                    cs.chaCon.MoveRequest(cs.x - nearest.localX, 0f);
                }
                else if (pattern == AI_PATTERN.DASH_BACK)
                {
                    // A successful dash ends the running pattern through AI_RemoveDoTime, so the
                    // dash is not repeated. A failed dash leaves the pattern to try again.
                    if (Func_BackDash(cs, BACK_DASH_METHOD.BACK))
                    {
                        AI_RemoveDoTime(cs);
                    }
                }
                else if (pattern == AI_PATTERN.DASH_FRONT)
                {
                    if (Func_BackDash(cs, BACK_DASH_METHOD.FRONT))
                    {
                        AI_RemoveDoTime(cs);
                    }
                }
                else if (pattern == AI_PATTERN.DASH_LEFT)
                {
                    if (Func_BackDash(cs, BACK_DASH_METHOD.LEFT))
                    {
                        AI_RemoveDoTime(cs);
                    }
                }
                else if (pattern == AI_PATTERN.DASH_RIGHT)
                {
                    if (Func_BackDash(cs, BACK_DASH_METHOD.RIGHT))
                    {
                        AI_RemoveDoTime(cs);
                    }
                }
                else if (ChaUtil.GetAIPatternIsSkill(pattern))
                {
                    // SK1 to SK8 map to indices 0 to 7, and the character turns to face the target
                    // before casting.
                    int skillIndex = 0;
                    switch (pattern)
                    {
                        case AI_PATTERN.SK1:
                            skillIndex = 0;
                            break;
                        case AI_PATTERN.SK2:
                            skillIndex = 1;
                            break;
                        case AI_PATTERN.SK3:
                            skillIndex = 2;
                            break;
                        case AI_PATTERN.SK4:
                            skillIndex = 3;
                            break;
                        case AI_PATTERN.SK5:
                            skillIndex = 4;
                            break;
                        case AI_PATTERN.SK6:
                            skillIndex = 5;
                            break;
                        case AI_PATTERN.SK7:
                            skillIndex = 6;
                            break;
                        case AI_PATTERN.SK8:
                            skillIndex = 7;
                            break;
                    }

                    cs.SetLeftView(cs.x > nearest.localX);

                    // Indices 0 to 2 go through the normal cooldown checks. Higher indices ignore
                    // cooldowns for non-agents, and agents do nothing with them.
                    if (skillIndex < 3)
                    {
                        Func_SkillUseOrReserve(cs, skillIndex, false);
                        AI_RemoveDoTime(cs);
                    }
                    else if (cs.tid_type != ChrState.TidType.AGENT)
                    {
                        Func_SkillUseOrReserve(cs, skillIndex, true);
                        AI_RemoveDoTime(cs);
                    }
                }
                else if (pattern == AI_PATTERN.KEEP_GUARD)
                {
                    // KEEP_GUARD faces the nearest target and holds guard.
                    cs.SetLeftView(cs.x > nearest.localX);
                    cs.SetActionToGuard();
                }
                else if (pattern == 0 || pattern == AI_PATTERN.HEAD_DIS || pattern == AI_PATTERN.KEEP_DISTANCE)
                {
                    // Acts only when the AI cooldown is 0, or is 1 while an attack is running.
                    // Stagger sets coolTimeAI to pauseTime plus 10, which delays these decisions.
                    if (cs.coolTimeAI == 0 || cs.nowActionIsAtk && cs.coolTimeAI == 1)
                    {
                        bool inRange = true;
                        POSITION_DIFF target = _ilst_pos_diff_for_ai[0];

                        // With two or more targets, HEAD_DIS re-sorts by localX, largest first,
                        // and takes the second entry. For localX values 100, 400 and 250 that is
                        // the target at 250. The shared list stays in this order for the rest of
                        // the step.
                        if (pattern == AI_PATTERN.HEAD_DIS && _ilst_pos_diff_for_ai.Count >= 2)
                        {
                            _ilst_pos_diff_for_ai.Sort((POSITION_DIFF x, POSITION_DIFF y) =>
                            {
                                if (x.localX > y.localX)
                                {
                                    return -1;
                                }
                                return x.localX < y.localX ? 1 : 0;
                            });
                            target = _ilst_pos_diff_for_ai[1];
                        }

                        // KEEP_DISTANCE first moves away by the shortfall from 300. A target 120
                        // away gives a move request of 180. The range check below still runs in
                        // the same step.
                        if (pattern == AI_PATTERN.KEEP_DISTANCE)
                        {
                            int keepDistance = 300;
                            if (target.diff < keepDistance)
                            {
                                cs.chaCon.MoveRequest(keepDistance - target.diff, 0f);
                            }
                        }

                        // A target farther than Approach is out of range. The character then walks
                        // toward the target's x, or goes idle when movement is off.
                        if (target.diff > cs.Approach)
                        {
                            inRange = false;
                        }

                        if (!inRange)
                        {
                            if (cs.autoMove && !moveAiStop)
                            {
                                cs.chaCon.MoveRequest(target.chr.x - cs.x, 0f);
                            }
                            else
                            {
                                cs.SetAction(ACTION.IDLE, 0);
                            }
                        }
                        else
                        {
                            // In range, the character attacks unless AI or auto attack is off, in
                            // which case it goes idle.
                            if (disableAI || !cs.autoAtk)
                            {
                                cs.SetAction(ACTION.IDLE, 0);
                            }
                            else
                            {
                                AI_RunNormalAttack(cs, target.chr, null);
                            }
                        }
                    }
                }
            }
            else if (!cs.nowActionIsSk)
            {
                if (!disableAI && isPlayer && !moveAiStop)
                {
                    cs.chaCon.MoveRequest(100f, 0f);
                }
                else if (cs.chaCon.nowAction == ACTION.RUN)
                {
                    cs.SetAction(ACTION.IDLE, 0);
                }
            }
        }

        /// <summary>
        /// Scans the pattern table in order and activates the first entry that is ready and whose
        /// WHEN conditions all hold. Activation sets the entry's cooldown and duration and turns
        /// its doType into nowPattern. Runs only while the character's current action allows new
        /// decisions.
        /// </summary>
        private void AI_RunMob(ChrState cs, POSITION_DIFF pos_df_1st)
        {
            if (!cs.nowActionIsActive)
            {
                return;
            }

            if (cs.pattern == null || cs.pattern.pattern == null)
            {
                return;
            }

            bool isPlayer = cs.isPlayer;

            for (int i = 0, count = cs.pattern.pattern.Length; i < count; i++)
            {
                AiPattern.InPattern inPattern = cs.pattern.pattern[i];
                if (inPattern == null)
                {
                    continue;
                }

                // An entry stays locked until frameStageCount reaches its stageDelay.
                if (inPattern.stageDelay > frameStageCount)
                {
                    continue;
                }

                if (inPattern.coolTimeRemain > 0)
                {
                    continue;
                }

                if (inPattern.checkDelayRemain > 0)
                {
                    continue;
                }

                // The check delay restarts as soon as an entry is examined, so an entry that fails
                // the random roll or a condition still waits checkDelay before its next try.
                inPattern.checkDelayRemain = inPattern.checkDelay;

                // random is a probability. The roll is 0 to 999 and passes when it is at most
                // random times 1000, so random 0.25 passes on rolls 0 to 250, 251 chances in 1000.
                if (inPattern.random != 1f)
                {
                    int dice = Random(0, 1000);
                    if (dice > (int)(inPattern.random * 1000f))
                    {
                        continue;
                    }
                }

                if (inPattern.@when != null)
                {
                    bool matched = true;

                    for (int w = 0; w < inPattern.@when.Length; w++)
                    {
                        AiPattern.InPattern.WHEN when = inPattern.@when[w];

                        // HP is compared as a truncated percentage. 450 of 1000 HP gives 45, which
                        // fails HP_UNDER 40 and passes HP_OVER 40.
                        if (when.whenType.Equals("HP_UNDER"))
                        {
                            int hpRate = (int)((float)cs.hpNow / cs.hpMax * 100f);
                            if (hpRate > when.whenValue)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("HP_OVER"))
                        {
                            int hpRate = (int)((float)cs.hpNow / cs.hpMax * 100f);
                            if (hpRate < when.whenValue)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("ENEMY_NEAR"))
                        {
                            // ENEMY_NEAR and ENEMY_FAR compare the nearest target's distance. With
                            // no target these conditions pass.
                            if (pos_df_1st != null)
                            {
                                int distance = (int)pos_df_1st.diff;
                                if (distance > when.whenValue)
                                {
                                    matched = false;
                                    break;
                                }
                            }
                        }
                        else if (when.whenType.Equals("ENEMY_FAR"))
                        {
                            if (pos_df_1st != null)
                            {
                                int distance = (int)pos_df_1st.diff;
                                if (distance < when.whenValue)
                                {
                                    matched = false;
                                    break;
                                }
                            }
                        }
                        else if (when.whenType.Equals("ENEMY_FAR_COUNT"))
                        {
                            // whenValue is a distance and whenValue2 a count. The condition needs
                            // at least whenValue2 targets at that distance or farther.
                            int farCount = 0;
                            for (int p = 0, pc = _ilst_pos_diff_for_ai.Count; p < pc; p++)
                            {
                                if (_ilst_pos_diff_for_ai[p].diff >= when.whenValue)
                                {
                                    farCount++;
                                }
                            }
                            if (farCount < when.whenValue2)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("CORNER_NEAR"))
                        {
                            // The corner conditions measure from the character's x to the map's
                            // right or left limit and compare that gap with whenValue.
                            int distance = Math.Abs((int)(CsEnvironmentManager.mapMaxRightX - cs.x));
                            if (distance > when.whenValue)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("CORNER_FAR"))
                        {
                            int distance = Math.Abs((int)(CsEnvironmentManager.mapMaxRightX - cs.x));
                            if (distance < when.whenValue)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("CORNER_NEAR_LEFT"))
                        {
                            int distance = Math.Abs((int)(cs.x - CsEnvironmentManager.mapMaxLeftX));
                            if (distance > when.whenValue)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("CORNER_FAR_LEFT"))
                        {
                            int distance = Math.Abs((int)(cs.x - CsEnvironmentManager.mapMaxLeftX));
                            if (distance < when.whenValue)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("SURROUND_OUR"))
                        {
                            // Counts living allies other than this character whose x lies within
                            // whenValue. At least whenValue2 of them are needed.
                            int nearCount = 0;
                            for (int p = 0, pc = chr_set.Count(cs.isPlayer); p < pc; p++)
                            {
                                ChrState ally = chr_set.Get(cs.isPlayer, p);
                                if (ally == null || !ally.isAlive)
                                {
                                    continue;
                                }

                                if (ally == cs)
                                {
                                    continue;
                                }

                                int distance = Math.Abs((int)(cs.x - ally.x));
                                if (distance <= when.whenValue)
                                {
                                    nearCount++;
                                }
                            }
                            if (nearCount < when.whenValue2)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("RANGE_ENEMY"))
                        {
                            // Needs at least whenValue living opponents that are not melee.
                            int rangedCount = 0;
                            for (int p = 0, pc = chr_set.Count(!cs.isPlayer); p < pc; p++)
                            {
                                ChrState opponent = chr_set.Get(!cs.isPlayer, p);
                                if (opponent == null || !opponent.isAlive)
                                {
                                    continue;
                                }

                                if (!opponent.isAttackRangeMelee)
                                {
                                    rangedCount++;
                                }
                            }
                            if (rangedCount < when.whenValue)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("TANK_ENEMY_UNDER"))
                        {
                            // Fails when more than whenValue living opponents are tankers.
                            int tankCount = 0;
                            for (int p = 0, pc = chr_set.Count(!isPlayer); p < pc; p++)
                            {
                                ChrState opponent = chr_set.Get(!isPlayer, p);
                                if (opponent == null || !opponent.isAlive)
                                {
                                    continue;
                                }

                                if (opponent.attackRange == AD_AGENT.RANGE_1_TANKER)
                                {
                                    tankCount++;
                                }
                            }
                            if (tankCount > when.whenValue)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("SURROUND_ENEMY"))
                        {
                            // Examines only the nearest whenValue2 targets, since the list is
                            // sorted nearest first, and all of them must be within whenValue. With
                            // fewer targets than whenValue2 the condition passes without counting.
                            if (_ilst_pos_diff_for_ai.Count >= when.whenValue2)
                            {
                                int nearCount = 0;
                                for (int p = 0; p < when.whenValue2; p++)
                                {
                                    if (_ilst_pos_diff_for_ai[p].diff <= when.whenValue)
                                    {
                                        nearCount++;
                                    }
                                }
                                if (nearCount < when.whenValue2)
                                {
                                    matched = false;
                                    break;
                                }
                            }
                        }
                        else if (when.whenType.Equals("SURROUND_ENEMY_UNDER"))
                        {
                            // Fails when more than whenValue2 targets are within whenValue. With
                            // fewer targets than whenValue2 in the list it passes without
                            // counting.
                            if (_ilst_pos_diff_for_ai.Count >= when.whenValue2)
                            {
                                int nearCount = 0;
                                for (int p = _ilst_pos_diff_for_ai.Count - 1; p >= 0; p--)
                                {
                                    if (_ilst_pos_diff_for_ai[p].diff <= when.whenValue)
                                    {
                                        nearCount++;
                                    }
                                }
                                if (nearCount > when.whenValue2)
                                {
                                    matched = false;
                                    break;
                                }
                            }
                        }
                        else if (when.whenType.Equals("REAR_CHECK"))
                        {
                            // Needs at least one target within whenValue that is behind the
                            // character, based on on_back.
                            bool hasRear = false;
                            for (int p = 0; p < _ilst_pos_diff_for_ai.Count; p++)
                            {
                                if (_ilst_pos_diff_for_ai[p].diff <= when.whenValue && _ilst_pos_diff_for_ai[p].on_back)
                                {
                                    hasRear = true;
                                    break;
                                }
                            }
                            if (!hasRear)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("RIGHT_THAN_ME"))
                        {
                            // RIGHT_THAN_ME and LEFT_THAN_ME count living opponents on that side
                            // of the character's x and need at least whenValue of them.
                            int rightCount = 0;
                            for (int p = 0, pc = chr_set.Count(!isPlayer); p < pc; p++)
                            {
                                ChrState opponent = chr_set.Get(!isPlayer, p);
                                if (opponent == null || !opponent.isAlive)
                                {
                                    continue;
                                }

                                if (cs.x < opponent.x)
                                {
                                    rightCount++;
                                }
                            }
                            if (rightCount < when.whenValue)
                            {
                                matched = false;
                                break;
                            }
                        }
                        else if (when.whenType.Equals("LEFT_THAN_ME"))
                        {
                            int leftCount = 0;
                            for (int p = 0, pc = chr_set.Count(!isPlayer); p < pc; p++)
                            {
                                ChrState opponent = chr_set.Get(!isPlayer, p);
                                if (opponent == null || !opponent.isAlive)
                                {
                                    continue;
                                }

                                if (cs.x > opponent.x)
                                {
                                    leftCount++;
                                }
                            }
                            if (leftCount < when.whenValue)
                            {
                                matched = false;
                                break;
                            }
                        }
                    }

                    if (!matched)
                    {
                        continue;
                    }
                }

                // The first matching entry wins. Its cooldown and duration start and its doType
                // becomes the active pattern.
                inPattern.coolTimeRemain = inPattern.coolTime;
                inPattern.doTimeRemain = inPattern.doTime;
                cs.nowPattern = ChaUtil.AIStringToEnum(inPattern.doType);
                break;
            }
        }

        /// <summary>
        /// Ends every running pattern entry at once. Any entry with time left is set to 0 and
        /// nowPattern returns to NORMAL. Dash and skill patterns call it after they are carried
        /// out.
        /// </summary>
        private void AI_RemoveDoTime(ChrState cs)
        {
            if (cs.pattern == null || cs.pattern.pattern == null)
            {
                return;
            }

            for (int i = 0; i < cs.pattern.pattern.Length; i++)
            {
                AiPattern.InPattern inPattern = cs.pattern.pattern[i];
                if (inPattern.doTimeRemain > 0)
                {
                    inPattern.doTimeRemain = 0;
                    cs.nowPattern = AI_PATTERN.NORMAL;
                }
            }
        }

        /// <summary>
        /// Picks the next hit of the normal attack combo from normalAttackTurn. If there is no data
        /// for that hit it falls back to the first hit, so turn 3 without ATK3 data plays ATK1. It
        /// then faces the target and starts the attack, using the special variant for rush attacks.
        /// Afterwards the combo turn advances and normalAttackResetFrame is set to 180.
        /// </summary>
        public void AI_RunNormalAttack(ChrState cs, ChrState cs_target, CsSpineEffect seTarget = null)
        {
            // Attack-blocking crowd control only puts the character back to idle.
            if (cs.cc_block_atk)
            {
                cs.SetAction(ACTION.IDLE, 0);
                return;
            }

            int action = ACTION.ATK1;
            // Characters with random normal attacks use a data-chosen action every time, and the
            // turn counter is pinned to 1 before the increment.
            if (cs != null && cs.exData.isNormalAttackRandom)
            {
                cs.normalAttackTurn = 1;
                action = cs.exData.ActionNormalAttackRandom;
            }
            else
            {
                action = ACTION.GetActionEnumAtk(cs.normalAttackTurn);
            }

            ExData.ActionData actionData = cs.GetActionData(action);
            if (actionData == null)
            {
                cs.normalAttackTurn = 1;
                action = ACTION.GetActionEnumAtk(cs.normalAttackTurn);
                actionData = cs.GetActionData(action);
            }

            if (actionData == null)
            {
                return;
            }

            if (cs_target != null)
            {
                cs.SetLeftView(cs.x > cs_target.x);
            }
            else if (seTarget != null)
            {
                cs.SetLeftView(cs.x > seTarget.x);
            }

            if (actionData.rush_type)
            {
                int specialAction = ACTION.GetActionEnumAtkSpecial(action);
                cs.SetAction(specialAction, 1);
            }
            else
            {
                cs.SetAction(action, 0);
            }

            cs.normalAttackTurn++;
            cs.normalAttackResetFrame = 180;
        }

        /// <summary>
        /// Heuristic for agents and war AI, which buildings skip. A missile predicted to arrive
        /// soon takes priority over everything else. Without one, the AI tries a skill at base
        /// chance 36, then falls back to guard or back-dash choices with chances 50, 5, 15 and 10.
        /// </summary>
        private void AI_RunAgent(ChrState cs, POSITION_DIFF pos_df_1st)
        {
            if (cs.tid_type == ChrState.TidType.BUILD)
            {
                return;
            }

            int frameMissileArrive = Util_GetFrameMissileArrive(cs);
            if (frameMissileArrive > 0)
            {
                // Tankers always guard against an incoming missile. Dealers with no guard left
                // dash back.
                if (cs.attackRange == AD_AGENT.RANGE_1_TANKER)
                {
                    cs.nowPattern = AI_PATTERN.KEEP_GUARD;
                    return;
                }

                if (cs.attackRange == AD_AGENT.RANGE_2_DEALER)
                {
                    if (cs.guardNow <= 0)
                    {
                        cs.nowPattern = AI_PATTERN.DASH_BACK;
                        return;
                    }

                    // With more than 18 frames to spare there is a 10% chance to dash back when
                    // there is room, and otherwise the character guards.
                    if (frameMissileArrive > 18 && Random(0, 100) < 10 && AI_GetChrEnableBackdash(cs))
                    {
                        cs.nowPattern = AI_PATTERN.DASH_BACK;
                        return;
                    }

                    cs.nowPattern = AI_PATTERN.KEEP_GUARD;
                    return;
                }

                if (frameMissileArrive > 18 && Random(0, 100) < 10 && AI_GetChrEnableBackdash(cs))
                {
                    cs.nowPattern = AI_PATTERN.DASH_BACK;
                    return;
                }

                cs.nowPattern = AI_PATTERN.KEEP_GUARD;
                return;
            }

            if (!AI_SetPatternUseSkill(cs, 36, pos_df_1st))
            {
                cs.nowPattern = AI_PATTERN.NORMAL;
                AI_SetPatternUseGuardOrBDash(cs, pos_df_1st, 50, 5, 15, 10);
            }
        }

        /// <summary>
        /// Room check for back dashes. An enemy needs x below stageEndPoint minus 500 and a player
        /// needs x above stageStartPoint plus 500. With start 0 and length 1024, an enemy at 600
        /// has no room, because it needs x below 524.
        /// </summary>
        private bool AI_GetChrEnableBackdash(ChrState cs)
        {
            if (cs == null)
            {
                return false;
            }

            return cs.enemy ? cs.x < stageEndPoint - 500 : cs.x > stageStartPoint + 500;
        }

        /// <summary>
        /// Estimates the frames until the first qualifying missile in list order reaches the
        /// character, or returns 0 when none qualifies. A missile qualifies when it is alive, not a
        /// normal attack, from the other side, has a set nonzero speed and is closer than 30 frames
        /// of travel. Distance 240 at speed 16 gives 15. The result is at least 1.
        /// </summary>
        private int Util_GetFrameMissileArrive(ChrState cs)
        {
            if (missile == null)
            {
                return 0;
            }

            for (int i = 0; i < missile.Count; i++)
            {
                CsSpineMissile incoming = missile[i];
                if (incoming == null)
                {
                    continue;
                }

                if (!incoming.isAlive)
                {
                    continue;
                }

                if (incoming.isNormalAtk)
                {
                    continue;
                }

                if (incoming.isEnemy == cs.enemy)
                {
                    continue;
                }

                float speed = Math.Abs(incoming.MoveSpeed);
                if (!incoming.hasMoveSpeedSet)
                {
                    continue;
                }

                if (speed == 0f)
                {
                    continue;
                }

                float distance = Math.Abs(incoming.transform.localPosition.x - cs.x);
                if (distance < speed * 30f)
                {
                    return Math.Max((int)(distance / speed), 1);
                }
            }

            return 0;
        }

        /// <summary>
        /// Picks one of the preset random skill orders and walks it, skipping skills without a
        /// cooldown. The chance to try a skill falls as its cooldown grows: i_per_use minus
        /// i_per_use times (coolTime minus 720) over 720 times 1.5, floored at 18. With 36, a
        /// 720-frame cooldown gives 36, 360 frames gives 63, and 1200 frames gives 0, raised to 18.
        /// </summary>
        private bool AI_SetPatternUseSkill(ChrState cs, int i_per_use, POSITION_DIFF pos_df_1st)
        {
            if (cs.frame_ai_sk_block != 0)
            {
                return false;
            }

            // With no target the distance defaults to 4096, which is beyond the 1536 limit, so no
            // skill is picked.
            int distance = pos_df_1st != null ? Math.Abs((int)pos_df_1st.diff) : 4096;
            if (distance > 1536f)
            {
                return false;
            }

            bool selected = false;
            foreach (int skillIndex in ACConstAI._random_skill_order[Random(0, ACConstAI._random_skill_order.Length)])
            {
                int coolTime = cs.skill_CoolTime[skillIndex];
                if (coolTime == 0)
                {
                    continue;
                }

                int usePercent = (int)(i_per_use - i_per_use * (coolTime - 720d) / 720d * 1.5);
                if (usePercent < 18)
                {
                    usePercent = 18;
                }

                // The roll passes on values 0 to usePercent, so usePercent 36 succeeds 37 times in
                // 100.
                if (Random(0, 100) > usePercent)
                {
                    continue;
                }

                if (coolTime != 0 && cs.GetSKUseable(skillIndex) && AI_GetNeedUseSkill(cs, skillIndex))
                {
                    ExData.ActionData actionData = cs.GetActionData(ACTION.GetActionEnumSkill(skillIndex + 1));
                    if (actionData == null)
                    {
                        continue;
                    }

                    // Attack skills need the target within 75% of the skill's maximum attack range
                    // or within Approach, whichever is larger. One time in three, they also need
                    // at least one enemy in that range that is not guarding.
                    if (actionData.hasEventAttack)
                    {
                        int i_range_target = (int)(actionData.maxRangeAttack * 0.75);
                        i_range_target = Math.Max(i_range_target, cs.Approach);
                        if (distance > i_range_target)
                        {
                            continue;
                        }

                        if (Random(0, 100) < 33)
                        {
                            List<ChrState> inRange = chr_set.GetChrs(!cs.isPlayer).FindAll((ChrState c) =>
                            {
                                return c.isAlive && Math.Abs(c.x - cs.x) <= i_range_target;
                            });

                            if (inRange.FindIndex((ChrState c) => !c.nowActionIsGuard) < 0)
                            {
                                continue;
                            }
                        }
                    }
                    else if (!actionData.hasEventHealAlly)
                    {
                        int i_range_target = cs.Approach + 100;
                        ChrState near = chr_set.GetChrs(!cs.isPlayer).Find((ChrState c) =>
                        {
                            if (!c.isAlive)
                            {
                                return false;
                            }

                            // The gap is measured between facing edges: the distance between x
                            // values minus both damageRange widths. Overlapping characters give a
                            // negative gap.
                            float gap = c.x < cs.x ? cs.x - cs.damageRange.x - (c.x + c.damageRange.x) : c.x - c.damageRange.x - (cs.x + cs.damageRange.x);
                            return gap <= i_range_target;
                        });

                        if (near == null)
                        {
                            continue;
                        }
                    }

                    // Only the first three skill indices are turned into a pattern here.
                    switch (skillIndex)
                    {
                        case 0:
                            cs.nowPattern = AI_PATTERN.SK1;
                            break;
                        case 1:
                            cs.nowPattern = AI_PATTERN.SK2;
                            break;
                        case 2:
                            cs.nowPattern = AI_PATTERN.SK3;
                            break;
                    }

                    selected = true;
                    break;
                }
            }

            return selected;
        }

        /// <summary>
        /// True when any living, non-summoned character on the side has hpNow below f_rate of its
        /// maximum. hpMax 1000 with f_rate 0.75 means below 750. Empty entries are skipped.
        /// </summary>
        public bool AI_GetNeedHeal(bool bPlayer, double f_rate = 0.75)
        {
            if (chr_set == null)
            {
                return false;
            }

            for (int i = 0; i < chr_set.Count(bPlayer); i++)
            {
                ChrState cs = chr_set.Get(bPlayer, i);
                if (cs == null || cs.empty)
                {
                    continue;
                }

                if (!cs.isAlive)
                {
                    continue;
                }

                if (cs.isSummoned)
                {
                    continue;
                }

                if (cs.hpNow < (int)(cs.hpMax * f_rate))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks up the action data for the index's action value. Missing data returns false. When
        /// that action heals allies, the skill is allowed only while some ally is below 75% HP;
        /// otherwise it is always allowed.
        /// </summary>
        public bool AI_GetNeedUseSkill(ChrState cs, int idx_sk)
        {
            int action = 0;
            switch (idx_sk)
            {
                case 0:
                    action = 0;
                    break;
                case 1:
                    action = 1;
                    break;
                case 2:
                    action = 2;
                    break;
            }

            ExData.ActionData actionData = cs.GetActionData(action);
            if (actionData == null)
            {
                return false;
            }

            if (actionData.hasEventHealAlly)
            {
                return AI_GetNeedHeal(cs.isPlayer, 0.75);
            }

            return true;
        }

        /// <summary>
        /// True when a living opponent is in an attacking skill whose maximum range reaches this
        /// character and whose animation frame is no more than 30 past the action's last attack
        /// event. An opponent is skipped when this character is stunned or the opponent is stopped.
        /// </summary>
        private bool AI_GetIsNeedGuard(ChrState cs)
        {
            bool opponentIsPlayer = !cs.isPlayer;
            for (int i = 0, count = chr_set.Count(opponentIsPlayer); i < count; i++)
            {
                if (i >= chr_set.Count(opponentIsPlayer))
                {
                    break;
                }

                ChrState opponent = chr_set.Get(opponentIsPlayer, i);
                if (opponent == null || !opponent.isAlive)
                {
                    continue;
                }

                if (!opponent.nowActionIsSk)
                {
                    continue;
                }

                if (cs.cc_1_stun || opponent.cc_1_stop)
                {
                    continue;
                }

                ExData.ActionData actionData = opponent.nowActionData;
                if (actionData == null)
                {
                    continue;
                }

                if (!actionData.hasEventAttack)
                {
                    continue;
                }

                if (Math.Abs(opponent.x - cs.x) > actionData.maxRangeAttack)
                {
                    continue;
                }

                if (opponent.chaCon == null)
                {
                    continue;
                }

                int frame = opponent.chaCon.frame;
                if (frame <= actionData.lastEventNumAttack + 30)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs only when no pattern is set. Melee characters react to OnDamageFOE with a 50% back
        /// dash, or a guard decided by role. Ranged characters guard by their guard fraction, then
        /// dash back 80% of the time, then guard. Ranged characters also back off from a close
        /// melee target.
        /// </summary>
        private void AI_SetPatternUseGuardOrBDash(ChrState cs, POSITION_DIFF pos_df_1st, int i_per_guard_agent = 50, int i_per_guard_another = 5, int i_per_bdash_no_melee_agent = 15, int i_per_bdash_no_melee_another = 10)
        {
            if (cs.nowPattern != 0)
            {
                return;
            }

            if (cs.isAttackRangeMelee)
            {
                bool needGuard = false;
                if (cs.OnDamageFOE())
                {
                    if (Random(0, 100) < 50 && AI_GetChrEnableBackdash(cs))
                    {
                        cs.SetDamageFOE(0);
                        cs.nowPattern = AI_PATTERN.DASH_BACK;
                        return;
                    }

                    // Tankers always want to guard. Dealers want to guard with a chance equal to
                    // their remaining guard fraction: guardNowPer 0.4 passes on rolls below 40.
                    if (cs.attackRange == AD_AGENT.RANGE_1_TANKER)
                    {
                        needGuard = true;
                    }
                    else if (cs.attackRange == AD_AGENT.RANGE_2_DEALER && cs.guardNow > 0 && cs.guardMax > 0 && Random(0, 100) < (int)(cs.guardNowPer * 100f))
                    {
                        needGuard = true;
                    }
                }

                // A tanker below 30% HP with living ranged allies wants to guard 30% of the time.
                if (cs.attackRange == AD_AGENT.RANGE_1_TANKER && cs.hp_remain < 0.3f && chr_set.GetHasAliveRanged(cs.isPlayer) && Random(0, 100) < 30)
                {
                    needGuard = true;
                }

                needGuard = needGuard || AI_GetIsNeedGuard(cs);

                // A character already guarding keeps guarding. Otherwise guard starts with chance
                // i_per_guard_agent for agents and i_per_guard_another for everyone else.
                if (needGuard && cs.guardNow > 0)
                {
                    if (cs.nowActionIsGuard)
                    {
                        cs.nowPattern = AI_PATTERN.KEEP_GUARD;
                    }
                    else if (Random(0, 100) < (cs.tid_type == ChrState.TidType.AGENT ? i_per_guard_agent : i_per_guard_another))
                    {
                        cs.nowPattern = AI_PATTERN.KEEP_GUARD;
                    }
                }
            }
            else
            {
                if (cs.OnDamageFOE())
                {
                    if (cs.guardNow > 0 && cs.guardMax > 0 && Random(0, 100) < (int)(cs.guardNowPer * 100f))
                    {
                        cs.nowPattern = AI_PATTERN.KEEP_GUARD;
                        return;
                    }

                    // After the guard-fraction roll fails, a ranged character dashes back 80% of
                    // the time when there is room. Otherwise it guards if it has guard left.
                    if (Random(0, 100) < 80 && AI_GetChrEnableBackdash(cs))
                    {
                        cs.SetDamageFOE(0);
                        cs.nowPattern = AI_PATTERN.DASH_BACK;
                        return;
                    }

                    if (cs.guardNow > 0)
                    {
                        cs.nowPattern = AI_PATTERN.KEEP_GUARD;
                        return;
                    }
                }

                bool checkAllyMelee = true;
                bool doBackDash = false;
                // A melee target within two thirds of Approach triggers a back dash when there is
                // room; with Approach 300 that is 198 or less. If the side has a living melee ally
                // the dash always happens, and otherwise it happens with the given chance.
                if (pos_df_1st != null && pos_df_1st.chr != null && pos_df_1st.chr.isAttackRangeMelee && Math.Abs(pos_df_1st.diff) <= cs.Approach * 0.66 && AI_GetChrEnableBackdash(cs))
                {
                    if (!checkAllyMelee)
                    {
                        doBackDash = true;
                    }
                    else if (chr_set.GetHasAliveMelee(cs.isPlayer))
                    {
                        doBackDash = true;
                    }
                    else if (Random(0, 100) < (cs.tid_type == ChrState.TidType.AGENT ? i_per_bdash_no_melee_agent : i_per_bdash_no_melee_another))
                    {
                        doBackDash = true;
                    }
                }

                if (doBackDash)
                {
                    cs.nowPattern = AI_PATTERN.DASH_BACK;
                }
                else if (AI_GetIsNeedGuard(cs) && cs.guardNow > 0)
                {
                    if (cs.nowActionIsGuard)
                    {
                        cs.nowPattern = AI_PATTERN.KEEP_GUARD;
                    }
                    else if (Random(0, 100) < (cs.tid_type == ChrState.TidType.AGENT ? i_per_guard_agent : i_per_guard_another))
                    {
                        cs.nowPattern = AI_PATTERN.KEEP_GUARD;
                    }
                }
            }
        }

        /// <summary>
        /// Auto mode for the player side, run only when the setting is supported and enabled and
        /// play is running. Each call fires at most one skill across all player characters. It
        /// drops the first waiting slot character in when a player is near an enemy or no player is
        /// alive, except in PvP. It uses the first healing item when an enemy is near and an ally
        /// is under half HP, and fires the cannon when an enemy is near.
        /// </summary>
        private void Update_AICheckAutoMode()
        {
            if (!ACSetting.IsSupportModeAutoSkill)
            {
                return;
            }

            if (!ACOption.MODE_AUTOSKILL)
            {
                return;
            }

            if (ACStatus.nowPause || ACStatus.nowOutOfGameProcess || ACStatus.clearTimeOverFailed || ACStatus.nowBlackOut || ACStatus.nowTalkScript)
            {
                return;
            }

            if (con_action == null)
            {
                return;
            }

            for (int i = 0, count = chr_set.CountPlayer; i < count; i++)
            {
                ChrState cs = chr_set.GetPlayer(i);
                if (cs == null || cs.empty || !cs.isAlive)
                {
                    continue;
                }

                // Characters that are guarding, casting or in an action that blocks AI are left
                // alone, as are characters without a slot.
                if (cs.nowActionIsGuard || cs.nowActionIsSk || cs.nowActionIsCannotRunAI)
                {
                    continue;
                }

                if (cs.slotNumber < 0)
                {
                    continue;
                }

                bool skillUsed = false;
                // Tries skills 0 to 2 in order and fires the first one that is usable, needed and
                // has an enemy within Approach plus 100.
                for (int skillIndex = 0; skillIndex < 3; skillIndex++)
                {
                    if (cs.GetSKUseable(skillIndex))
                    {
                        if (!AI_GetNeedUseSkill(cs, skillIndex))
                        {
                            continue;
                        }

                        int i_range_target = cs.Approach + 100;
                        ChrState near = chr_set.GetChrs(!cs.isPlayer).Find((ChrState c) =>
                        {
                            if (!c.isAlive)
                            {
                                return false;
                            }

                            float gap = c.x < cs.x ? cs.x - cs.damageRange.x - (c.x + c.damageRange.x) : c.x - c.damageRange.x - (cs.x + cs.damageRange.x);
                            return gap <= i_range_target;
                        });

                        if (near == null)
                        {
                            continue;
                        }

                        Func_SkillUseOrReserve(cs, skillIndex, false);
                        skillUsed = true;
                        break;
                    }
                }

                if (skillUsed)
                {
                    break;
                }
            }

            bool enemyNear = false;
            bool needDrop = false;
            // With no living player, the first waiting slot character is dropped in even with no
            // enemy near.
            if (chr_set.countAlive_PL <= 0)
            {
                needDrop = true;
            }

            for (int i = 0, count = chr_set.CountPlayer; i < count; i++)
            {
                ChrState cs = chr_set.GetPlayer(i);
                if (cs == null || cs.empty || !cs.isAlive)
                {
                    continue;
                }

                int i_range_target = cs.Approach + 100;
                ChrState near = chr_set.GetChrs(!cs.isPlayer).Find((ChrState c) =>
                {
                    if (!c.isAlive)
                    {
                        return false;
                    }

                    float gap = c.x < cs.x ? cs.x - cs.damageRange.x - (c.x + c.damageRange.x) : c.x - c.damageRange.x - (cs.x + cs.damageRange.x);
                    return gap <= i_range_target;
                });

                if (near != null)
                {
                    enemyNear = true;
                    needDrop = true;
                    break;
                }
            }

            if (needDrop && !ACSetting.isPVP)
            {
                for (int slot = 0; slot < COUNT_BOTTOM_SLOT; slot++)
                {
                    ChrState slotChr = GetChrInSlot(slot);
                    if (slotChr == null || slotChr.empty)
                    {
                        continue;
                    }

                    if (!slotChr.IsInPrepare)
                    {
                        continue;
                    }

                    UI_CharacterDrop(slotChr);
                    break;
                }
            }

            if (enemyNear && myItem != null)
            {
                for (int i = 0, count = myItem.Count; i < count; i++)
                {
                    UseItem item = myItem[i];
                    if (item == null || item.exItem == null)
                    {
                        continue;
                    }

                    if (item.nowCool > 0)
                    {
                        continue;
                    }

                    if (item.count <= 0)
                    {
                        continue;
                    }

                    GActData.GADUseItem exItem = item.exItem;
                    // Only potions or items whose buffs heal their user are considered.
                    if (!exItem.isPotion && !GActData.GADBuffAdd.GetHasHealToSelf(exItem.add_buff_each) && !GActData.GADBuffAdd.GetHasHealToSelf(exItem.add_buff_once))
                    {
                        continue;
                    }

                    // If no player is below half HP, the item search stops entirely.
                    if (!AI_GetNeedHeal(true, 0.5))
                    {
                        break;
                    }

                    UI_UseMyItem(i);
                    break;
                }
            }

            if (enemyNear)
            {
                con_action.Click_Cannon();
            }
        }

        /// <summary>
        /// Applies each entry of a buff add list in turn. A null list does nothing.
        /// </summary>
        public void Func_AddBuff(GActData.GADBuffAdd[] arr_add_bf, ChrState cs_bf_invoker, ChrState cs_hit_target, GActObject.GAOFactor f, bool bOnlyHitTarget = false)
        {
            if (arr_add_bf == null)
            {
                return;
            }

            for (int i = 0; i < arr_add_bf.Length; i++)
            {
                Func_AddBuff(arr_add_bf[i], cs_bf_invoker, cs_hit_target, f, bOnlyHitTarget);
            }
        }

        /// <summary>
        /// Builds the target list from the add definition's flags, without duplicates. It filters
        /// allies and enemies by their status conditions and drops dead targets. Values, time and
        /// level are computed once from the invoker and applied identically to every target. With
        /// bOnlyHitTarget only the hit target is considered.
        /// </summary>
        public void Func_AddBuff(GActData.GADBuffAdd add_bf, ChrState cs_bf_invoker, ChrState cs_hit_target, GActObject.GAOFactor f, bool bOnlyHitTarget = false)
        {
            if (add_bf == null)
            {
                return;
            }

            if (cs_bf_invoker == null)
            {
                return;
            }

            bool invokerIsPlayer = cs_bf_invoker.isPlayer;
            // quality and damage_result come from the triggering factor and feed the range and
            // value formulas. Without a factor both are 0.
            int quality = f != null ? f.quality : 0;
            int damageResult = f != null ? f.damage_result : 0;

            List<ChrState> targets = new List<ChrState>();

            if (bOnlyHitTarget)
            {
                if (add_bf.to_hit && cs_hit_target != null)
                {
                    Util_AddChrToList(cs_hit_target, targets);
                }
            }
            else
            {
                if (add_bf.to_self)
                {
                    Util_AddChrToList(cs_bf_invoker, targets);
                }

                if (add_bf.to_hit && cs_hit_target != null)
                {
                    Util_AddChrToList(cs_hit_target, targets);
                }

                // Range targets are characters within the computed x distance of the invoker,
                // excluding the invoker and sleeping characters.
                if (add_bf.to_ally_range != null)
                {
                    int allyRange = add_bf.to_ally_range.Caculate(cs_bf_invoker, quality, damageResult);
                    Util_GetChrsInRange(allyRange, cs_bf_invoker, true, targets);
                }

                if (add_bf.to_enemy_range != null)
                {
                    int enemyRange = add_bf.to_enemy_range.Caculate(cs_bf_invoker, quality, damageResult);
                    Util_GetChrsInRange(enemyRange, cs_bf_invoker, false, targets);
                }

                // to_ally_all and to_enemy_all skip sleeping characters and the invoker itself.
                if (add_bf.to_ally_all)
                {
                    for (int i = 0, count = chr_set.Count(invokerIsPlayer); i < count; i++)
                    {
                        ChrState ally = chr_set.Get(invokerIsPlayer, i);
                        if (ally == null || !ally.isAlive || ally.state == STATE.Sleep || ally == cs_bf_invoker)
                        {
                            continue;
                        }
                        Util_AddChrToList(ally, targets);
                    }
                }

                if (add_bf.to_enemy_all)
                {
                    for (int i = 0, count = chr_set.Count(!invokerIsPlayer); i < count; i++)
                    {
                        ChrState opponent = chr_set.Get(!invokerIsPlayer, i);
                        if (opponent == null || !opponent.isAlive || opponent.state == STATE.Sleep || opponent == cs_bf_invoker)
                        {
                            continue;
                        }
                        Util_AddChrToList(opponent, targets);
                    }
                }
            }

            // Status filters apply per side. status_ally checks only targets on the invoker's
            // side, and status_enemy only those on the other side.
            if (add_bf.status_ally != null)
            {
                for (int i = targets.Count - 1; i >= 0; i--)
                {
                    ChrState target = targets[i];
                    if (target.isPlayer == invokerIsPlayer && !Util_CheckStatus(target, add_bf.status_ally))
                    {
                        targets.RemoveAt(i);
                    }
                }
            }

            if (add_bf.status_enemy != null)
            {
                for (int i = targets.Count - 1; i >= 0; i--)
                {
                    ChrState target = targets[i];
                    if (target.isPlayer != invokerIsPlayer && !Util_CheckStatus(target, add_bf.status_enemy))
                    {
                        targets.RemoveAt(i);
                    }
                }
            }

            targets.RemoveAll((ChrState c) => !c.isAlive);

            if (targets.Count <= 0)
            {
                return;
            }

            // The three values and the time are computed once here, so every target receives the
            // same numbers.
            int v1 = add_bf.GetValue(1, cs_bf_invoker, f);
            int v2 = add_bf.GetValue(2, cs_bf_invoker, f);
            int v3 = add_bf.GetValue(3, cs_bf_invoker, f);
            int time = add_bf.GetTime(cs_bf_invoker, f);
            int level = cs_bf_invoker != null ? cs_bf_invoker.level : add_bf.lv_default;

            foreach (ChrState target in targets)
            {
                Func_AddBuffTo(add_bf.cd_buff, add_bf.type, level, cs_bf_invoker, target, v1, v2, v3, time, quality);
            }
        }

        /// <summary>
        /// Single-target form. Values and time are computed from the invoker and factor exactly as
        /// in Func_AddBuff, but the target lists and status filters are skipped.
        /// </summary>
        public void Func_AddBuffTo(GActData.GADBuffAdd add_bf, ChrState cs_bf_invoker, ChrState cs_target, GActObject.GAOFactor f)
        {
            int v1 = add_bf.GetValue(1, cs_bf_invoker, f);
            int v2 = add_bf.GetValue(2, cs_bf_invoker, f);
            int v3 = add_bf.GetValue(3, cs_bf_invoker, f);
            int time = add_bf.GetTime(cs_bf_invoker, f);
            int level = cs_bf_invoker != null ? cs_bf_invoker.level : add_bf.lv_default;
            Func_AddBuffTo(add_bf.cd_buff, add_bf.type, level, cs_bf_invoker, cs_target, v1, v2, v3, time, f != null ? f.quality : 0);
        }

        /// <summary>
        /// An active effect with prevent_buff blocks incoming buffs. An empty list blocks any bad
        /// buff that can be dispelled, and a non-empty list blocks the listed buff codes. Each
        /// block uses one activation. Once count_active reaches max_count_active nothing more is
        /// blocked, so a max of 0 blocks nothing.
        /// </summary>
        private bool CheckAntiBuff(GActObject.GAOFactor f, GActData.GADBuff bf)
        {
            if (f.factor.fx_active == null)
            {
                return false;
            }

            if (f.factor.fx_active.prevent_buff == null)
            {
                return false;
            }

            bool prevent = false;
            if (f.factor.fx_active.prevent_buff.Length <= 0)
            {
                prevent = bf.is_bad && !bf.no_dispel;
            }
            else
            {
                prevent = Array.IndexOf(f.factor.fx_active.prevent_buff, bf.cd_buff) >= 0;
            }

            if (prevent && f.count_active < f.max_count_active)
            {
                f.AddCountActive(1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Level comes from the invoker, or 1 when there is no invoker.
        /// </summary>
        public void Func_AddBuffTo(int i_cd_buff, string s_type, ChrState cs_bf_invoker, ChrState cs_target, int i_v1, int i_v2, int i_v3, int i_time, int i_quality_of_equip)
        {
            int level = cs_bf_invoker != null ? cs_bf_invoker.level : 1;
            Func_AddBuffTo(i_cd_buff, s_type, level, cs_bf_invoker, cs_target, i_v1, i_v2, i_v3, i_time, i_quality_of_equip);
        }

        /// <summary>
        /// Some type strings are instant actions handled here without creating a buff. Every other
        /// type looks up buff data by code, or by type when the code is 0. The buff then goes
        /// through prevention, stacking or heap limits and immunity, is created, triggers
        /// on_add_buff factors, gets its looping effect and is attached.
        /// </summary>
        public void Func_AddBuffTo(int i_cd_buff, string s_type, int i_lv, ChrState cs_bf_invoker, ChrState cs_target, int i_v1, int i_v2, int i_v3, int i_time, int i_quality_of_equip)
        {
            switch (s_type)
            {
                case "heal":
                    Func_Heal(cs_target, i_v1, true, true, 1f);
                    return;

                // add_ulti adds ultimate gauge and then, unlike the other instant types, continues
                // to the buff lookup below.
                case "add_ulti":
                    if (cs_target != null)
                    {
                        cs_target.AddUltiGauge(i_v1);
                    }
                    break;

                // globalBlind sets the screen-wide blind for i_time frames. globalBlindRemove sets
                // it to 1, so the blind clears on the next buff update.
                case "globalBlind":
                    globalBlindFrame = i_time;
                    return;

                case "globalBlindRemove":
                    globalBlindFrame = 1;
                    return;

                // flareBomb ends any blind on the next update and stuns the target for i_time
                // frames.
                case "flareBomb":
                    globalBlindFrame = 1;
                    Func_AddBuffTo(0, "stun", cs_bf_invoker, cs_target, 0, 0, 0, i_time, 0);
                    return;

                case "addGuard":
                    if (cs_target != null)
                    {
                        // Guard points are restored but capped at guardMax. 30 added to 90 of 100
                        // gives 100.
                        cs_target.guardNow = Math.Min(cs_target.guardNow + i_v1, cs_target.guardMax);
                    }
                    return;

                case "addSuperArmor":
                    if (cs_target != null)
                    {
                        cs_target.superArmorNow += i_v1;
                    }
                    return;

                case "dispel":
                    Util_BuffDispel(cs_target, i_v1);
                    return;

                case "cleans":
                    Util_BuffCleans(cs_target, i_v1);
                    return;
            }

            GActData.GADBuff buffData = i_cd_buff == 0 ? GActData.GADBuff.Get(s_type) : GActData.GADBuff.Get(i_cd_buff);
            if (buffData == null)
            {
                return;
            }

            // The code is taken from the looked-up data, so a lookup by type still records the
            // real buff code for the on_add_buff checks.
            i_cd_buff = buffData.cd_buff;

            // Passives are checked before buffs. The first one that blocks consumes an activation
            // and stops the add.
            for (int i = cs_target.passive.Count - 1; i >= 0; i--)
            {
                if (CheckAntiBuff(cs_target.passive[i], buffData))
                {
                    return;
                }
            }

            for (int i = cs_target.buff.Count - 1; i >= 0; i--)
            {
                if (CheckAntiBuff(cs_target.buff[i], buffData))
                {
                    return;
                }
            }

            // A stacking buff merges with the existing one. stack_select picks which value (1 to
            // 3) or the time (4) is summed and capped at stack_max: v1 30 on top of 50 with
            // stack_max 60 gives 60. Unless stack_reset_time is set, the old remaining time is
            // kept. The old buff is removed before the merged one is added.
            if (buffData.isStack)
            {
                GActObject.GAOBuff prevBuff = cs_target.GetBuff(buffData.cd_buff);
                if (prevBuff != null)
                {
                    switch (buffData.stack_select)
                    {
                        case 1:
                            i_v1 = Math.Min(i_v1 + prevBuff.v1, buffData.stack_max);
                            break;
                        case 2:
                            i_v2 = Math.Min(i_v2 + prevBuff.v2, buffData.stack_max);
                            break;
                        case 3:
                            i_v3 = Math.Min(i_v3 + prevBuff.v3, buffData.stack_max);
                            break;
                        case 4:
                            i_time = Math.Min(i_time + prevBuff.frame_remain, buffData.stack_max);
                            break;
                    }

                    if (!buffData.stack_reset_time)
                    {
                        i_time = prevBuff.frame_remain;
                    }

                    cs_target.RemoveBuff(prevBuff, this);
                }
            }
            else
            {
                // Non-stacking buffs are limited to heap_max copies unless heap is 1. heap 2
                // refuses a new copy. heaps 3 to 8 replace the first copy whose chosen value is
                // lower (3, 5, 7) or higher (4, 6, 8) than the new one, and 9 and 11 replace a
                // copy with less time left. When no copy qualifies, or heap is any other value,
                // the new buff is dropped.
                int buffCount = cs_target.GetBuffCount(buffData.cd_buff);
                if (buffCount >= buffData.heap_max && buffData.heap != 1)
                {
                    if (buffData.heap == 2)
                    {
                        if (Util_HasBuff(cs_target, buffData.cd_buff))
                        {
                            return;
                        }
                    }
                    else
                    {
                        List<GActObject.GAOBuff> sameBuffs = cs_target.GetBuffAll(buffData.cd_buff);
                        if (sameBuffs != null && sameBuffs.Count > 0)
                        {
                            int replaceIndex = -1;
                            switch (buffData.heap)
                            {
                                case 3:
                                    replaceIndex = sameBuffs.FindIndex((GActObject.GAOBuff btest) => btest.v1 < i_v1);
                                    break;
                                case 5:
                                    replaceIndex = sameBuffs.FindIndex((GActObject.GAOBuff btest) => btest.v2 < i_v2);
                                    break;
                                case 7:
                                    replaceIndex = sameBuffs.FindIndex((GActObject.GAOBuff btest) => btest.v3 < i_v3);
                                    break;
                                case 4:
                                    replaceIndex = sameBuffs.FindIndex((GActObject.GAOBuff btest) => btest.v1 > i_v1);
                                    break;
                                case 6:
                                    replaceIndex = sameBuffs.FindIndex((GActObject.GAOBuff btest) => btest.v2 > i_v2);
                                    break;
                                case 8:
                                    replaceIndex = sameBuffs.FindIndex((GActObject.GAOBuff btest) => btest.v3 > i_v3);
                                    break;
                                case 9:
                                    replaceIndex = sameBuffs.FindIndex((GActObject.GAOBuff btest) => btest.frame_remain < i_time);
                                    break;
                                case 11:
                                    replaceIndex = sameBuffs.FindIndex((GActObject.GAOBuff btest) => btest.frame_remain < i_time);
                                    break;
                            }

                            if (replaceIndex >= 0)
                            {
                                cs_target.RemoveBuff(sameBuffs[replaceIndex], this);
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                }
            }

            // Immunity is ignored when a character buffs itself.
            if (cs_bf_invoker != cs_target && cs_target.HasImmune(buffData))
            {
                return;
            }

            GActObject.GAOBuff newBuff = GActObject.GAOBuff.Create(buffData, i_v1, i_v2, i_v3, i_time, cs_bf_invoker, i_quality_of_equip);
            if (newBuff == null)
            {
                return;
            }

            // on_add_buff factors on the target fire before the new buff is attached, so the new
            // buff itself is not among the factors checked.
            Util_RunChrFactors(cs_target, (GActObject.GAOFactor fo) =>
            {
                GActData.GADFactor factor = fo.factor;
                if (factor.@when.on_add_buff == null)
                {
                    return;
                }

                if (Array.IndexOf(factor.@when.on_add_buff, i_cd_buff) < 0)
                {
                    return;
                }

                Func_ActivePassiveFx(fo, cs_target);
            });

            if (newBuff.data.fx_on_add_this != null)
            {
                Func_ActivePassiveFx(newBuff, newBuff.data.fx_on_add_this, cs_target);
            }

            // Buffs with no time left still run their on-add effects above, but are never
            // attached.
            if (newBuff.frame_remain <= 0)
            {
                return;
            }

            // The looping look effect gets the buff's remaining time in its event string and is
            // linked to the buff.
            if (cs_target.chaCon != null && newBuff.data.look_eff != null)
            {
                CsFxManager.EvtEffect evtEffect = new CsFxManager.EvtEffect(newBuff.data.look_eff, cs_target.leftView);
                evtEffect.targetCs = cs_target;
                evtEffect.eventStr = string.Concat(new object[] { "outsider,iskeepbuff,time", newBuff.frame_remain, ",y", cs_target.damageRange.y });

                CsSpineEffect linkedEffect = mng_fx.PlayEffect(evtEffect);
                if (linkedEffect != null)
                {
                    newBuff.effect_linked = linkedEffect;
                }
            }

            cs_target.AddBuff(newBuff, this);

            if (newBuff.data.look_eff_start != null)
            {
                Util_Effect(newBuff.data.look_eff_start, cs_target);
            }
        }

        /// <summary>
        /// Removes buffs that are not bad, starting from the highest index, up to i_v1 of them.
        /// With i_v1 of 0 or less, exactly one is removed if any exists, because the limit is
        /// checked after each removal.
        /// </summary>
        private void Util_BuffDispel(ChrState cs_target, int i_v1)
        {
            if (cs_target == null)
            {
                return;
            }

            int removed = 0;
            for (int i = cs_target.buffCount - 1; i >= 0; i--)
            {
                GActObject.GAOBuff buff = cs_target.GetBuffAt(i);
                if (buff == null || buff.is_bad)
                {
                    continue;
                }

                cs_target.RemoveBuff(buff, this);
                removed++;
                if (removed >= i_v1)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Same walk as Util_BuffDispel but removes bad buffs. The limit works the same way, so
        /// i_v1 0 removes one.
        /// </summary>
        private void Util_BuffCleans(ChrState cs_target, int i_v1)
        {
            if (cs_target == null)
            {
                return;
            }

            int removed = 0;
            for (int i = cs_target.buffCount - 1; i >= 0; i--)
            {
                GActObject.GAOBuff buff = cs_target.GetBuffAt(i);
                if (buff == null || !buff.is_bad)
                {
                    continue;
                }

                cs_target.RemoveBuff(buff, this);
                removed++;
                if (removed >= i_v1)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Every condition present in st must hold. A null condition set passes and a null
        /// character fails. hp_over and hp_under compare hp_remain, and the tid list matches either
        /// tid or tid_group. has_ally counts other living allies that meet a nested condition and
        /// stops once enough are found.
        /// </summary>
        public bool Util_CheckStatus(ChrState c, GActData.GADChrStatus st)
        {
            if (c == null)
            {
                return false;
            }

            if (st == null)
            {
                return true;
            }

            if (st.has_lv_over && c.level < st.lv_over)
            {
                return false;
            }

            if (st.has_lv_under && c.level > st.lv_under)
            {
                return false;
            }

            if (st.has_hp_over && c.hp_remain < st.hp_over)
            {
                return false;
            }

            if (st.has_hp_under && c.hp_remain > st.hp_under)
            {
                return false;
            }

            if (st.has_range && Array.IndexOf(st.range, c.attackRange) < 0)
            {
                return false;
            }

            if (st.has_size && Array.IndexOf(st.size, c.size) < 0)
            {
                return false;
            }

            if (st.has_tid && Array.IndexOf(st.tid, c.tid) < 0 && Array.IndexOf(st.tid, c.tid_group) < 0)
            {
                return false;
            }

            if (st.has_tribe && Array.IndexOf(st.tribe, c.tribe) < 0)
            {
                return false;
            }

            if (st.has_weight && Array.IndexOf(st.weight, c.weight) < 0)
            {
                return false;
            }

            if (st.has_el && Array.IndexOf(st.el, c.elementAttackType) < 0)
            {
                return false;
            }

            if (st.has_ally != null && st.has_ally_count > 0)
            {
                int allyCount = 0;
                for (int i = 0, count = chr_set.Count(c.isPlayer); i < count; i++)
                {
                    ChrState ally = chr_set.Get(c.isPlayer, i);
                    if (ally == null || !ally.isAlive || ally == c)
                    {
                        continue;
                    }

                    if (Util_CheckStatus(ally, st.has_ally))
                    {
                        allyCount++;
                    }

                    if (allyCount >= st.has_ally_count)
                    {
                        break;
                    }
                }

                if (allyCount < st.has_ally_count)
                {
                    return false;
                }
            }

            // has_passive adds up the counts of every listed passive. Two stacks of one passive
            // plus one of another give 3.
            if (Zenbenia.Util.GArray.Vaild(st.has_passive) && st.has_passive_count > 0)
            {
                int passiveCount = 0;
                for (int i = st.has_passive.Length - 1; i >= 0; i--)
                {
                    passiveCount += c.GetPassiveCount(st.has_passive[i]);
                }

                if (passiveCount < st.has_passive_count)
                {
                    return false;
                }
            }

            // has_buff needs at least its count of matching buffs, and has_buff_not needs fewer
            // than its count.
            if (st.has_buff != null)
            {
                int buffCount = c.GetBuffCount(st.has_buff);
                if (buffCount < st.has_buff.count)
                {
                    return false;
                }
            }

            if (st.has_buff_not != null)
            {
                int buffCount = c.GetBuffCount(st.has_buff_not);
                if (buffCount >= st.has_buff_not.count)
                {
                    return false;
                }
            }

            return true;
        }

        public bool Util_HasBuff(ChrState cs_target, int cd_buff)
        {
            return cs_target.HasBuff(cd_buff);
        }

        public void Func_AddBuffLegacy(AddBuff ab, ChrState cs_bf_invoker, ChrState cs_target, bool bOnlyHitTarget = false)
        {
            Func_AddBuffLegacy(ab, cs_bf_invoker, cs_target, 0, bOnlyHitTarget);
        }

        /// <summary>
        /// Older buff format. Targets come from the hit, self, ally and enemy flags. Allies and
        /// enemies are chosen by the enemy flag, and characters that are empty, hidden or dead are
        /// skipped. Each target must accept the buff through CheckRecv before it is added by type.
        /// </summary>
        public void Func_AddBuffLegacy(AddBuff ab, ChrState cs_bf_invoker, ChrState cs_target, int i_quality_of_equip, bool bOnlyHitTarget = false)
        {
            if (ab == null)
            {
                return;
            }

            List<ChrState> targets = new List<ChrState>();

            if (bOnlyHitTarget)
            {
                if (ab.targetHit && cs_target != null)
                {
                    targets.Add(cs_target);
                }
            }
            else
            {
                if (ab.targetHit && cs_target != null)
                {
                    targets.Add(cs_target);
                }

                if (ab.targetSolo && cs_bf_invoker != null)
                {
                    targets.Add(cs_bf_invoker);
                }

                if (ab.targetAlly && cs_bf_invoker != null)
                {
                    bool allyIsPlayer = !cs_bf_invoker.enemy;
                    for (int i = 0, count = cs_bf_invoker.enemy ? chr_set.CountEnemy : chr_set.CountPlayer; i < count; i++)
                    {
                        ChrState ally = chr_set.Get(allyIsPlayer, i);
                        if (ally != null && !ally.empty && ally.state != STATE.Hide && ally.state != STATE.Die)
                        {
                            targets.Add(ally);
                        }
                    }
                }

                if (ab.targetEnemy && cs_bf_invoker != null)
                {
                    bool opponentIsPlayer = cs_bf_invoker.enemy;
                    for (int i = 0, count = cs_bf_invoker.enemy ? chr_set.CountPlayer : chr_set.CountEnemy; i < count; i++)
                    {
                        ChrState opponent = chr_set.Get(opponentIsPlayer, i);
                        if (opponent != null && !opponent.empty && opponent.state != STATE.Hide && opponent.state != STATE.Die)
                        {
                            targets.Add(opponent);
                        }
                    }
                }
            }

            if (targets.Count <= 0)
            {
                return;
            }

            // Values and time are computed once from the invoker and equipment quality and shared
            // by all targets.
            int v1 = ab.GetValue(cs_bf_invoker, i_quality_of_equip);
            int v2 = ab.GetValue2(cs_bf_invoker, i_quality_of_equip);
            int v3 = ab.GetValue3(cs_bf_invoker, i_quality_of_equip);
            int time = ab.GetTime(cs_bf_invoker, i_quality_of_equip);

            for (int i = 0; i < targets.Count; i++)
            {
                ChrState target = targets[i];
                bool isSelf = cs_bf_invoker != null && cs_bf_invoker == target;
                if (!ab.CheckRecv(target, isSelf))
                {
                    continue;
                }

                Func_AddBuffTo(0, ab.type, cs_bf_invoker, target, v1, v2, v3, time, i_quality_of_equip);
            }
        }

        /// <summary>
        /// Advances whichever cannon modes are running. Both stop during pause, out-of-process time
        /// and talk scripts.
        /// </summary>
        private void Update_CannonShotAni()
        {
            if (ACStatus.nowPause || ACStatus.nowOutOfGameProcess || ACStatus.nowTalkScript)
            {
                return;
            }

            if (exCannon == null)
            {
                return;
            }

            if (!_cannon_missile_on && !_cannon_all_on)
            {
                return;
            }

            ExCannon_MISSILE missileType = exCannon.missileType;
            if (missileType != null && _cannon_missile_on)
            {
                int term = missileType.cannonTerm;
                int xRandom = missileType.cannonXRandom;
                int xStart = missileType.cannonXStart;

                // One missile every cannonTerm frames. With term 5 and count 3, missiles fire on
                // steps 5, 10 and 15 and the mode ends on step 16.
                _cannon_missile_frame++;

                if (_cannon_missile_frame >= term && _cannon_missile_restCnt > 0)
                {
                    _cannon_missile_restCnt--;
                    _cannon_missile_frame = 0;

                    FRAME_EVENT cannonMissile = exCannon.missileType.cannonMissile;
                    // Missiles spawn around the camera's x shifted by cannonXStart, spread over
                    // cannonXRandom: with 200 the offset runs from -100 to 99. The position is
                    // written into the shared missile event before each launch.
                    cannonMissile.missile.positionX = mng_env.mainCamera.transform.localPosition.x + xStart - xRandom / 2 + UnityEngine.Random.Range(0, xRandom);

                    // Half of the launches play a sound, picking one of two clips at random.
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        if (UnityEngine.Random.Range(0, 2) == 0)
                        {
                            CAPlay.snd.SFXPlay("Snd/bbiing_01.mp3", 1f);
                        }
                        else
                        {
                            CAPlay.snd.SFXPlay("Snd/bbiing_02.mp3", 1f);
                        }
                    }

                    mng_fx.PlayMissile(cannonMissile, null, false, 0);
                }
                else if (_cannon_missile_restCnt <= 0)
                {
                    _cannon_missile_on = false;
                }
            }

            ExCannon_ALLSCREEN allScreenType = exCannon.allScreenType;
            if (_cannon_all_on && allScreenType != null)
            {
                // Frame events fire when their no equals the running frame counter. Attack events
                // deal damage with no attacker, centred on the camera's x.
                FRAME_EVENT[] frameEvents = allScreenType.frameEvent;
                for (int i = 0, count = frameEvents.Length; i < count; i++)
                {
                    FRAME_EVENT fe = frameEvents[i];
                    if (fe.no == _cannon_all_frame_now)
                    {
                        if (fe.type.Equals("visual"))
                        {
                            CsFxManager.EvtEffect evtEffect = new CsFxManager.EvtEffect(fe.fxNumber, fe.fxString, true, 0f, 0f);
                            this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", evtEffect);
                        }

                        if (fe.type.Equals("attack"))
                        {
                            SetDamageInfo sd = new SetDamageInfo(new Vector2(mng_env.nowCameraX, 0f), fe, null, (int)fe.damage);
                            sd.range = new Vector2(fe.rangeX, fe.rangeY);
                            sd.skillNum = 0;
                            sd.hitMaxCount = fe.hitMaxCount;
                            sd.Id_damage = SetDamageInfo.GetNextDID();
                            sd.action = ACTION.IDLE;
                            sd.con_missile = null;
                            sd.el_type = fe.elementType;
                            ProcDamage(null, sd);

                            if (fe.earthquakePower != 0)
                            {
                                CsEnvironmentManager.SetEarthquake(fe.earthquakePower, fe.earthquakeFrame);
                            }
                        }
                    }
                }

                // The counter runs from 0 through _cannon_all_frame_max inclusive. A maxFrame of
                // 60 runs 61 steps.
                _cannon_all_frame_now++;
                if (_cannon_all_frame_now > _cannon_all_frame_max)
                {
                    _cannon_all_on = false;
                    _cannon_all_frame_now = 0;
                }
            }
        }

        /// <summary>
        /// Starts every mode the current cannon has and puts it on cooldown. It is refused while
        /// cooling unless the debug cooldown skip is on.
        /// </summary>
        public void Util_UseCannon()
        {
            if (ACStatus.nowPause || ACStatus.nowOutOfGameProcess || exCannon == null)
            {
                return;
            }

            ExCannon cannon = exCannon;
            if (!ACDebug.skillCoolTimeSkip && cannon.cannonCoolNow != 0)
            {
                return;
            }

            cannon.cannonCoolNow = cannon.cannonCoolMax;

            if (cannon.missileType != null)
            {
                ExCannon_MISSILE missileType = cannon.missileType;
                _cannon_missile_on = true;
                _cannon_missile_frame = 0;
                _cannon_missile_restCnt = missileType.cannonCount;
            }

            if (cannon.allScreenType != null)
            {
                _cannon_all_on = true;
                _cannon_all_frame_now = 0;
                _cannon_all_frame_max = cannon.allScreenType.maxFrame;
            }
        }

        /// <summary>
        /// Queues an area hit with no attacker. It resolves in Update_ActFrame_DamageAdded, and the
        /// returned info can still be adjusted before then.
        /// </summary>
        public SetDamageInfo Func_AddDamageNonAttacker(Vector2 v_pos, int i_damage, int iElementType, bool bTargetIsEnemy)
        {
            SetDamageInfo sd = new SetDamageInfo(v_pos, null, null, i_damage);
            sd.SetAsNonAttacker(i_damage, iElementType, bTargetIsEnemy);
            _list_damage_added.Add(sd);
            return sd;
        }

        /// <summary>
        /// Resolves one hit area. Victims come from the side opposite the attacker. With no
        /// attacker, victims are players only for enemy attacks or opposite missiles. Characters
        /// must be in a hittable state and not immortal, and walls are included only when there is
        /// an attacker. Ally healing from the same hit is applied separately. Victims are sorted by
        /// distance so limited hits land on the nearest first.
        /// </summary>
        public void ProcDamage(ChrState attackerCs, SetDamageInfo sd)
        {
            if (sd == null)
            {
                return;
            }

            if (CsEnvironmentManager.nowGameOver)
            {
                return;
            }

            // A missile with no hits left deals nothing.
            if (sd.con_missile != null && sd.con_missile.hitCountRemain <= 0)
            {
                return;
            }

            bool victimIsPlayer = true;
            if (attackerCs == null)
            {
                victimIsPlayer = false;
                if (sd.isEnemyAttack)
                {
                    victimIsPlayer = true;
                }
                if (sd.missile != null && sd.missile.opposite)
                {
                    victimIsPlayer = true;
                }
            }
            else if (!attackerCs.enemy)
            {
                victimIsPlayer = false;
            }

            List<DamageVictimObject> victims = new List<DamageVictimObject>();

            int attackerX = 0;
            if (attackerCs != null)
            {
                attackerX = (int)attackerCs.x;
            }

            Util_RunChrs(victimIsPlayer, (ChrState victimCs) =>
            {
                // Only NormalAlive, BackDash and Sleep characters can be hit.
                if (victimCs.state != STATE.NormalAlive && victimCs.state != STATE.BackDash && victimCs.state != STATE.Sleep)
                {
                    return;
                }

                if (victimCs.frameImmortal != 0)
                {
                    return;
                }

                // CrashCheck tests the hit area at sd.position with sd.range against the victim's
                // x, air height and damageRange box.
                bool crashed = ACUtil.CrashCheck(sd.position, sd.range, victimCs.x, victimCs.air, victimCs.damageRange.x, victimCs.damageRange.y);
                if (!crashed)
                {
                    return;
                }

                DamageVictimObject victim = new DamageVictimObject();
                // gap is the x distance from the attacker, or from 0 when there is none. It orders
                // victims nearest first.
                victim.gap = Math.Abs(attackerX - (int)victimCs.x);
                victim.cs = victimCs;
                victims.Add(victim);
            });

            if (attackerCs != null)
            {
                for (int i = 0; i < _effects.Count; i++)
                {
                    CsSpineEffect effect = _effects[i];
                    if (!effect.isWall || effect.hpNow <= 0 || !effect.isAlive)
                    {
                        continue;
                    }

                    if (effect.chr != null && effect.chr.enemy != attackerCs.enemy)
                    {
                        bool crashed = ACUtil.CrashCheck(sd.position, sd.range, effect.x, 0f, effect.wallRangeX, effect.wallRangeY);
                        if (!crashed)
                        {
                            continue;
                        }

                        DamageVictimObject victim = new DamageVictimObject();
                        victim.gap = Math.Abs(attackerX - (int)effect.x);
                        victim.se = effect;
                        victims.Add(victim);
                    }
                }
            }

            // Heals allies inside the same area by the hit's base damage from GetDamage(0, 0)
            // times allyHeal, capped at allyHealLimit when that is nonzero. A base of 400 with
            // allyHeal 0.25 heals 100.
            if (attackerCs != null && sd.allyHeal != 0f)
            {
                Util_RunChrs(attackerCs.isPlayer, (ChrState cs) =>
                {
                    if (!cs.isEnableHeal)
                    {
                        return;
                    }

                    bool crashed = ACUtil.CrashCheck(sd.position, sd.range, cs.x, cs.air, cs.damageRange.x, cs.damageRange.y);
                    if (crashed)
                    {
                        int heal = (int)(sd.GetDamage(0, 0) * sd.allyHeal);
                        if (sd.allyHealLimit != 0 && heal > sd.allyHealLimit)
                        {
                            heal = sd.allyHealLimit;
                        }
                        Func_Heal(cs, heal, true, true, 1f);
                    }
                });
            }

            if (victims.Count == 0)
            {
                return;
            }

            victims.Sort((DamageVictimObject x, DamageVictimObject y) => x.gap.CompareTo(y.gap));

            if (victims.Count > 0)
            {
                MISSILE missileData = sd.missile;
                // A contact-bomb missile turns into a blast when it touches a victim. The range
                // becomes the bomb size, the bottom effect plays, the missile is destroyed and
                // unlinked, and ProcDamage runs again with the new range.
                if (missileData != null && missileData.contactBomb)
                {
                    sd.range = new Vector2(missileData.contactBombX, missileData.contactBombY);

                    if (sd.con_missile != null)
                    {
                        if (missileData.bottomEffectNumber > 0)
                        {
                            mng_fx.PlayEffect(new CsFxManager.EvtEffect(missileData.bottomEffectNumber, missileData.bottomEffectString, sd.con_missile.leftView, GUnity.x(sd.con_missile), GUnity.y(sd.con_missile)));
                            if (missileData.sound != null)
                            {
                                missileData.sound.Play();
                            }
                        }

                        sd.con_missile.SetDestroy();
                        sd.con_missile = null;
                    }

                    ProcDamage(attackerCs, sd);
                    return;
                }
            }

            // One DamageSetting is built from the hit and cloned per victim in
            // ProcDamageDealToChr.
            DamageSetting damageSetting = new DamageSetting();
            damageSetting.SetOptionsFromSetDamageInfo(sd);

            for (int i = 0, count = victims.Count; i < count; i++)
            {
                // A missile stops dealing damage as soon as its hit count runs out, so farther
                // victims are spared.
                if (sd.con_missile != null && sd.con_missile.hitCountRemain <= 0)
                {
                    break;
                }

                ProcDamageDeal(victims[i], damageSetting, sd, attackerCs);
            }
        }

        /// <summary>
        /// Applies one hit to one victim after the hit-limit checks. A nonzero return names the
        /// check that refused the hit: 1 FOE limit, 2 per-attacker frame event limit, 3 hit info
        /// limit, 4 victim already claimed this step by a once-per-frame hit, 5 this damage id
        /// already landed. 0 means the hit was applied.
        /// </summary>
        private int ProcDamageDeal(DamageVictimObject obj_def, DamageSetting dmg_org, SetDamageInfo sd, ChrState atk_cs)
        {
            ChrState defCs = obj_def.cs;
            CsSpineEffect defEffect = obj_def.se;
            FRAME_EVENT fe = sd.frame_event;

            if (sd.isFOE)
            {
                if (sd.hitCount >= sd.hitMaxCount)
                {
                    return 1;
                }
            }
            else if (sd.missile == null && fe != null && atk_cs != null)
            {
                // Without a missile, a frame event hit counts against the attacker's per-event hit
                // total, so one attack event cannot exceed its hitMaxCount across victims.
                int hitCount = atk_cs.GetHitCount(fe);
                if (hitCount >= fe.hitMaxCount)
                {
                    return 2;
                }
            }

            if (sd.hitMaxCount != 0 && sd.hitCount >= sd.hitMaxCount)
            {
                return 3;
            }

            if (defCs != null)
            {
                // The first once-per-frame hit on a victim claims it for this step by storing the
                // attacker's GID, or 0 without an attacker. Any later once-per-frame hit is
                // refused until UpdateAC clears the mark.
                if (sd.thisFrameDisable && defCs.thisFrameDamageDisable == -1)
                {
                    defCs.thisFrameDamageDisable = atk_cs != null ? atk_cs.GID : 0;
                }
                else if (sd.thisFrameDisable && defCs.thisFrameDamageDisable != -1)
                {
                    return 4;
                }

                // Each damage id lands once per victim. This lets a direct attack test its area on
                // every frame of its window without hitting the same victim twice.
                if (defCs.LogIdDamaged.Contains(sd.Id_damage))
                {
                    return 5;
                }
            }

            sd.hitCount++;

            if (fe != null && atk_cs != null && !sd.isFOE)
            {
                atk_cs.AddHitCount(fe);
            }

            if (defCs != null)
            {
                defCs.LogIdDamaged.Add(sd.Id_damage);
                ProcDamageDealToChr(dmg_org, sd, atk_cs, defCs);

                // Buffs that last a number of hits lose one charge per hit dealt (attacker) or
                // taken (victim) and are removed at 0. Buffs that have not yet elapsed a frame are
                // not charged.
                for (int i = (atk_cs != null ? atk_cs.buff.Count : 0) - 1; i >= 0; i--)
                {
                    GActObject.GAOBuff buff = atk_cs.buff[i];
                    if (buff.remain_count_retain_hit > 0 && buff.frame_elapse > 0)
                    {
                        buff.remain_count_retain_hit--;
                        if (buff.remain_count_retain_hit <= 0)
                        {
                            atk_cs.RemoveBuff(buff, this);
                        }
                    }
                }

                for (int i = defCs.buff.Count - 1; i >= 0; i--)
                {
                    GActObject.GAOBuff buff = defCs.buff[i];
                    if (buff.remain_count_retain_damaged > 0 && buff.frame_elapse > 0)
                    {
                        buff.remain_count_retain_damaged--;
                        if (buff.remain_count_retain_damaged <= 0)
                        {
                            defCs.RemoveBuff(buff, this);
                        }
                    }
                }
            }
            else if (defEffect != null)
            {
                int damage = dmg_org.GetDamage(atk_cs, null, sd, 0d, false);
                defEffect.SetFxDamage(damage);
                ViewDamageFont(damage, false, atk_cs, sd, new Vector2(defEffect.x, defEffect.wallRangeY / 2), CsDamageNumber.GetColor(sd.el_type), 1f);

                if (sd.con_missile != null)
                {
                    sd.con_missile.hitCountRemain--;
                }

                Vector2 effectPos = new Vector2(defEffect.x, defEffect.y);
                PlayPgFx(sd, null, fe, effectPos);
            }

            return 0;
        }

        /// <summary>
        /// Works on a clone of the shared DamageSetting, so size bonuses and factor changes for one
        /// victim do not carry over to the next. The steps run in this order: guard, size specials,
        /// attacker and defender factors, stun and hit buffs, damage, pull, effects, shields, guard
        /// absorption, gauges, HP, super armor, result factors, then death, stagger or push.
        /// Returns the HP actually removed.
        /// </summary>
        private int ProcDamageDealToChr(DamageSetting dmg_org, SetDamageInfo sd, ChrState atk_cs, ChrState def_cs)
        {
            FRAME_EVENT fe = sd.frame_event;
            // The victim blocks when it is guarding, the hit does not break guard, and the hit's
            // guardCrashLv is 0 or no higher than the victim's antiGuardCrashLv.
            bool b_is_guarding = def_cs.nowActionIsGuard && !sd.guardBreak && (sd.guardCrashLv == 0 || !(sd.guardCrashLv > def_cs.exData.antiGuardCrashLv));

            DamageSetting dmg = dmg_org.Clone();
            AddBuff addBuff = null;

            // Every size special matching the victim's size adjusts the damage. The last matching
            // entry with an addBuff supplies the buff.
            if (Zenbenia.Util.GArray.Vaild(sd.sizeSpecial))
            {
                for (int i = 0; i < sd.sizeSpecial.Length; i++)
                {
                    SizeSpecial sizeSpecial = sd.sizeSpecial[i];
                    if (sizeSpecial == null || !Zenbenia.Util.GArray.Vaild(sizeSpecial.targetSize))
                    {
                        continue;
                    }

                    if (Array.IndexOf(sizeSpecial.targetSize, def_cs.size) < 0)
                    {
                        continue;
                    }

                    dmg.SetOptionsFromSizeSpecial(sizeSpecial);
                    if (sizeSpecial.addBuff != null)
                    {
                        addBuff = sizeSpecial.addBuff;
                    }
                }
            }

            // Attacker factors see the hit as dealt and defender factors see it as taken. Both can
            // change this victim's damage before it is computed.
            Util_RunChrFactors(atk_cs, (GActObject.GAOFactor fo) =>
            {
                CheckFactorOnHit(fo, sd, dmg, b_is_guarding, atk_cs, def_cs, true);
            });

            Util_RunChrFactors(def_cs, (GActObject.GAOFactor fo) =>
            {
                CheckFactorOnHit(fo, sd, dmg, b_is_guarding, def_cs, atk_cs, false);
            });

            dmg.RecalcSubOption();

            if (sd.hitAllPauseButMyFx != 0 && atk_cs != null)
            {
                hitAllPauseBut = new CountWithChr(sd.hitAllPauseButMyFx, atk_cs);
            }

            // Stun from the hit is skipped for fixed objects.
            if (dmg.stunFrame != 0 && !def_cs.isFixedObject)
            {
                Func_AddBuffTo(0, "stun", atk_cs, def_cs, 0, 0, 0, dmg.stunFrame, 0);
            }

            int elRegist = def_cs.GetElRegist(sd.el_type);
            // Element resistance is a percentage capped at MAX_EL_REGIST: 30 becomes 0.3. The
            // damage number is also shrunk by 1 minus this value.
            double regist = Math.Min(ACConst.MAX_EL_REGIST, elRegist / 100d);

            if (addBuff == null)
            {
                addBuff = sd.frame_event != null ? sd.frame_event.addBuff : null;
            }

            // Legacy and parsed frame event buffs are applied only to this victim, and before
            // damage, so a stun or debuff is in place when the hit lands.
            if (addBuff != null && addBuff.targetHit)
            {
                Func_AddBuffLegacy(addBuff, atk_cs, def_cs, true);
            }

            GActData.GADBuffAdd[] addBuffParsed = sd.frame_event != null ? sd.frame_event.add_buff_parsed : null;
            if (addBuffParsed != null)
            {
                Func_AddBuff(addBuffParsed, atk_cs, def_cs, null, true);
            }

            bool b_cri_act = dmg.GetCritical(sd.isSkill, atk_cs, def_cs);
            int damage = dmg.GetDamage(atk_cs, def_cs, sd, regist, b_cri_act);

            // amplify depends on the victim's attack range and scales damage and both push
            // components together.
            float amplify = sd.GetAmplify(def_cs.attackRange);
            if (amplify != 1f)
            {
                damage = (int)(damage * amplify);
                dmg.pushX *= amplify;
                dmg.pushY *= amplify;
            }

            // Hits with attractX pull the victim toward that x by a third of the gap, capped at
            // 100. A gap of 60 gives 20, a gap of 300 gives about 33. Gaps of 30 or less do
            // nothing.
            if (sd.attractX != 0f && !def_cs.HasImmune("attract"))
            {
                float attractDistance = Math.Abs(sd.attractX - def_cs.x);
                if (attractDistance > 30f)
                {
                    if (attractDistance > 100f)
                    {
                        attractDistance = 100f;
                    }
                    def_cs.AddPush(attractDistance / 3f, sd.attractX > def_cs.x);
                }
            }

            MISSILE missileData = sd.missile;
            // The missile's hit count drops for every character hit, including guarded and fully
            // shielded hits.
            if (missileData != null && sd.con_missile != null)
            {
                sd.con_missile.hitCountRemain--;
            }

            float fontY = sd.position.y;
            if (sd.con_missile != null)
            {
                fontY = sd.con_missile.nowMissileAir;
            }
            else if (fe != null)
            {
                fontY = fe.pointY;
            }

            // A blocked hit plays the guard effect and one of two guard sounds in place of the
            // normal hit effect.
            if (b_is_guarding)
            {
                CsFxManager.EvtEffect guardEffect = new CsFxManager.EvtEffect(12, "d-100", def_cs.leftView);
                float guardEffectY = atk_cs != null || fontY == 0f ? def_cs.damageRange.y : 0f;
                guardEffect.fixedPosition = new Vector2(def_cs.x, def_cs.y + guardEffectY);
                this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", guardEffect);

                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    CAPlay.snd.SFXPlay("Snd/guard_effect_01.mp3", 1f);
                }
                else
                {
                    CAPlay.snd.SFXPlay("Snd/guard_effect_02.mp3", 1f);
                }
            }
            else
            {
                PlayPgFx(sd, def_cs, fe, Vector2.zero);
            }

            // Zero or negative damage shows a 0 and ends the hit with no HP loss, push or pause.
            if (damage <= 0)
            {
                ViewDamageFont(0, b_cri_act, atk_cs, sd, new Vector2(def_cs.x, fontY), CsDamageNumber.GetColor(sd.el_type), (float)(1d - regist));
                return 0;
            }

            // Shields absorb from the highest buff index down. 500 damage against shields of 200
            // and 400 removes the first and leaves 100 on the second, with 500 shown as absorbed.
            // A shield limited to certain elements ignores others.
            int shielded = damage;
            for (int i = def_cs.buffCount - 1; i >= 0; i--)
            {
                if (damage <= 0)
                {
                    break;
                }

                GActObject.GAOBuff buff = def_cs.GetBuffAt(i);
                if (buff == null)
                {
                    continue;
                }

                if (buff.shield <= 0)
                {
                    continue;
                }

                if (Zenbenia.Util.GArray.Vaild(buff.data.shield_el) && Array.IndexOf(buff.data.shield_el, sd.el_type) < 0)
                {
                    continue;
                }

                if (damage >= buff.shield)
                {
                    damage -= buff.shield;
                    def_cs.RemoveBuff(buff, this);
                }
                else
                {
                    buff.shield -= damage;
                    damage = 0;
                }
            }

            shielded -= damage;
            if (shielded > 0)
            {
                ViewDamageFont(shielded, false, atk_cs, sd, new Vector2(def_cs.x, fontY), CsDamageNumber.FONTCOLOR_SHIELD, 0.8f);
            }

            // A hit fully absorbed by shields ends here, with no pause, stagger or gauge gain.
            if (damage <= 0)
            {
                return 0;
            }

            if (sd.isFOE)
            {
                def_cs.SetDamageFOE(sd.FOETickInterval);
            }

            def_cs.stiffTime = dmg.stiffTime;
            def_cs.vibFrame = 7f;

            // A sleeping victim wakes. If it is an enemy, sleeping enemies within 500 on x also
            // wake.
            if (def_cs.state == STATE.Sleep)
            {
                def_cs.state = STATE.NormalAlive;
                if (def_cs.enemy)
                {
                    Util_RunChrs(false, (ChrState cc_friend) =>
                    {
                        if (cc_friend.state == STATE.Sleep && Math.Abs(def_cs.x - cc_friend.x) < 500f)
                        {
                            cc_friend.state = STATE.NormalAlive;
                        }
                    });
                }
            }

            // When the victim's super armor survives this hit's pulse, the hit pause for both
            // characters is halved.
            int pulse = sd.GetPulse(atk_cs, def_cs);
            int pauseTime = dmg.pauseTime;
            if (def_cs.superArmorNow - pulse > 0f)
            {
                pauseTime /= 2;
            }

            if (atk_cs != null)
            {
                atk_cs.SetPauseTime(pauseTime);
            }

            def_cs.SetPauseTime(pauseTime);

            if (sd.pullingStun != null && atk_cs != null)
            {
                Func_AddBuffTo(0, "stun", atk_cs, def_cs, 0, 0, 0, dmg.stunFrame, 0);
                def_cs.SetPullingStun(atk_cs, sd.pullingStun.pullingRest, sd.pullingStun.pullingMax);
            }

            Vector2 pushPower = SetDamageInfo.DistanceToPushPower(dmg.pushX, dmg.pushY, def_cs.weight);
            IMPACT_TYPE impactType = dmg.impactType;

            // Guard points absorb first. With guardNow 80 and damage 200, guard drops to 0 and 120
            // gets through. With guardNow 300, guard drops to 100, guardOnFrame restarts and the
            // hit ends after its push.
            if (b_is_guarding)
            {
                bool guardBlockedAll = false;
                int guardDamage = damage;

                if (def_cs.guardNow < damage)
                {
                    damage -= def_cs.guardNow;
                    def_cs.guardNow = 0;
                }
                else
                {
                    def_cs.guardNow -= damage;
                    def_cs.guardOnFrame = def_cs.guardOnFrameSet;
                    damage = 0;
                    guardBlockedAll = true;
                }

                guardDamage -= damage;
                if (guardDamage > 0)
                {
                    ViewDamageFont(guardDamage, false, atk_cs, sd, new Vector2(def_cs.x, fontY), CsDamageNumber.FONTCOLOR_GUARD, 0.8f);
                }

                // A push level above the victim's antiPulseLv pushes at full strength. Otherwise
                // the victim is pushed at its guard and super armor rate when antiPulseLv is 0 or
                // below the push level.
                if (dmg.absolutePushLv > def_cs.exData.antiPulseLv)
                {
                    def_cs.AddPush(pushPower.x, atk_cs);
                }
                else if (def_cs.exData.antiPulseLv == 0 || def_cs.exData.antiPulseLv < dmg.absolutePushLv)
                {
                    def_cs.AddPushAsDistanceSum(atk_cs, dmg.pushX, dmg.pushY, def_cs.rate_push_guard_or_superarmor);
                }

                if (guardBlockedAll)
                {
                    return 0;
                }
            }

            int i_damage_result = 0;

            // Screen-wide hit pause keeps the larger of the current and new values.
            if (dmg.hitAllPause != 0)
            {
                hitAllPause = Math.Max(dmg.hitAllPause, hitAllPause);
            }

            // The attacker gains specialSkAdd and the victim gains it times ultimateDefGauge.
            // Either gain is skipped while that character's ultiGaugeNotUpFrame is running or the
            // other side is a war NPC.
            if (atk_cs != null)
            {
                if (atk_cs.ultiGaugeNotUpFrame == 0 && !def_cs.is_tid_type_war_npc)
                {
                    atk_cs.AddUltiGauge(sd.specialSkAdd);
                }

                if (def_cs.ultiGaugeNotUpFrame == 0 && !atk_cs.is_tid_type_war_npc)
                {
                    def_cs.AddUltiGauge(sd.specialSkAdd * def_cs.exData.ultimateDefGauge);
                }
            }

            if (sd.sound != null)
            {
                sd.sound.Play();
            }

            // The result is the HP actually lost: 50 HP left and 200 damage gives 50, although
            // hpNow itself is reduced by the full 200.
            i_damage_result = Math.Min(def_cs.hpNow, damage);
            def_cs.hpNow -= damage;

            ViewDamageFont(damage, b_cri_act, atk_cs, sd, new Vector2(def_cs.x, fontY), CsDamageNumber.GetColor(sd.el_type), (float)(1d - regist));

            // If the hit's absolutePulseLv is below the victim's antiPulseLv, super armor only
            // drops for pulseEmbrace characters. A skill with its own antiPulseLv loses all super
            // armor when outclassed and none otherwise. In every other case the pulse is
            // subtracted.
            if (dmg.absolutePulseLv < def_cs.exData.antiPulseLv)
            {
                if (def_cs.exData.pulseEmbrace)
                {
                    def_cs.superArmorNow -= pulse;
                }
            }
            else if (def_cs.nowActionIsSk && def_cs.nowActionData != null && def_cs.nowActionData.antiPulseLv != 0)
            {
                if (def_cs.nowActionData.antiPulseLv < dmg.absolutePulseLv)
                {
                    def_cs.superArmorNow = 0f;
                }
            }
            else
            {
                def_cs.superArmorNow -= pulse;
            }

            Util_RunChrFactors(atk_cs, (GActObject.GAOFactor fo) =>
            {
                CheckFactorOnHitResult(fo, sd, dmg, b_is_guarding, b_cri_act, atk_cs, def_cs, true, i_damage_result);
            });

            Util_RunChrFactors(def_cs, (GActObject.GAOFactor fo) =>
            {
                CheckFactorOnHitResult(fo, sd, dmg, b_is_guarding, b_cri_act, def_cs, atk_cs, false, i_damage_result);
            });

            // Death takes priority. Otherwise broken super armor staggers the victim and sets its
            // AI cooldown to pauseTime plus 10, and an absolute stiff level that beats the
            // victim's antiPulseLv also staggers.
            bool stiff = false;
            if (def_cs.hpNow <= 0)
            {
                ProcDamageDeal_OnDie(atk_cs, def_cs, sd, pushPower, dmg.absoluteStiffLv);
            }
            else if (def_cs.superArmorNow <= 0f)
            {
                def_cs.coolTimeAI = dmg.pauseTime + 10;
                stiff = true;
            }
            else if (dmg.absoluteStiffLv > 0 && def_cs.exData.antiPulseLv == 0 || dmg.absoluteStiffLv > def_cs.exData.antiPulseLv)
            {
                stiff = true;
            }

            // stiffStateFrame is only set when it is 0, so a running recovery is not extended by
            // later hits.
            if (stiff && def_cs.stiffStateFrame == 0)
            {
                def_cs.stiffStateFrame = def_cs.exData.superArmorRecoveryTime;
            }

            if (!b_is_guarding)
            {
                if (stiff)
                {
                    // The push direction follows the attacker's facing, or the hit position when
                    // there is no attacker. Opposite missiles push players and enemies each toward
                    // their own side.
                    bool pushToRight = atk_cs != null ? !atk_cs.leftView : sd.position.x < x;
                    if (missileData != null && missileData.opposite)
                    {
                        pushToRight = !def_cs.isPlayer;
                    }

                    bool pull = (sd.victimLv != 0 && sd.victimLv < def_cs.level) ? false : sd.Pull;
                    def_cs.SetPush(pushToRight, sd.position, impactType, pushPower, sd.headAche, false, pull, dmg.absoluteStiffLv);
                }
                else if (dmg.absolutePushLv > def_cs.exData.antiPulseLv)
                {
                    def_cs.AddPush(pushPower.x, atk_cs);
                }
                else
                {
                    def_cs.AddPushAsDistanceSum(atk_cs, dmg.pushX, dmg.pushY, def_cs.rate_push_guard_or_superarmor);
                }
            }

            return i_damage_result;
        }

        /// <summary>
        /// The finish animation is used always in PvP, and otherwise only for elements listed in
        /// finishElement. A hit with no vertical push gets a default launch: 11 and 20 with the
        /// finish animation, 18 and 14 without.
        /// </summary>
        private void ProcDamageDeal_OnDie(ChrState atk_cs, ChrState def_cs, SetDamageInfo sd, Vector2 v_push, int i_oneAbsoluteStiffLv)
        {
            bool finishAni = false;
            if (ACSetting.isPVP)
            {
                finishAni = true;
            }
            else if (def_cs.exData.finishElement != null)
            {
                finishAni = Array.IndexOf(def_cs.exData.finishElement, sd.el_type) >= 0;
            }

            if (v_push.y == 0f)
            {
                v_push.x = finishAni ? 11 : 18;
                v_push.y = finishAni ? 20 : 14;
            }

            bool pull = (sd.victimLv != 0 && sd.victimLv < def_cs.level) ? false : sd.Pull;
            bool pushToRight = atk_cs != null ? !atk_cs.leftView : sd.position.x < x;
            if (sd.missile != null && sd.missile.opposite)
            {
                pushToRight = !def_cs.isPlayer;
            }

            def_cs.SetPush(pushToRight, sd.position, IMPACT_TYPE.Fly, v_push, sd.headAche, true, pull, i_oneAbsoluteStiffLv);

            // Suicide bombers drop their launch so they stay in place.
            if (def_cs.exData.suicideBomb)
            {
                def_cs.ClearPush();
            }

            OnChrDie(def_cs, finishAni);
        }

        /// <summary>
        /// When the owner is the attacker, fx_on_deal and on_deal apply; otherwise the damaged
        /// variants apply. Effects that pass the roll modify this victim's DamageSetting. The
        /// active effect at the end runs whenever the conditions pass, even if the roll failed.
        /// </summary>
        private void CheckFactorOnHit(GActObject.GAOFactor of, SetDamageInfo sd, DamageSetting dmg, bool b_is_guarding, ChrState cs_owner, ChrState cs_target, bool b_owner_is_attacker)
        {
            GActData.GADFactor factor = of.factor;
            GActData.GADF_FxOnHit fxOnHit = b_owner_is_attacker ? factor.fx_on_deal : factor.fx_on_damaged;
            if (fxOnHit == null && factor.fx_active == null)
            {
                return;
            }

            GActData.GADF_When.OnHit onHit = b_owner_is_attacker ? factor.@when.on_deal : factor.@when.on_damaged;
            if (onHit == null || !onHit.Check(sd.isSkill, b_is_guarding))
            {
                return;
            }

            // hit_sk_num limits the factor to listed skill numbers, compared with the hit's
            // skillNum.
            if (Zenbenia.Util.GArray.Vaild(factor.@when.hit_sk_num) && Array.IndexOf(factor.@when.hit_sk_num, sd.skillNum) < 0)
            {
                return;
            }

            if (!Util_CheckStatus(cs_owner, factor.status_owner))
            {
                return;
            }

            if (!Util_CheckStatus(cs_target, factor.status_enemy))
            {
                return;
            }

            if (fxOnHit != null)
            {
                bool activated = of.CheckPercentAndCool(fxOnHit, cs_owner, b_owner_is_attacker ? 2 : 3);
                if (activated)
                {
                    float rate = 1f;
                    // An element-weakness effect applies only when the target's resistance to that
                    // element is negative, and scales by resistance over -100, capped at 1: -40
                    // gives 0.4. A resistance of 0 or more ends the whole method, active effect
                    // included.
                    if (Zenbenia.Util.GArray.Vaild(fxOnHit.rate_el_weak) && Array.IndexOf(fxOnHit.rate_el_weak, sd.el_type) >= 0)
                    {
                        int resistance = cs_target.elementResistance[sd.el_type - 1];
                        if (resistance >= 0)
                        {
                            return;
                        }
                        rate = Math.Min(resistance / -100f, 1f);
                    }

                    dmg.UpdateByFactor(cs_owner, of, fxOnHit, rate);

                    if (fxOnHit.effect != null)
                    {
                        Util_Effect(fxOnHit.effect, cs_target);
                    }

                    if (fxOnHit.sound != null)
                    {
                        fxOnHit.sound.Play();
                    }
                }
            }

            Func_ActivePassiveFx_OnHit(of, cs_owner, cs_target);
        }

        /// <summary>
        /// Runs after HP has been reduced, so the active effect receives the real HP lost, which
        /// Func_ActivePassiveFx stores on the factor. Only factors with an active effect, a
        /// matching result trigger and passing status checks fire.
        /// </summary>
        private void CheckFactorOnHitResult(GActObject.GAOFactor of, SetDamageInfo sd, DamageSetting dmg, bool b_is_guarding, bool b_is_cri, ChrState cs_owner, ChrState cs_target, bool b_owner_is_attacker, int i_damage_result)
        {
            GActData.GADFactor factor = of.factor;
            if (factor.fx_active == null)
            {
                return;
            }

            GActData.GADF_When.OnHitResult onHitResult = b_owner_is_attacker ? factor.@when.on_deal_result : factor.@when.on_damaged_result;
            if (onHitResult == null || !onHitResult.Check(sd.isSkill, b_is_guarding, b_is_cri))
            {
                return;
            }

            if (!Util_CheckStatus(cs_owner, factor.status_owner))
            {
                return;
            }

            if (!Util_CheckStatus(cs_target, factor.status_enemy))
            {
                return;
            }

            Func_ActivePassiveFx_OnHitResult(of, cs_owner, cs_target, i_damage_result);
        }

        /// <summary>
        /// Plays a buff or factor effect on a character at its damageRange height, facing the
        /// character's way.
        /// </summary>
        public void Util_Effect(GActData.GADEffect effect, ChrState cs)
        {
            if (cs == null || effect == null)
            {
                return;
            }

            CsFxManager.EvtEffect evtEffect = new CsFxManager.EvtEffect(effect, cs.leftView);
            evtEffect.targetCs = cs;
            evtEffect.eventStr = "out,y" + cs.damageRange.y;
            mng_fx.PlayEffect(evtEffect);
        }

        /// <summary>
        /// Destroys every missile and empties the list, walking backwards over it.
        /// </summary>
        public void ClearMissiles()
        {
            if (missile == null)
            {
                return;
            }

            for (int i = missile.Count - 1; i >= 0; i--)
            {
                CsSpineMissile m = missile[i];
                if (m == null)
                {
                    continue;
                }
                m.SetDestroy();
            }

            missile.Clear();
        }

        /// <summary>
        /// Updates one of the two effect lists and drops dead or null entries, walking backwards so
        /// removal is safe.
        /// </summary>
        public void Update_ActFrame_Effects(bool bFree, bool bRunGameLogic)
        {
            List<CsSpineEffect> effects = bFree ? _effects_free : _effects;
            for (int i = effects.Count - 1; i >= 0; i--)
            {
                CsSpineEffect effect = effects[i];
                if (effect == null || !effect.isAlive)
                {
                    effects.RemoveAt(i);
                }
                else
                {
                    effects[i].UpdateManual(this, bRunGameLogic);
                }
            }
        }

        /// <summary>
        /// Registers an effect and runs its first update at once. The duplicate check only looks at
        /// _effects, and dead effects are refused.
        /// </summary>
        public void AddEffect(CsSpineEffect eff, bool bFree = false)
        {
            if (eff == null)
            {
                return;
            }

            if (_effects.IndexOf(eff) >= 0)
            {
                return;
            }

            if (!eff.isAlive)
            {
                return;
            }

            if (bFree)
            {
                _effects_free.Add(eff);
            }
            else
            {
                _effects.Add(eff);
            }

            eff.UpdateManual(this, true);
        }

        /// <summary>
        /// Drops dead or null effects from both lists. Called at the end of each unpaused step.
        /// </summary>
        public void RemoveEffectDie()
        {
            for (int i = _effects.Count - 1; i >= 0; i--)
            {
                CsSpineEffect effect = _effects[i];
                if (effect == null || !effect.isAlive)
                {
                    _effects.RemoveAt(i);
                }
            }

            for (int i = _effects_free.Count - 1; i >= 0; i--)
            {
                CsSpineEffect effect = _effects_free[i];
                if (effect == null || !effect.isAlive)
                {
                    _effects_free.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Player characters in DROP2 only run their landing hit. During a blackout with time left,
        /// only the caster runs frame events. Everything stops during stage directing or a talk
        /// script.
        /// </summary>
        private void Update_ActFrame_FrameEvents()
        {
            if (_is_stage_directing || ACStatus.nowTalkScript)
            {
                return;
            }

            Util_RunChrsAll((ChrState cs) =>
            {
                if (cs.chaCon == null)
                {
                    return;
                }

                if (cs.nowAction == ACTION.DROP2 && !cs.enemy)
                {
                    CheckFrameEventDrop(cs);
                }
                else
                {
                    if (ACStatus.nowBlackOut && ACStatus.timePauseCaster.cs != cs && ACStatus.timePauseCaster.time != 0)
                    {
                        return;
                    }
                    ProcActionData(cs);
                }
            });
        }

        /// <summary>
        /// The loop rereads Count on every pass, so damage queued while these hits resolve, for
        /// example by factor effects, is handled in the same pass before the list is cleared.
        /// </summary>
        private void Update_ActFrame_DamageAdded()
        {
            for (int i = 0; i < _list_damage_added.Count; i++)
            {
                SetDamageInfo sd = _list_damage_added[i];
                if (sd == null)
                {
                    continue;
                }
                ProcDamage(null, sd);
            }

            _list_damage_added.Clear();
        }

        /// <summary>
        /// A missile is judged when routeJudgement is set, or on its last frame when it uses bottom
        /// judgement. On the last frame it can start a hit pause and plays its bottom effect. While
        /// hits remain, it deals one area hit at its x and air height under its own damage id, so
        /// each victim is hit by it at most once. It is destroyed on its last frame, or when out of
        /// hits unless keepView is set.
        /// </summary>
        private void Update_ActFrame_Missiles()
        {
            if (missile == null)
            {
                return;
            }

            for (int i = missile.Count - 1; i >= 0; i--)
            {
                CsSpineMissile m = missile[i];
                if (m == null || !m.isAlive)
                {
                    missile.RemoveAt(i);
                }
                else if (m.routeJudgement || m.bottomJudgement && m.lastFrame)
                {
                    if (m.lastFrame)
                    {
                        if (m.bottomJudgement && m.frame_event != null && m.frame_event.missile.hitAllPause != 0)
                        {
                            hitAllPause = m.frame_event.missile.hitAllPause;
                        }

                        Vector2 bottomPos = new Vector2(m.transform.localPosition.x, m.transform.localPosition.y + m.nowMissileAir);

                        if (m.frame_event.missile.bottomEffectNumber != 0)
                        {
                            CsFxManager.EvtEffect bottomEffect = new CsFxManager.EvtEffect(m.frame_event.missile.bottomEffectNumber, m.frame_event.missile.bottomEffectString, m.leftView);
                            bottomEffect.fixedPosition = bottomPos;
                            this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", bottomEffect);

                            SOUND_EVENT sound = m.frame_event.missile.sound;
                            if (sound != null)
                            {
                                sound.Play();
                            }
                        }
                    }

                    if (m.hitCountRemain > 0)
                    {
                        FRAME_EVENT fe = m.frame_event;
                        Vector2 hitPos = new Vector2(m.transform.localPosition.x, m.nowMissileAir);

                        SetDamageInfo sd = new SetDamageInfo(hitPos, fe, m.chr, (int)fe.damage);
                        sd.range = new Vector2(fe.missile.rangeX, fe.missile.rangeY);
                        sd.Id_damage = m.id_damage;
                        sd.action = ACTION.ConvertCodeToAction(fe.type);
                        sd.con_missile = m;

                        if (m.chr != null)
                        {
                            sd.el_type = m.chr.elementAttackType;
                        }
                        else
                        {
                            sd.el_type = fe.elementType;
                        }

                        sd.allyHeal = fe.missile.allyHeal;
                        sd.allyHealLimit = fe.missile.allyHealLimit;
                        sd.hitMaxCount = fe.hitMaxCount;
                        sd.guardCrashLv = fe.guardCrashLv;
                        sd.skillNum = m.skillNum;
                        ProcDamage(m.chr, sd);
                    }

                    if (m.lastFrame)
                    {
                        m.SetDestroy();
                    }
                    else if (m.hitCountRemain <= 0 && !m.keepView)
                    {
                        m.SetDestroy();
                    }
                }
            }
        }

        /// <summary>
        /// Pushes apart overlapping same-side characters that are NormalAlive, then drops dead
        /// effects.
        /// </summary>
        private void OnEndFrame()
        {
            if (chr_set == null)
            {
                return;
            }

            Util_RunChrsAll((ChrState cs) =>
            {
                if (cs.state != STATE.NormalAlive)
                {
                    return;
                }
                Update_ChrsGap(cs);
            });

            RemoveEffectDie();
        }

        /// <summary>
        /// A new stage starts a fresh enemy death list and clears crowd control from living player
        /// characters.
        /// </summary>
        public void OnStageChange(GEvent evt)
        {
            list_die_en = new List<int>();
            for (int i = chr_set.CountPlayer - 1; i >= 0; i--)
            {
                ChrState cs = chr_set.GetPlayer(i);
                if (cs.isAlive)
                {
                    cs.RemoveBuffCC(0);
                }
            }
        }

        /// <summary>
        /// Stage directing turns off AI and frame events and resets player AI cooldowns, so players
        /// can act as soon as directing ends.
        /// </summary>
        public void OnStageManagerCameraLimitOff(GEvent evt)
        {
            _is_stage_directing = true;
            ResetPlayerChrsCoolAI();
        }

        public void OnStageManagerCameraLimitOn(GEvent evt)
        {
            _is_stage_directing = false;
        }

        private void ResetPlayerChrsCoolAI()
        {
            if (chr_set == null)
            {
                return;
            }

            for (int i = 0; i < chr_set.CountPlayer; i++)
            {
                ChrState cs = chr_set.GetPlayer(i);
                if (cs != null && !cs.empty)
                {
                    cs.coolTimeAI = 0;
                }
            }
        }

        /// <summary>
        /// Runs on frame 0 of a player's landing action. Events are processed in order while their
        /// no is 0. Each deals a hit and then has its no set to 9999 on the action data, so on
        /// later frame-0 passes the loop stops at the first event and deals no more landing hits.
        /// </summary>
        private void CheckFrameEventDrop(ChrState cs)
        {
            int frame = cs.chaCon.frame;
            if (frame != 0)
            {
                return;
            }

            ExData.ActionData actionData = cs.nowActionData;
            if (actionData == null)
            {
                return;
            }

            for (int i = 0, count = actionData.frame_event.Length; i < count; i++)
            {
                FRAME_EVENT fe = actionData.frame_event[i];
                if (fe.no != 0)
                {
                    return;
                }

                float posX;
                if (!cs.leftView)
                {
                    posX = cs.x + fe.pointX * cs.scale;
                }
                else
                {
                    posX = cs.x - fe.pointX * cs.scale;
                }

                SetDamageInfo sd = new SetDamageInfo(new Vector2(posX, cs.y), fe, cs, 0);
                fe.no = 9999;
                sd.range = new Vector2(fe.rangeX * cs.scale, fe.rangeY * cs.scale);
                sd.skillNum = 0;
                sd.Id_damage = SetDamageInfo.GetNextDID();
                sd.action = cs.nowAction;
                sd.el_type = cs.elementAttackType;
                sd.con_missile = null;
                sd.guardCrashLv = fe.guardCrashLv;
                ProcDamage(cs, sd);
            }
        }

        /// <summary>
        /// The hit is active from frame no through no plus judgementTime inclusive: no 10 with
        /// judgementTime 3 covers frames 10 to 13. A new damage id is taken on the first frame, so
        /// each victim is hit once per window.
        /// </summary>
        private void ProcFrameEventAttackDirect(ChrState cs, FRAME_EVENT fe, int nowFrame, int i_skillNum)
        {
            int startFrame = fe.no;
            int judgementTime = fe.judgementTime;
            if (nowFrame < startFrame || nowFrame > startFrame + judgementTime)
            {
                return;
            }

            if (startFrame == nowFrame)
            {
                cs.SetDamageID(fe, SetDamageInfo.GetNextDID());
            }

            // The y position is the character's air height plus the scaled pointY. x depends on
            // subType.
            float posX = 0f;
            float posY = cs.air + fe.pointY * cs.scale;

            if (string.IsNullOrEmpty(fe.subType))
            {
                if (!cs.leftView)
                {
                    posX = cs.x + fe.pointX * cs.scale;
                }
                else
                {
                    posX = cs.x - fe.pointX * cs.scale;
                }
            }
            else if (fe.subType.Equals("NearEnemy"))
            {
                // NearEnemy centres the hit on the nearest enemy within 1536, shifted by pointX.
                // With no enemy in range, x stays 0.
                ChrState nearEnemy = Util_GetNearEnemyDiff(cs, true, 0, 1536) as ChrState;
                if (nearEnemy != null)
                {
                    posX = (int)nearEnemy.x + fe.pointX;
                }
            }
            else if (fe.subType.Equals("NearEnemyFront"))
            {
                ChrState nearEnemy = Util_GetNearEnemyDiff(cs, true, 0, 1536) as ChrState;
                if (nearEnemy != null)
                {
                    posX = (int)nearEnemy.x + fe.pointX;
                    if (nearEnemy.leftView)
                    {
                        posX -= nearEnemy.damageRange.x * 1.5f;
                    }
                    else
                    {
                        posX += nearEnemy.damageRange.x * 1.5f;
                    }
                }
            }
            else if (fe.subType.Equals("NearTanker"))
            {
                // NearTanker places the hit just past the front edge of the first ally tanker, or
                // 100 ahead of the character when there is none.
                ChrState tanker = Util_GetAllyTanker(cs);
                if (tanker != null)
                {
                    if (!tanker.leftView)
                    {
                        posX = (int)tanker.x + tanker.damageRange.x + fe.pointX;
                    }
                    else
                    {
                        posX = (int)tanker.x - tanker.damageRange.x - fe.pointX;
                    }
                }
                else if (!cs.leftView)
                {
                    posX = (int)cs.x + 100;
                }
                else
                {
                    posX = (int)cs.x - 100;
                }
            }
            else if (!cs.leftView)
            {
                posX = cs.x + fe.pointX * cs.scale;
            }
            else
            {
                posX = cs.x - fe.pointX * cs.scale;
            }

            Vector2 position = new Vector2(posX, posY);
            SetDamageInfo sd = new SetDamageInfo(position, fe, cs, 0);
            sd.range = new Vector2(fe.rangeX * cs.scale, fe.rangeY * cs.scale);
            sd.skillNum = i_skillNum;
            sd.Id_damage = cs.GetDamageID(fe);
            sd.action = cs.nowAction;
            sd.con_missile = null;
            sd.el_type = cs.elementAttackType;
            sd.guardCrashLv = fe.guardCrashLv;
            sd.pullingStun = fe.pullingStun;

            // Skills from characters with skillGuardBreak ignore guard.
            if (cs.nowActionIsSk && cs.skillGuardBreak)
            {
                sd.guardBreak = true;
            }

            ProcDamage(cs, sd);

            if (fe.earthquakePower != 0)
            {
                CsEnvironmentManager.SetEarthquake(fe.earthquakePower, fe.earthquakeFrame);
            }
        }

        /// <summary>
        /// Plays the hit spark for a hit. A zero effect size means no spark. The point is taken
        /// from the missile height or the attack event when there is one, with optional random
        /// rotation and offset.
        /// </summary>
        private void PlayPgFx(SetDamageInfo sd, ChrState victimCs, FRAME_EVENT fe_attack, Vector2 fixedPosition)
        {
            if (sd.pgEffectSize == 0f)
            {
                return;
            }

            Vector2 atkPoint = new Vector2(sd.position.x, sd.position.y);
            if (sd.con_missile != null)
            {
                atkPoint = new Vector2(sd.position.x, sd.con_missile.nowMissileAir);
            }
            else if (fe_attack != null)
            {
                atkPoint = new Vector2(fe_attack.pointX, fe_attack.pointY);
            }

            int rotateAdd = 0;
            if (sd.hitRotateRandom != 0)
            {
                // Random offsets use integer ranges with an exclusive max, so hitRotateRandom 90
                // gives -45 to 44.
                rotateAdd = UnityEngine.Random.Range(sd.hitRotateRandom / 2 * -1, sd.hitRotateRandom / 2);
            }

            if (sd.hitPositionRandom != 0)
            {
                int addX = UnityEngine.Random.Range(sd.hitPositionRandom / 2 * -1, sd.hitPositionRandom / 2);
                int addY = UnityEngine.Random.Range(sd.hitPositionRandom / 2 * -1, sd.hitPositionRandom / 2);
                atkPoint.x += addX;
                atkPoint.y += addY;
            }

            SetHitEffect(victimCs, sd.effect, atkPoint, sd.hitRotate + rotateAdd, sd.pgEffectSize, sd.pgEffectNum, fixedPosition);
        }

        /// <summary>
        /// The size factor is clamped to 0.5 to 2 before scaling the hit's font size.
        /// </summary>
        private void ViewDamageFont(int viewDamage, bool critical, ChrState attackerCs, SetDamageInfo sd, Vector2 atkPoint, Color c, float f_size = 1f)
        {
            if (f_size < 0.5f)
            {
                f_size = 0.5f;
            }

            if (f_size > 2f)
            {
                f_size = 2f;
            }

            Vector2 attackerPos = attackerCs != null ? new Vector2(attackerCs.x, attackerCs.y) : new Vector2(sd.position.x, sd.position.y);
            mng_fx.SetDmgNumber(viewDamage, attackerPos, atkPoint, c, sd.hitRotate, sd.dmFontSize * f_size, false, critical);
        }

        /// <summary>
        /// Bypasses guard, shields and factors, and only element resistance reduces the damage: 200
        /// damage with resistance 25 deals 150. A killing blow sets the launch before HP is
        /// reduced, then OnChrDie runs. The hit effect and number are always shown.
        /// </summary>
        public void SetDamageAbsolute(ChrState cs, int damage, int pulse, EFFECT victimEffect = EFFECT.SLASH, int el_type = 0)
        {
            int elRegist = cs.GetElRegist(el_type);
            double regist = Math.Min(ACConst.MAX_EL_REGIST, elRegist / 100d);
            damage = (int)(damage * (1d - regist));

            if (cs.hpNow - damage <= 0)
            {
                if (cs.exData.suicideBomb)
                {
                    cs.SetPush(cs.leftView, Vector2.zero, IMPACT_TYPE.Fly, Vector2.zero, 0, false, false, 0);
                }
                else
                {
                    cs.SetPush(cs.leftView, Vector2.zero, IMPACT_TYPE.Fly, new Vector2(30f, 15f), 0, true, false, 0);
                }
            }

            cs.hpNow -= damage;
            cs.superArmorNow -= pulse;

            if (cs.hpNow <= 0)
            {
                OnChrDie(cs, false);
            }

            SetHitEffect(cs, victimEffect, new Vector2(0f, cs.damageRange.y), 0, 1f, 0, Vector2.zero);

            Color color = el_type != 0 ? CsDamageNumber.GetColor(el_type) : Color.white;
            mng_fx.SetDmgNumber(damage, cs.pos, cs.pos, color, 0, 1f, true, false);
        }

        /// <summary>
        /// on_die factors run first with revival allowed. If they leave hpNow above 0, the death is
        /// cancelled and nothing else happens. Otherwise the character plays its finish, loses its
        /// buffs and dies. Non-summoned deaths then apply the replacement or game over rules for
        /// the current mode.
        /// </summary>
        public void OnChrDie(ChrState cs, bool isFinishAni)
        {
            if (cs == null)
            {
                Debug.LogWarning("[3T2]NULL EXCEPTION");
                return;
            }

            // A character already dead or marked to die is ignored, so death handling runs once.
            if (cs.state == STATE.Die || cs.chaCon.isReseredToDie)
            {
                return;
            }

            // If the controller reports no frames for action 41, the finish animation is dropped.
            if (isFinishAni && cs.chaCon.GetAniMaxFrame(41) == 0)
            {
                isFinishAni = false;
            }

            Util_RunChrFactors(cs, (GActObject.GAOFactor of) =>
            {
                if (of.factor.@when.on_die)
                {
                    Func_ActivePassiveFx(of, cs, null, true, 0);
                }
            });

            if (cs.hpNow > 0)
            {
                return;
            }

            if (isFinishAni)
            {
                cs.SetAction(ACTION.FINISH, 0);
            }

            cs.ClearBuff(this);

            // Suicide bombers keep their effects. Every other character asks for all its effects
            // to be removed.
            if (cs.exData != null && !cs.exData.suicideBomb)
            {
                cs.fxRemoveRequestAll = true;
            }

            cs.chaCon.SetDie();

            if (cs.exData.suicideBomb)
            {
                try
                {
                    cs.SetAction(ACTION.DEATH_SPECIAL, 0);
                }
                catch
                {
                }
            }

            if (cs.isSummoned)
            {
                return;
            }

            // Modes 0 to 3 cover player and enemy deaths. Modes 21, 11 and 12 bring in replacement
            // agents. Summons skip all of this.
            switch (ACSetting.MODE)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    if (cs.isPlayer)
                    {
                        // Game over starts when no player agent is alive or waiting. Otherwise the
                        // first waiting player not yet in a slot takes the dead character's slot.
                        bool hasRemain = false;
                        for (int i = 0; i < chr_set.CountPlayer; i++)
                        {
                            ChrState player = chr_set.GetPlayer(i);
                            if (player == null || !player.IsAgent)
                            {
                                continue;
                            }

                            if (player.IsInPrepare || player.isAlive)
                            {
                                hasRemain = true;
                                break;
                            }
                        }

                        if (!hasRemain)
                        {
                            mng_env.StartGameOverEffect();
                        }
                        else
                        {
                            int slotNumber = cs.slotNumber;
                            for (int i = 0; i < chr_set.CountPlayer; i++)
                            {
                                ChrState player = chr_set.GetPlayer(i);
                                if (player.IsInPrepare && !player.hasSettedToSlot)
                                {
                                    if (slotNumber >= 0 && slotNumber < COUNT_BOTTOM_SLOT)
                                    {
                                        con_ui.bottomSlot[slotNumber].SetChr(player);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    else if (cs.enemy)
                    {
                        // Enemy deaths count toward the NORMAL clear goal. Enemies with a stage id
                        // below 9999 are also recorded for SOMEONE_DIED spawns.
                        CsStageManager.nowStagePro.questEnemyDie++;
                        if (cs.stageId < 9999)
                        {
                            list_die_en.Add(cs.stageId);
                            Spwan_CheckSomeoneDied(list_die_en);
                        }
                    }
                    break;

                case 21:
                    if (cs.isPlayer)
                    {
                        list_die_pl.Add(cs.stageId);
                        // The first death on a side brings in list index COUNT_BOTTOM_SLOT, which
                        // is 4, the second index 5, and so on, while the list has that many
                        // entries.
                        int nextIndex = COUNT_BOTTOM_SLOT + list_die_pl.Count - 1;
                        if (nextIndex < aow_AgentPlayer.Count)
                        {
                            mng_load.InPvpSetStateToNormalPlayer(aow_AgentPlayer[nextIndex].Id, cs.slotNumber, true);
                        }
                    }
                    else
                    {
                        list_die_en.Add(cs.stageId);
                        int nextIndex = COUNT_BOTTOM_SLOT + list_die_en.Count - 1;
                        if (nextIndex < aow_AgentEnemy.Count)
                        {
                            mng_load.InPvpSetStateToNormalEnemy(aow_AgentEnemy[nextIndex].Id, false);
                        }
                    }
                    con_ui.UI_Bout.Die(cs);
                    break;

                case 11:
                case 12:
                    if (cs.isPlayer)
                    {
                        list_die_pl.Add(cs.stageId);
                        // Modes 11 and 12 ask the side's position info for the next agent. An id
                        // of 0 means none remains.
                        long nextAgentId = mng_load.aowPositionInfo[0].GetAgentIdNext(cs);
                        if (nextAgentId != 0L)
                        {
                            mng_load.InPvpSetStateToNormalPlayer(nextAgentId, cs.slotNumber, true);
                        }
                    }
                    else
                    {
                        list_die_en.Add(cs.stageId);
                        long nextAgentId = mng_load.aowPositionInfo[1].GetAgentIdNext(cs);
                        if (nextAgentId != 0L)
                        {
                            mng_load.InPvpSetStateToNormalEnemy(nextAgentId, false);
                        }
                    }
                    break;
            }

            if (ACSetting.isPVP)
            {
                mng_stage.CheckStageGoalWar();
            }
        }

        /// <summary>
        /// Lets each character update its own super armor state once per unpaused step.
        /// </summary>
        private void Update_SuperArmorState()
        {
            Util_RunChrsAll((ChrState cs) =>
            {
                cs.Update_SuperArmorState();
            });
        }

        /// <summary>
        /// Lowers each nonzero item cooldown by one per unpaused step.
        /// </summary>
        private void Update_ItemCool()
        {
            for (int i = 0, count = myItem.Count; i < count; i++)
            {
                if (myItem[i].nowCool != 0)
                {
                    myItem[i].nowCool--;
                }
            }
        }

        /// <summary>
        /// Lowers the cannon cooldown by one per unpaused step until it reaches 0.
        /// </summary>
        private void Update_CannonCool()
        {
            if (exCannon == null)
            {
                return;
            }

            if (exCannon.cannonCoolNow > 0)
            {
                exCannon.cannonCoolNow--;
            }
        }

        /// <summary>
        /// While the global blind runs, the black overlay stays on. It is turned off on the step
        /// the counter reaches 0, so globalBlindRemove (which sets 1) clears it on the next update.
        /// </summary>
        private void Update_BuffState()
        {
            if (globalBlindFrame > 0)
            {
                mng_env.blindAllBlack.SetActive(true);
                globalBlindFrame--;
                if (globalBlindFrame == 0)
                {
                    mng_env.blindAllBlack.SetActive(false);
                }
            }

            Util_RunChrsAll((ChrState cs) =>
            {
                cs.UpdateBuffStatus(this);
            });
        }

        /// <summary>
        /// Picks the hit spark number from the effect kind, unless pgEffectNum overrides it, and
        /// sends it to the effects manager. DARK adds a colour string. A zero size shows nothing.
        /// </summary>
        public void SetHitEffect(ChrState victimCs, EFFECT effect, Vector2 atkPoint, int hitRotate, float pgEffectSize, int pgEffectNum, Vector2 fixedPosition)
        {
            if (pgEffectSize == 0f)
            {
                return;
            }

            int fxNum = 0;
            string evtStr = string.Empty;

            switch (effect)
            {
                case EFFECT.BLUNT:
                    fxNum = 1;
                    break;
                case EFFECT.SLASH:
                    fxNum = 0;
                    break;
                case EFFECT.FIRE:
                    fxNum = 2;
                    break;
                case EFFECT.ICE:
                    fxNum = 3;
                    break;
                case EFFECT.ELECTRIC:
                    fxNum = 4;
                    break;
                case EFFECT.LIGHT:
                    fxNum = 5;
                    break;
                case EFFECT.DARK:
                    fxNum = 6;
                    evtStr = "cr180,cg0,cb255";
                    break;
                case EFFECT.HEMORRHAGE:
                    fxNum = 10;
                    break;
            }

            if (pgEffectNum != 0)
            {
                fxNum = pgEffectNum;
            }

            CsFxManager.EvtEffectPg evtEffect = new CsFxManager.EvtEffectPg();
            evtEffect.fxNum = fxNum;
            evtEffect.evtStr = evtStr;

            if (victimCs != null)
            {
                evtEffect.leftView = victimCs.leftView;
                evtEffect.targetCs = victimCs;
            }

            evtEffect.atkPoint = atkPoint;
            evtEffect.hitRotate = hitRotate;
            evtEffect.effectSize = pgEffectSize;
            evtEffect.fixedPosition = fixedPosition;
            this.dispatchEvent<CsFxManager.EvtEffectPg>("onActFirePgEffect", evtEffect);
        }

        /// <summary>
        /// Keeps same-side characters from overlapping. When two overlap in x and are within
        /// KEEP_THE_GAP_Y in y, the one with the larger y moves up 1 and the other down 1 per step.
        /// myCs only moves when it has move speed. Both are clamped to -180 to 60, and fixed
        /// objects take no part.
        /// </summary>
        public void Update_ChrsGap(ChrState myCs)
        {
            if (myCs.isFixedObject)
            {
                return;
            }

            bool isPlayer = myCs.isPlayer;
            for (int i = 0, count = chr_set.Count(isPlayer); i < count; i++)
            {
                ChrState other = chr_set.Get(isPlayer, i);
                if (other.empty || other.state != STATE.NormalAlive)
                {
                    continue;
                }

                if (myCs == other)
                {
                    continue;
                }

                if (other.isFixedObject)
                {
                    continue;
                }

                int gapX = Math.Abs((int)myCs.x - (int)other.x);
                if (gapX - (myCs.damageRange.x + other.damageRange.x) < 0f)
                {
                    int gapY = Math.Abs((int)myCs.y - (int)other.y);
                    if (gapY < ACConst.KEEP_THE_GAP_Y)
                    {
                        if (myCs.y - other.y >= 0f)
                        {
                            if (myCs.moveSpeed != 0f)
                            {
                                myCs.y++;
                            }
                            other.y--;
                        }
                        else
                        {
                            if (myCs.moveSpeed != 0f)
                            {
                                myCs.y--;
                            }
                            other.y++;
                        }

                        if (myCs.y < -180f)
                        {
                            myCs.y = -180f;
                        }

                        if (other.y < -180f)
                        {
                            other.y = -180f;
                        }

                        if (myCs.y > 60f)
                        {
                            myCs.y = 60f;
                        }

                        if (other.y > 60f)
                        {
                            other.y = 60f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs an action's frame events at most once per animation frame. During a hit pause they
        /// run only when pauseTimeFrame equals pauseTimeFrameMax minus 1. Recording
        /// frameLastRunEvents before the loop means a frame repeated by the pause is not processed
        /// twice.
        /// </summary>
        private void ProcActionData(ChrState cs)
        {
            if (cs == null || !cs.IsChaConNotNull)
            {
                return;
            }

            if (cs.pauseTimeFrame != -1 && cs.pauseTimeFrame != cs.pauseTimeFrameMax - 1)
            {
                return;
            }

            int frame = cs.chaCon.frame;
            if (frame == cs.chaCon.frameLastRunEvents)
            {
                return;
            }

            ExData.ActionData actionData = cs.nowActionData;
            if (actionData == null || actionData.frame_event == null)
            {
                return;
            }

            cs.chaCon.frameLastRunEvents = frame;

            int skillNum = actionData.skillNum;
            for (int i = 0, count = actionData.frame_event.Length; i < count; i++)
            {
                ProcFrameEvent(actionData.frame_event[i], cs, frame, skillNum);
            }
        }

        /// <summary>
        /// Direct attacks are checked on every frame of their window before the exact-frame filter.
        /// Everything else runs only on the frame equal to the event's no.
        /// </summary>
        private void ProcFrameEvent(FRAME_EVENT fe, ChrState cs, int nowFrame, int i_skillNum)
        {
            bool isAttack = "attack".Equals(fe.type);
            if (isAttack && fe.missile == null)
            {
                ProcFrameEventAttackDirect(cs, fe, nowFrame, i_skillNum);
            }

            if (nowFrame != fe.no)
            {
                return;
            }

            if (isAttack && fe.missile != null)
            {
                mng_fx.PlayMissile(fe, cs, cs.leftView, i_skillNum);
            }

            // An event with no type is a sound, earthquake or shock wave cue.
            if (string.IsNullOrEmpty(fe.type))
            {
                fe.PlaySound();

                if (fe.earthquakePower != 0)
                {
                    CsEnvironmentManager.SetEarthquake(fe.earthquakePower, fe.earthquakeFrame);
                }

                if (fe.wavEffect != null)
                {
                    WavFx(cs.chaCon.transform, fe.wavEffect.size, fe.wavEffect.x, fe.wavEffect.y, mng_env.mainCamera);
                }
            }

            // Steps toward the nearest enemy by the gap beyond nearApproach, capped at speedX. A
            // gap of 250 with nearApproach 100 and speedX 60 moves 60. With no enemy the gap reads
            // 99999999, so the full speedX is used.
            if (fe.forward != null && fe.forward.nearApproach < (int)Util_GetNearEnemyDiff(cs, false, 0, 0))
            {
                int forwardX = (int)Util_GetNearEnemyDiff(cs, false, 0, 0) - fe.forward.nearApproach;
                if (forwardX > fe.forward.speedX)
                {
                    forwardX = fe.forward.speedX;
                }
                cs.AddX(forwardX);
            }

            if (fe.addBuff != null)
            {
                Func_AddBuffLegacy(fe.addBuff, cs, null, false);
            }

            if (fe.add_buff_parsed != null)
            {
                Func_AddBuff(fe.add_buff_parsed, cs, null, null, false);
            }

            if (fe.summon_parsed != null)
            {
                Func_Summon(fe.summon_parsed, cs, cs.isPlayer, null);
            }

            switch (fe.type)
            {
                case "superArmorRefresh":
                    if (cs.superArmorNow < cs.superArmorMax)
                    {
                        cs.superArmorNow = cs.superArmorMax;
                    }
                    fe.PlaySound();
                    break;

                case "rgba":
                    {
                        // Channels set to -1 keep their value in the new Color, which starts at
                        // zero, not the character's current colour.
                        Color color = new Color();
                        if (fe.colorR != -1f)
                        {
                            color.r = fe.colorR;
                        }
                        if (fe.colorG != -1f)
                        {
                            color.g = fe.colorG;
                        }
                        if (fe.colorB != -1f)
                        {
                            color.b = fe.colorB;
                        }
                        if (fe.colorA != -1f)
                        {
                            color.a = fe.colorA;
                        }
                        cs.spiCon.SetColor(color);

                        if (fe.scaleAdd != -1f)
                        {
                            cs.scaleAdd = fe.scaleAdd;
                        }
                    }
                    break;

                case "guitar":
                    if (fe.earthquakePower != 0)
                    {
                        CsEnvironmentManager.SetEarthquake(fe.earthquakePower, fe.earthquakeFrame);
                    }
                    break;

                case "blackOut":
                    ACStatus.timePauseCaster.Clear();
                    ACStatus.timePauseCaster.Set(cs, fe.blackTime, false);
                    break;

                // Spawns the character's summon spec through Spawn_Run. value 0, 1 or 2 picks
                // which spec id is used. Because Spawn_Run uses 0 as the x base for summons,
                // positionX here is absolute. The +100 - 20 here and the -80 in Spawn_Run cancel
                // out, so the summon appears at this character's y plus the random y offset.
                case "summon":
                    if (cs.summonSpecId != 0)
                    {
                        ExQuestData.Stage.StageSpawn spawn = new ExQuestData.Stage.StageSpawn();
                        spawn.@where = "FADE";

                        if (!cs.leftView)
                        {
                            spawn.positionX = (int)cs.x + cs.summonPositionX;
                        }
                        else
                        {
                            spawn.positionX = (int)cs.x - cs.summonPositionX;
                        }

                        spawn.positionY = (int)cs.y + 100 - 20;
                        // The id 9999999 keeps summons out of the enemy death list used by
                        // SOMEONE_DIED, which only records ids below 9999.
                        spawn.id = 9999999;

                        if (fe.value == 0)
                        {
                            spawn.specId = cs.summonSpecId;
                        }
                        else if (fe.value == 1)
                        {
                            spawn.specId = cs.summonSpecId2;
                        }
                        else if (fe.value == 2)
                        {
                            spawn.specId = cs.summonSpecId3;
                        }

                        spawn.randomX = cs.summonRandomX;
                        spawn.aiInStage = cs.summonAiId;
                        Spawn_Run(spawn, true);

                        CsFxManager.EvtEffect summonEffect = new CsFxManager.EvtEffect(20028, string.Empty, true).SetTargetCs(cs);
                        this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", summonEffect);
                        fe.PlaySound();
                    }
                    break;

                case "visual":
                    {
                        CsFxManager.EvtEffect visualEffect = new CsFxManager.EvtEffect(fe.fxNumber, fe.fxString, cs.leftView);
                        visualEffect.SetFromFrameEvent(cs, fe, i_skillNum, false);
                        this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", visualEffect);
                    }
                    break;

                case "visualX":
                    {
                        int posX = 0;
                        int posY = 0;

                        if (fe.subType.Equals("NearTanker"))
                        {
                            ChrState tanker = Util_GetAllyTanker(cs);
                            if (tanker != null)
                            {
                                if (!tanker.leftView)
                                {
                                    posX = (int)tanker.x + (int)tanker.damageRange.x;
                                }
                                else
                                {
                                    posX = (int)tanker.x - (int)tanker.damageRange.x;
                                }
                            }
                            else if (!cs.leftView)
                            {
                                posX = (int)cs.x + 100;
                            }
                            else
                            {
                                posX = (int)cs.x - 100;
                            }
                            posY = (int)cs.y;
                        }
                        else if (fe.subType.Equals("NearEnemy"))
                        {
                            ChrState nearEnemy = Util_GetNearEnemyDiff(cs, true, 0, 1536) as ChrState;
                            if (nearEnemy != null)
                            {
                                posX = (int)nearEnemy.x + fe.pointX;
                            }
                            else
                            {
                                posX = (int)cs.x + fe.pointX;
                            }
                            posY = (int)cs.y + fe.pointY;
                        }
                        else if (fe.subType.Equals("NearEnemyFront"))
                        {
                            ChrState nearEnemy = Util_GetNearEnemyDiff(cs, true, 0, 1536) as ChrState;
                            if (nearEnemy != null)
                            {
                                posX = (int)nearEnemy.x + fe.pointX;
                                if (nearEnemy.leftView)
                                {
                                    posX -= (int)(nearEnemy.damageRange.x * 1.5f);
                                }
                                else
                                {
                                    posX += (int)(nearEnemy.damageRange.x * 1.5f);
                                }
                            }
                            else
                            {
                                posX = (int)cs.x + fe.pointX;
                            }
                            posY = (int)cs.y + fe.pointY;
                        }

                        CsFxManager.EvtEffect visualEffect = new CsFxManager.EvtEffect(fe.fxNumber, fe.fxString, cs.leftView, posX, posY);
                        visualEffect.SetFromFrameEvent(cs, fe, i_skillNum, true);
                        this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", visualEffect);
                    }
                    break;

                case "cutIn":
                    mng_env.CutInStart(cs);
                    break;

                case "hitAllPause":
                    if (fe.hitAllPause != 0)
                    {
                        hitAllPause = fe.hitAllPause;
                    }
                    break;

                case "hitAllPauseButMyFx":
                    if (fe.hitAllPauseButMyFx != 0)
                    {
                        hitAllPauseBut = new CountWithChr(fe.hitAllPauseButMyFx, cs);
                    }
                    break;

                // Provoke makes every living opponent within provokeX target this character for
                // provokeFrame frames and marks it with a provoke effect shown for half that time.
                case "provoke":
                    if (fe.provokeX != 0)
                    {
                        bool opponentIsPlayer = cs.enemy;
                        for (int i = 0; i < (cs.enemy ? chr_set.CountPlayer : chr_set.CountEnemy); i++)
                        {
                            ChrState opponent = chr_set.Get(opponentIsPlayer, i);
                            if (opponent == null || opponent.hpNow == 0 || opponent.state == STATE.Die)
                            {
                                continue;
                            }

                            if (Util_DistDiff(cs, opponent) <= fe.provokeX)
                            {
                                opponent.provoker = cs;
                                opponent.provokeRestFrame = fe.provokeFrame;

                                string eventStr = string.Format("nocancel,time{0},x{1},y{2}", fe.provokeFrame / 2, -opponent.damageRange.x, opponent.damageRange.y);
                                CsFxManager.EvtEffect provokeEffect = new CsFxManager.EvtEffect(21, eventStr, true);
                                provokeEffect.targetCs = opponent;
                                this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", provokeEffect);
                            }
                        }
                    }
                    break;

                // targetMost is one-based: 1 picks the nearest enemy within reach, 2 the second
                // nearest. If fewer enemies are in reach, the farthest one is used. The target is
                // stunned and pulled.
                case "pullingStun":
                    if (fe.pullingStun != null && fe.pullingStun.targetMost != 0)
                    {
                        ChrState target = Util_GetNearEnemyDiff(cs, true, fe.pullingStun.targetMost - 1, fe.pullingStun.reach) as ChrState;
                        if (target != null)
                        {
                            Func_AddBuffTo(0, "stun", cs, target, 0, 0, 0, fe.pullingStun.stunFrame, 0);
                            target.SetPullingStun(cs, fe.pullingStun.pullingRest, fe.pullingStun.pullingMax);
                        }
                    }
                    break;

                case "watch":
                    watchTime = fe.watchTime;
                    break;

                // Pushes living allies within rangeX in the character's facing direction by pushX
                // divided by 3.3: pushX 33 gives 10.
                case "pushAlly":
                    {
                        bool allyIsPlayer = !cs.enemy;
                        for (int i = 0; i < (cs.enemy ? chr_set.CountEnemy : chr_set.CountPlayer); i++)
                        {
                            ChrState ally = chr_set.Get(allyIsPlayer, i);
                            if (ally == cs)
                            {
                                continue;
                            }

                            if (ally == null || !ally.isAlive)
                            {
                                continue;
                            }

                            if (Util_DistDiff(cs, ally) <= fe.rangeX)
                            {
                                ally.AddPush(fe.pushX / 3.3f, !cs.leftView);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Shorthand for a factor's own active effect with no hit target, no revival and damage
        /// result 0.
        /// </summary>
        public void Func_ActivePassiveFx(GActObject.GAOFactor of, ChrState cs)
        {
            Func_ActivePassiveFx(of, cs, null, false, 0);
        }

        /// <summary>
        /// Runs an explicitly given effect, such as a buff's fx_on_add_this, using the factor only
        /// for counts and values.
        /// </summary>
        public void Func_ActivePassiveFx(GActObject.GAOFactor of, GActData.GADF_FxActive fx, ChrState cs)
        {
            Func_ActivePassiveFx(of, fx, cs, null, false, 0);
        }

        public void Func_ActivePassiveFx_OnHit(GActObject.GAOFactor of, ChrState cs, ChrState cs_target_dmg)
        {
            Func_ActivePassiveFx(of, cs, cs_target_dmg, false, 0);
        }

        public void Func_ActivePassiveFx_OnHitResult(GActObject.GAOFactor of, ChrState cs, ChrState cs_target_dmg, int i_damage_result)
        {
            Func_ActivePassiveFx(of, cs, cs_target_dmg, false, i_damage_result);
        }

        /// <summary>
        /// Takes the active effect from the factor's data and forwards everything else.
        /// </summary>
        public void Func_ActivePassiveFx(GActObject.GAOFactor of, ChrState cs, ChrState cs_target_dmg, bool bAllowRevive, int i_damage_result)
        {
            if (of == null)
            {
                return;
            }

            GActData.GADFactor factor = of.factor;
            GActData.GADF_FxActive fxActive = factor.fx_active;
            Func_ActivePassiveFx(of, fxActive, cs, cs_target_dmg, bAllowRevive, i_damage_result);
        }

        /// <summary>
        /// Stores the damage result on the factor first, even when nothing activates. Then come the
        /// owner status check, the activation cap and the percent and cooldown roll. A successful
        /// activation counts one use and applies each part that is present, in order: heal, buff
        /// removal, buff add, summon, gauge, self damage, hit damage, cooldown cut, effect and
        /// sound.
        /// </summary>
        public void Func_ActivePassiveFx(GActObject.GAOFactor of, GActData.GADF_FxActive fx, ChrState cs, ChrState cs_target_dmg, bool bAllowRevive, int i_damage_result)
        {
            if (of == null)
            {
                return;
            }

            of.SetDamageResult(i_damage_result);

            if (fx == null)
            {
                return;
            }

            if (of.factor.status_owner != null && !Util_CheckStatus(cs, of.factor.status_owner))
            {
                return;
            }

            if (of.max_count_active > 0 && of.count_active >= of.max_count_active)
            {
                return;
            }

            bool activated = of.CheckPercentAndCool(fx, cs, 1);
            if (!activated)
            {
                return;
            }

            of.AddCountActive(1);

            if (fx.heal != null && fx.heal.v != null)
            {
                // With revival allowed, a character at 0 HP or below is set to 1 before healing,
                // so on_die heals can save it.
                int heal = fx.heal.v.Caculate(cs, of, true);
                if (heal > 0)
                {
                    if (bAllowRevive && cs.hpNow <= 0)
                    {
                        cs.hpNow = 1;
                    }
                    Func_Heal(cs, heal, fx.heal.view_eff, fx.heal.view_num, fx.heal.font_size);
                }
            }

            // removeCount 0 means no limit. On the owner, the default is bad buffs that can be
            // dispelled, and removeLvMax skips buffs above that level. On the hit target, the
            // default is buffs that are not bad and not no_dispel.
            if (fx.remove_buff != null)
            {
                int removeCount = fx.remove_buff_count != null ? fx.remove_buff_count.Caculate(cs, of, true) : 0;
                int removeLvMax = fx.remove_buff_lv_max != null ? fx.remove_buff_lv_max.Caculate(cs, of, true) : 0;

                if (fx.remove_buff_to_self)
                {
                    int removed = 0;
                    for (int i = cs.buffCount - 1; i >= 0; i--)
                    {
                        GActObject.GAOBuff buff = cs.GetBuffAt(i);
                        if (buff == null)
                        {
                            continue;
                        }

                        if (fx.remove_buff.Length > 0)
                        {
                            if (Array.IndexOf(fx.remove_buff, buff.cd_buff) < 0)
                            {
                                continue;
                            }
                        }
                        else if (!buff.is_bad || buff.data.no_dispel)
                        {
                            continue;
                        }

                        if (removeLvMax > 0 && buff.Lv > removeLvMax)
                        {
                            continue;
                        }

                        cs.RemoveBuff(buff, this);
                        removed++;
                        if (removeCount > 0 && removed >= removeCount)
                        {
                            break;
                        }
                    }
                }

                if (cs_target_dmg != null && fx.remove_buff_to_hit)
                {
                    int removed = 0;
                    for (int i = cs_target_dmg.buffCount - 1; i >= 0; i--)
                    {
                        GActObject.GAOBuff buff = cs_target_dmg.GetBuffAt(i);
                        if (buff == null)
                        {
                            continue;
                        }

                        if (fx.remove_buff.Length > 0)
                        {
                            if (Array.IndexOf(fx.remove_buff, buff.cd_buff) < 0)
                            {
                                continue;
                            }
                        }
                        else if (buff.is_bad || buff.data.no_dispel)
                        {
                            continue;
                        }

                        cs_target_dmg.RemoveBuff(buff, this);
                        removed++;
                        if (removeCount > 0 && removed >= removeCount)
                        {
                            break;
                        }
                    }
                }
            }

            // A buff add that heals its user can also revive at 1 HP when revival is allowed.
            if (fx.add_buff != null)
            {
                if (bAllowRevive && cs.hpNow <= 0 && fx.hasAddBuffHealToSelf)
                {
                    cs.hpNow = 1;
                }
                Func_AddBuff(fx.add_buff, cs, cs_target_dmg, of, false);
            }

            if (fx.summon != null)
            {
                Func_Summon(fx.summon, cs, cs.isPlayer, of);
            }

            if (fx.add_ulti != null)
            {
                int ulti = fx.add_ulti.Caculate(cs, of, true);
                cs.AddUltiGauge(ulti);
            }

            // The element number picks the hit effect: 1 blunt, 2 hemorrhage, 3 fire, 4 ice, 5
            // electric, 6 light, 7 dark. Any other value gives hemorrhage.
            if (fx.damage_to_self != null)
            {
                EFFECT selfEffect = EFFECT.HEMORRHAGE;
                switch (fx.damage_to_self.el)
                {
                    case 1:
                        selfEffect = EFFECT.BLUNT;
                        break;
                    case 2:
                        selfEffect = EFFECT.HEMORRHAGE;
                        break;
                    case 3:
                        selfEffect = EFFECT.FIRE;
                        break;
                    case 4:
                        selfEffect = EFFECT.ICE;
                        break;
                    case 5:
                        selfEffect = EFFECT.ELECTRIC;
                        break;
                    case 6:
                        selfEffect = EFFECT.LIGHT;
                        break;
                    case 7:
                        selfEffect = EFFECT.DARK;
                        break;
                }

                int selfDamage = fx.damage_to_self.value.Caculate(cs, of, true);
                SetDamageAbsolute(cs, selfDamage, 0, selfEffect, fx.damage_to_self.el);
            }

            // Damage to the hit target is queued as a non-attacker hit over a 300 by 300 area at
            // the target's position, or the owner's when there is no target. The side it hurts is
            // set from the owner's side. It resolves in the next Update_ActFrame_DamageAdded pass.
            if (fx.damage_to_hit_target != null)
            {
                int hitDamage = fx.damage_to_hit_target.value.Caculate(cs, of, true);
                Vector2 hitPos = cs_target_dmg != null ? cs_target_dmg.pos : cs.pos;

                SetDamageInfo sd = Func_AddDamageNonAttacker(hitPos, hitDamage, fx.damage_to_hit_target.el, cs.isPlayer);
                if (sd != null)
                {
                    sd.range = new Vector2(300f, 300f);
                    sd.pgEffectSize = fx.damage_to_hit_target.effect_scale;
                    sd.SetHitRotateAsRandom(180);
                }

                if (fx.damage_to_hit_target.effect != null)
                {
                    Util_Effect(fx.damage_to_hit_target.effect, cs_target_dmg);
                }

                if (fx.damage_to_hit_target.sound != null)
                {
                    fx.damage_to_hit_target.sound.Play();
                }
            }

            // Cuts running cooldowns by flat frames plus a percentage of the full cooldown:
            // cooldown 600 with 20% and 30 frames cuts 150. The result is clamped at 0, and skills
            // that are not cooling are untouched.
            if (fx.hasCoolReduce)
            {
                for (int i = 0, count = fx.sk_cool_reduce_sk_num.Length; i < count; i++)
                {
                    int skillIndex = fx.sk_cool_reduce_sk_num[i] - 1;
                    int coolTime = Zenbenia.Util.GArray.Get<int>(cs.skill_CoolTime, skillIndex);
                    int coolTimeNow = Zenbenia.Util.GArray.Get<int>(cs.skill_CoolTimeNow, skillIndex);

                    if (coolTime > 0 && coolTimeNow > 0)
                    {
                        int reducePer = fx.sk_cool_reduce_per != null ? fx.sk_cool_reduce_per.Caculate(cs, of, true) : 0;
                        int reduceFrame = fx.sk_cool_reduce_frame != null ? fx.sk_cool_reduce_frame.Caculate(cs, of, true) : 0;
                        reduceFrame += (int)(coolTime * (reducePer / 100f));

                        coolTimeNow -= reduceFrame;
                        if (coolTimeNow < 0)
                        {
                            coolTimeNow = 0;
                        }

                        cs.SetSkillCool(skillIndex, coolTimeNow);
                    }
                }
            }

            if (fx.effect != null)
            {
                Util_Effect(fx.effect, cs);
            }

            if (fx.sound != null)
            {
                fx.sound.Play();
            }
        }

        /// <summary>
        /// Runs every TERM_FRAME_SPAWN_CHECK frames for living characters. Factor values are
        /// refreshed first. on_tick factors then fire, as do on_keep_guard factors once
        /// keepGuardTime reaches their threshold.
        /// </summary>
        private void Util_Factor_OnTick(ChrState cs)
        {
            if (cs == null)
            {
                return;
            }

            if (!cs.isAlive)
            {
                return;
            }

            cs.RefreshFactorValues(this);

            Util_RunChrFactors(cs, (GActObject.GAOFactor of) =>
            {
                GActData.GADFactor factor = of.factor;
                if (factor.@when.on_tick)
                {
                    Func_ActivePassiveFx(of, cs);
                }
                else if (factor.@when.on_keep_guard != 0 && factor.@when.on_keep_guard <= cs.keepGuardTime)
                {
                    Func_ActivePassiveFx(of, cs);
                }
            });
        }

        /// <summary>
        /// Adds i_heal to hpNow and returns false only for null or unhealable targets. The effect
        /// and number are optional. hpNow is not capped here.
        /// </summary>
        public bool Func_Heal(ChrState targetCs, int i_heal, bool bDisplayEff, bool bDisplayNumber, float f_font_size = 1f)
        {
            if (targetCs == null || !targetCs.isEnableHeal)
            {
                return false;
            }

            targetCs.hpNow += i_heal;

            if (bDisplayEff)
            {
                CsFxManager.EvtEffect healEffect = new CsFxManager.EvtEffect(20028, string.Empty, true);
                healEffect.targetCs = targetCs;
                this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", healEffect);
                CAPlay.snd.SFXPlay("Snd/heal_01.mp3", 1f);
            }

            if (bDisplayNumber)
            {
                mng_fx.SetHealNumber(i_heal, new Vector3(targetCs.x, targetCs.y), f_font_size);
            }

            return true;
        }

        /// <summary>
        /// Applies each passive's start buffs once per character. The flag is toggled before the
        /// loop, so a character with no passives is still marked as done.
        /// </summary>
        public void OnChrIntoBattle(ChrState cs)
        {
            if (cs == null)
            {
                return;
            }

            if (cs.HasProcPassiveSkillsOnStartBuff)
            {
                return;
            }

            cs.TogglePassiveSkillsOnStartBuff();

            if (cs.passive == null)
            {
                return;
            }

            for (int i = 0; i < cs.passive.Count; i++)
            {
                GActObject.GAOPassive passive = cs.passive[i];
                GActData.GADPassive passiveData = passive.data;

                if (passiveData.fx_on_start == null)
                {
                    continue;
                }

                if (!Util_CheckStatus(cs, passiveData.status_owner))
                {
                    continue;
                }

                GActData.GADF_FxOnStart fxOnStart = passiveData.fx_on_start;
                if (fxOnStart.add_buff != null)
                {
                    Func_AddBuff(fxOnStart.add_buff, cs, cs, passive, false);
                }
            }
        }

        /// <summary>
        /// Runs every TERM_FRAME_SPAWN_CHECK steps over the current stage's spawns that have not
        /// fired. APPROACH fires when any visible player is at or past distance from
        /// stageStartPoint. STAGE_TIME fires once frameStageCount passes when. ENEMY_FEW fires when
        /// living enemies drop below value. TARGET_HP fires when the enemy with stage id who[0]
        /// drops below value percent or dies.
        /// </summary>
        public void Update_Spwan()
        {
            if (ACStatus.nowOutOfGameProcess)
            {
                return;
            }

            _count_remain_spwan_check--;
            if (_count_remain_spwan_check > 0)
            {
                return;
            }

            _count_remain_spwan_check = TERM_FRAME_SPAWN_CHECK;

            if (exQuestData == null)
            {
                return;
            }

            if (exQuestData.stage == null)
            {
                return;
            }

            if (exQuestData.stage[nowStageNum].spawn == null)
            {
                return;
            }

            foreach (ExQuestData.Stage.StageSpawn spawn in exQuestData.stage[nowStageNum].spawn)
            {
                if (spawn.spawnDone)
                {
                    continue;
                }

                if (spawn.how.Equals("APPROACH"))
                {
                    for (int i = 0; i < chr_set.CountPlayer; i++)
                    {
                        ChrState player = chr_set.GetPlayer(i);
                        if (player == null || player.empty)
                        {
                            continue;
                        }

                        if (player.state == STATE.Hide)
                        {
                            continue;
                        }

                        int playerX = (int)player.x;
                        int distance = spawn.distance;
                        // The spawnDone check stops one APPROACH spawn from firing again for a
                        // second player in the same loop.
                        if (playerX >= distance + stageStartPoint && !spawn.spawnDone)
                        {
                            Spawn_Run(spawn, false);
                        }
                    }
                }

                if (spawn.how.Equals("STAGE_TIME") && spawn.@when < frameStageCount)
                {
                    Spawn_Run(spawn, false);
                }

                if (spawn.how.Equals("ENEMY_FEW") && chr_set.countAlive_EN < spawn.value)
                {
                    Spawn_Run(spawn, false);
                }

                if (spawn.how.Equals("TARGET_HP") && Zenbenia.Util.GArray.Vaild(spawn.who))
                {
                    ChrState target = null;
                    for (int i = 0; i < chr_set.CountEnemy; i++)
                    {
                        ChrState enemy = chr_set.GetEnemy(i);
                        if (enemy != null && enemy.stageId == spawn.who[0])
                        {
                            target = enemy;
                            break;
                        }
                    }

                    if (target != null)
                    {
                        // Compares the HP fraction with value as a percentage: value 30 fires
                        // below 0.3.
                        float hpRate = (float)target.hpNow / target.hpMax;
                        float spawnRate = spawn.value / 100f;
                        if (hpRate < spawnRate || target.state == STATE.Die || target.hpNow == 0)
                        {
                            Spawn_Run(spawn, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when an enemy dies. A SOMEONE_DIED spawn fires when the number of matches between
        /// its who ids and the death list equals the length of who: who 3 and 5 with deaths 5, 3
        /// and 7 gives 2 of 2. Repeated ids in either list change the count.
        /// </summary>
        public void Spwan_CheckSomeoneDied(List<int> _dieEnemyList)
        {
            if (ACStatus.nowOutOfGameProcess)
            {
                return;
            }

            if (exQuestData == null)
            {
                return;
            }

            ExQuestData.Stage stage = exQuestData.stage[nowStageNum];
            if (stage.spawn == null)
            {
                return;
            }

            if (!stage.hasSpawnSomeoneDied)
            {
                return;
            }

            for (int i = 0; i < stage.spawn.Length; i++)
            {
                ExQuestData.Stage.StageSpawn spawn = stage.spawn[i];
                if (!spawn.how.Equals("SOMEONE_DIED") || spawn.spawnDone || spawn.who == null)
                {
                    continue;
                }

                int whoCount = spawn.who.Length;
                int diedCount = 0;
                for (int d = 0, dieCount = _dieEnemyList.Count; d < dieCount; d++)
                {
                    for (int w = 0; w < whoCount; w++)
                    {
                        if (spawn.who[w] == _dieEnemyList[d])
                        {
                            diedCount++;
                        }
                    }
                }

                if (whoCount == diedCount)
                {
                    Spawn_Run(spawn, false);
                }
            }
        }

        /// <summary>
        /// Creates a stage character asleep and places it. It sets HP, guard and a 5-frame
        /// immortality, marks the spawn done, and attaches its AI pattern. Nothing happens while
        /// the stage is being cleaned or when creation fails.
        /// </summary>
        public void Spawn_Run(ExQuestData.Stage.StageSpawn spawnData, bool isSummon = false)
        {
            if (IsCleaningStage)
            {
                return;
            }

            ChrState cs = mng_load.CreateChrBySpecID(spawnData.specId, spawnData.id);
            if (cs == null)
            {
                return;
            }

            cs.state = STATE.Sleep;

            // x starts from the leftmost, rightmost or middle living player when requested.
            // Otherwise it starts from stageStartPoint for stage spawns and 0 for summons, and
            // positionX and a random spread of -randomX to randomX-1 are added.
            float posX = 0f;
            if (spawnData.positionPlayerLeft && chr_set.countAlive_PL > 0)
            {
                posX = chr_set.minX_PL;
            }
            else if (spawnData.positionPlayerRight && chr_set.countAlive_PL > 0)
            {
                posX = chr_set.maxX_PL;
            }
            else if (spawnData.positionPlayerCenter && chr_set.countAlive_PL > 0)
            {
                posX = (chr_set.maxX_PL + chr_set.minX_PL) / 2f;
            }
            else if (!isSummon)
            {
                posX = stageStartPoint;
            }
            else
            {
                posX = 0f;
            }

            posX += spawnData.positionX;
            posX += UnityEngine.Random.Range(-spawnData.randomX, spawnData.randomX);

            // Summoned spawns raise the NORMAL clear goal so they must also be defeated.
            if (isSummon)
            {
                CsStageManager.nowStagePro.questGoal++;
            }

            // y is positionY plus 0 to randomY-1, minus 80.
            cs.SetEnemy(posX, spawnData.positionY + UnityEngine.Random.Range(0, spawnData.randomY) - 80);

            // TOP, or no value, drops the character from 600 above. BOTTOM jumps it up from 600
            // below. FADE and NONE start it idle with a fade-in.
            if (string.IsNullOrEmpty(spawnData.@where) || spawnData.@where.Equals("TOP"))
            {
                cs.air = 600f;
                cs.SetAction(ACTION.DROP1, 0);
            }
            else if (spawnData.@where.Equals("BOTTOM"))
            {
                cs.air = -600f;
                cs.SetAction(ACTION.DROP1, 0);
                cs.jumpSpawn = true;
            }
            else if (spawnData.@where.Equals("FADE"))
            {
                cs.SetAction(ACTION.IDLE, 0);
                cs.fadeSpawn = true;
            }
            else if (spawnData.@where.Equals("NONE"))
            {
                cs.SetAction(ACTION.IDLE, 0);
                cs.fadeSpawn = true;
            }

            // hpPer 0 means full HP. Other values are percentages clamped to 1 to 100, so 50 gives
            // half of hpMax.
            float hpRate = spawnData.hpPer == 0 ? 1f : spawnData.hpPer / 100f;
            if (hpRate < 0.01f)
            {
                hpRate = 0.01f;
            }

            if (hpRate > 1f)
            {
                hpRate = 1f;
            }

            cs.hpNow = (int)(cs.hpMax * hpRate);
            cs.guardNow = cs.guardMax;
            cs.frameImmortal = 5;
            spawnData.spawnDone = true;
            cs.isBoss = spawnData.isBoss;

            if (spawnData.aiInCommon.Equals("WarAI"))
            {
                cs.useWarAI = true;
            }

            // The matching stage AI pattern is cloned, so each character keeps its own cooldown
            // and duration counters.
            if (spawnData.aiInStage != 0)
            {
                for (int i = 0; i < exQuestData.aiPattern.Length; i++)
                {
                    if (exQuestData.aiPattern[i].idInStage == spawnData.aiInStage)
                    {
                        cs.SetPattern(exQuestData.aiPattern[i].Clone());
                        break;
                    }
                }

                if (cs == null)
                {
                    cs.SetPattern(new AiPattern());
                }
            }

            // A boss arrival blocks skills and character drops for 180 steps through
            // observerFrame.
            if (cs.isBoss)
            {
                observerFrame = 180;
            }

            cs.chaCon.SetSpineScale();
        }

        /// <summary>
        /// Runs each summon definition in turn. A null array does nothing.
        /// </summary>
        private void Func_Summon(GActData.GADSummon[] summon, ChrState cs_owner, bool bPlayer, GActObject.GAOFactor f)
        {
            if (summon == null)
            {
                return;
            }

            for (int i = 0; i < summon.Length; i++)
            {
                Func_Summon(summon[i], cs_owner, bPlayer, f);
            }
        }

        /// <summary>
        /// Creates a summon when its agent data file is cached. It enforces the per-owner limit and
        /// queues the summon in _list_chrs_summonning, where UpdateAC adds it to chr_set once
        /// loading completes. It then places the summon next to its owner, or at the front of its
        /// side when there is no owner.
        /// </summary>
        private void Func_Summon(GActData.GADSummon sm, ChrState cs_owner, bool bPlayer, GActObject.GAOFactor f)
        {
            if (sm == null)
            {
                return;
            }

            if (!ActDataFile.HasActFile(string.Format("AgentCache/{0}.json", sm.tid)))
            {
                return;
            }

            ChrState summoned = ChrState.CreateAsSummon(sm, cs_owner, bPlayer, f);
            if (summoned == null)
            {
                return;
            }

            // The limit keeps the longest-lived earlier summons with the same limit name and
            // owner. With limitMax 3 and four existing, the two with the least life left expire,
            // leaving two plus the new one.
            if (sm.has_limit)
            {
                int limitMax = sm.limit_max.Caculate(cs_owner, f, true);
                List<ChrState> arr_prev = new List<ChrState>();

                Util_RunChrs(bPlayer, (ChrState cs) =>
                {
                    if (!cs.isSummoned)
                    {
                        return;
                    }

                    if (cs.frame_summon_alive > 0 && cs.cs_summoner == cs_owner && cs.name_summon == sm.limit_name)
                    {
                        arr_prev.Add(cs);
                    }
                });

                if (arr_prev.Count > 0)
                {
                    arr_prev.Sort((ChrState c1, ChrState c2) => c1.frame_summon_alive.CompareTo(c2.frame_summon_alive) * -1);

                    for (int i = 0; i < arr_prev.Count; i++)
                    {
                        if (i + 1 >= limitMax)
                        {
                            arr_prev[i].frame_summon_alive = 0;
                        }
                    }
                }
            }

            _list_chrs_summonning.Add(summoned);
            summoned.InitGameObject(mng_load.PrefabChr, 0, "summon_" + sm.tid, null, this);

            ChrState owner = cs_owner;
            float posX = stageStartPoint;
            float posY = 0f;

            summoned.scaleInStage = sm.scale;

            // With no owner, a player summon starts at the front-most living player, or else the
            // nearest living enemy, or else the stage start. An enemy summon mirrors this toward
            // stageEndPoint.
            if (owner == null)
            {
                summoned.SetLeftView(!bPlayer);

                if (bPlayer)
                {
                    if (chr_set.countAlive_PL > 0)
                    {
                        posX = chr_set.maxX_PL;
                    }
                    else if (chr_set.countAlive_EN > 0)
                    {
                        posX = chr_set.minX_EN;
                    }
                    else
                    {
                        posX = stageStartPoint;
                    }
                }
                else if (chr_set.countAlive_EN > 0)
                {
                    posX = chr_set.minX_EN;
                }
                else if (chr_set.countAlive_PL > 0)
                {
                    posX = chr_set.maxX_PL;
                }
                else
                {
                    posX = stageEndPoint;
                }
            }
            else
            {
                // pos_x is measured in the owner's facing direction, so a left-facing owner places
                // it at negative x offset.
                posX = owner.x + sm.pos_x * (owner.leftView ? -1 : 1);
                posY = owner.y + sm.pos_y;
                summoned.SetLeftView(owner.leftView);
            }

            summoned.isBoss = sm.is_boss;
            summoned.SetPos(posX, posY, 0f);
            StartCoroutine(summoned.chaCon.SetStartInPlay());
        }

        /// <summary>
        /// Decides whether the current stage process is cleared. ELI needs everything eliminated,
        /// NORMAL needs enough enemy deaths, HP_UNDER needs a target at or below an HP percentage,
        /// PARTICULAR needs every listed id dead, and POSITION needs the front-most player far
        /// enough past the start.
        /// </summary>
        public bool GetStageGoal(CsStageManager.StagePro stp)
        {
            bool goal = false;

            switch (stp.clearType)
            {
                case "ELI":
                    goal = GetStageGoalEliminate();
                    break;

                case "NORMAL":
                    goal = stp.questEnemyDie >= stp.questGoal;
                    break;

                case "HP_UNDER":
                    {
                        int enemyId = Zenbenia.Util.GArray.Get<int>(stp.clearValue, 0);
                        int hpRateGoal = Zenbenia.Util.GArray.Get<int>(stp.clearValue, 1);
                        // HP_UNDER without a valid enemy id permanently turns this stage process
                        // into NORMAL.
                        if (enemyId <= 0)
                        {
                            stp.clearType = "NORMAL";
                            return false;
                        }

                        List<ChrState> enemies = chr_set.ChrsEnemy;
                        ChrState target = enemies.Find((ChrState c) => c.stageId == enemyId);
                        if (target == null)
                        {
                            return false;
                        }

                        if (target.IsInPrepare)
                        {
                            return false;
                        }

                        // A dead target counts as 0%. Otherwise hp_remain is converted to a
                        // truncated percentage.
                        int hpRate = target.state == STATE.Die ? 0 : (int)(target.hp_remain * 100f);
                        goal = hpRate <= hpRateGoal;
                    }
                    break;

                case "PARTICULAR":
                    {
                        bool allDied = true;
                        for (int i = 0; i < stp.clearValue.Length; i++)
                        {
                            int i_id_target = stp.clearValue[i];
                            if (list_die_en.FindIndex((int i_id) => i_id == i_id_target) < 0)
                            {
                                allDied = false;
                                break;
                            }
                        }
                        goal = allDied;
                    }
                    break;

                case "POSITION":
                    {
                        // Progress is the front-most living player's x minus stageStartPoint.
                        // Start 1000 and front x 2500 gives 1500.
                        int progress = (int)(chr_set.maxX_PL - stageStartPoint);
                        int goalPosition = stp.clearValue[0];
                        goal = progress >= goalPosition;
                    }
                    break;
            }

            return goal;
        }

        /// <summary>
        /// Cleared only when no enemy is alive, no summon is loading, no enemy is waiting or asleep
        /// with HP, and every spawn of the stage has fired.
        /// </summary>
        public bool GetStageGoalEliminate()
        {
            if (chr_set.countAlive_EN > 0)
            {
                return false;
            }

            if (_list_chrs_summonning.Count > 0)
            {
                return false;
            }

            for (int i = chr_set.Count(false) - 1; i >= 0; i--)
            {
                ChrState enemy = chr_set.Get(false, i);
                if (enemy == null || enemy.empty)
                {
                    continue;
                }

                if (enemy.IsInPrepare || enemy.state == STATE.Sleep && enemy.hpNow > 0)
                {
                    return false;
                }
            }

            ExQuestData.Stage.StageSpawn[] spawns = exQuestData.stage[nowStageNum].spawn;
            if (spawns != null)
            {
                for (int i = 0; i < spawns.Length; i++)
                {
                    if (!spawns[i].spawnDone)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the per-character exception from the shared guard command for all player
        /// characters.
        /// </summary>
        public void UI_DisableGuardException()
        {
            if (chr_set == null)
            {
                return;
            }

            for (int i = 0; i < chr_set.ChrsPlayer.Count; i++)
            {
                chr_set.ChrsPlayer[i].nowGuardException = false;
            }
        }

        /// <summary>
        /// Drops a hidden slot character into battle 1100 to the left of the enemy front, falling
        /// from 700 up. A 55-frame time pause is attached to it. Refused during observer time,
        /// pause, out-of-process time, stage clear and blackout, and for characters that are not
        /// hidden or are destroyed.
        /// </summary>
        public void UI_CharacterDrop(ChrState c)
        {
            if (observerFrame > 0)
            {
                return;
            }

            if (ACStatus.nowPause || ACStatus.nowOutOfGameProcess)
            {
                return;
            }

            if (CsStageManager.nowStagePro.questClear || ACStatus.nowBlackOut)
            {
                return;
            }

            if (c == null)
            {
                return;
            }

            if (c.state != STATE.Hide)
            {
                return;
            }

            if (c.hasDestroy)
            {
                return;
            }

            c.state = STATE.NormalAlive;
            c.backForDropReservation = true;
            c.SetPlayer(mng_env.enemyFrontX - 1100f, -100f);
            c.air = 700f;
            c.SetAction(ACTION.DROP1, 0);
            ACStatus.timePauseCaster.Set(c, 55, true);
            c.chaCon.UpdateManual();

            CsBottomCharacterSlot slot = GetSlot(c.slotNumber);
            if (slot != null)
            {
                slot.SetChr(c);
            }
        }

        /// <summary>
        /// Returns null for slot numbers outside 0 to COUNT_BOTTOM_SLOT - 1.
        /// </summary>
        public CsBottomCharacterSlot GetSlot(int i_slotNumber)
        {
            return i_slotNumber >= 0 && i_slotNumber < COUNT_BOTTOM_SLOT ? con_ui.bottomSlot[i_slotNumber] : null;
        }

        /// <summary>
        /// idx must be a valid bottom slot index; unlike GetSlot there is no bounds check.
        /// </summary>
        public ChrState GetChrInSlot(int idx)
        {
            return con_ui.bottomSlot[idx].cs;
        }

        /// <summary>
        /// Only non-summoned player characters take guard commands. The shared guardOn applies
        /// unless the character has a guard exception, and otherwise the slot's own guard button
        /// decides.
        /// </summary>
        private bool UI_GetUserCommandGuard(ChrState cs)
        {
            if (!cs.isPlayer)
            {
                return false;
            }

            if (cs.isSummoned)
            {
                return false;
            }

            if (guardOn && !cs.nowGuardException)
            {
                return true;
            }

            return con_action.GetGuardSolo(cs.slotNumber);
        }

        public void UI_UserBackDashSolo(int slotNum)
        {
            ChrState cs = GetChrInSlot(slotNum);
            if (cs == null)
            {
                return;
            }

            Func_TryBackDash(cs);
        }

        /// <summary>
        /// For players, every bottom slot tries a back dash, reserving it when it fails. For
        /// enemies, every enemy tries one directly.
        /// </summary>
        public void Func_BackDashAll(bool player)
        {
            if (player)
            {
                for (int slot = 0; slot < COUNT_BOTTOM_SLOT; slot++)
                {
                    UI_UserBackDashSolo(slot);
                }
            }
            else
            {
                Util_RunChrs(false, (ChrState cs) =>
                {
                    Func_BackDash(cs, BACK_DASH_METHOD.BACK);
                });
            }
        }

        /// <summary>
        /// A player whose back dash fails keeps it as a reserved action for Update_ActionQueue.
        /// Enemies just try once.
        /// </summary>
        public void Func_TryBackDash(ChrState cs)
        {
            if (cs == null)
            {
                return;
            }

            if (cs.isPlayer)
            {
                bool done = Func_BackDash(cs, BACK_DASH_METHOD.BACK);
                if (!done)
                {
                    cs.SetReserveAction(ACTION.BDASH);
                }
            }
            else
            {
                Func_BackDash(cs, BACK_DASH_METHOD.BACK);
            }
        }

        /// <summary>
        /// Sets the facing before the dash. BACK faces the side's normal direction: players face
        /// right and enemies left, swapped in reversed formation. FRONT flips that, and LEFT and
        /// RIGHT set the facing outright. Returns true whenever the character can back dash.
        /// </summary>
        public bool Func_BackDash(ChrState cs, BACK_DASH_METHOD method)
        {
            if (cs == null)
            {
                return false;
            }

            if (!cs.isEnableBackDash)
            {
                return false;
            }

            bool leftView = !cs.isPlayer;
            if (chr_set.is_reverse_formation)
            {
                leftView = !leftView;
            }

            switch (method)
            {
                case BACK_DASH_METHOD.BACK:
                    break;
                case BACK_DASH_METHOD.FRONT:
                    leftView = !leftView;
                    break;
                case BACK_DASH_METHOD.LEFT:
                    leftView = false;
                    break;
                case BACK_DASH_METHOD.RIGHT:
                    leftView = true;
                    break;
            }

            cs.SetLeftView(leftView);
            cs.DoBackDash();
            return true;
        }

        /// <summary>
        /// Uses one charge and starts the cooldown before any effect. add_buff_once is applied with
        /// the first eligible player as invoker, and add_buff_each for every eligible player. The
        /// heal is flat plus a percentage of hpMax: 100 plus 10% of 2000 heals 300. Item missiles
        /// launch from the camera's x, and summons appear with no owner.
        /// </summary>
        public void UI_UseMyItem(int idx_item)
        {
            if (ACStatus.nowPause || ACStatus.nowOutOfGameProcess || ACStatus.clearTimeOverFailed || ACStatus.nowBlackOut || ACStatus.nowTalkScript)
            {
                return;
            }

            if (myItem == null || myItem.Count < idx_item + 1 || myItem[idx_item] == null)
            {
                return;
            }

            List<UseItem> items = myItem;
            UseItem item = idx_item > -1 && idx_item < items.Count ? items[idx_item] : null;
            if (item == null || item.nowCool != 0 || item.count == 0)
            {
                return;
            }

            item.nowCool = item.exItem.coolTime;
            item.count--;
            item.consumeCnt++;

            GActData.GADUseItem exItem = item.exItem;
            bool onceApplied = false;

            for (int i = 0; i < chr_set.CountPlayer; i++)
            {
                ChrState player = chr_set.GetPlayer(i);
                if (player == null || player.empty)
                {
                    continue;
                }

                // Eligible players are awake, asleep or back-dashing, at or under the item's level
                // cap when it has one, and above 0 HP.
                if (player.state != STATE.NormalAlive && player.state != STATE.Sleep && player.state != STATE.BackDash)
                {
                    continue;
                }

                if (exItem.underLv != 0 && player.level > exItem.underLv)
                {
                    continue;
                }

                if (player.hpNow == 0)
                {
                    continue;
                }

                if (!onceApplied)
                {
                    onceApplied = true;
                    if (exItem.add_buff_once != null)
                    {
                        Func_AddBuff(exItem.add_buff_once, player, null, null, false);
                    }
                }

                if (exItem.add_buff_each != null)
                {
                    Func_AddBuff(exItem.add_buff_each, player, null, null, false);
                }

                int heal = exItem.hp_potion_addValue;
                if (exItem.hp_potion_addPercent > 0)
                {
                    heal += (int)(player.hpMax * (exItem.hp_potion_addPercent / 100f));
                }

                if (heal > 0)
                {
                    Func_Heal(player, heal, false, true, 1f);
                }

                CsFxManager.EvtEffect useEffect = new CsFxManager.EvtEffect(20029, "start:ef_1_ItemUse", player.leftView, player.x, player.y + player.damageRange.y * 2f);
                this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", useEffect);

                CsFxManager.EvtEffect bodyEffect = new CsFxManager.EvtEffect(20040, string.Empty, player.leftView, player.x, player.y + player.damageRange.y);
                this.dispatchEvent<CsFxManager.EvtEffect>("onActFireEffect", bodyEffect);

                player.chaCon.SetUseItemIcon(exItem.tid);
            }

            if (exItem.sound != null)
            {
                exItem.sound.Play();
            }

            if (exItem.itemMissile != null)
            {
                FRAME_EVENT[] itemMissiles = exItem.itemMissile;
                if (Zenbenia.Util.GArray.Vaild(itemMissiles))
                {
                    for (int i = 0; i < itemMissiles.Length; i++)
                    {
                        if (itemMissiles[i].missile == null)
                        {
                            continue;
                        }

                        itemMissiles[i].missile.positionX = mng_env.mainCamera.transform.localPosition.x;
                        mng_fx.PlayMissile(itemMissiles[i], null, false, 0);
                    }
                }
            }

            Func_Summon(exItem.summon, null, true, null);
            con_ui.RefreshViewItem();
        }

        /// <summary>
        /// Both pause entries set nowPause only once and let the UI and environment show their
        /// pause views. The disablePause setting blocks them.
        /// </summary>
        public void UI_Click_Pause()
        {
            if (ACSetting.disablePause)
            {
                return;
            }

            if (!ACStatus.nowPause)
            {
                ACStatus.nowPause = true;
                con_ui.OnACPause();
                mng_env.OnACPause();
            }
        }

        public void UI_Click_PauseBattle()
        {
            if (ACSetting.disablePause)
            {
                return;
            }

            if (!ACStatus.nowPause)
            {
                ACStatus.nowPause = true;
                con_ui.OnACPauseBattle();
                mng_env.OnACPauseBattle();
            }
        }

        /// <summary>
        /// Resumes only when paused, notifying the environment and UI when they exist.
        /// </summary>
        public void UI_Click_Pause_Continue()
        {
            if (ACStatus.nowPause)
            {
                ACStatus.nowPause = false;

                if (mng_env != null)
                {
                    mng_env.OnACPauseContinue();
                }

                if (con_ui != null)
                {
                    con_ui.OnACPauseContinue();
                }
            }
        }

        public void UI_Click_Pause_GiveUp()
        {
            if (mng_env != null)
            {
                mng_env.OnACPauseGiveUp();
            }
        }

        /// <summary>
        /// Adds c only if it is not already present, keeping buff target lists free of duplicates.
        /// </summary>
        public static void Util_AddChrToList(ChrState c, List<ChrState> arr)
        {
            if (arr.IndexOf(c) >= 0)
            {
                return;
            }

            arr.Add(c);
        }

        /// <summary>
        /// Push rate by weight class: 0 gives 1.2 and each class down to 6 lowers it, to 0.5 at 6.
        /// Negative classes give 1.5 and classes above 6 give 0.5.
        /// </summary>
        public static float Util_GetPushRateByWeight(int i_weight)
        {
            switch (i_weight)
            {
                case 0:
                    return 1.2f;
                case 1:
                    return 1f;
                case 2:
                    return 0.9f;
                case 3:
                    return 0.8f;
                case 4:
                    return 0.7f;
                case 5:
                    return 0.6f;
                case 6:
                    return 0.5f;
                default:
                    return i_weight < 0 ? 1.5f : 0.5f;
            }
        }

        /// <summary>
        /// Reparents the object and resets its local position and scale, doing nothing when either
        /// argument is null.
        /// </summary>
        public static void ObjSetParent(GameObject gameObject, Transform parent)
        {
            if (gameObject == null || parent == null)
            {
                return;
            }

            gameObject.transform.parent = parent;
            GMonoBehaviour.ChangePos(gameObject.transform, Vector3.zero);
            GMonoBehaviour.ChangeScale(gameObject.transform, Vector3.one);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
        }

        private void OnApplicationPause(bool pauseStatus)
        {
        }

        /// <summary>
        /// Returns the first non-hidden ally whose attack range is RANGE_1_TANKER. This can be myCs
        /// itself.
        /// </summary>
        public ChrState Util_GetAllyTanker(ChrState myCs)
        {
            for (int i = 0, count = chr_set.Count(myCs.isPlayer); i < count; i++)
            {
                ChrState ally = chr_set.Get(myCs.isPlayer, i);
                if (ally.state != STATE.Hide && ally.attackRange == AD_AGENT.RANGE_1_TANKER)
                {
                    return ally;
                }
            }

            return null;
        }

        private ChrState Util_GetAllyMeleeAttacker(ChrState myCs)
        {
            for (int i = 0, count = chr_set.Count(myCs.isPlayer); i < count; i++)
            {
                ChrState ally = chr_set.Get(myCs.isPlayer, i);
                if (ally.state != STATE.Hide && ally.attackRange == AD_AGENT.RANGE_2_DEALER)
                {
                    return ally;
                }
            }

            return null;
        }

        /// <summary>
        /// Edge-to-edge gap between two characters. Overlapping boxes give 0, and targets that are
        /// empty or not hittable give 999999. Me at 0 with width 50 and a target at 200 with width
        /// 30 gives 120.
        /// </summary>
        public static float Util_DistDiff(ChrState me, ChrState target)
        {
            return Util_DistDiff(me.pos, me.damageRange.x, target);
        }

        public static float Util_DistDiff(Vector2 me, ChrState target)
        {
            return Util_DistDiff(me, me.y, target);
        }

        public static float Util_DistDiff(Vector2 me, float meRangeX, ChrState target)
        {
            if (target == null || target.empty)
            {
                return 999999f;
            }

            if (target.state == STATE.NormalAlive || target.state == STATE.Sleep || target.state == STATE.BackDash)
            {
                float targetRangeX = target.damageRange.x;

                if (me.x - meRangeX < target.x + targetRangeX && target.x + targetRangeX < me.x + meRangeX)
                {
                    return 0f;
                }

                if (me.x - meRangeX < target.x - targetRangeX && target.x - targetRangeX < me.x + meRangeX)
                {
                    return 0f;
                }

                if (target.x - targetRangeX < me.x && me.x < target.x + targetRangeX)
                {
                    return 0f;
                }

                float rightGap = Math.Abs(me.x + meRangeX - (target.x - targetRangeX));
                float leftGap = Math.Abs(me.x - meRangeX - (target.x + targetRangeX));
                return rightGap < leftGap ? rightGap : leftGap;
            }

            return 999999f;
        }

        /// <summary>
        /// Returns true when a non-empty, hittable character on the chosen side has an x greater
        /// than me's. Side 1 is used, or side 0 when me is an enemy.
        /// </summary>
        public bool Util_HasEnemyInRight(ChrState me)
        {
            int side = 1;
            if (me.enemy)
            {
                side = 0;
            }

            for (int i = 0, count = chr_set.CountChr(side); i < count; i++)
            {
                ChrState cs = chr_set.Get(side, i);
                if (cs.empty)
                {
                    continue;
                }

                if (cs.state == STATE.NormalAlive || cs.state == STATE.Sleep || cs.state == STATE.BackDash)
                {
                    if (me.x < cs.x)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds living opponents sorted by edge gap. Overlapping ones count as 0 and others only
        /// within max when max is nonzero. Returns either an int gap or the ChrState, so callers
        /// cast the object. most picks that index, clamped to the last entry: most 2 with two
        /// candidates gives index 1. With no candidates it returns 99999999 or null.
        /// </summary>
        public object Util_GetNearEnemyDiff(ChrState me, bool csReturn = false, int most = 0, int max = 0)
        {
            List<POSITION_DIFF> positionDiff = new List<POSITION_DIFF>();

            Util_RunChrs(!me.isPlayer, (ChrState cs_v) =>
            {
                if (!cs_v.isAlive)
                {
                    return;
                }

                POSITION_DIFF diff = new POSITION_DIFF(cs_v);
                float targetRangeX = cs_v.damageRange.x;
                float myRangeX = me.damageRange.x;

                if (me.x - myRangeX < cs_v.x + targetRangeX && cs_v.x + targetRangeX < me.x + myRangeX || me.x - myRangeX < cs_v.x - targetRangeX && cs_v.x - targetRangeX < me.x + myRangeX)
                {
                    diff.diff = 0f;
                    positionDiff.Add(diff);
                }
                else
                {
                    float rightGap = Math.Abs(me.x + myRangeX - (cs_v.x - targetRangeX));
                    float leftGap = Math.Abs(me.x - myRangeX - (cs_v.x + targetRangeX));
                    diff.diff = Math.Min(rightGap, leftGap);
                    if (max == 0 || diff.diff <= max)
                    {
                        positionDiff.Add(diff);
                    }
                }
            });

            if (positionDiff.Count > 0)
            {
                positionDiff.Sort((POSITION_DIFF x1, POSITION_DIFF x2) => x1.diff.CompareTo(x2.diff));

                if (most == 0)
                {
                    if (!csReturn)
                    {
                        return (int)positionDiff[0].diff;
                    }
                    return positionDiff[0].chr;
                }

                if (most > 0)
                {
                    if (positionDiff.Count <= most)
                    {
                        most = positionDiff.Count - 1;
                    }

                    if (!csReturn)
                    {
                        return (int)positionDiff[most].diff;
                    }
                    return positionDiff[most].chr;
                }
            }

            if (!csReturn)
            {
                return 99999999;
            }

            return null;
        }

        /// <summary>
        /// Adds to arr, without duplicates, the living, awake characters other than the centre
        /// whose x is strictly within i_range of the centre's x. b_fr picks the centre's own side.
        /// A range of 0 or less adds nothing.
        /// </summary>
        private List<ChrState> Util_GetChrsInRange(int i_range, ChrState c_center, bool b_fr, List<ChrState> arr = null)
        {
            if (arr == null)
            {
                arr = new List<ChrState>();
            }

            if (c_center == null)
            {
                return arr;
            }

            if (i_range > 0)
            {
                bool side = b_fr ? c_center.isPlayer : !c_center.isPlayer;
                Util_RunChrs(side, (ChrState c) =>
                {
                    if (arr.IndexOf(c) >= 0)
                    {
                        return;
                    }

                    if (!c.isAlive || c == c_center || c.state == STATE.Sleep)
                    {
                        return;
                    }

                    if (Math.Abs(c.x - c_center.x) < i_range)
                    {
                        arr.Add(c);
                    }
                });
            }

            return arr;
        }

        /// <summary>
        /// Returns the localX of the nearest hittable character on the opposite side, measured from
        /// nowX to either half-width edge, or -1000 when there is none.
        /// </summary>
        public float Util_GetXNearEnemy(float nowX, float nowY, bool isPlayer)
        {
            List<POSITION_DIFF> diffs = new List<POSITION_DIFF>();

            int side = 0;
            if (isPlayer)
            {
                side = 1;
            }

            for (int i = 0, count = chr_set.CountChr(side); i < count; i++)
            {
                ChrState cs = chr_set.Get(side, i);
                if (cs.empty)
                {
                    continue;
                }

                if (cs.state == STATE.NormalAlive || cs.state == STATE.Sleep || cs.state == STATE.BackDash)
                {
                    POSITION_DIFF diff = new POSITION_DIFF(cs);
                    float leftGap = Math.Abs(nowX - cs.x - cs.damageRange.x / 2f);
                    float rightGap = Math.Abs(nowX - cs.x + cs.damageRange.x / 2f);
                    diff.diff = Math.Min(leftGap, rightGap);
                    diffs.Add(diff);
                }
            }

            if (diffs.Count > 0)
            {
                diffs.Sort((POSITION_DIFF x, POSITION_DIFF y) => x.diff.CompareTo(y.diff));
                return diffs[0].localX;
            }

            return -1000f;
        }

        /// <summary>
        /// Calls func for each non-null, non-empty character on one side. The count is read once
        /// before the loop.
        /// </summary>
        public void Util_RunChrs(bool bIsPlayer, ChrStateFunction func)
        {
            if (chr_set == null)
            {
                return;
            }

            for (int i = 0, count = chr_set.Count(bIsPlayer); i < count; i++)
            {
                ChrState cs = chr_set.Get(bIsPlayer, i);
                if (cs == null || cs.empty)
                {
                    continue;
                }

                func(cs);
            }
        }

        /// <summary>
        /// Same as Util_RunChrs for side 0 and then side 1.
        /// </summary>
        public void Util_RunChrsAll(ChrStateFunction func)
        {
            if (chr_set == null)
            {
                return;
            }

            for (int side = 0; side < 2; side++)
            {
                for (int i = 0, count = chr_set.Count(side); i < count; i++)
                {
                    ChrState cs = chr_set.Get(side, i);
                    if (cs == null || cs.empty)
                    {
                        continue;
                    }

                    func(cs);
                }
            }
        }

        /// <summary>
        /// Calls func for every passive first and then every buff. The buff count is reread on each
        /// pass.
        /// </summary>
        public void Util_RunChrFactors(ChrState cs, ChrFactorFunction func)
        {
            if (cs == null)
            {
                return;
            }

            for (int i = 0; i < cs.passive.Count; i++)
            {
                func(cs.passive[i]);
            }

            for (int i = 0; i < cs.buff.Count; i++)
            {
                func(cs.buff[i]);
            }
        }

        /// <summary>
        /// Frames of unblocked play in the whole battle and in the current stage. Both are reset by
        /// ResetAC.
        /// </summary>
        public static int frameTotalCount = 0;
        public static int frameStageCount = 0;
        public static bool backToLobby = false;
        public static int troopLevel = 0;
        public static int troopTech = 0;
        public static int buildingLevel = 0;
        public static int buildingTech = 0;
        /// <summary>
        /// Counts game steps that passed the load and summon checks. Its parity sets which steps
        /// run AI.
        /// </summary>
        public static int UpdateCount = 0;
        public static bool isReplay = false;
        public static int nowStageNum = 0;
        public static int questTimeLimit = 15;
        public static int watchTime = 0;
        public static int slowTime = 0;
        /// <summary>
        /// Steps left in the screen-wide hit pause, and the count of steps frozen in a row.
        /// </summary>
        public static int hitAllPause = 0;
        public static int hitAllPauseAdd = 0;
        /// <summary>
        /// x where the current stage begins. Spawn positions, back-dash room and POSITION goals are
        /// measured from it.
        /// </summary>
        public static int stageStartPoint = 0;
        public static bool guardOn = false;
        public static Vector3 mainCameraPosition = Vector3.zero;
        /// <summary>
        /// Steps left during which skills and character drops are refused.
        /// </summary>
        public static int observerFrame = 0;
        public static CountWithChr hitAllPauseBut = null;
        public static bool IsCleaningStage = false;
        public static bool moveAiStop = false;
        public static bool disableAI = false;
        public static bool miniFileDownloading = false;
        /// <summary>
        /// Steps left of the screen-wide blind overlay.
        /// </summary>
        public static int globalBlindFrame = 0;
        public static Vector3 cameraWork = Vector3.zero;
        public static ExCannon exCannon = null;
        /// <summary>
        /// Usable items for the battle with their remaining counts and cooldowns. It is shared
        /// statically and replaced by ResetAC.
        /// </summary>
        public static List<UseItem> myItem = new List<UseItem>();

        /// <summary>
        /// One usable item slot. count is the charges left, nowCool the steps until it can be used
        /// again, consumeCnt how many were used this battle, and exItem its item data.
        /// </summary>
        public class UseItem
        {
            public string tid;
            public int count;
            public int nowCool;
            public GActData.GADUseItem exItem;
            public int consumeCnt;
        }

        /// <summary>
        /// A pause counter tied to one character. UpdateAC counts it down and clears it at 0.
        /// </summary>
        public class CountWithChr
        {
            public ChrState c;
            public int count;

            public CountWithChr(int count, ChrState cs)
            {
                this.count = count;
                c = cs;
            }
        }

        /// <summary>
        /// A hit candidate: a character or a wall, with its x distance from the attacker used to
        /// order hits nearest first.
        /// </summary>
        private class DamageVictimObject
        {
            public int gap;
            public ChrState cs;
            public CsSpineEffect se;
        }

        /// <summary>
        /// Callback type for the character iteration helpers.
        /// </summary>
        public delegate void ChrStateFunction(ChrState cs);
    }
}
