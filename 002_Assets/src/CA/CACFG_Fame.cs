/*
 * Holds fame tier limits and buy rewards in a static dictionary keyed by tier, filled by InitClass
 * from two JSON objects keyed by tier number. Lookups fall back to lower tiers when a tier is
 * missing or has no positive value.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CA
{
	/// <summary>
	/// conf for Fame
	/// </summary>
	public static class CACFG_Fame
	{
		static public Dic<int, FameRow> dic = new Dic<int,FameRow>();

		/// <summary>
		/// 최대 명성값.
		/// </summary>
		/// <returns>The max.</returns>
		/// <param name="iTier">I tier.</param>
		static public long GetMax( int iTier )
		{
			if( iTier <= 0 ) return 0;
			long rlt = 0;
			if( dic.ContainsKey( iTier ) ) rlt = dic[iTier].Max;
			if( rlt <= 0 ) rlt = GetMax( iTier - 1 );
			return rlt;
		}
		/// <summary>
		/// 명성포인트를 구매했을 때 받는 보상.
		/// </summary>
		static public long GetBuyReward( int iTier )
		{
			if( iTier <= 0 ) return 0;
			long rlt = 0;
			if( dic.ContainsKey( iTier ) ) rlt = dic[iTier].BuyReward;
			if( rlt <= 0 ) rlt = GetBuyReward( iTier - 1 );
			return rlt;
		}

		public class FameRow
		{
			/// <summary>
			/// 명성등급
			/// </summary>
			public readonly int Tier;
			/// <summary>
			/// 최대 명성값
			/// </summary>
			public readonly long Max;
			/// <summary>
			/// 명성포인트 구매시 받는 보상
			/// </summary>
			public readonly long BuyReward;
			
			public FameRow( int i_tier, long l_Max, long l_buy_reward )
			{
				Tier = i_tier;
				Max = l_Max;
				BuyReward = l_buy_reward;
			}
		}
		
		/// <summary>
		/// Both objects must exist or nothing loads. Keys that are not numbers or are not positive
		/// are skipped, and a tier already in the dictionary keeps its first row. The reward is
		/// matched by the same key string and defaults to 0.
		/// </summary>
		static public void InitClass( JToken root )
		{
			var jo = Zenbenia.Json.GJSConvert.GetObject( root, "MAX_FAMEPOINT" );
			if( jo == null ) return;
			var jo2 = Zenbenia.Json.GJSConvert.GetObject( root, "FAMEPOINT_BUY_REWARD" );
			if( jo2 == null ) return;
			
			var dicPoints = Zenbenia.Json.GJSConvert.ToDic<string, string>( jo2 );
			
			foreach( KeyValuePair<string, JToken> pair in jo )
			{
				int iTier = 0;
				if( !int.TryParse( pair.Key, out iTier ) ) continue;
				if( dic.ContainsKey( iTier ) ) continue;
				long Max = Zenbenia.Json.GJSConvert.ToInt64( pair.Value );
				if( iTier <= 0 ) continue;
				long dBuyReward = 0;
				if( dicPoints.ContainsKey( pair.Key ) ) long.TryParse( dicPoints[pair.Key], out dBuyReward );
				
				FameRow row = new FameRow( iTier, Max, dBuyReward );
				dic.Add( iTier, row );
			}
		}
	}
}
