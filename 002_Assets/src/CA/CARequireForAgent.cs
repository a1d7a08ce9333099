/*
 * Decides whether an agent meets a set of optional filters and turns each filter into display
 * text. Check passes an agent only if every filter that is set contains the agent's matching value
 * and the agent's level reaches LimitLv. isEmpty reports when no filter is set at all. The
 * GetString methods join the entries of one filter with a delimiter, looking names up in the
 * tribe, agent-group and agent tables.
 */
using UnityEngine;

using System.Text;
using CaGameLib;

namespace CA
{
    public class CARequireForAgent
    {
        public CaGameLib.CONSTANT.ATTACK_RANGE[] range; // 근접, 원거리
        public CaGameLib.CONSTANT.ATTACK_TYPE[] attack_type; // 참조 타입 id, 공격유형
        public CaGameLib.CONSTANT.GENDER[] gender; // 성별
        public string[] tribe_tid; // 진화 라인이 다른 군
        public string[] group_tid; // 특정 정보단위 군
        public string[] tid; // 특정 tid
        /// <summary>
        /// Minimum level; 0 or less means no level requirement in both isEmpty and Check.
        /// </summary>
        public int LimitLv;

        public CARequireForAgent() { }


		/// <summary>
		/// True only when every array is null or empty and LimitLv is not positive; an empty array
		/// counts the same as null.
		/// </summary>
		public bool isEmpty
		{
            get
			{
                if (range                 != null && range.Length                 > 0)
				{
                    return false;
				}
                if (attack_type           != null && attack_type.Length           > 0)
				{
                    return false;
				}
                if (gender                != null && gender.Length                > 0)
				{
                    return false;
				}
                if (tribe_tid             != null && tribe_tid.Length             > 0)
				{
                    return false;
				}
                if (group_tid             != null && group_tid.Length             > 0)
				{
                    return false;
				}
                if (tid                   != null && tid.Length                   > 0)
				{
                    return false;
				}
                if (LimitLv > 0)
				{
                    return false;
				}

                return true;
			}
		}


        /// <summary>
        /// Filters combine with AND across fields and OR within one field. With range holding only
        /// one value and LimitLv 10, a level 12 agent whose config.Range is a different value fails
        /// on range alone; adding that value to range lets it pass, since 12 reaches 10.
        /// </summary>
        public bool Check(CAUO_Agent ag)
        {
            if (ag == null)
            {
                return false;
            }

            // 규칙 1. 해당 조건이 설정되어 있지 않으면 무한 패스
            if (range != null && range.Length > 0)
            {
                if (System.Array.IndexOf(range, ag.config.Range) < 0)
                {
                    return false;
                }
            }
            if (attack_type != null && attack_type.Length > 0)
            {
                if (System.Array.IndexOf(attack_type, ag.AttackType) < 0)
                {
                    return false;
                }
            }
            if (gender != null && gender.Length > 0)
            {
                if (System.Array.IndexOf(gender, ag.config.Gender) < 0)
                {
                    return false;
                }
            }
            if (tribe_tid != null && tribe_tid.Length > 0)
            {
                if (System.Array.IndexOf(tribe_tid, ag.config.TribeTid) < 0)
                {
                    return false;
                }
            }
            if (group_tid != null && group_tid.Length > 0)
            {
                if (System.Array.IndexOf(group_tid, ag.config.GroupTid) < 0)
                {
                    return false;
                }
            }
            // This filter compares the agent's own Tid, whereas the tribe and group filters
            // compare values from its config.
            if (tid != null && tid.Length > 0)
            {
                if (System.Array.IndexOf(tid, ag.Tid) < 0)
                {
                    return false;
                }
            }
            if (LimitLv > 0)
            {
                if (ag.Level < LimitLv)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gives null rather than an empty string when no attack type is set; otherwise the CAG
        /// texts are joined with the delimiter, giving "A, B" with the default.
        /// </summary>
        public string GetStringAttackType(string s_delimeter = ", ")
        {
            if (this.attack_type == null || this.attack_type.Length < 1)
                return null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0, i_end = this.attack_type.Length; i < i_end; i++)
            {
                if (i > 0)
                    sb.Append(s_delimeter);
                sb.Append(CAG.GetAttackTypeText(this.attack_type[i]));
                
            }
            return sb.ToString();
        }
        public string GetStringRange(string s_delimeter = ", ")
        {
            if (this.range == null || this.range.Length < 1)
                return null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0, i_end = this.range.Length; i < i_end; i++)
            {
                if (i > 0)
                    sb.Append(s_delimeter);
                sb.Append(CAG.GetRangeText(this.range[i]));
            }
            return sb.ToString();
        }
        public string GetStringGender(string s_delimeter = ", ")
        {
            if (this.gender == null || this.gender.Length < 1)
                return null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0, i_end = this.gender.Length; i < i_end; i++)
            {
                if (i > 0)
                    sb.Append(s_delimeter);
                sb.Append(CAG.GetGenderText(this.gender[i]));
            }
            return sb.ToString();
        }
        /// <summary>
        /// The delimiter is written before every entry after the first even when the tribe is not
        /// found, so a missing middle tribe leaves an empty slot, as in "Name1, , Name2".
        /// </summary>
        public string GetStringTribe(string s_delimeter = ", ")
        {
            if (this.tribe_tid == null || this.tribe_tid.Length < 1)
                return null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0, i_end = this.tribe_tid.Length; i < i_end; i++)
            {
                if (i > 0)
                    sb.Append(s_delimeter);

                CACFG_Tribe tribe = CACFG_Tribe.Get(this.tribe_tid[i]);
                if (tribe != null)
                    sb.Append(tribe.Name);
                
            }
            return sb.ToString();
        }
        /// <summary>
        /// Each group is shown through its first agent: the Name for a unique agent, otherwise its
        /// SubName; a group that is not found leaves an empty slot between delimiters.
        /// </summary>
        public string GetStringGroupTid(string s_delimeter = ", ")
        {
            if (this.group_tid == null || this.group_tid.Length < 1)
                return null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0, i_end = this.group_tid.Length; i < i_end; i++)
            {
                if (i > 0)
                    sb.Append(s_delimeter);
                
                CACFG_AgentGroup ag = CACFG_AgentGroup.GetFirst(this.group_tid[i]);
                if (ag != null)
                    if (ag.agent.IsUnique)
                        sb.Append(ag.agent.Name);
                    else
                        sb.Append(ag.agent.SubName);
                
            }
            return sb.ToString();
        }
        /// <summary>
        /// Uses each agent's SubName, not its Name; an unknown Tid leaves an empty slot between
        /// delimiters, just like the tribe and group lists.
        /// </summary>
        public string GetStringTid(string s_delimeter = ", ")
        {
            if (this.tid == null || this.tid.Length < 1)
                return null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0, i_end = this.tid.Length; i < i_end; i++)
            {
                if (i > 0)
                    sb.Append(s_delimeter);
                CACFG_Agent a = CACFG_Agent.Get(this.tid[i]);
                if (a != null)
                    sb.Append(a.SubName);
            }
            return sb.ToString();
        }
    }
}
