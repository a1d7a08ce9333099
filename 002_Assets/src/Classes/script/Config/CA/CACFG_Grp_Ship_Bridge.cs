/*
 * Ship bridge graphic rows, loaded from the grp_ship_bridge node into a static table keyed by the
 * long CdGrpBridge code. Each row holds a name, a file, and three integer X/Y pairs read from the
 * XToBody/YToBody, XFromCannonLeft/YFromCannonLeft and XFromCannonRight/YFromCannonRight columns.
 * Here they are only stored and exposed.
 */
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.Graphic
{
	public class CACFG_Grp_Ship_Bridge : IGJSTableKey<long>
	{
		public static CACFG_Table_Grp_Ship_Bridge table;
  		public readonly long CdGrpBridge;
        public readonly string Name;
        public readonly int XToBody;
        public readonly int YToBody;
        public readonly int XFromCannonLeft;
        public readonly int YFromCannonLeft;
        public readonly int XFromCannonRight;
        public readonly int YFromCannonRight;
        public readonly string File;

        public CACFG_Grp_Ship_Bridge(JToken tx)
		{
			GJSConvert.To(ref this.CdGrpBridge, tx, "CdGrpBridge", true);
			GJSConvert.To(ref this.Name, tx, "Name", true);
			GJSConvert.To(ref this.XToBody, tx, "XToBody", true);
			GJSConvert.To(ref this.YToBody, tx, "YToBody", true);
			GJSConvert.To(ref this.XFromCannonLeft, tx, "XFromCannonLeft", true);
			GJSConvert.To(ref this.YFromCannonLeft, tx, "YFromCannonLeft", true);
			GJSConvert.To(ref this.XFromCannonRight, tx, "XFromCannonRight", true);
			GJSConvert.To(ref this.YFromCannonRight, tx, "YFromCannonRight", true);
			GJSConvert.To(ref this.File, tx, "File", true);
		}
		
		//--------------------------
		
		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Grp_Ship_Bridge();
			table.Init(root);
		}
		
		public static CACFG_Grp_Ship_Bridge Get(long cd)
		{
			// Returns null before InitClass; otherwise it returns what the table holds for the
			// code.
			return(table != null? table.GetRow(cd): null);
		}

		/// <summary>
		/// Get looks rows up by this code, so the argument must match CdGrpBridge values in the
		/// data.
		/// </summary>
		public long tableKey{get{return CdGrpBridge;}}

		public class CACFG_Table_Grp_Ship_Bridge : GJSTable<CACFG_Grp_Ship_Bridge, long>
		{
			public override string DEFINE_NODE_NAME(){return "grp_ship_bridge";}
			
			public override CACFG_Grp_Ship_Bridge CreateRow(JToken tx){return new CACFG_Grp_Ship_Bridge(tx);}
		}
	}
}
