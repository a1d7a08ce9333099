/*
 * Ship body graphic rows, loaded from the grp_ship_body node into a static table keyed by the long
 * CdGrpBody code. Each row holds a name, a file, and an X/Y pair read from the XFromBridge and
 * YFromBridge columns.
 */
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.Graphic
{
	public class CACFG_Grp_Ship_Body : IGJSTableKey<long>
	{
		public static CACFG_Table_Grp_Ship_Body table;
  		public readonly long CdGrpBody;
        public readonly string Name;
        public readonly int XFromBridge;
        public readonly int YFromBridge;
        public readonly string File;

        public CACFG_Grp_Ship_Body(JToken tx)
		{
			GJSConvert.To(ref this.CdGrpBody, tx, "CdGrpBody", true);
			GJSConvert.To(ref this.Name, tx, "Name", true);
			GJSConvert.To(ref this.XFromBridge, tx, "XFromBridge", true);
			GJSConvert.To(ref this.YFromBridge, tx, "YFromBridge", true);
			GJSConvert.To(ref this.File, tx, "File", true);
		}
		
		//--------------------------
		
		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Grp_Ship_Body();
			table.Init(root);
		}
		
		public static CACFG_Grp_Ship_Body Get(long cd)
		{
			// Returns null before InitClass has built the table.
			return(table != null? table.GetRow(cd): null);
		}

		/// <summary>
		/// Get looks rows up by this code, so the argument must match CdGrpBody values in the data.
		/// </summary>
		public long tableKey{get{return CdGrpBody;}}

		public class CACFG_Table_Grp_Ship_Body : GJSTable<CACFG_Grp_Ship_Body, long>
		{
			public override string DEFINE_NODE_NAME(){return "grp_ship_body";}
			
			public override CACFG_Grp_Ship_Body CreateRow(JToken tx){return new CACFG_Grp_Ship_Body(tx);}
		}
	}
}
