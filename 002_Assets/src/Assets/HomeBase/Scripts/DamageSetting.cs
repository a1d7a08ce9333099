/*
 * Holds the per-hit modifiers of one attack and turns them into a critical roll and a final damage
 * number. Base push, stiffness and stun come from SetOptionsFromSetDamageInfo or
 * SetOptionsFromSizeSpecial; UpdateByFactor then adds formula results from on-hit effects into the
 * public bonus fields and private push and time accumulators. RecalcSubOption folds those
 * accumulators into pushX, pushY, stiffTime and stunFrame, and impactType reads the result.
 * GetCritical and GetDamage apply the collected bonuses between an attacker and a defender.
 */
using CA.GActData;
using UnityEngine;

namespace CA.Act
{
    public class DamageSetting
    {
        //치명타 발생시 1.3f가 디폴드
        public const float RATE_ADD_CRI = 0.3f;

        public int add_dps; // attackPower 증가
        public int add_tech; // techPower 증가
        /// <summary>
        /// Percent applied in GetDamage: 10 means +10% of the damage before add_damage_value is
        /// added.
        /// </summary>
        public float add_damage_per; // addeddmg 증가 비율
        public int add_damage_value; // addeddmg 증가 고정수치
        public int add_pure_damage;//고정 데미지 증가치
        /// <summary>
        /// Added to the defender's def in GetDamage, so a positive value raises the defense used
        /// and a negative one lowers it.
        /// </summary>
        public int add_def;//대상 방어력 감소
        public int add_cri_atk;
        public int add_cri_sk;
        public int add_cri_def_atk;
        public int add_cri_def_sk;
        /// <summary>
        /// GetDamage adds this percent to the critical damage multiplier; GetCritical does not read
        /// it.
        /// </summary>
        public int add_cri_rate; //치명타 발생 확률 증가
        public int pauseTime;
        public int absolutePulseLv;
        public int absolutePushLv;
        public int absoluteStiffLv;
        public int hitAllPause;
        public float pushX;
        public float pushY;
        public int stiffTime;
        public int stunFrame;
        /// <summary>
        /// Value from the source data; impactType may report Fly or Upper instead while this is
        /// Normal.
        /// </summary>
        private IMPACT_TYPE _impactType = IMPACT_TYPE.Normal;

        /// <summary>
        /// Filled by UpdateByFactor and only moved into pushX, pushY, stiffTime and stunFrame by
        /// RecalcSubOption; the _per fields are whole percents.
        /// </summary>
        private int _add_push_x;
        private int _add_push_y;
        private int _add_push_per;
        private int _add_push_x_per;
        private int _add_push_y_per;
        private int _add_time_stiff;
        private int _add_time_stiff_per;
        private int _add_time_stun;
        private int _count_apply_fx;

        public IMPACT_TYPE impactType
        {
            get
            {
                // A Normal hit with upward push is reclassified by slope: Fly when pushX is 0 or
                // pushY/pushX exceeds 5.5, otherwise Upper. Example: pushX 2 with pushY 12 gives
                // 6, Fly; with pushY 10 gives 5, Upper. A negative pushX gives a negative ratio
                // and so Upper.
                if (pushY > 0 && _impactType == IMPACT_TYPE.Normal)
                {
                    return pushX == 0 || (pushY / pushX) > 5.5 ? IMPACT_TYPE.Fly : IMPACT_TYPE.Upper;
                }

                return _impactType;
            }
        }

        /// <summary>
        /// Every copied field is a value type, so changes on the copy do not affect this instance.
        /// </summary>
        public DamageSetting Clone()
        {
            return new DamageSetting
            {
                add_dps = add_dps,
                add_tech = add_tech,
                add_damage_per = add_damage_per,
                add_damage_value = add_damage_value,
                add_pure_damage = add_pure_damage,
                add_def = add_def,
                add_cri_atk = add_cri_atk,
                add_cri_sk = add_cri_sk,
                add_cri_def_atk = add_cri_def_atk,
                add_cri_def_sk = add_cri_def_sk,
                add_cri_rate = add_cri_rate,
                _impactType = _impactType,
                pauseTime = pauseTime,
                absolutePulseLv = absolutePulseLv,
                absolutePushLv = absolutePushLv,
                absoluteStiffLv = absoluteStiffLv,
                hitAllPause = hitAllPause,
                pushX = pushX,
                pushY = pushY,
                stiffTime = stiffTime,
                stunFrame = stunFrame,
                _add_push_x = _add_push_x,
                _add_push_y = _add_push_y,
                _add_push_per = _add_push_per,
                _add_push_x_per = _add_push_x_per,
                _add_push_y_per = _add_push_y_per,
                _add_time_stiff = _add_time_stiff,
                _add_time_stiff_per = _add_time_stiff_per,
                _add_time_stun = _add_time_stun
            };
        }

        /// <summary>
        /// Each non-null formula is evaluated for the owner with ao_factor, scaled by f_rate_add
        /// and truncated to int before being added, e.g. 37 at rate 0.5 adds 18. A rate of 0 adds
        /// nothing. add_damage_per is a float but also receives the truncated int.
        /// </summary>
        public void UpdateByFactor(ChrState cs_owner,GActObject.GAOFactor ao_factor, GADF_FxOnHit fx,float f_rate_add)
        {
            _count_apply_fx++;
            if (f_rate_add == 0)
                return;

            if (fx.pure_dmg != null) { add_pure_damage += (int)((fx.pure_dmg.Caculate(cs_owner, ao_factor)) * f_rate_add); }
            if (fx.dps != null) { add_dps += (int)(fx.dps.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.tech != null) { add_tech += (int)(fx.tech.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.damage_up != null) { add_damage_value += (int)((fx.damage_up.Caculate(cs_owner, ao_factor)) * f_rate_add); }
            if (fx.damage_up_per != null) { add_damage_per += (int)((fx.damage_up_per.Caculate(cs_owner, ao_factor)) * f_rate_add); }
            if (fx.def != null) { add_def += (int)(fx.def.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.cri_atk != null) { add_cri_atk += (int)(fx.cri_atk.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.cri_sk != null) { add_cri_sk += (int)(fx.cri_sk.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.cri_def_atk != null) { add_cri_def_atk += (int)(fx.cri_def_atk.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.cri_def_sk != null) { add_cri_def_sk += (int)(fx.cri_def_sk.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.cri_rate != null) { add_cri_rate += (int)(fx.cri_rate.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.push_x != null) { _add_push_x += (int)(fx.push_x.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.push_x_per != null) { _add_push_x_per += (int)(fx.push_x_per.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.push_y != null) { _add_push_y += (int)(fx.push_y.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.push_y_per != null) { _add_push_y_per += (int)(fx.push_y_per.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.push_per != null) { _add_push_per += (int)(fx.push_per.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.time_stiff != null) { _add_time_stiff += (int)(fx.time_stiff.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.time_stiff_per != null) { _add_time_stiff_per += (int)(fx.time_stiff_per.Caculate(cs_owner, ao_factor) * f_rate_add); }
            if (fx.time_stun != null) { _add_time_stun += (int)(fx.time_stun.Caculate(cs_owner, ao_factor) * f_rate_add); }
        }
        /// <summary>
        /// 으~~~~~~~악 모두 수집하고 나서 apply필수~
        /// </summary>
        public void RecalcSubOption()
        {
            // Percents scale the values present before this call, since totals are added only at
            // the end. Example: pushX 10 with _add_push_x 5, _add_push_x_per 20 and _add_push_per
            // 10 gives 5 + 2 + 1, so pushX becomes 18. Accumulators are not cleared, so a second
            // call adds them again; call it once, after the base values are set.
            float plus_push_x = 0;
            float plus_push_y = 0;

            if (_add_push_x != 0)
            {
                plus_push_x += _add_push_x;
            }
            if (_add_push_x_per != 0)
            {
                plus_push_x += ((float)_add_push_x_per / 100f) * pushX;
            }
                
            if (_add_push_y != 0)
            {
                plus_push_y += _add_push_y;
            }
            if (_add_push_y_per != 0)
            {
                plus_push_y += ((float)_add_push_y_per / 100f) * pushY;
            }

            if (_add_push_per != 0)
            {
                plus_push_x += ((float)_add_push_per / 100f) * pushX;
                plus_push_y += ((float)_add_push_per / 100f) * pushY;
            }

            pushX += plus_push_x;
            pushY += plus_push_y;

            int plus_time_stiff = 0;
            if (_add_time_stiff != 0)
            {
                plus_time_stiff += _add_time_stiff;
            }
            if (_add_time_stiff_per != 0)
            {
                // The percent share is truncated: stiffTime 30 with 50 percent adds 15, with 5
                // percent adds 1.
                plus_time_stiff += (int)((((float)_add_time_stiff_per / 100f) * ((float)stiffTime)));
            }

            stiffTime += plus_time_stiff;

            int plus_time_stun = 0;
            if(_add_time_stun != 0)
            {
                plus_time_stun += _add_time_stun;
            }
            stunFrame += plus_time_stun;
        }

        public bool GetCritical(bool bIsSkill, ChrState attackerCs, ChrState victimCs)
        {
            if (attackerCs == null)
                return false;
            if (victimCs == null)
                return false;
            int iAttackerPow = 0;
            int iDiffenderAmor = 0;
            // Basic attacks use the Atk critical stats and skills the Sk ones, each plus the
            // bonuses collected here.
            if (!bIsSkill)
            {
                //기본공격 일때
                iAttackerPow = attackerCs.criticalAtk + add_cri_atk;
                iDiffenderAmor = victimCs.criticalDefAtk + add_cri_def_atk;
            }
            else
            {
                //스킬공격일때
                iAttackerPow = attackerCs.criticalSk + add_cri_sk;
                iDiffenderAmor = victimCs.criticalDefSk + add_cri_def_sk;
            }

            // Chance in percent from the stat gap, scaled down by victim level and truncated.
            // Example: level 20 makes the divisor 400, so a gap of 200 gives 200 / 400 * 0.6 * 100
            // = 30.
            int iChance = (int)(((iAttackerPow - iDiffenderAmor) / (400 * System.Math.Pow(1.2, (victimCs.level / 20) - 1)) * 0.6) * 100);

            // Range(0, 100) yields 0 to 99, so a chance of 30 succeeds on 30 of 100 values; 100 or
            // more always crits and 0 or less never does.
            return iChance > 0 && Random.Range(0, 100) < iChance;
        }

        public int GetDamage(ChrState attackerCs, ChrState def_cs,SetDamageInfo sd, double elementRate, bool isCritical)
        {
            // The attacker's level, not a power stat, scales defense, and a null attacker counts
            // as level 1. Integer division makes levels 20 to 39 share exponent 0.
            int iAtkPow = attackerCs != null ? attackerCs.level : 1;

            // 방어력 계산 150309 : 방어력 팩터 삭제
            int iDifPow = (def_cs != null ? def_cs.def: 0) + add_def;
            // Example: level 20 and def 200 give 200 / 400 * 0.6 = 0.3; def 800 would give 1.2,
            // capped to 0.6 below.
            double deffenceRate = (((double)iDifPow) / (400 * System.Math.Pow(1.2, (iAtkPow / 20) - 1))) * 0.6;
            if (deffenceRate < 0)
                deffenceRate = 0;
            if (deffenceRate > 0.6)
                deffenceRate = 0.6;

            // 계산된 대미지의 대미지감소
            int i_damage_original = sd.GetDamage(add_dps, add_tech);
            int i_damage_last = i_damage_original;
            if (add_damage_per != 0)
            {
                i_damage_last = i_damage_last + ((int)(i_damage_last * (add_damage_per / 100)));
            }
            i_damage_last = i_damage_last + +add_damage_value;

            // Worked example: 1000 base with add_damage_per 10 gives 1100, plus add_damage_value
            // 100 gives 1200; defense 0.6 and element 0 give 480; a critical with criticalRate 20
            // adds half for 720; add_pure_damage 30 gives 750.
            int iDamage = (int)((i_damage_last) * (1 - deffenceRate) * (1 - elementRate));
            int i_cri_rate = add_cri_rate + (attackerCs != null ? attackerCs.criticalRate : 0);
            if (isCritical)
            {
                // 20 percent of criticalRate gives 0.3 + 0.2 = 0.5, so the damage grows by half.
                float f_cri_rate = RATE_ADD_CRI + i_cri_rate / 100f;
                iDamage = iDamage + (int)(iDamage * f_cri_rate);
            }
            if(sd.rate_damage != 1)
                iDamage = (int)(iDamage * sd.rate_damage);
            
            // Added last, so defense, element, critical and rate_damage never change it.
            if (add_pure_damage != 0)
            {
                iDamage = iDamage + add_pure_damage;
            }
            return iDamage;
        }

        void LogOptionsDmg(ChrState cs_atk,ChrState cs_def, int i_dmg_org, bool isCritical, int i_damage_last, double deffenceRate, double elementRate)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (cs_atk != null) { sb.Append("Chr ATK : " + cs_atk.name + "(" + cs_atk.tid + ")\r\n"); }
            if (cs_def != null) { sb.Append("Chr DEF : " + cs_def.name + "(" + cs_def.tid + ")\r\n"); }
            sb.Append("Damage Original : " + i_dmg_org + "\r\n");
            sb.Append("Damage Last : " + i_damage_last + "(cri:" + (isCritical?"yes":"no") + ")\r\n");
            sb.Append("Damage Last : " + i_damage_last + "(cri:" + (isCritical ? "yes" : "no") + ")\r\n");
            sb.Append("deffenceRate : " + deffenceRate + "/ elementRate : " + elementRate + "\r\n");
            if (add_dps != 0) { sb.Append("AddDps : " + add_dps + "\r\n"); }
            if (add_tech != 0) { sb.Append("AddTech : " + add_tech + "\r\n"); }
            if (add_damage_per != 0) { sb.Append("AddDamagePer : " + add_damage_per + "\r\n"); }
            if (add_damage_value != 0) { sb.Append("AddDamageValue : " + add_damage_value + "\r\n"); }
            if (add_pure_damage != 0) { sb.Append("PureDamage : " + add_pure_damage + "\r\n"); }
            if (add_cri_atk != 0) { sb.Append("criticalAtk : " + add_cri_atk + "\r\n"); }
            if (add_cri_sk != 0) { sb.Append("criticalSk : " + add_cri_sk + "\r\n"); }
            if (add_cri_def_atk != 0) { sb.Append("criticalDefAtk : " + add_cri_def_atk + "\r\n"); }
            if (add_cri_def_sk != 0) { sb.Append("criticalDefSk : " + add_cri_def_sk + "\r\n"); }
            if (add_cri_rate != 0) { sb.Append("criticalRate : " + add_cri_rate + "\r\n"); }
            if (_add_push_x != 0) { sb.Append("push_x : " + _add_push_x + "\r\n"); }
            if (_add_push_x_per != 0) { sb.Append("push_x_per : " + _add_push_x_per + "\r\n"); }
            if (_add_push_y != 0) { sb.Append("push_y : " + _add_push_y + "\r\n"); }
            if (_add_push_y_per != 0) { sb.Append("push_y_per : " + _add_push_y_per + "\r\n"); }
            if (_add_push_per != 0) { sb.Append("push_per : " + _add_push_per + "\r\n"); }
            if (_add_time_stiff != 0) { sb.Append("time_stiff : " + _add_time_stiff + "\r\n"); }
            if (_add_time_stiff_per != 0) { sb.Append("time_stiff_per : " + _add_time_stiff_per + "\r\n"); }
            if (_add_time_stun != 0) { sb.Append("time_stun : " + _add_time_stun + "\r\n"); }
            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Overwrites the base values RecalcSubOption scales and leaves the bonus accumulators
        /// untouched, so it belongs before RecalcSubOption.
        /// </summary>
        public void SetOptionsFromSetDamageInfo(SetDamageInfo sd)
        {
            pushX = sd.pushX;
            pushY = sd.pushY;
            _impactType = sd.impactType;
            pauseTime = sd.pauseTime;
            stiffTime = sd.stiffTime;
            absolutePulseLv = sd.absolutePulseLv;
            absolutePushLv = sd.absolutePushLv;
            absoluteStiffLv = sd.absoluteStiffLv;
            hitAllPause = sd.hitAllPause;
            stunFrame = sd.stunFrame;
        }

        /// <summary>
        /// Like SetOptionsFromSetDamageInfo but pauseTime keeps its current value, and the impact
        /// type is cast from the source field.
        /// </summary>
        public void SetOptionsFromSizeSpecial(SizeSpecial ss)
        {
            pushX = ss.pushX;
            pushY = ss.pushY;
            _impactType = (IMPACT_TYPE)ss.impactType;
            stiffTime = ss.stiffTime;
            absolutePulseLv = ss.absolutePulseLv;
            absolutePushLv = ss.absolutePushLv;
            absoluteStiffLv = ss.absoluteStiffLv;
            hitAllPause = ss.hitAllPause;
            stunFrame = ss.stunFrame;
        }
    }
}
