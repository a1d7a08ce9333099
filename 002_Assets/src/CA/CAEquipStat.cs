/*
 * Holds one equipment stat block and the helpers that read, list, copy, sum and compare it. Get
 * maps each EquipStatType value to a field. The toughness and attribute-defence parts are reached
 * by index through GetAt and SetAt, and Clone and Add loop over those indices using COUNT_TOUGH
 * and COUNT_ATTR_DEF. GetStats lists the nonzero stats of one block, while GetStatRanges pairs a
 * minimum block with a maximum block for each stat. CAStatTough stores the two toughness values
 * and can fill them from an int array by index.
 */
using System;

using Zenbenia.Json;
using Zenbenia.Util;
using Zenbenia.Debugs;

using Newtonsoft.Json.Linq;

namespace CA
{
    public class CAEquipStat
    {
		/// <summary>
		/// pulse has no backing field, so Get returns 0 for it and GetStats never lists it.
		/// </summary>
		public enum EquipStatType
        {
            dps,
            def,
            hp,
            tech,
            pulse,
            move_speed,
            weight,
            tough_stiff,
            tough_regist,
            def_attr_0_strike,
            def_attr_1_slash,
            def_attr_2_fire,
            def_attr_3_ice,
            def_attr_4_lightning,
            def_attr_5_divine,
            def_attr_6_dark,
            cri_atk,
            cri_sk,
        }
        /// <summary>
        /// Loop bounds used by Clone and Add; they have to match the indices that GetAt and SetAt
        /// handle, since CAStatTough reads 0 and writes nothing for any index past 1.
        /// </summary>
        public const int COUNT_TOUGH = 2;
        public const int COUNT_ATTR_DEF = 7;

        public int Dps;
        public int Def;
        public int Hp;
        public int Tech;
        public int Movespeed;
        public int Weight;
        public CAStatTough tough = new CAStatTough();
        public CAStatAttrdef DefAttr = new CAStatAttrdef();
        public int CriAtk;
        public int CriSkill;
        /// <summary>
        /// Has no EquipStatType, so Get, GetStats and the range helpers never report it, though
        /// Clone copies it and Add sums it.
        /// </summary>
        public long Score;

		public CAEquipStat()
        {
        }

        /// <summary>
        /// Clones a1 and adds a2 into the copy, so neither input changes; Dps 10 combined with Dps
        /// 5 gives a new block with Dps 15.
        /// </summary>
        public static CAEquipStat Combine(CAEquipStat a1, CAEquipStat a2)
        {
            CAEquipStat ret = a1.Clone();
            ret.Add(a2);
            return ret;
        }

        /// <summary>
        /// Builds a range for each listed stat from the min and max blocks; pulse, cri_atk and
        /// cri_sk are not listed, so they never appear in the result.
        /// </summary>
        public static Dic<EquipStatType, GRangeInt> GetStatRanges(CAEquipStat min, CAEquipStat max)
        {
            Dic<EquipStatType, GRangeInt> dicStatRange = new Dic<EquipStatType, GRangeInt>();
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.dps);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.def);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.hp);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.tech);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.move_speed);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.weight);

            AddStatRangeLine(dicStatRange, min, max, EquipStatType.tough_stiff);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.tough_regist);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.def_attr_0_strike);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.def_attr_1_slash);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.def_attr_2_fire);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.def_attr_3_ice);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.def_attr_4_lightning);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.def_attr_5_divine);
            AddStatRangeLine(dicStatRange, min, max, EquipStatType.def_attr_6_dark);

            return dicStatRange;
        }
        static void AddStatRangeLine(Dic<EquipStatType, GRangeInt> dic, CAEquipStat min, CAEquipStat max, EquipStatType type)
        {
            GRangeInt range = GetStatRange(type, min, max);
            // Only ranges whose hasRange is true are stored, so the result can hold fewer entries
            // than the stats listed.
            if (range.hasRange)
                dic.Add(type, range);
        }
        /// <summary>
        /// min's value is the first bound and max's value the second, in that order, with no check
        /// that the first is the smaller.
        /// </summary>
        public static GRangeInt GetStatRange(EquipStatType type, CAEquipStat min, CAEquipStat max)
        {
            return new GRangeInt(min.Get(type), max.Get(type));
        }

        /// <summary>
        /// Adds only nonzero stats, in enum order; a block with Hp 50 and everything else 0 gives
        /// just {hp: 50}, and negative values are kept.
        /// </summary>
        public Dic<EquipStatType, int> GetStats()
        {
            Dic<EquipStatType, int> dicStat = new Dic<EquipStatType, int>();
            if (Dps != 0)
                dicStat.Add(EquipStatType.dps, Dps);
            if (Def != 0)
                dicStat.Add(EquipStatType.def, Def);
            if (Hp != 0)
                dicStat.Add(EquipStatType.hp, Hp);
            if (Tech != 0)
                dicStat.Add(EquipStatType.tech, Tech);
            if (Movespeed != 0)
                dicStat.Add(EquipStatType.move_speed, Movespeed);
            if (Weight != 0)
                dicStat.Add(EquipStatType.weight, Weight);

            if (tough.stiff != 0)
                dicStat.Add(EquipStatType.tough_stiff, tough.stiff);
            if (tough.regist != 0)
                dicStat.Add(EquipStatType.tough_regist, tough.regist);
            if (DefAttr.s0_strike != 0)
                dicStat.Add(EquipStatType.def_attr_0_strike, DefAttr.s0_strike);
            if (DefAttr.s1_slash != 0)
                dicStat.Add(EquipStatType.def_attr_1_slash, DefAttr.s1_slash);
            if (DefAttr.s2_fire != 0)
                dicStat.Add(EquipStatType.def_attr_2_fire, DefAttr.s2_fire);
            if (DefAttr.s3_ice != 0)
                dicStat.Add(EquipStatType.def_attr_3_ice, DefAttr.s3_ice);
            if (DefAttr.s4_lightning != 0)
                dicStat.Add(EquipStatType.def_attr_4_lightning, DefAttr.s4_lightning);
            if (DefAttr.s5_divine != 0)
                dicStat.Add(EquipStatType.def_attr_5_divine, DefAttr.s5_divine);
            if (DefAttr.s6_dark != 0)
                dicStat.Add(EquipStatType.def_attr_6_dark, DefAttr.s6_dark);

            if (CriAtk != 0)
                dicStat.Add(EquipStatType.cri_atk, CriAtk);
            if (CriSkill != 0)
                dicStat.Add(EquipStatType.cri_sk, CriSkill);

            return dicStat;
        }

        /// <summary>
        /// Maps each type to its field; pulse and any value outside the enum give 0.
        /// </summary>
        public int Get(EquipStatType t)
        {
            switch (t)
            {
                case EquipStatType.dps:
                    return Dps;
                case EquipStatType.def:
                    return Def;
                case EquipStatType.hp:
                    return Hp;
                case EquipStatType.tech:
                    return Tech;
                case EquipStatType.move_speed:
                    return Movespeed;
                case EquipStatType.weight:
                    return Weight;

                case EquipStatType.tough_regist:
                    return tough.regist;
                case EquipStatType.tough_stiff:
                    return tough.stiff;
                case EquipStatType.def_attr_0_strike:
                    return DefAttr.s0_strike;
                case EquipStatType.def_attr_1_slash:
                    return DefAttr.s1_slash;
                case EquipStatType.def_attr_2_fire:
                    return DefAttr.s2_fire;
                case EquipStatType.def_attr_3_ice:
                    return DefAttr.s3_ice;
                case EquipStatType.def_attr_4_lightning:
                    return DefAttr.s4_lightning;
                case EquipStatType.def_attr_5_divine:
                    return DefAttr.s5_divine;
                case EquipStatType.def_attr_6_dark:
                    return DefAttr.s6_dark;


                case EquipStatType.cri_atk:
                    return CriAtk;
                case EquipStatType.cri_sk:
                    return CriSkill;
            }

            return 0;
        }

		/// <summary>
		/// Copies every field including Score; the clone's tough and DefAttr are fresh objects from
		/// the field initialisers, filled by index, so changing the clone's parts leaves this block
		/// untouched.
		/// </summary>
		public CAEquipStat Clone()
		{
			CAEquipStat it = new CAEquipStat();
            it.Dps = Dps;
            it.Def = Def;
            it.Hp = Hp;
            it.Tech = Tech;
            it.Movespeed = Movespeed;
            it.Weight = Weight;
            for (int i = 0; i < COUNT_TOUGH; i++)
                it.tough.SetAt(i, tough.GetAt(i));
            for (int i = 0; i < COUNT_ATTR_DEF; i++)
                it.DefAttr.SetAt(i, DefAttr.GetAt(i));
            it.CriAtk = CriAtk;
            it.CriSkill = CriSkill;
            it.Score = Score;

            return it;
		}

		/// <summary>
		/// Adds st field by field into this block, summing tough and DefAttr index by index through
		/// GetAt and SetAt; st itself is not changed.
		/// </summary>
		public void Add(CAEquipStat st)
        {
            Dps += st.Dps;
            Def += st.Def;
            Hp += st.Hp;
            Tech += st.Tech;
            Movespeed += st.Movespeed;
            Weight += st.Weight;

            for (int i = 0; i < COUNT_TOUGH; i++)
                this.tough.SetAt(i, this.tough.GetAt(i) + st.tough.GetAt(i));
            for (int i = 0; i < COUNT_ATTR_DEF; i++)
                this.DefAttr.SetAt(i, this.DefAttr.GetAt(i) + st.DefAttr.GetAt(i));
            CriAtk += st.CriAtk;
            CriSkill += st.CriSkill;
            Score += st.Score;
        }
    }

    /// <summary>
    /// Two toughness values reachable by name or by index: index 0 is stiff and index 1 is regist.
    /// </summary>
    [System.Serializable]
    public class CAStatTough
    {
        public const int MAX_COUNT = 2;

        public int stiff = 0;
        public int regist = 0;

        public CAStatTough() { }
        /// <summary>
        /// Creates a block and fills it through Parse; a null array leaves both values at 0.
        /// </summary>
        public static CAStatTough New(int[] arr)
        {
            CAStatTough c = new CAStatTough();
            c.Parse(arr);
            return c;
        }
        /// <summary>
        /// Returns a new block holding the sums, leaving both inputs as they were.
        /// </summary>
        public static CAStatTough Combine(CAStatTough a1, CAStatTough a2)
        {
            return new CAStatTough()
            {
                stiff = a1.stiff + a2.stiff,
                regist = a1.regist + a2.regist
            };
        }
        /// <summary>
        /// Copies arr[i] into index i: a null array changes nothing, a shorter array leaves the
        /// later value as it was, and entries past index 1 are dropped, so {3, 4, 9} gives stiff 3
        /// and regist 4.
        /// </summary>
        public void Parse(int[] arr)
        {
            if (arr == null)
                return;

            for (int i = 0; i < arr.Length; i++)
            {
                this.SetAt(i, arr[i]);
            }
        }
        public void SetAt(int idx, int v)
        {
            switch (idx)
            {
                case 0:
                    this.stiff = v;
                    break;
                case 1:
                    this.regist = v;
                    break;
            }
        }
        /// <summary>
        /// Index 0 reads stiff, index 1 reads regist, and any other index gives 0.
        /// </summary>
        public int GetAt(int idx)
        {
            switch (idx)
            {
                case 0:
                    return this.stiff;
                case 1:
                    return this.regist;
            }
            return 0;
        }
    }
}
