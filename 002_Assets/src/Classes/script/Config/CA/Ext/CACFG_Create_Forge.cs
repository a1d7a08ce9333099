/*
 * Forge recipe rows from the create_forge node. Besides the shared recipe columns, each row lists
 * weighted result TIDs, which CACFG_Create.CreateResultsAll merges into ResultsAll. CreateLv is
 * either read from the row or computed once from the equipment requirements of all results.
 */
using Zenbenia.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenbenia;
 
namespace CA
{
	public class CACFG_Create_Forge : CACFG_Create
	{
		/// <summary>
		/// -1 means compute on the first read of CreateLv; a row value of 0 is mapped to -1 as
		/// well.
		/// </summary>
		int _CreateLv = -1;
		public readonly CATIDCount[] ResultTidWeight; // 生成表テーブルに生成するアイテムデータを収集するため

		public CACFG_Create_Forge(JToken tx):base(tx)
		{
			this.config_type = CACFG.Type.create_forge;
			_build_tgroup_work = BUILD_TGROUP.FORGE;
			// Parsed with '&' and '@' as the separators passed to CATIDCount.Parse.
			this.ResultTidWeight = CATIDCount.Parse(GJSConvert.To<string>(tx, "ResultTid@Weight&", ' '), '&', '@');

			if(this.ResultTidWeight!=null)
			{
				for(int i=0;i<this.ResultTidWeight.Length;i++)
				{
					// Counts are forced to 1, so these entries enter ResultsAll as single items
					// whatever second value was parsed.
					this.ResultTidWeight[i].SetCount(1);
				}
			}
			
			if(GJSConvert.Has(tx, "_CreateLv"))
			{
				GJSConvert.To(ref _CreateLv, tx, "_CreateLv", true);
				if (_CreateLv == 0) { _CreateLv = -1; } // 0指定ならallRequireレベルの最低Lv
			}

		}
		
		public static CACFG_Table_Create_Forge table;
		public const string TID_HEAD = "FG";

		public int CreateLv
		{
			get
			{
				// Takes the highest require.LimitLv among equipment items in ResultsAll, skipping
				// TIDs with no equip config or no requirement. E.g. levels 5 and 12 give 12; no
				// match gives 0, which is kept and not recomputed.
				if (_CreateLv == -1)
				{
					_CreateLv = 0;
					CATIDCount[] tidCountArray = ResultsAll;
					for (var i = 0; i < tidCountArray.Length; i++) {
						var tidCount = tidCountArray[i];
						var item = CACFG_Item_Equip.Get(tidCount.tid);
						if (item == null || item.require == null) { continue; }
						if (_CreateLv < item.require.LimitLv) { _CreateLv = item.require.LimitLv; }
					}
				}
				return _CreateLv;
			}
		}

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Create_Forge();
			table.Init(root);
		}

		public static CACFG_Create_Forge Get(string tID)
		{
			return(table != null? table.GetRow(tID): null);
		}

		public static List<CACFG_Create_Forge> GetList()
		{
			List<CACFG_Create_Forge> ans = table.GetList();

			ans.RemoveAll(c=>!c.IsUse);
			return ans;
		}
		
		public class CACFG_Table_Create_Forge : GJSTable<CACFG_Create_Forge, string>
		{
			public override string DEFINE_NODE_NAME(){return "create_forge";}
			public override CACFG_Create_Forge CreateRow(JToken tx){return new CACFG_Create_Forge(tx);}
		}
	}
}
