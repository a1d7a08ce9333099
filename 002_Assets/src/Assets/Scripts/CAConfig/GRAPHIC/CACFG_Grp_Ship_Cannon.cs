/*
 * Loads ship cannon graphic rows from the "grp_ship_cannon" JSON node. Each row is keyed by its
 * long CdGrpCannon code and holds left and right image files with x/y offsets to the bridge on
 * each side. CACFG_Item_Canon looks rows up here by code while it is being built, so InitClass
 * must run first; Get returns null until it does.
 */
using Newtonsoft.Json.Linq;
using Zenbenia.Json;
using Zenbenia.Util;

namespace CA.Graphic
{
	public class CACFG_Grp_Ship_Cannon : IGJSTableKey<long>
	{
		public static CACFG_Table_Grp_Ship_Cannon	table;
		public readonly long	CdGrpCannon;
		public readonly string	Name;
		public readonly int		XToBridgeLeft;
		public readonly int		YToBridgeLeft;
		public readonly int		XToBridgeRight;
		public readonly int		YToBridgeRight;
		public readonly string	FileLeft;
		public readonly string	FileRight;

		public CACFG_Grp_Ship_Cannon(JToken tx)
		{
			GJSConvert.To(ref CdGrpCannon, tx, "CdGrpCannon", true);
			GJSConvert.To(ref Name, tx, "Name", true);
			GJSConvert.To(ref XToBridgeLeft, tx, "XToBridgeLeft", true);
			GJSConvert.To(ref YToBridgeLeft, tx, "YToBridgeLeft", true);
			GJSConvert.To(ref XToBridgeRight, tx, "XToBridgeRight", true);
			GJSConvert.To(ref YToBridgeRight, tx, "YToBridgeRight", true);
			GJSConvert.To(ref FileLeft, tx, "FileLeft", true);
			GJSConvert.To(ref FileRight, tx, "FileRight", true);
		}

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Grp_Ship_Cannon();
			table.Init(root);
		}
		public static CACFG_Grp_Ship_Cannon Get(long cd)
		{
			return null == table ? null : table.GetRow(cd);
		}
		/// <summary>
		/// Exposes CdGrpCannon as the long key that Get(long) matches.
		/// </summary>
		public long tableKey { get { return CdGrpCannon; } }

		public class CACFG_Table_Grp_Ship_Cannon : GJSTable<CACFG_Grp_Ship_Cannon, long>
		{
			public CACFG_Table_Grp_Ship_Cannon() {}
			public override string					DEFINE_NODE_NAME() { return "grp_ship_cannon"; }
			public override CACFG_Grp_Ship_Cannon	CreateRow(JToken tx) { return new CACFG_Grp_Ship_Cannon(tx); }
		}
	}
}
