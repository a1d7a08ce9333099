/*
 * Loads HOI rows from the "hoi" JSON node, each with a dress name, a price and an optional
 * prerequisite HOI id; Get returns null until InitClass has run.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;
using Zenbenia.Util;
using CaGameLib;

namespace CA
{
	public class CACFG_HOI : CACFG_Object
	{
		public static CACFG_Table_HOI	table;
		public const string TID_HEAD = "HI";

		public readonly string	DressName;
		public readonly string	RequireTidHOI;
		public readonly int		Price;

		public CACFG_HOI(JToken tx) : base(tx)
		{
			this.config_type = CACFG.Type.hoi;
			GJSConvert.To(ref DressName, tx, "DressName", true);
			GJSConvert.To(ref RequireTidHOI, tx, "RequireTidHOI", true);
			GJSConvert.To(ref Price, tx, "Price", true);
		}

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_HOI();
			table.Init( root );
		}
		public static CACFG_HOI Get(string tID)
		{
			return null == table ? null : table.GetRow(tID);
		}
		/// <summary>
		/// isDefault compares the id with CONSTANT.DEFAULT_HOI_TID. isRequireHOI is true only when
		/// a non-empty prerequisite id is present.
		/// </summary>
		public bool		isDefault		{get{return Tid == CONSTANT.DEFAULT_HOI_TID;}}
		public bool		isRequireHOI	{get{return !string.IsNullOrEmpty(RequireTidHOI);}}

		public class CACFG_Table_HOI : GJSTable<CACFG_HOI, string>
		{
			public CACFG_Table_HOI() {}
			public override string		DEFINE_NODE_NAME() { return "hoi"; }
			public override CACFG_HOI	CreateRow(JToken tx) { return new CACFG_HOI(tx); }
		}
	}
}
