/*
 * Holds a character's stats, skills, resistances, passives, tribe, size and critical values as
 * plain fields.
 */
using System.Collections.Generic;
using CA.Act;

namespace CA
{
    namespace Act
    {
        /// <summary>
        /// JSON official data
        /// </summary>
        public class Spec
        {
            public string spineFileName = string.Empty;
            /// <summary>
            /// Numeric fields start at -1 unless the data sets them, which keeps an unset value
            /// apart from a supplied 0.
            /// </summary>
            public int approach = -1;
            public int tier = -1;
            public int level = -1;
            public string name = string.Empty;
            public int dps = -1;
            public int def = -1;
            public int tech = -1;
            public int hp = -1;
            /// <summary>
            /// There is no default instance: skill, passive and immune stay null unless they are
            /// supplied.
            /// </summary>
            public Dictionary<string, AD_Skill> skill;
            public int weight = -1;
            public int moveSpeed = -1;
            /// <summary>
            /// Defaults to a one-element array holding -1, not to an empty array.
            /// </summary>
            public int[] elementResistance = { -1 };
            /// <summary>
            /// Unlike the other numbers, this one starts at 2 rather than -1.
            /// </summary>
            public int defaultElementAttack = 2;
            public int attackRange = -1;
            public int elementAttackType = -1;
            public string[] passive;
            public string[] immune;
            public string tribe = string.Empty;
            public int size = -1;

			/// <summary>
			/// 攻撃クリティカル
			/// </summary>
			public int criticalAtk = -1;

			/// <summary>
			/// スキルクリティカル
			/// </summary>
			public int criticalSk = -1;

			/// <summary>
			/// 受ける攻撃クリティカル
			/// </summary>
			public int criticalDefAtk = -1;

			/// <summary>
			/// 受けるスキルクリティカル
			/// </summary>
			public int criticalDefSk = -1;

            public int criticalRate = -1;
        }
    
    }
}
