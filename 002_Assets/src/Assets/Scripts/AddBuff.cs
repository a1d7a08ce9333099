/*
 * Holds one buff or state-change definition loaded as plain fields and turns it into concrete
 * numbers for a character. Each of the three values and the duration comes from its fixed field
 * when that field is nonzero. Otherwise it comes from a formula string, parsed once into an
 * ACCalculator and evaluated against the character state and a quality level, then capped by the
 * matching limit when that limit is nonzero. CheckRecv decides whether a target may receive the
 * buff: it rejects null, empty or certain states, then filters on element, tribe, weight and size
 * lists.
 */
using Zenbenia.Util;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CA.Act
{
    /** change parameter or state */
    public class AddBuff
    {
        /// <summary>
        /// ExData.ActionData compares type with this constant, together with targetAlly, to flag an
        /// action as healing allies.
        /// </summary>
        public const string TYPE_HEAL = "heal";

        public string type = string.Empty;
        #region [param]
        public int Number;
        public int GID_chr
        {
            get;
            set;
        }
        public string timeFormula = string.Empty;
        public string valueFormula = string.Empty;
        public string valueFormula_2 = string.Empty;
        public string valueFormula_3 = string.Empty;
        public int time;
        public int timeLimit;
        public int[] elementType;
        public bool targetAlly;
        public bool targetEnemy;
        public bool targetHit;
        public bool targetSolo;
        public int[] recv_elements;
        public string[] recv_tribe;
        public int[] recv_attackRange;
        public int[] recv_weight;
        public int[] recv_size;

        #endregion
        #region [value]
        public int value;
        public int valueLimit;

        public int value_2;
        public int valueLimit_2;

        public int value_3;
        public int valueLimit_3;


        public SOUND_EVENT sound;
        public bool dmgRemove;
        #endregion

        /// <summary>
        /// Parsed calculators cached by the properties below; each is built from its formula on
        /// first use, so editing a formula string after the first Get call does not change later
        /// results.
        /// </summary>
        private ACCalculator _valueCalc;
        private ACCalculator _valueCalc_2;
        private ACCalculator _valueCalc_3;
        private ACCalculator _timeCalc;

        private ACCalculator valueCalc
        {
            get
            {
                if (_valueCalc == null)
                {
                    _valueCalc = ACCalculator.Parse(valueFormula);
                }
                return _valueCalc;
            }
        }

        private ACCalculator valueCalc_2
        {
            get
            {
                if (_valueCalc_2 == null)
                {
                    _valueCalc_2 = ACCalculator.Parse(valueFormula_2);
                }
                return _valueCalc_2;
            }
        }

        private ACCalculator valueCalc_3
        {
            get
            {
                if (_valueCalc_3 == null)
                {
                    _valueCalc_3 = ACCalculator.Parse(valueFormula_3);
                }
                return _valueCalc_3;
            }
        }

        private ACCalculator timeCalc
        {
            get
            {
                if (_timeCalc == null)
                {
                    _timeCalc = ACCalculator.Parse(timeFormula);
                }
                return _timeCalc;
            }
        }

        public void PlaySound()
        {
            if (sound != null) sound.Play();
        }

        /// <summary>
        /// A nonzero value wins over the formula, so the formula is never parsed while value is
        /// set. Example: value 0, formula yielding 150 and valueLimit 100 give 100; with valueLimit
        /// 0 the 150 is returned unchanged. Only an upper cap applies, so a negative result passes
        /// through.
        /// </summary>
        public int GetValue(ChrState cs, int i_quality)
        {
            int i = value != 0 ? value : valueCalc.Caculate(cs, i_quality, 0, 0, 0);
            if (valueLimit != 0 && i > valueLimit) i = valueLimit;
            return i;
        }

        /// <summary>
        /// Same rule as GetValue, using value_2, valueFormula_2 and valueLimit_2.
        /// </summary>
        public int GetValue2(ChrState cs, int i_quality)
        {
            int i = value_2 != 0 ? value_2 : valueCalc_2.Caculate(cs, i_quality, 0, 0, 0);
            if (valueLimit_2 != 0 && i > valueLimit_2) i = valueLimit_2;
            return i;
        }

        /// <summary>
        /// Same rule as GetValue, using value_3, valueFormula_3 and valueLimit_3.
        /// </summary>
        public int GetValue3(ChrState cs, int i_quality)
        {
            int i = value_3 != 0 ? value_3 : valueCalc_3.Caculate(cs, i_quality, 0, 0, 0);
            if (valueLimit_3 != 0 && i > valueLimit_3) i = valueLimit_3;
            return i;
        }

        /// <summary>
        /// Duration follows the same rule: a nonzero time is used as is, otherwise timeFormula is
        /// evaluated, and timeLimit caps the result when nonzero.
        /// </summary>
        public int GetTime(ChrState cs, int i_quality)
        {
            int i = time != 0 ? time : timeCalc.Caculate(cs, i_quality, 0, 0, 0);
            if (timeLimit != 0 && i > timeLimit) i = timeLimit;
            return i;
        }

        /// <summary>
        /// Clears the ally, enemy and solo flags so only targetHit stays set.
        /// </summary>
        public void SetTargetOnlyHit()
        {
            targetAlly = false;
            targetEnemy = false;
            targetHit = true;
            targetSolo = false;
        }

        /// <summary>
        /// Returns false at the first failing check. Each recv_ list restricts only when it passes
        /// GArray.Vaild; then the target's matching attribute must appear in it. Example: a
        /// recv_tribe holding two tribes rejects a target whose tribe is neither of them.
        /// </summary>
        public bool CheckRecv(ChrState targetCs, bool b_ignore_immune = false)
        {
            // Null or empty targets, and targets whose state is 1, 2 or 5, never receive the buff.
            if (targetCs == null || 
                targetCs.empty ||
                targetCs.state == 2 ||
                targetCs.state == 5 ||
                targetCs.state == 1)
            {
                return false;
            }

            if (GArray.Vaild(recv_elements) && System.Array.IndexOf(recv_elements, targetCs.elementAttackType) < 0)
            {
                // elementTypeが含まれない
                return false;
            }

            if (GArray.Vaild(recv_tribe) && System.Array.IndexOf(recv_tribe, targetCs.tribe) < 0)
            {
                // tribeが含まれない
                return false;
            }

            if (GArray.Vaild(recv_weight) && System.Array.IndexOf(recv_weight, targetCs.weight) < 0)
            {
                // weightが含まれない
                return false;
            }

            if (GArray.Vaild(recv_size) && System.Array.IndexOf(recv_size, targetCs.size) < 0)
            {
                // sizeが含まれない
                return false;
            }

            return true;
        }
    }
}
