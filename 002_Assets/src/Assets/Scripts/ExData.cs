/*
 * Holds one character's action configuration as loaded data and, through Init, turns it into
 * lookup structures used at run time. ExData.Init clamps approach and converts each string action
 * code into an action number. It then calls ActionData.Init for each entry, indexes the results by
 * number, records whether any MP cost is nonzero and drops the string-keyed source dictionary.
 * ActionData.Init expands camera and frame points into per-frame entries, fills default damage and
 * gauge gain for attack events, and works out per-point movement. Attack range, first and last
 * attack frames, and heal or missile flags are computed lazily from the frame events on first read
 * and then cached.
 */
using Zenbenia.Util;
using System.Collections.Generic;
using System.Linq;

namespace CA.Act
{
    /// <summary>
    /// 参照されるExDataのアクション設定
    /// </summary>
    public class ExData
    {
        /** ActionData */
        public class ActionData
        {
            /// <summary>
            /// Range used for a NearEnemy attack event before its pointX offset is added.
            /// </summary>
            public const int RANGE_MAX_NEAR_ENEMY = 1536;

            public int max_frame;

            /** cancel */
            public int no_cancel;
            public int no_cancelTime;
            public float hp_cost_dps;

            public float gaugeMultiple = 1f;
            public int antiPulseLv;
            public bool rush_type;
            public int rush_max_frame = 999;
            public int rush_speed = 40;
            public bool rush_push;

            public bool endBackDash;
            public bool antiPenetrate;

            public bool sky_fx;

            public int action
            {
                get;
                private set;
            }

            public int skillNum
            {
                get
                {
                    return ACTION.GetSkillNum(action);
                }
            }

            /// <summary>
            /// Each of these properties triggers the one-time scan in SetActionAttrib, so the
            /// values reflect frame_event as it was at the first read.
            /// </summary>
            public int lastEventNumAttack
            {
                get
                {
                    SetActionAttrib();

                    return _lastEventNoAttack;
                }
            }

            public bool hasEventAttack
            {
                get
                {
                    SetActionAttrib();
                    return _hasEventAttack;
                }
            }

            public bool hasEventMissile
            {
                get
                {
                    SetActionAttrib();
                    return _hasEventMissile;
                }
            }

            public bool hasEventAttackNearEnemy
            {
                get
                {
                    SetActionAttrib();
                    return _hasEventAttackNearEnemy;
                }
            }

            public int maxRangeAttack
            {
                get
                {
                    SetActionAttrib();
                    return _maxRangeAttack;
                }
            }

            public bool hasEventHealAlly
            {
                get
                {
                    SetActionAttrib();
                    return _hasEventHealAlly;
                }
            }

            public int frameFirstAttack
            {
                get
                {
                    SetActionAttrib();
                    return _frameFirstAttack;
                }
            }

            public CHARGE_TYPE charge_type;
            public CAMERA_POINT[] camera_point;
            public FRAME_POINT[] frame_point;
            public FRAME_EVENT[] frame_event;

            private bool _hasSetAttrib;

            private bool _hasEventHealAlly;
            private bool _hasEventAttack;
            private bool _hasEventAttackNearEnemy;
            private bool _hasEventMissile;

            private int _lastEventNoAttack;

            /// <summary>
            /// Scans frame_event once. The done flag is set before the null check, so an action
            /// without events keeps the defaults: no flags, range 0, first attack frame -1. Attack
            /// events, and visual events that carry an FOE, count as attacks. A heal event, a heal
            /// addBuff targeting allies, or a parsed buff list for which
            /// GActData.GADBuffAdd.GetHasHealToSelf returns true marks the action as healing.
            /// </summary>
            private void SetActionAttrib()
            {
                if (_hasSetAttrib) return;
                _hasSetAttrib = true;

                if (frame_event == null) return;

                for(int i_event = 0; i_event < frame_event.Length; i_event++)
                {
                    FRAME_EVENT fe = frame_event[i_event];
                    switch(fe.type)
                    {
                        case "heal": _hasEventHealAlly = true; break;
                        case "attack": SetFrameEventAsAttack(fe); break;
                        case "visual":
                            if (fe.has_FOE)
                            {
                                SetFrameEventAsAttack(fe);
                            }
                            break;

                        default:
                            if (fe.addBuff != null && fe.addBuff.type == AddBuff.TYPE_HEAL && fe.addBuff.targetAlly) _hasEventHealAlly = true;
                            if (fe.add_buff_parsed != null && GActData.GADBuffAdd.GetHasHealToSelf(fe.add_buff_parsed)) _hasEventHealAlly = true;
                            break;
                    }
                }
            }

            /// <summary>
            /// Keeps the highest event no as the last attack frame, and the no of the first attack
            /// event in array order as the first attack frame. Range is rangeX plus pointX, or
            /// RANGE_MAX_NEAR_ENEMY plus pointX for NearEnemy, and a missile raises it to its own
            /// maxRangeAttack when larger. Example: rangeX 300 and pointX 50 give 350; with a
            /// missile reaching 800 the event counts as 800. The action keeps the maximum over all
            /// of its attack events.
            /// </summary>
            private void SetFrameEventAsAttack(FRAME_EVENT fe)
            {
                _hasEventAttack = true;
                if (_lastEventNoAttack < fe.no)
                {
                    _lastEventNoAttack = fe.no;
                }

                if (_frameFirstAttack == -1)
                {
                    _frameFirstAttack = fe.no;
                }

                // subType must be non-null here, since Equals is called on it.
                if (fe.subType.Equals("NearEnemy") || fe.subType.Equals("NearEnemyFront"))
                {
                    _hasEventAttackNearEnemy = true;
                }

                int i_range = fe.subType.Equals("NearEnemy") ? RANGE_MAX_NEAR_ENEMY + fe.pointX : fe.rangeX + fe.pointX;
                if (fe.missile != null)
                {
                    _hasEventMissile = true;
                    i_range = System.Math.Max(fe.missile.maxRangeAttack, i_range);
                }
                _maxRangeAttack = System.Math.Max(_maxRangeAttack, i_range);
            }

            /// <summary>
            /// Returns true outside the locked window from no_cancel to no_cancel + no_cancelTime,
            /// both ends included. Example: no_cancel 10 and no_cancelTime 5 block frames 10
            /// through 15; a no_cancelTime of 0 never blocks.
            /// </summary>
            public bool CheckCancel(int i_nowFrame)
            {
                if (no_cancelTime == 0) return true;
                if (i_nowFrame < no_cancel) return true;
                if (i_nowFrame > no_cancel + no_cancelTime) return true;
                return false;
            }

            /// <summary>
            /// Linear search returning the first point whose no equals the frame; after Parse,
            /// points are ordered as generated, not sorted by no.
            /// </summary>
            public FRAME_POINT GetFramePoint(int nowFrame)
            {
                if (frame_point == null) return null;
                for (int i = 0, ii_max = frame_point.Length; i < ii_max; i++)
                {
                    if (frame_point[i].no == nowFrame) return frame_point[i];
                }
                return null;
            }

            public CAMERA_POINT GetCameraPoint(int nowFrame)
            {
                if (camera_point == null) return null;
                for (int i = 0, ii_max = camera_point.Length; i < ii_max; i++)
                {
                    if (camera_point[i].no == nowFrame) return camera_point[i];
                }
                return null;
            }

            private bool _hasInited;
            private int _maxRangeAttack;
            private int _frameFirstAttack = -1;

            /// <summary>
            /// Runs once per instance. The guard matters because Parse replaces camera_point and
            /// frame_point with expanded arrays that must not be expanded a second time.
            /// </summary>
            public void Init(int i_act, ExData parent)
            {
                if (_hasInited) return;
                _hasInited = true;

                action = i_act;
                camera_point = CAMERA_POINT.Parse(camera_point);

                frame_point = FRAME_POINT.Parse(frame_point);

                // attackEventの数
                if (frame_event != null)
                {
                    int i_event_atk_cnt = 0;
                    for(int i_event = 0; i_event < frame_event.Length; i_event++)
                    {
                        frame_event[i_event].SetAction(action);
                        if (frame_event[i_event].type == "attack")
                        {
                            i_event_atk_cnt++;
                        }
                    }

                    // attack系eventが1つ以上ある
                    if (i_event_atk_cnt > 0)
                    {
                        for (int i_event = 0; i_event < frame_event.Length; i_event++)
                        {
                            FRAME_EVENT fe = frame_event[i_event];
                            if (frame_event[i_event].type == "attack")
                            {
                                if (fe.damage == 0 && fe.hasDamageFormula == false)
                                {
                                    // Attack events with no fixed damage and no formula share the
                                    // action's damage evenly. Example: max_frame 120 with 3 attack
                                    // events gives the formula (Dps/60*120/3).
                                    fe.damageFormula = string.Format("(Dps/60*{0}/{1})", max_frame, i_event_atk_cnt);
                                    fe.ResetDamageCalc();
                                }

                                // Each attack event gets an equal share of the gauge gain,
                                // truncated to int. Example: ultimateAtkGauge 1, max_frame 120,
                                // gaugeMultiple 1 and 3 attack events give 40 per event.
                                fe.specialSkAdd = (int)((parent.ultimateAtkGauge * max_frame * gaugeMultiple) / i_event_atk_cnt);
                            }
                        }
                    }
                }

                // 移動すべき移動量
                if (frame_point != null)
                {
                    // f_addY accumulates ya across points, so addY becomes the running sum
                    // wherever ya is nonzero.
                    float f_addY = 0;
                    for (int i = 0; i < frame_point.Length; i++)
                    {
                        FRAME_POINT fp = frame_point[i];
                        // addX is the step from the previous point in array order, and addY is y
                        // with its sign flipped. Example: x values 0, 10 and 25 give addX 0, 10
                        // and 15, and a nonzero xa replaces addX with -xa. With ya values 2, 0 and
                        // 3, the first point gets addY 2, the second -y and the third 5.
                        if (i == 0)
                        {
                            fp.addX = fp.x;
                            fp.addY = fp.y * -1F;
                        }
                        else
                        {
                            fp.addX = fp.x - frame_point[i - 1].x;
                            fp.addY = fp.y * -1F;
                        }

                        if (fp.xa != 0) fp.addX = fp.xa * -1F;
                        if (fp.ya != 0)
                        {
                            f_addY += fp.ya;
                            fp.addY = f_addY;
                        }
                    }
                }
            }
        }

        public float characterSize = 1F;
        public int agentWidth = 50;
        public int agentHeight = 170;
        public int approach = 20;
        public int specialApproach = 20;
        public int superArmorRecoveryTime = 120;
        public int superArmorRecoveryPerSec = 1;
        public float rate_push_guard_or_superarmor = 0.2F;
        public int ultimateAtkGauge = 1;

        public string backDashType = "NORMAL";

        public Spec spec;

        public int ui_y = 0;

        public int superArmorLevel;

        public int[] finishElement = new int[] { 7 };

        public int elementType;

        public int[] mpCost = new int[8];
        
        public int addSuperArmorGauge;

        public bool fixedObject;

        public bool suicideBomb;

        public bool antiPenetrate;

        public bool isIgnoreMapLimit;
        public bool isNormalAttackRandom;

        public bool keepLand;

        public bool heavyArmor;

        public int ultimateDefGauge;

        public string escapeAni;

        public Dictionary<string, ActionData> actionData;

        public float backDashScale;

        // アンチバリアシステム
        public int antiPulseLv;
        public int antiGuardCrashLv;
        public bool pulseEmbrace;

        // ユニバーサルスキル
        public int ultimateGaugeMax_1;
        public int ultimateGaugeMax_2;
        public int ultimateGaugeMax;
        public int[] ulti;

        private bool _hasSkillMpUse;

        public AiPattern aiPattern;
        

        public bool hasSkillMpUse
        {
            get
            {
                return _hasSkillMpUse;
            }
        }

        /// <summary>
        /// Filled only by Init; before Init, actionDataReal is null, HasAction returns false and
        /// GetAction returns null.
        /// </summary>
        private Dic<int, ActionData> _actionDataReal;
        private List<ActionData> _action_datas;
        private int _len_action_datas;
        private bool _hasInited;

        public Dic<int,ActionData> actionDataReal
        {
            get
            {
                return _actionDataReal;
            }
        }

        /// <summary>
        /// NormalAttackRandom指定ありの場合、所持している通常攻撃から抽選する
        /// </summary>
        public int ActionNormalAttackRandom
        {
            // The candidate list is built on first read from the attack slots 1 to 6 that
            // HasAction confirms, then cached, so read this only after Init. With no candidates it
            // returns 16; otherwise it indexes the list with AC.Random(0, count).
            get
            {
                if (_actions_attack == null)
                {
                    _actions_attack = new List<int>();
                    for (int i_na = 1; i_na <= 6; i_na++)
                    {
                        int result = ACTION.GetActionEnumAtk(i_na);
                        if (HasAction(result)) _actions_attack.Add(result);
                    }
                }

                int i_act_len = _actions_attack.Count;
                if (i_act_len <= 0) return 16;

                return _actions_attack[AC.Random(0,i_act_len)];
            }
        }

        private List<int> _actions_attack;

        /// <summary>
        /// Linear search of the action list built by Init.
        /// </summary>
        public ActionData GetAction(int i_act)
        {
            ActionData ad;
            for(int i = 0; i < _len_action_datas; i++)
            {
                ad = _action_datas[i];
                if (ad.action == i_act) return ad;
            }
            return null;
        }

        /// <summary>
        /// action持っているか(is_indiv_normalFix指定もあるので)
        /// </summary>
        public bool HasAction(int act)
        {
            return actionDataReal != null && actionDataReal.ContainsKey(act);
        }

        /// <summary>
        /// A second call returns at once, which also matters because actionData is set to null at
        /// the end of the first call.
        /// </summary>
        public void Init()
        {
            if (_hasInited) return;
            _hasInited = true;

            // approach is raised to at least 20; larger values are kept.
            if (approach < 20)
            {
                approach = 20;
            }

            _actionDataReal = new Dic<int,ActionData>();
            _action_datas = new List<ActionData>();

            foreach (KeyValuePair<string, ActionData> kvp in actionData)
            {
                int act = ACTION.ConvertCodeToAction(kvp.Key);
                ActionData ad = kvp.Value;
                ad.Init(act, this);
                // When two codes convert to the same action number, the later one replaces the
                // earlier in both the dictionary and the list, so each number appears only once.
                if (_actionDataReal.ContainsKey(act))
                {
                    _actionDataReal[act] = ad;
                    _action_datas.RemoveAll(dt => dt.action == act);
                    _action_datas.Add(ad);
                }
                else
                {
                    _actionDataReal.Add(act, ad);
                    _action_datas.Add(ad);
                }
            }
            _len_action_datas = _action_datas.Count;

            // hasSkillMpUse becomes true if any mpCost entry is nonzero; the scan stops at the
            // first such entry.
            for(int i = 0; i < mpCost.Length; i++)
            {
                if (mpCost[i] != 0)
                {
                    _hasSkillMpUse = true;
                    break;
                }
            }

            // クラス解体
            actionData = null;
        }
    }
}
