/*
 * Holds everything one hit carries from an attacker to a victim: damage, element, knockback, stun,
 * pauses and effects. An instance is filled either from an animation frame event (the constructor
 * and SetFromFrameEvent), from a ground FOE zone (SetFromJangpan) or as a plain non-attacker hit
 * (SetAsNonAttacker); the last two attach a dummy frame event that carries only a damage value. At
 * hit time GetDamage, GetPulse and GetAmplify turn the stored values into final numbers, and the
 * static helpers convert push distances into per-frame push speeds. A static counter shared by all
 * instances hands out hit ids until ResetClass sets it back to zero.
 */
using UnityEngine;
using System;

namespace CA.Act
{
    public class SetDamageInfo
    {
        public int Id_damage;
        public bool Pull;                                 // 끌어당김
        public int victimLv;

        public FRAME_EVENT frame_event;
        public Vector2 position;

        public Vector2 range;

        public int FOETickInterval;                      // 틱이 발생할 시간. 이 값이 지정되면 FOE로 판단할 것.

        public int pulse;                               // 데미지를 받으면 맞는 캐릭터가 있던 자리에서 미는 속도
        public IMPACT_TYPE impactType;
        public int absolutePulseLv;                   // pulse, knockBack 의 레벨 절대 치환 값. 0일 경우 사용 안 함.
        public int absolutePushLv;
        public int absoluteStiffLv;

        public int headAche;                           // 몇 프레임 만큼 굳을 것인지(이펙트, 모션등이 정지)

        public int pauseTime;
        public int hitRotate;
        public int hitRotateRandom;
        public int hitPositionRandom;
        public int el_type;
        public EFFECT effect;
        public int skillNum;
        public int action;                            // 이 공격으로 인해 attacker이 가게 될 state
        public int stiffTime;
        public int superArmorBreak;                   // 이펙트와 히트 모션이 슈퍼 아머를 해제할 수 없으면 거부한다.

        public CsSpineMissile con_missile;
        public int hitAllPause;                       // 이게 0보다 크면, 맞으면 해당 값만큼 공격자가 멈추어 있다.
        public bool isChecked;
        public int pgEffectNum;
        public float pgEffectSize = 1;
        public SOUND_EVENT sound;                        // 사운드

        /// <summary>
        /// Only SetFromJangpan changes this from its default of 1; rate_damage exposes it
        /// read-only.
        /// </summary>
        private double _rate_damage = 1;
        public string subType = string.Empty;     // 존댐 타입. 불, 전기 등.

        public int hitCount;
        public int hitMaxCount;
        public int specialSkAdd;
        public float allyHeal;
        public int allyHealLimit;
        public bool guardBreak;
        public float dmFontSize = 1;

        public SizeSpecial[] sizeSpecial;
        public int stunFrame;
        public int hitAllPauseButMyFx;
        public float pushX;
        public float pushY;

        public float impTank = 1;
        public float impDeal = 1;
        public float impLong = 1;
        public float impSurp = 1;
        public bool isEnemyAttack;

        public int guardCrashLv;
        public PullingStun pullingStun;
        public float attractX;

        /// <summary>
        /// Fixed damage that GetDamage returns when no formula and invoker are both set.
        /// </summary>
        private int _damage;
        private ACCalculator _damageFormula;
        private ChrState _chrInvoker;

        public bool isFOE { get { return FOETickInterval > 0; } }
        public bool isSkill { get { return skillNum > 0; } }

        /// <summary>
        /// Null when there is no missile or the missile has no frame event.
        /// </summary>
        public MISSILE missile { get { return con_missile != null && con_missile.frame_event != null ? con_missile.frame_event.missile : null; } }

        public double rate_damage { get { return _rate_damage; } }

        /// <summary>
        /// Recomputes damage through the formula on every call when both formula and invoker are
        /// present, passing the extra dps and tech values; otherwise the bonus arguments are
        /// ignored and the stored damage is returned.
        /// </summary>
        public int GetDamage(int i_add_dps = 0, int i_add_tech = 0)
        {
            int i_damage = _damage;

            if (_damageFormula != null && _chrInvoker != null)
            {
                i_damage = _damageFormula.Caculate(_chrInvoker, 0, i_add_dps, i_add_tech);
            }

            return i_damage;
        }

        public bool thisFrameDisable { get { return frame_event != null ? frame_event.thisFrameDisable : false; } }

        /// <summary>
        /// Counts frames of a simulated arc: the upward speed starts at pushY * 0.2 and loses 20%
        /// of itself each frame, but never less than 0.8, while height accumulates until it drops
        /// to 0.5 or below. Example: pushY 10 gives speed 2 → 1.2, 0.4, -0.4, -1.2 with heights
        /// 1.2, 1.6, 1.2, 0, so it returns 3. Zero, negative or small pushY (5 or less) returns 0
        /// on the first step.
        /// </summary>
        public static int GetAirTime(float pushY)
        {
            float fCheckPower = pushY * 0.2f;
            int i = 0;
            float fOutput = 0;

            while (true)
            {
                fCheckPower -= Math.Abs(Math.Max(Math.Abs(fCheckPower), 4) * 0.2f);
                fOutput += fCheckPower;

                if (fOutput <= 5.0f / 10f)
                {
                    fCheckPower = 0;
                    fOutput = 0;
                    break;
                }
                i++;

            }


            return i;
        }

        public void SetHitRotateAsRandom(int v)
        {
            // Integer halves and an exclusive upper bound: v 10 yields -5 to 4, and v 0 or 1
            // yields 0.
            hitRotate = UnityEngine.Random.Range(v / 2 * -1, (v / 2));
        }

        /// <summary>
        /// Shared by every instance, so ids are unique only until ResetClass runs; the first id
        /// after a reset is 1.
        /// </summary>
        private static int __last_damage_id = 0;

        public static int GetNextDID()
        {
            __last_damage_id++;
            return __last_damage_id;
        }

        public static void ResetClass()
        {
            __last_damage_id = 0;
        }
        /// <summary>
        /// Both push distances are first scaled by the defender's weight rate. With a rate of 1,
        /// pushX 30 and pushY 10 give y 2 and x 30 / 3 = 10, since x is spread over the air time;
        /// the 3.33 divisor covers ground pushes and arcs whose air time is 0.
        /// </summary>
        public static Vector2 DistanceToPushPower(float pushX, float pushY, int i_weight_def)
        {
            pushX *= AC.Util_GetPushRateByWeight(i_weight_def);
            pushY *= AC.Util_GetPushRateByWeight(i_weight_def);

            Vector2 vRet = new Vector2();
            if (pushY != 0)
            {
                vRet.y = pushY * 0.2f;
                int airTime = GetAirTime(pushY);
                vRet.x = (airTime == 0 ? pushX / 3.33f : pushX / airTime);
            }

            if (pushY == 0 && pushX != 0)
            {
                vRet.x = pushX / 3.33f;
            }

            return vRet;
        }


        /// <summary>
        /// Position is set first because SetFromFrameEvent reads it for attractX. The i_damage
        /// argument survives only when fe is null; otherwise the frame event's damage replaces it.
        /// </summary>
        public SetDamageInfo(Vector2 pos, FRAME_EVENT fe, ChrState cs, int i_damage = 0)
        {
            this.position = pos;
            this.SetFromFrameEvent(fe, cs);
            this._damage = i_damage;

            if (fe != null)
            {
                this._damageFormula = fe.damageCalc;
                this._chrInvoker = cs;
                this._damage = (int)fe.damage;
            }
        }

        public void SetFromFrameEvent(FRAME_EVENT fe, ChrState cs)
        {
            if (fe == null) return;
            // Without an attacker state the victim level is 0 and GetPulse gets no level bonus.
            int victimLvL = cs != null ? cs.level : 0;
            this.frame_event = fe;
            this.subType = fe.subType;
            this.Pull = fe.isPulling;
            this.victimLv = victimLvL;
            this.pulse = fe.GetPulse(cs);
            this.impactType = (IMPACT_TYPE)fe.impactType;
            this.headAche = fe.headAche;
            this.pauseTime = fe.pauseTime;
            this.hitRotate = fe.hitRotate;
            this.hitRotateRandom = fe.hitRotateRandom;
            this.hitPositionRandom = fe.hitPositionRandom;
            int opElementType = fe.elementType;

            // An element type of 0 on the frame event means the attacker's own attack element is
            // used instead.
            if (opElementType == 0 && cs != null)
                opElementType = cs.elementAttackType;

            this.effect = (EFFECT)opElementType;

            if (cs != null)
                this.el_type = cs.elementAttackType;

            this.stiffTime = fe.stiffTime;
            this.superArmorBreak = fe.superArmorBreak;
            this.hitAllPause = fe.hitAllPause;
            this.pgEffectNum = fe.pgEffectNum;
            this.pgEffectSize = fe.pgEffectSize;
            this.sound = fe.sound;

            this.dmFontSize = fe.dmFontSize;

            this.absolutePulseLv = fe.absolutePulseLv;
            this.absolutePushLv = fe.absolutePushLv;

            this.specialSkAdd = fe.specialSkAdd;
            this.absoluteStiffLv = fe.absoluteStiffLv;
            this.stunFrame = fe.stunFrame;
            this.hitAllPauseButMyFx = fe.hitAllPauseButMyFx;
            this.pushX = fe.pushX;
            this.pushY = fe.pushY;
            // Attraction pulls toward the x of this hit's position; 0 means no attraction.
            this.attractX = fe.isAttract ? position.x : 0;
            this.sizeSpecial = fe.sizeSpecial;
            this.impTank = fe.impTank;
            this.impDeal = fe.impDeal;
            this.impLong = fe.impLong;
            this.impSurp = fe.impSurp;
        }

        public void SetDamageFormula(ACCalculator calc, int i_damage)
        {
            this._damageFormula = calc;
            this._damage = i_damage;
        }

        /// <summary>
        /// Builds a ground FOE tick: a positive tick interval makes isFOE true, and each call draws
        /// a fresh hit id. Damage comes from the damage rate and the dummy frame event (damage 0),
        /// because no formula is set here.
        /// </summary>
        public void SetFromJangpan(EffFOE o_jang, int i_skillNum, ChrState chr, double d_rate_damage)     // 잠판 공격!
        {
            this.FOETickInterval = o_jang.tickInterval;
            this.effect = (EFFECT)(o_jang.elementType == 0 ? chr.elementAttackType : o_jang.elementType);
            this.el_type = chr != null ? chr.elementAttackType : 1;
            this.Id_damage = GetNextDID();
            this.isEnemyAttack = chr.enemy;
            this.Pull = false;
            this.skillNum = i_skillNum;
            this.hitMaxCount = o_jang.hitMaxCount;
            this.pulse = 1;
            this.impactType = IMPACT_TYPE.Normal;
            this.headAche = 1;
            this.pauseTime = 10;
            this.stiffTime = o_jang.stiffTime;
            this._rate_damage = d_rate_damage;
            this._chrInvoker = chr;
            SetDamageAsDummyFrameEvent(0);
        }

        /// <summary>
        /// The attack is flagged as an enemy attack exactly when the target is not an enemy, so
        /// side checks keep working without an attacker.
        /// </summary>
        public void SetAsNonAttacker(int i_damage, int iElementType, bool bTargetIsEnemy)
        {
            this.effect = (EFFECT)iElementType;
            this.el_type = iElementType;
            this.pulse = 0;
            this.Id_damage = GetNextDID();
            this.isEnemyAttack = !bTargetIsEnemy;
            this.Pull = false;
            this.skillNum = 0;
            this.hitMaxCount = 1;
            this.impactType = IMPACT_TYPE.Normal;
            SetDamageAsDummyFrameEvent(i_damage);
        }
        /// <summary>
        /// Replaces any current frame event, so values read later through frame_event, such as
        /// thisFrameDisable, come from a default event.
        /// </summary>
        public void SetDamageAsDummyFrameEvent(int i_dmg)
        {
            FRAME_EVENT dummy_fe = new FRAME_EVENT();
            dummy_fe.damage = i_dmg;
            this.frame_event = dummy_fe;
        }

        public int GetPulse(ChrState atk_cs, ChrState def_cs)
        {
            // The attacker adds one pulse level per five levels, e.g. level 12 adds 2.
            int _pulse = atk_cs != null ? this.pulse + atk_cs.level / 5 : pulse;

            if (ACSetting.isPVP)
            {
                _pulse = 0;
            }
            // Checked after the PVP reset, so a super armor break still forces a very large pulse
            // in PVP, unless the defender has heavy armor.
            if (def_cs.exData.superArmorLevel < superArmorBreak && def_cs.exData.heavyArmor == false)
                _pulse = 99999999;
            return _pulse;
        }

        public float GetAmplify(int attackRange)
        {

            // Range types 1 to 4 pick the tank, deal, long and surp multipliers; any other value
            // leaves damage unamplified at 1.
            switch (attackRange)
            {
                case 1: return impTank;
                case 2: return impDeal;
                case 3: return impLong;
                case 4: return impSurp;
            }

            return 1;
        }
    }
}
