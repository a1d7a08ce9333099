/*
 * Loads cocoon configuration rows from the "cocoon" JSON node, each with a time, a minimum
 * building level and a list of agent ids parsed from a '|'-separated field; Get returns null until
 * InitClass has run.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;
using Zenbenia.Util;
using CaGameLib;

namespace CA
{
	public class CACFG_Cocoon : CACFG_Object
	{
		public static		CACFG_Table_Cocoon	table;
		public const string	TID_HEAD = "CC";

		public readonly float		TimeMin;
		public readonly int			MinBdLv;
		public readonly List<string> ResultAgents;

		public CACFG_Cocoon(JToken tx) : base(tx)
		{
			config_type = CACFG.Type.cocoon;
			GJSConvert.To(ref TimeMin, tx, "TimeMin", true);
			GJSConvert.To(ref MinBdLv, tx, "MinBdLv", true);
			// ResultAgents stays null when the field is empty, so callers must check for null.
			// Empty pieces are dropped, so "AG1||AG2" gives two ids.
			string s = GJSConvert.ToString(tx, "AgentTid|");
			if (!string.IsNullOrEmpty(s))
			{
				ResultAgents = new List<string>();
				string[] tids = s.Split('|');
				for (int i=0; i<tids.Length; ++i)
				{
					if (string.IsNullOrEmpty(tids[i])) continue;
					ResultAgents.Add(tids[i]);
				}
			}
		}

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Cocoon();
			table.Init( root );
		}
		public static CACFG_Cocoon Get(string tID
		)
		{
			return null == table ? null : table.GetRow(tID);
		}
		public class CACFG_Table_Cocoon : GJSTable<CACFG_Cocoon, string>
		{
			public CACFG_Table_Cocoon() {}
			public override string		DEFINE_NODE_NAME() { return "cocoon"; }
			public override CACFG_Cocoon CreateRow(JToken tx) { return new CACFG_Cocoon(tx); }
		}
	}
}
