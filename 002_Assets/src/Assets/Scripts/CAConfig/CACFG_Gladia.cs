/*
 * Loads gladia equipment rows from the "gladia" JSON node, adding an unequip cost and a
 * '&'-separated list of fixed effect ids to the equipable item fields. InitClass must run before
 * Get, which returns null while the table is unset.
 */
using System;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;
using Zenbenia.Util;
using CaGameLib;

namespace CA
{
	public class CACFG_Gladia : CACFG_Item_Equipable
	{
		public static		CACFG_Table_Gladia	table;
		public const string TID_HEAD = "GD";
		public readonly string[]	FixEffectTid;
		public readonly int			UnEquipNyang;				// 장착해제 시 필요한 냥젤리 갯수

		public CACFG_Gladia(JToken tx) : base(tx)
		{
			config_type = CACFG.Type.gladia;
			GJSConvert.To(ref UnEquipNyang, tx, "UnEquipNyang", true);
			FixEffectTid = GJSConvert.ToStringArray(tx, "FixEffectTid", '&');
		}

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Gladia();
			table.Init( root );
		}
		public static CACFG_Gladia Get(string tID)
		{
			return null == table ? null : table.GetRow(tID);
		}
		public class CACFG_Table_Gladia : GJSTable<CACFG_Gladia, string>
		{
			public CACFG_Table_Gladia() {}
			public override string		DEFINE_NODE_NAME() { return "gladia"; }
			public override CACFG_Gladia CreateRow(JToken tx) { return new CACFG_Gladia(tx); }
		}
	}
}
