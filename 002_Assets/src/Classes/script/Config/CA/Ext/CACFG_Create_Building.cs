/*
 * Building recipe rows from the create_building node, with static InitClass, Get and an
 * IsUse-filtered GetList. The constructor sets the BUILDER work group. Level, group text and
 * result group are copied lazily from the resulting building's config on the first read of Lv,
 * TgroupString or build_tgroup_result.
 */
using Zenbenia.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenbenia;

namespace CA
{
	public class CACFG_Create_Building : CACFG_Create
	{
		int _Lv;
		/// <summary>
		/// This row's own column; build_tgroup_result comes from the building config instead.
		/// </summary>
		public readonly string Tgroup;
		string _TgroupString;
		protected BUILD_TGROUP _build_tgroup_result;
		
		/// <summary>
		/// Set before the lookup, so a missing building config is not retried. The three values
		/// then keep their defaults: Lv 0 and TgroupString null.
		/// </summary>
		bool _hasSetFromConfig;

		public CACFG_Create_Building(JToken tx):base(tx)
		{
			this.config_type = CACFG.Type.create_building;
			GJSConvert.To(ref this.Tgroup, tx, "Tgroup", true);
			
			_build_tgroup_work = BUILD_TGROUP.BUILDER;
		}
		
		//--------------------------
		
		public static CACFG_Table_Create_Building table;
		public const string TID_HEAD = "CB";

		//--------------------------

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Create_Building();
			table.Init(root);
		}

		public static CACFG_Create_Building Get(string tID)
		{
			return(table != null? table.GetRow(tID): null);
		}

		public static List<CACFG_Create_Building> GetList()
		{
			List<CACFG_Create_Building> ans = table.GetList();

			ans.RemoveAll(c=>!c.IsUse);
			return ans;
		}

		public int Lv
		{
			get
			{
				this.SetFromConfig();
				return this._Lv;
			}
		}

		public string TgroupString
		{
			get
			{
				this.SetFromConfig();
				return this._TgroupString;
			}
		}

		public BUILD_TGROUP build_tgroup_result
		{
			get
			{
				this.SetFromConfig();
				return this._build_tgroup_result;
			}
		}

		public void SetFromConfig()
		{
			if(_hasSetFromConfig)return ;
			_hasSetFromConfig = true;
			CACFG_Building config = CACFG_Building.Get(this.ResultTid);
			if(config != null)
			{
				_build_tgroup_result = config.Tgroup;
				_TgroupString = config.TgroupString;
				_Lv = config.Lv;
			}
		}
		
		public string ImgPathBuild
		{
			get
			{
				// Builds "/SimBuild/<ImgName>.png" from the inherited ImgName, which may be the
				// result TID itself, and resolves it with CAPath.GetPathFile.
				string path = CAPath.GetPathFile(string.Format(@"/SimBuild/{0}.png",ImgName));
				return (path);
			}
		}
		
		public class CACFG_Table_Create_Building : GJSTable<CACFG_Create_Building, string>
		{
			public override string DEFINE_NODE_NAME(){return "create_building";}
			public override CACFG_Create_Building CreateRow(JToken tx){return new CACFG_Create_Building(tx);}
		}
	}
}
