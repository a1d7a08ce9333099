/*
 * Evaluates text formulas against a character's stats and returns an int. Parse hands the string
 * to CsChrFomula, whose base builds a node tree through the CreateInstance hooks; each token
 * becomes either a named variable node or a number. Both Caculate overloads first fill the one
 * CalcTarget the instance owns with a character and option values, then run CaculateChr, and
 * GetValue reads those values back at each variable node. ACUtil holds standalone helpers for
 * element flags, box overlap and the horizontal gap between two bodies.
 */
using System;
using System.Linq;
using Zenbenia.Util;
using UnityEngine;

namespace CA.Act {
    public class ACCalculator {

        /// <summary>
        /// Root of the parsed formula, created once in the constructor and reused by every
        /// evaluation.
        /// </summary>
        CsChrFomula _stacks = null;
        /// <summary>
        /// Single evaluation context shared by all calls on this instance; each Caculate rewrites
        /// every option field, cs and the flag before evaluating, so no value carries over between
        /// calls, but overlapping evaluations on one instance would overwrite each other's inputs.
        /// </summary>
        CalcTarget _calc_target = new CalcTarget();

        private ACCalculator(string fomula)
        {
            _stacks = new CsChrFomula(fomula);
        }

        /// <summary>
        /// Only way to build an instance; the formula text is handed over once and every later
        /// Caculate call reuses the same tree.
        /// </summary>
        public static ACCalculator Parse(string fomula)
        {
            return new ACCalculator(fomula);
        }

        /// <summary>
        /// Writes through this property change the shared _calc_target, not a copy.
        /// </summary>
        private AddValues options { get { return _calc_target.option; } }

        /// <summary>
        /// Evaluates with explicit bonuses: v1 to v3 are forced to 0 and the character's
        /// factor_value is always included for Dps and Tech. The double result is cast to int,
        /// which truncates toward zero, so 12.9 becomes 12 and -2.5 becomes -2.
        /// </summary>
        public int Caculate(ChrState chr, int i_quality = 0, int i_add_dps = 0, int i_add_tech = 0, int i_damage_result = 0)
        {
            options.quality= i_quality;
            options.add_dps= i_add_dps;
            options.add_tech= i_add_tech;
            options.v1 = 0;
            options.v2 = 0;
            options.v3 = 0;
            options.damage = i_damage_result;

            _calc_target.cs = chr;
            _calc_target.isUseChrFactorValue = true;
            return (int)_stacks.CaculateChr(_calc_target);
        }

        /// <summary>
        /// A null factor zeroes quality, v1 to v3 and damage. add_dps and add_tech are always 0 on
        /// this path, so Dps and Tech see only the character's own value plus, when
        /// b_use_chr_factor_value is true, its factor_value.
        /// </summary>
        public int Caculate(ChrState chr,CA.GActObject.GAOFactor f, bool b_use_chr_factor_value = true)
        {
            options.quality= f != null ? f.quality : 0;
            options.add_dps = 0;
            options.add_tech = 0;
            options.v1 = ((f != null ? f.v1 : 0));
            options.v2 = ((f != null ? f.v2 : 0));
            options.v3 = ((f != null ? f.v3 : 0));
            options.damage = ((f != null ? f.damage_result : 0));

            _calc_target.cs = chr;
            _calc_target.isUseChrFactorValue = b_use_chr_factor_value;
            return (int)_stacks.CaculateChr(_calc_target);
        }

        /// <summary>
        /// Per-call inputs that formulas reach through the Quality, v1, v2, v3 and Damage tokens;
        /// add_dps and add_tech have no token of their own and are folded into Dps and Tech.
        /// </summary>
        public class AddValues
        {
            public int add_dps;
            public int add_tech;
            public int quality;
            public int damage;
            public int v1;
            public int v2;
            public int v3;
        }
        /// <summary>
        /// The character may be null, in which case every character variable reads 0.
        /// </summary>
        public class CalcTarget
        {
            public ChrState cs;
            public AddValues option = new AddValues();
            public bool isUseChrFactorValue;
        }

        //계수 시스템
        public class CsChrFomula : GFomulaString<CalcTarget>
        {
            /// <summary>
            /// Explicit values agree with the implicit numbering, e.g. v3 is 93 so Damage = 94;
            /// changing an explicit value shifts the unnumbered members that follow it.
            /// </summary>
            public enum CHR_VALUE_TYPE
            {
                none =0,
                RawDps = 1,
                RawDef,
                RawHp = 3,
                RawTech,
                Dps = 5,
                Def,
                Hp,
                Tech,
                Weight,
                Movespeed,
                Tier = 11,
                Lv,
                Quality,
                HpReduce,
                HpRemain,
                Approach,
                v1 = 91,
                v2,
                v3,
                Damage = 94,
                Random,
            }

            /// <summary>
            /// Only meaningful on nodes made by the CHR_VALUE_TYPE constructor; other nodes keep
            /// none.
            /// </summary>
            public readonly CHR_VALUE_TYPE character_value_type;
            protected CsChrFomula(CHR_VALUE_TYPE v) : base(1, 0) { character_value_type = v;}
            public CsChrFomula(string fomula) : base(fomula) { }
            protected CsChrFomula(byte i_calc_type) : base(i_calc_type) { }
            protected CsChrFomula(double d) : base(d) { }
            protected CsChrFomula(System.Collections.Generic.List<GFomulaString<CalcTarget>> arr) : base(arr) { }
            /// <summary>
            /// Names are matched exactly and case-sensitively, so "dps" is not Dps; anything else
            /// is read as an invariant-culture number, so "1.5" gives 1.5 whatever the device
            /// locale. When parsing fails TryParse leaves d at 0, so an unknown or misspelled name
            /// silently evaluates to 0.
            /// </summary>
            protected override GFomulaString<CalcTarget> CreateInstance(string s)
            {
                switch (s) {
                case "RawDps": return new CsChrFomula(CHR_VALUE_TYPE.RawDps);
                case "RawDef": return new CsChrFomula(CHR_VALUE_TYPE.RawDef);
                case "RawHp": return new CsChrFomula(CHR_VALUE_TYPE.RawHp);
                case "RawTech": return new CsChrFomula(CHR_VALUE_TYPE.RawTech);

                case "Dps": return new CsChrFomula(CHR_VALUE_TYPE.Dps);
                case "Def": return new CsChrFomula(CHR_VALUE_TYPE.Def);
                case "Hp": return new CsChrFomula(CHR_VALUE_TYPE.Hp);
                case "HpRemain": return new CsChrFomula(CHR_VALUE_TYPE.HpRemain);
                case "HpReduce": return new CsChrFomula(CHR_VALUE_TYPE.HpReduce);
                case "Tech": return new CsChrFomula(CHR_VALUE_TYPE.Tech);
                case "Weight": return new CsChrFomula(CHR_VALUE_TYPE.Weight);
                case "Movespeed": return new CsChrFomula(CHR_VALUE_TYPE.Movespeed);
                case "Tier": return new CsChrFomula(CHR_VALUE_TYPE.Tier);
                case "Lv": return new CsChrFomula(CHR_VALUE_TYPE.Lv);
                case "Approach": return new CsChrFomula(CHR_VALUE_TYPE.Approach);

                case "Quality": return new CsChrFomula(CHR_VALUE_TYPE.Quality);


                    case "v1": return new CsChrFomula(CHR_VALUE_TYPE.v1);
                    case "v2": return new CsChrFomula(CHR_VALUE_TYPE.v2);
                    case "v3": return new CsChrFomula(CHR_VALUE_TYPE.v3);
                    case "Damage": return new CsChrFomula(CHR_VALUE_TYPE.Damage);

                    case "Random": return new CsChrFomula(CHR_VALUE_TYPE.Random);
                }
                double d = 0;
                double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);
                return new CsChrFomula(d);
            }
            /// <summary>
            /// Nodes with stack_type 1 read a character or option value. Example for Dps: dps 100,
            /// add_dps 20 and factor_value.dps 30 give 150, or 120 with isUseChrFactorValue false.
            /// A type not listed in the switch falls through to the later checks.
            /// </summary>
            public override double GetValue(CalcTarget ct)
            {
                if(this.stack_type == 1)
                {
                    var cs = ct.cs;
                    switch (character_value_type)
                    {
                        case CHR_VALUE_TYPE.Def: return cs != null ? cs.def : 0f; //방어력
                        case CHR_VALUE_TYPE.Dps: return ((cs != null) ? cs.dps : 0) + ct.option.add_dps + ((ct.isUseChrFactorValue && cs != null) ? cs.factor_value.dps : 0);
                        case CHR_VALUE_TYPE.Tech: return ((cs != null) ? cs.tech : 0) + ct.option.add_tech + ((ct.isUseChrFactorValue && cs != null) ? cs.factor_value.tech : 0);
                        case CHR_VALUE_TYPE.Tier: return cs != null ? cs.tier : 0f;
                        
                        case CHR_VALUE_TYPE.RawDps: return (cs != null) ? cs.RawDps : 0;
                        case CHR_VALUE_TYPE.RawDef: return (cs != null) ? cs.RawDef : 0;
                        case CHR_VALUE_TYPE.RawHp: return (cs != null) ? cs.RawHp : 0;
                        case CHR_VALUE_TYPE.RawTech: return (cs != null) ? cs.RawTech : 0;
                        
                        case CHR_VALUE_TYPE.Hp: return cs != null ? cs.hpMax : 0f; //최대생명력
                        case CHR_VALUE_TYPE.HpReduce: return cs != null ? cs.hp_reduce : 0f; //소모 생명력
                        case CHR_VALUE_TYPE.HpRemain: return cs != null ? cs.hp_remain : 0f; //잔여 생명력

                        case CHR_VALUE_TYPE.Weight: return cs != null ? cs.weight : 0f;//무게
                        case CHR_VALUE_TYPE.Movespeed: return cs != null ? cs.moveSpeed : 0f;//이동속도
                        case CHR_VALUE_TYPE.Lv: return cs != null ? cs.level : 0f;//레벨
                        case CHR_VALUE_TYPE.Approach: return cs != null ? cs.Approach : 0f;//접근성
                        //임시 옵션값
                        case CHR_VALUE_TYPE.Quality: {


                                return (double)ct.option.quality;
                            }
                        //계수 옵션값
                        case CHR_VALUE_TYPE.v1: return (double)ct.option.v1;
                    case CHR_VALUE_TYPE.v2: return (double)ct.option.v2;
                    case CHR_VALUE_TYPE.v3: return (double)ct.option.v3;
                    case CHR_VALUE_TYPE.Damage: return (double)ct.option.damage;
                    // Range with int arguments excludes the upper bound, so this yields an integer
                    // from 0 to 99, different on each evaluation.
                    case CHR_VALUE_TYPE.Random: return UnityEngine.Random.Range(0,100);
                    }
                }
                // Nodes with stack_type 4 are evaluated through Caculate instead of the base value
                // lookup.
                if(this.stack_type == 4)
                {
                    return this.Caculate(ct);
                }
                return base.GetValue(ct);
            }

            /// <summary>
            /// The CalcTarget must already be filled, since GetValue reads it while evaluating.
            /// </summary>
            public double CaculateChr(CalcTarget chr)
            {
                return Caculate(chr);
            }
            public double CaculateFromDamage(CalcTarget chr, int i_quality,int i_damage)
            {
                return Caculate(chr);
            }

        /// <summary>
        /// Factory overrides so nodes the base builds from a list or a byte are also CsChrFomula
        /// and use this GetValue.
        /// </summary>
        protected override GFomulaString<CalcTarget> CreateInstance(System.Collections.Generic.List<GFomulaString<CalcTarget>> arr)
        {
            return new CsChrFomula(arr);
        }

        protected override GFomulaString<CalcTarget> CreateInstance(byte i_calc_type)
        {
            return new CsChrFomula(i_calc_type);
        }
    }
    }

    public static class ACUtil {
		/// <summary>
		/// 속성오브젝트 배열을 bool 배열로 변환
		/// </summary>
		/// <returns>The element array.</returns>
		/// <param name="arr">Arr.</param>
		public static bool[] ConvertElementArray(int[] arr){
			// Id n sets slot n-1, so only ids 1 to 7 count; others are ignored, duplicates set the
			// same slot again and a null array returns all false. Example: {1, 3, 9} sets slots 0
			// and 2.
			bool[] reV = new bool[7]; //0~6
			if (arr != null) {
				for( int i = 0, c = arr.Length;i < c;i++) {
					int k = arr [i] - 1;
					if (k >= 0 && k < reV.Length) {
						reV[k] = true;
					}
				}
			}
			return reV;
		}

		/// <summary>
		/// 두 오브젝트의 충돌을 체크한다
		/// </summary>
		/// <returns><c>true</c>, if check was crashed, <c>false</c> otherwise.</returns>
		/// <param name="MyPosition">My position.</param>
		/// <param name="MyRange">My range.</param>
		/// <param name="ViX">Vi x.</param>
		/// <param name="ViY">Vi y.</param>
		/// <param name="ViXr">Vi xr.</param>
		/// <param name="ViYr">Vi yr.</param>
		public static bool CrashCheck(Vector2 MyPosition, Vector2 MyRange, float ViX, float ViY, float ViXr, float ViYr) { return CrashCheck(MyPosition.x, MyPosition.y, MyRange.x, MyRange.y, ViX, ViY, ViXr, ViYr); }

		/// <summary>
		/// 두 오브젝트의 충돌을 체크한다
		/// </summary>
		/// <returns><c>true</c>, if check was crashed, <c>false</c> otherwise.</returns>
		/// <param name="MyX">My x.</param>
		/// <param name="MyY">My y.</param>
		/// <param name="MyXr">My xr.</param>
		/// <param name="MyYr">My yr.</param>
		/// <param name="ViX">Vi x.</param>
		/// <param name="ViY">Vi y.</param>
		/// <param name="ViXr">Vi xr.</param>
		/// <param name="ViYr">Vi yr.</param>
		public static bool CrashCheck(float MyX, float MyY, float MyXr, float MyYr, float ViX, float ViY, float ViXr, float ViYr) {
			bool crashed = false;
			// The victim's vertical half-size is added to ours and the victim rect still uses it,
			// so vertically they overlap when centres are under MyYr + 2*ViYr apart, while
			// horizontally the limit is MyXr + ViXr. Example: MyYr 1 and ViYr 2 allow a vertical
			// gap under 5.
			MyYr = MyYr + ViYr;
			Rect MyRect = new Rect(MyX - MyXr, MyY - MyYr, MyXr * 2, MyYr * 2);
			Rect ViRect = new Rect(ViX - ViXr, ViY - ViYr, ViXr * 2, ViYr * 2);
			// allowInverse true lets rects with negative width or height, from negative
			// half-sizes, still be compared.
			crashed = MyRect.Overlaps(ViRect, true);
			return crashed;
		}

		/// <summary>
		/// 두 충돌체 X값의 거리를 구한다.
		/// </summary>
		/// <returns>The for approach.</returns>
		/// <param name="myX">My x.</param>
		/// <param name="myWidth">My width.</param>
		/// <param name="eneX">Ene x.</param>
		/// <param name="eneWidth">Ene width.</param>
		public static float Distance4Approach(float myX, float myWidth, float eneX, float eneWidth) {
			// Positions are centres and widths are half-widths, so each body spans x - width to x
			// + width; if any check finds a centre or one of our edges strictly inside the other
			// span, the gap is 0.
			if ((eneX - eneWidth < myX && myX < eneX + eneWidth) || (myX - myWidth < eneX && eneX < myX + myWidth)) {
				return 0;
			}
			if (eneX - eneWidth < myX - myWidth && myX - myWidth < eneX + eneWidth) {
				return 0;
			}
			if (eneX - eneWidth < myX + myWidth && myX + myWidth < eneX + eneWidth) {
				return 0;
			}
			// Otherwise the gap is the smaller of our right edge to their left edge and our left
			// edge to their right edge. Example: us at 0 width 1 and them at 5 width 1 give
			// min(|1-4|, |-1-6|) = 3.
			float distance1 = Mathf.Abs((myX + myWidth) - (eneX - eneWidth));
			float distance2 = Mathf.Abs((myX - myWidth) - (eneX + eneWidth));
			return Mathf.Min(distance1, distance2);
		}
	}

}
