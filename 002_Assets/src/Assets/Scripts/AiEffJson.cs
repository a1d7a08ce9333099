/*
 * Defines two data shapes for field effects: EffWall, a plain record of range, side, wall flag and
 * hit points, and EffFOE, which describes an area effect's damage, healing, buffs, range and
 * timing. EffFOE keeps formula strings and builds an ACCalculator from each only when its property
 * is first read, then caches it. The JToken buff lists are likewise converted into
 * GActData.GADBuffAdd arrays once, on first read. GetHeal ties the heal formulas together,
 * preferring the per-tick one.
 */
using Newtonsoft.Json.Linq;

namespace CA.Act
{
    public class EffWall
    {
        public int rangeX;
        public int rangeY;
        public bool isWall = true;
        public bool isEnemy;
        public int hp;
    }

    public class EffFOE
    {
        /// <summary>
        /// A formula of exactly "0" counts as no damage formula, as does null or empty.
        /// </summary>
        public bool hasDamageFormula
        {
            get
            {
                return string.IsNullOrEmpty(damageFormula) == false && damageFormula.Equals("0") == false;
            }
        }

        /// <summary>
        /// Built on first read and cached, so later changes to damageFormula are not picked up; the
        /// tick, heal and heal-tick calculators below follow the same pattern.
        /// </summary>
        public ACCalculator damageCalc
        {
            get
            {
                if (_damageCalc == null)
                {
                    _damageCalc = ACCalculator.Parse(damageFormula);
                }
                return _damageCalc;
            }
        }

        public bool has_damageTickFormula
        {
            get
            {
                return string.IsNullOrEmpty(damageTickFormula) == false;
            }
        }

        public ACCalculator damageTickCalc
        {
            get
            {
                if (_damageTickCalc == null)
                {
                    _damageTickCalc = ACCalculator.Parse(damageTickFormula);
                }
                return _damageTickCalc;
            }
        }

        public bool has_healFormula
        {
            get
            {
                return string.IsNullOrEmpty(healFormula) == false;
            }
        }

        public ACCalculator healCalc
        {
            get
            {
                if (_healCalc == null)
                {
                    _healCalc = ACCalculator.Parse(healFormula);
                }
                return _healCalc;
            }
        }

        public bool has_healTickFormula
        {
            get
            {
                return string.IsNullOrEmpty(healTickFormula) == false;
            }
        }

        public ACCalculator healTickCalc
        {
            get
            {
                if (_healTickCalc == null)
                {
                    _healTickCalc = ACCalculator.Parse(healTickFormula);
                }
                return _healTickCalc;
            }
        }

        /// <summary>
        /// Stays null while add_buff_ally is null; otherwise the JToken is converted once and the
        /// same array is returned on every later read.
        /// </summary>
        public GActData.GADBuffAdd[] add_buff_ally_parsed
        {
            get
            {
                if (add_buff_ally != null && _add_buff_ally_parsed == null)
                {
                    _add_buff_ally_parsed = GActData.GADBuffAdd.Create(add_buff_ally);
                }
                return _add_buff_ally_parsed;
            }
        }

        /// <summary>
        /// Same lazy conversion as add_buff_ally_parsed, applied to add_buff_enemy.
        /// </summary>
        public GActData.GADBuffAdd[] add_buff_enemy_parsed
        {
            get
            {
                if (add_buff_enemy != null && _add_buff_enemy_parsed == null)
                {
                    _add_buff_enemy_parsed = GActData.GADBuffAdd.Create(add_buff_enemy);
                }
                return _add_buff_enemy_parsed;
            }
        }

        /// <summary>
        /// hitMaxCount defaults to 12 when the data sets no value.
        /// </summary>
        public int hitMaxCount = 12;
        public int restCnt;
        public int tickInterval;
        public SOUND_EVENT sound;

        public int damage;
        public string damageFormula;
        private ACCalculator _damageCalc;
        public string damageTickFormula;
        private ACCalculator _damageTickCalc;

        public bool isAttract;

        public string healFormula;
        private ACCalculator _healCalc;

        public string healTickFormula;
        private ACCalculator _healTickCalc;
        public int healLimit;


        public int rangeX;
        public int rangeY;

        public int speedX;

        public int elementType;

        public int stiffTime;

        // 固有
        public AddBuff addBuffEnemy;
        public AddBuff addBuffAlly;

        // 複数指定可の
        public JToken add_buff_ally;
        /// <summary>
        /// Cache behind add_buff_ally_parsed; filled on the first read of that property.
        /// </summary>
        private GActData.GADBuffAdd[] _add_buff_ally_parsed;
        public JToken add_buff_enemy;
        private GActData.GADBuffAdd[] _add_buff_enemy_parsed;

        /// <summary>
        /// Uses healTickFormula when present, otherwise healFormula, otherwise 0, evaluating with
        /// the character state and zero for the other four arguments. The result is then clamped so
        /// it never exceeds healLimit.
        /// </summary>
        public int GetHeal(ChrState cs)
        {
            int value = 0;
            if (has_healTickFormula)
            {
                value = healTickCalc.Caculate(cs, 0, 0, 0, 0);
            }
            else if (has_healFormula)
            {
                value = healCalc.Caculate(cs, 0, 0, 0, 0);
            }

            if (value > healLimit)
            {
                value = healLimit;
            }

            return value;
        }
    }
}
