/*
 * Turns one quest record from server JSON into fields after the base class has read its own part.
 * The constructor reads the scalar settings first, then the fixed reward, the reward agent list,
 * the random reward, the requirements, the start cost, the recommended attack types and the area
 * info. Each reward and requirement helper returns early when its JSON object is absent. NoAct is
 * raised for quests with no stages, and GetScriptAtStart later picks which script runs when the
 * quest begins.
 */
using System;
using System.Collections.Generic;

using Zenbenia;
using Zenbenia.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ionic.Zip;

using CaGameLib;
using CA;

namespace CA.ServerData
{
	public class CASD_Quest : CAServerData
	{
		public string QuestGroup;
		public string GroupSubText;
		public bool IsLoop;
		public int AddMaxPlaySecond;
		public int StageCount;
		public int UseFatigue;
		public int Exp;
		public int LimitAgent;
		public int MaxShip;
        public int AgentMin = 0;
		public long QuestLv;
		public long BattleScore;
		public int DailyCount;
		public int TodayCount;
		public bool Playable;

		public List<CATIDCount> require_tid_counts = new List<CATIDCount>();
		public int require_altitude_min;
		public int require_altitude_max;
		public bool require_hasNextPlayableDt;
		public DateTime require_NextPlayableDt;

		public CASvr_Attach Cost;
		public int Reward_Fix_Nyang;
		public int Reward_Fix_Food;
		public int Reward_Fix_Fame;
		public int Reward_Fix_Time;
		public int Reward_Fix_Sphere;
		public int RewardFoodEach;
		public CAResourceSet Reward_Fix_rsc_Raw;
		public CAResourceSet Reward_Fix_rsc_Refined;
		public List<CATIDCount> Reward_Fix_TidCounts = new List<CATIDCount>();
		public string[] Reward_Rand_Items;
		public CAResourceSetBool Reward_Rand_Rsc;
		public List<string> FixRewardAgentTid = new List<string>();

		public CONSTANT.ATTACK_TYPE[] RecommendAttrAtk;
		public CONSTANT.ATTACK_TYPE[] RecommendAttrDef;
		public CASD_AreaInfo area_info = new CASD_AreaInfo();

		public string ScriptAtStart;
		public string ScriptAtFirstTry;

		public bool NoAct;

		/// <summary>
		/// Compares against lowercase names, which works because the constructor lowercases
		/// QuestGroup; a null group is neither event nor normal.
		/// </summary>
		public bool isEvent {get { return QuestGroup == "event" || QuestGroup == "daily";}}
		public bool isNormal { get { return (QuestGroup == "unique") || (QuestGroup == "main") || (QuestGroup == "sub") || (QuestGroup == "free") || (QuestGroup == "hunt"); } }
		/// <summary>
		/// Set only by the constructor, from its bReplay argument.
		/// </summary>
		public bool isReplay { get; private set; }

		public bool isPlayableByClient;

		public CASD_Quest(JToken tx, bool bReplay = false) : base(tx)
		{
			GJSConvert.To(ref QuestGroup, tx, "QuestGroup", true);
			if(QuestGroup != null)	QuestGroup = QuestGroup.ToLower();
			GJSConvert.To(ref GroupSubText, tx, "GroupSubText", true);
			GJSConvert.To(ref IsLoop, tx, "IsLoop", true);
            GJSConvert.To(ref AddMaxPlaySecond, tx, "AddMaxPlaySecond", true);
			GJSConvert.To(ref StageCount, tx, "StageCount", true);
			GJSConvert.To(ref LimitAgent, tx, "LimitAgent", true);
			GJSConvert.To( ref MaxShip, tx, "MaxShip", false );
			// A missing, zero or negative MaxShip is raised to 1; a value of 3 stays 3.
			if( MaxShip <= 1 )
				MaxShip = 1;
            GJSConvert.To(ref AgentMin, tx, "AgentMin", false);
			GJSConvert.To(ref UseFatigue, tx, "UseFatigue", true);
			GJSConvert.To(ref Exp, tx, "Exp", true);
			GJSConvert.To(ref QuestLv, tx, "QuestLv", true);
			GJSConvert.To(ref BattleScore, tx, "BattleScore", true);

			GJSConvert.To(ref ScriptAtStart, tx, "ScriptAtStart", true);
			GJSConvert.To(ref ScriptAtFirstTry, tx, "ScriptAtFirstTry", true);

			GJSConvert.To(ref DailyCount, tx, "DailyCount", true);
			GJSConvert.To(ref TodayCount, tx, "TodayCount", true);
			GJSConvert.To(ref Playable, tx, "Playable", true);
			GJSConvert.To(ref RewardFoodEach, tx, "RewardFoodEach", true);

			#region 고정지급 보상
			JObject j_Reward	//Fixed reward
				= GJSConvert.GetObject(tx, "FixedReward");	ParseFixedReward( j_Reward );

			// "FixRewardAgentTidWeight" : "mtid1@10&mtid3@30"
			// @ 기호는 스트링 내에서 키워드로 존재. 기호 이용시 스트링 비교로 처리하고, 파싱에 실패할 경우 그냥 스트링으로 이용하자.
			if( GJSConvert.Has(tx, "FixRewardAgentTidWeight") )
			{
				// For "mtid1@10&mtid3@30" the pieces are "mtid1@10" and "mtid3@30", and only
				// "mtid1" and "mtid3" are kept, so the weights after '@' are dropped. A piece with
				// no '@' is kept whole, and empty pieces or empty tids such as "@10" are skipped.
				string s = GJSConvert.ToString(tx, "FixRewardAgentTidWeight");
				if( !string.IsNullOrEmpty(s) )
				{
					// mtid1@10&mtid3@30 파싱
					string[] arrInfo = s.Split(new char[] { '&' });	// List 확인 구문
					for(int i = 0, iCount = arrInfo.Length; i < iCount; i++)
					{
						string sInfo = arrInfo[ i ];
						if( string.IsNullOrEmpty(sInfo) )
							continue;

						// mtid1@10 파싱
						string[] arr = sInfo.Split(new char[] { '@' });
						if( arr.Length > 0 )
						{
							string sTidAgent = arr[ 0 ];
							// 추가해보자
							if( !string.IsNullOrEmpty(sTidAgent) )
								FixRewardAgentTid.Add( sTidAgent );
						}
					}	// for()
				}	// if( !string.IsNullOrEmpty(s) )
			}	// if( GJSConvert.Has(tx, "FixRewardAgentTidWeight") )
			#endregion

			#region 랜덤보상
			// When "RandomReward" is missing, Reward_Rand_Items and Reward_Rand_Rsc stay null,
			// because only ParseRandomReward replaces them with empty values.
			JObject j_Rand = GJSConvert.GetObject(tx, "RandomReward"); ParseRandomReward(j_Rand);
			#endregion
			#region 요구조건
			JObject j_Require  = GJSConvert.GetObject(tx, "Require");
			ParseRequire(j_Require);
			#endregion

			// <시작 비용
			JObject j_Start_Cost = GJSConvert.GetObject(tx, "Cost");
			// Cost stays null when the quest has no "Cost" object.
			if (j_Start_Cost != null)
				Cost = new CASvr_Attach(j_Start_Cost);

			// Both lists come from '&'-separated strings converted to ATTACK_TYPE values.
			RecommendAttrAtk = GJSConvert.ToEnumArray<CONSTANT.ATTACK_TYPE>(tx, "RecommendAttrAtk", '&');
			RecommendAttrDef = GJSConvert.ToEnumArray<CONSTANT.ATTACK_TYPE>(tx, "RecommendAttrDef", '&');

			area_info.Parse(tx);

			// NoAct starts false and is set only here, so any quest with a positive StageCount
			// keeps it false.
			if(StageCount <= 0)
				NoAct = true;

			isReplay = bReplay;
		}

		#region 보상

		// 고정 보상 파싱
		private void ParseFixedReward( JToken tx )
		{
			if( tx == null )
				return;
			GJSConvert.To(ref Reward_Fix_Nyang, tx, "Nyang", true);
			GJSConvert.To(ref Reward_Fix_Food, tx, "Food", true);
			GJSConvert.To(ref Reward_Fix_Fame, tx, "FamePoint", true);
			GJSConvert.To(ref Reward_Fix_Time, tx, "TimePoint", true);
			GJSConvert.To(ref Reward_Fix_Sphere, tx, "Sphere", true);

			// The raw and refined resource sets come from the nested "Resource" object, and the
			// TidCounts entries are appended to the list rather than replacing it.
			JToken tx_res = GJSConvert.GetObject(tx, "Resource");
			CAResourceSet d = CAResourceSet.NewFromJson(GJSConvert.GetToken(tx_res, "Raw"));
			Reward_Fix_rsc_Raw = d;
			d = CAResourceSet.NewFromJson(GJSConvert.GetToken(tx_res, "Refined"));
			Reward_Fix_rsc_Refined = d;
			Reward_Fix_TidCounts.AddRange( CATIDCount.ParseJObject(GJSConvert.GetObject(tx, "TidCounts")) );
		}

		// 랜덤보상 파싱
		private void ParseRandomReward( JToken tx )
		{
			if( tx == null )
				return;
			GJSConvert.ToArray(ref Reward_Rand_Items, tx, "Items", true, ' ');
			// Substitutes an empty array, so callers can iterate without a null check once a
			// random reward exists.
			if( Reward_Rand_Items == null )
				Reward_Rand_Items = new string[0];
			JObject j_res = GJSConvert.GetObject(tx, "Resource");

			Reward_Rand_Rsc = CAResourceSetBool.NewFromJson( j_res );
			// Does the same for the resource flags, giving an empty set instead of null.
			if( Reward_Rand_Rsc == null )
				Reward_Rand_Rsc = new CAResourceSetBool();
        }
		#endregion

		// 요구조건 파싱
		private void ParseRequire( JToken tx )
		{
			if( tx == null )
				return;
			JObject j_Require_pt = GJSConvert.GetObject(tx, "PlayTidCounts");
			if (j_Require_pt != null)
			{
				// Each key is a tid and its value is the count, so {"q01": 3} adds
				// CATIDCount("q01", 3).
				foreach (var kv in j_Require_pt)
				{
					int _tidCountMax_i = GJSConvert.ToInt32(kv.Value);
					require_tid_counts.Add(new CATIDCount(kv.Key, _tidCountMax_i));
				}
			}

			JObject j_Require_pa = GJSConvert.GetObject(tx, "PlayAltitude");
			// Without "PlayAltitude" both bounds stay 0.
			if( j_Require_pa != null )
			{
				GJSConvert.To(ref require_altitude_min, j_Require_pa, "Min", true);
				GJSConvert.To(ref require_altitude_max, j_Require_pa, "Max", true);
			}

			// The flag records whether a date was sent, because require_NextPlayableDt alone
			// cannot tell a parsed date from the DateTime default.
			require_hasNextPlayableDt = GJSConvert.Has(tx, "NextPlayableDt");
			if( require_hasNextPlayableDt )
				require_NextPlayableDt = CAPlay.ParseServerTime(GJSConvert.To<string>(tx, "NextPlayableDt", ' '));
		}

		/// <summary>
		/// Returns ScriptAtFirstTry while the quest's clear count is zero or less, otherwise
		/// ScriptAtStart, or null when the chosen one is empty. A cleared quest that has only a
		/// first-try script therefore returns null. The clear count is looked up on every call.
		/// </summary>
		public string GetScriptAtStart()
		{
			string ret = null;

			// 최초 도전시 처리에 이용할 수 있도록 만든다
			// 자주 호출되는 것은 아니니 매번 캐시 없이 전보 체크하도록 만들어보자
			if(	!string.IsNullOrEmpty(ScriptAtFirstTry) && CAPlay.GetQuestClearCount(Tid) <= 0 )
				ret = ScriptAtFirstTry;	// 최초 도전
			else if(	!string.IsNullOrEmpty(ScriptAtStart) )
				ret = ScriptAtStart;	// 일반 스타트
			return ret;
		}
	}
}
