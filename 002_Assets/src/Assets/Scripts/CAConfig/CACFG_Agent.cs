/*
 * Loads agent configuration rows from a JSON root into a table and derives from them one group
 * entry per distinct group id. CACFG_Agent.InitClass builds the agent table first and then calls
 * CACFG_AgentGroup.InitClass, which reads the finished agent list, so the groups reflect the
 * agents loaded at that moment. Each group wraps the agent whose id sorts first within the group
 * and forwards its name, description and image properties to that agent. Lookups by id return null
 * or an empty string when the table or the row is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;
using Zenbenia.Util;
using CaGameLib;

namespace CA
{
	public class CACFG_AgentGroup : CACFG_Row
	{
		public const string		TID_HEAD= "GG";
		public readonly CACFG_Agent	agent;

		/// <summary>
		/// Built without a JSON token of its own, so the id is assigned directly and the display
		/// properties come from the wrapped agent.
		/// </summary>
		public CACFG_AgentGroup(string s_Tid, CACFG_Agent ag) : base(null)
		{
			config_type = CACFG.Type.agent_group;
			this._Tid		= s_Tid;
			this.agent		= ag;
		}
		/// <summary>
		/// Returns null for a group with no registered agent, and for every group before InitClass
		/// has run.
		/// </summary>
		public static CACFG_AgentGroup GetFirst(string s_group) { return __table.ContainsKey(s_group) ? __table[s_group] : null; }
		public static string GetFirstAgentTid(string s_group)
		{
			CACFG_AgentGroup cfg = GetFirst(s_group);
			// An unknown group yields an empty string rather than null.
			return null != cfg ? cfg.agent.Tid : string.Empty;
		}
		public static string GetGroupTid(string s_TidAgent)
		{
			CACFG_Agent cfg_agt = CACFG_Agent.Get(s_TidAgent);
			return null != cfg_agt ? cfg_agt.GroupTid : string.Empty;
		}

		public override string	Name		{get{return agent.Name;}}
		public override string	Desc		{get{return agent.Desc;}}
		public override string	ImgName		{get{return agent.ImgName;}}
		public override string	ImgPathThumb{get{return agent.ImgPathThumb;}
		}

		/// <summary>
		/// __hasInited lets InitClass build the groups only once, so a later CACFG_Agent.InitClass
		/// replaces the agent table but keeps the groups built the first time.
		/// </summary>
		static Dic<string, CACFG_AgentGroup> __table = new Dic<string, CACFG_AgentGroup>();
		static bool __hasInited = false;
		public static void InitClass()
		{
			if (__hasInited) return;
			__hasInited = true;

			// Requires CACFG_Agent.table to be set, which CACFG_Agent.InitClass does just before
			// calling this method.
			List<CACFG_Agent> list = CACFG_Agent.table.GetList();
			// sort by agent_tid
			list.Sort((s1, s2)=>{ return s1.Tid.CompareTo(s2.Tid); });
			// add to dictionary
			for (int i=0, n=list.Count; i<n; ++i)
			{
				// Since the list is sorted by agent id, the first agent seen wins: if AG002 and
				// AG001 share a group, AG001 sorts first and becomes the group's agent, and AG002
				// is skipped by the ContainsKey check.
				string s_group = list[i].GroupTid;
				if (!__table.ContainsKey(s_group)) __table.Add(s_group, new CACFG_AgentGroup(s_group, list[i]));
			}
		}
	}
	public class CACFG_Agent : CACFG_Object
	{
		public static		CACFG_Table_Agent	table;
		public const string TID_HEAD= "AG";

		public readonly string		GroupTid;
		public readonly string		SubName;
		public readonly bool		IsUnique;			// 동시에 맵에 2개 이상 배치되지 않음
		public readonly int			Size;
		public readonly CONSTANT.ATTACK_RANGE	Range;
		public readonly CONSTANT.GENDER	Gender;
		public readonly string		TribeTid;
		public readonly int			Movespeed;
		public readonly int			Weight;				// 배치 선택 확률
		public readonly string[]	AgentImgWeight;
		public readonly bool		DisableGallery;		// 갤러리 비활성화

		public CACFG_Agent(JToken tx) : base(tx)
		{
			config_type = CACFG.Type.agent;
			GJSConvert.To(ref GroupTid, tx, "GroupTid", true);
			GJSConvert.To(ref SubName, tx, "SubName", true);
			GJSConvert.To(ref IsUnique, tx, "IsUnique", true);
			GJSConvert.To(ref Size, tx, "Size", true);
			Range = GJSConvert.To<CONSTANT.ATTACK_RANGE>(tx, "Range", ' ');
			Gender = GJSConvert.To<CONSTANT.GENDER>(tx, "Gender", ' ');
			GJSConvert.To(ref TribeTid, tx, "TribeTid", true);
			GJSConvert.To(ref Movespeed, tx, "Movespeed", true);
			GJSConvert.To(ref Weight, tx, "Weight", true);
			GJSConvert.To(ref DisableGallery, tx, "DisableGallery", true);

			// AgentImgWeight
			string agentImgWeight = GJSConvert.ToString( tx, "AgentImg@Weight&" );

			// Reads image@weight pairs joined by '&' and keeps only the image names, discarding
			// the weights; for example "a@3&b@1&@2&c" yields ["a","b"], because "@2" has an empty
			// image and "c" has no '@'.
			List<string> lstAgentImgWeight = new List<string>();
			if ( false == string.IsNullOrEmpty( agentImgWeight ) )
			{
				string[] _agentImgWeights = agentImgWeight.Split( '&' );
				for ( int i = 0; i < _agentImgWeights.Length; ++i )
				{
					string[] _agentImgWeight = _agentImgWeights[i].Split( '@' );
					if ( _agentImgWeight.Length <= 1 ) continue;
					string _image = _agentImgWeight[0];
					if ( string.IsNullOrEmpty( _image ) ) continue;

					lstAgentImgWeight.Add( _image );
				}
			}
			// Always assigned an array, which is empty when the field is empty.
			AgentImgWeight = lstAgentImgWeight.ToArray();
		}

		/// <summary>
		/// Must run before Get and before any group lookup, and creates a new agent table on every
		/// call.
		/// </summary>
		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Agent();
			table.Init( root );

			CACFG_AgentGroup.InitClass();
		}
		public static CACFG_Agent Get(string tID
		)
		{
			// Returns null while InitClass has not yet run.
			return null == table ? null : table.GetRow(tID);
		}
		public static string GetGroupTid(string s_TidAgent)
		{
			CACFG_Agent cfg_agt = CACFG_Agent.Get(s_TidAgent);
			return null != cfg_agt ? cfg_agt.GroupTid : string.Empty;
		}
		public override string Name
		{
			get{ return _Name; }
		}

		public override string ImgName
		{
			get
			{
				// Falls back in order: the row's own image name, then the first image from
				// AgentImgWeight, then the base class value.
				if(!string.IsNullOrEmpty( _ImgName ))
					return _ImgName;

				if (null != AgentImgWeight && AgentImgWeight.Length > 0)
					return AgentImgWeight[0];

				return base.ImgName;
			}
		}

		/// <summary>
		/// Names "agent" as the JSON node for this table and builds each row with the constructor
		/// above.
		/// </summary>
		public class CACFG_Table_Agent : GJSTable<CACFG_Agent, string>
		{
			public CACFG_Table_Agent() {}
			public override string			DEFINE_NODE_NAME() { return "agent"; }
			public override CACFG_Agent	CreateRow(JToken tx) { return new CACFG_Agent(tx); }
		}
	}
}
