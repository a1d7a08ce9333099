/*
 * Base of the recipe rows for buildings, cannons, forge items, workshop items, ships, agents and
 * gladia. The constructor reads the shared columns from one JSON row; each subclass then sets
 * config_type and _build_tgroup_work. When the row leaves name, image or description empty, the
 * value comes from the config of the result item found through ResultTid. ResultsAll and ImgName
 * are computed on first read and then cached. CreateResultsAll casts to the forge subclass when
 * config_type says forge, so config_type must match the real type. The two static helpers pick
 * alert text by config_type.
 */
using Zenbenia;
using Zenbenia.Json;
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace CA
{
//----------------------------
//
// アイテム調合などのコンフィグ
//
//----------------------------
	public abstract class CACFG_Create : CACFG_Data
	{
		public readonly int		Tier;		// バイエルンシスの溶鉱炉で合成する時のレベル差
		public readonly int		MinBdLv;	// 開始建造物の最低レベル
		public readonly string	BeforeTid;	// 素材となるTID

		/// <summary>
		/// Read directly only when ResultTidCount is empty, and by CreateResultsAll, which puts it
		/// first with count 1.
		/// </summary>
		protected readonly string _ResultTid;	// 完成アイテムのTID
		public readonly CATIDCount[] ResultTidCount; // 完成アイテムのTIDと個数
		public readonly CATIDCount[] ViewRequireTid; // 画面上に必要素材として表示されるもの
		public readonly float CreateTimeMin;// 合成時間
		public readonly CARequire require;// 合成要件
		public readonly bool IsUse;			// 使うか否か
		/// <summary>
		/// Starts as false before the constructor reads the ServerCheck column.
		/// </summary>
		public readonly bool	ServerCheck = false ;    // サーバーのマスタと比較するか

		/// <summary>
		/// Not assigned in this class; each subclass constructor sets it, e.g. FORGE for forge
		/// recipes and NONE for agent and gladia.
		/// </summary>
		protected BUILD_TGROUP _build_tgroup_work;
		/// <summary>
		/// Null means not yet computed; an empty string is a computed result meaning no image name
		/// was found.
		/// </summary>
		string _ImgNameCache;

		public CACFG_Create(JToken tx):base(tx)
		{
			GJSConvert.To(ref this.Tier, tx, "Tier", true);
			GJSConvert.To(ref this.MinBdLv, tx, "MinBdLv", true);
			GJSConvert.To(ref this.BeforeTid, tx, "BeforeTid", true);
			GJSConvert.To(ref this._ResultTid, tx, "ResultTid", true);
			// The result list comes from the "ResultTid#Count&" column, with '&' and '#' as the
			// separators passed to CATIDCount.Parse. When non-empty, it takes priority over
			// _ResultTid in ResultTid.
			this.ResultTidCount = CATIDCount.Parse(GJSConvert.ToString(tx, "ResultTid#Count&"), '&', '#');
			this.ViewRequireTid = CATIDCount.Parse(GJSConvert.ToString(tx, "ViewRequireTid&"), '&', '#');
			GJSConvert.To(ref this.CreateTimeMin, tx, "CreateTimeMin", true);
			// CARequire reads its own columns from the same row.
			this.require = new CARequire(tx);
			GJSConvert.To(ref this.IsUse, tx, "IsUse", true);
			GJSConvert.To(ref this.ServerCheck, tx, "ServerCheck", true);
		}

		public static CACFG_Create GetConfig(string tID)
		{
			// Returns null both for an unknown tID and for a config that is not a recipe.
			CACFG_Row config = CACFG.GetConfig(tID);
			return (config is CACFG_Create) ? (CACFG_Create)config : null;
		}

		/// <summary>
		/// Example: ResultTidCount [X#3, Y#1] gives X; a null or empty array falls back to the
		/// plain ResultTid column.
		/// </summary>
		public string ResultTid{get{ return (this.ResultTidCount != null && this.ResultTidCount.Length > 0) ? this.ResultTidCount[0].tid : this._ResultTid; }}

		public override string Name
		{
			get {
				// With no name of its own, the recipe shows the result item's name.
				if (string.IsNullOrEmpty(this._Name))
				{
					return CACFG.GetName(this.ResultTid);
				}
				else
				{
					return base.Name;
                }
			}
		}

		public BUILD_TGROUP build_tgroup_work{get{return this._build_tgroup_work;}}

		/// <summary>
		/// Null until first read; CreateResultsAll always stores an array, possibly empty, so the
		/// list is built only once.
		/// </summary>
		CATIDCount[] _ResultsAll = null;
		public CATIDCount[] ResultsAll
		{
			get{
				if(this._ResultsAll == null){
					this.CreateResultsAll();
				}
				return this._ResultsAll; 
			}
		}

		public override string ImgName
		{
			get
			{
				// Once filled, the cache is returned as is, so later changes to _ImgName or to the
				// result config are not seen.
				if(_ImgNameCache != null)return _ImgNameCache;
				else
				{
					if(!string.IsNullOrEmpty(_ImgName))
					{
						_ImgNameCache = _ImgName;
					}
					else
					{
						CACFG_Row config = CACFG.GetConfig(this.ResultTid);
						// Without a result config, the result TID itself is used as the image
						// name. A null here becomes an empty string so that the cache counts as
						// filled.
						_ImgNameCache = config!=null? config.ImgName : ResultTid;
						if(_ImgNameCache == null)_ImgNameCache = string.Empty;
					}
					return _ImgNameCache;
				}
			}
		}

		public override string Desc
		{
			get{
				if(!string.IsNullOrEmpty(_Desc))return _Desc;
				else
				{
					// Not cached: the result config is looked up on every read.
					CACFG_Row config = CACFG.GetConfig(this.ResultTid);
					return (config != null ? config.Desc : string.Empty);
				}
			}
		}

		// 説明文2は作成完了時に表示する
		public string Desc2{
			get{
				// Only building and research result configs supply a second description; any other
				// type or an unknown TID gives an empty string.
				CACFG_Row config = CACFG.GetConfig(this.ResultTid);
				if(config == null)
					return string.Empty;
				else if(config is CACFG_Building)
					return ((CACFG_Building)config).Desc2;
				else if(config is CACFG_Research)
					return ((CACFG_Research)config).Desc2;
				else 
					return string.Empty;
			}
		}

		public bool isUpgrade
		{
			get{return !string.IsNullOrEmpty(this.BeforeTid);}
		}

		public bool GetUpgradeable(string s_tID_target)
		{
			// True only for upgrade recipes whose source TID equals the target exactly (ordinal
			// string compare).
			return this.isUpgrade && this.BeforeTid == s_tID_target;
		}

		// cfgから作成できない時の原因文章を返す
		public static string GetAlertMessageCreateNoWoker(CACFG_Create cfg)
		{
			// Agent, gladia and any other type reach the default and give an empty string; for the
			// listed types, MinBdLv is passed into the text.
			switch(cfg.config_type)
			{
				case CACFG.Type.create_building: return CAText.Get("CREATE_NO_WORKER_BUILDER", cfg.MinBdLv);
				case CACFG.Type.create_canon: return CAText.Get("CREATE_NO_WORKER_DOCKYARD", cfg.MinBdLv);
				case CACFG.Type.create_forge: return CAText.Get("CREATE_NO_WORKER_FORGE", cfg.MinBdLv);
				case CACFG.Type.create_workshop: return CAText.Get("CREATE_NO_WORKER_WORKSHOP", cfg.MinBdLv);
				case CACFG.Type.create_ship: return CAText.Get("CREATE_NO_WORKER_DOCKYARD", cfg.MinBdLv);
				default:break;
			}
			return string.Empty;
		}
		// cfgから作成できない時の原因文章を返す
		public static string GetAlertMessageCreateCannotExcute(CACFG_Create cfg)
		{
			string message = string.Empty;
			// Agent and gladia get their upgrade message whatever isUpgrade says; types not listed
			// keep the empty string.
			switch(cfg.config_type)
			{
			case CACFG.Type.create_building:message=cfg.isUpgrade? CAText.Get("CREATE_CANNOT_START_BUILD_UPGRADE"): CAText.Get("CREATE_CANNOT_START_BUILD_NEW");break;
			case CACFG.Type.create_canon:message=cfg.isUpgrade? CAText.Get("CREATE_CANNOT_START_ITEM_UPGRADE"): CAText.Get("CREATE_CANNOT_START_ITEM_NEW");break;
			case CACFG.Type.create_forge:message=cfg.isUpgrade? CAText.Get("CREATE_CANNOT_START_ITEM_UPGRADE"): CAText.Get("CREATE_CANNOT_START_ITEM_NEW");break;
			case CACFG.Type.create_workshop:message=cfg.isUpgrade? CAText.Get("CREATE_CANNOT_START_ITEM_UPGRADE"): CAText.Get("CREATE_CANNOT_START_ITEM_NEW");break;
			case CACFG.Type.create_ship:message=cfg.isUpgrade? CAText.Get("CREATE_CANNOT_START_SHIP_UPGRADE"): CAText.Get("CREATE_CANNOT_START_SHIP_NEW");break;
			case CACFG.Type.create_agent:message=CAText.Get("CREATE_CANNOT_START_AGENT_UPGRADE");break;
			case CACFG.Type.create_gladia:message=CAText.Get("CREATE_CANNOT_START_GLADIA_UPGRADE");break;

			}
			return message;
		}
		
		/// <summary>
		/// Builds a list without duplicate TIDs. Example: _ResultTid "A", forge weights [B, C] and
		/// ResultTidCount [A#2, D#1] give [A×1, B×1, C×1, D×1].
		/// </summary>
		void CreateResultsAll()
		{
			if(this._ResultsAll != null)return ;
			List<CATIDCount>ans = new List<CATIDCount>();
			// The plain column always comes first with count 1, even when ResultTidCount lists the
			// same TID with another count, because later duplicates are skipped.
			if(!string.IsNullOrEmpty(this._ResultTid))ans.Add(new CATIDCount(this._ResultTid,1));

			if(this.config_type == CACFG.Type.create_forge)
			{
				// The cast holds only because the forge constructor is what sets this config_type.
				CACFG_Create_Forge cf = (CACFG_Create_Forge)this;
				if(cf.ResultTidWeight != null)
				for(int i=0,imax=cf.ResultTidWeight.Length;i<imax;i++)
				{
					// The first occurrence of a TID wins; CATIDCount.Has compares by tid.
					if(CATIDCount.Has(ans, cf.ResultTidWeight[i].tid))continue;
					ans.Add(cf.ResultTidWeight[i]);
				}
			}

			if(this.ResultTidCount != null)
			for(int i=0,imax=ResultTidCount.Length;i<imax;i++)
			{
				if(CATIDCount.Has(ans, ResultTidCount[i].tid))continue;
				ans.Add(ResultTidCount[i]);
			}
			_ResultsAll = ans.ToArray();
		}

	}
}
