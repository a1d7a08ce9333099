/*
 * Holds one raid read from server JSON: identity, tier, contribution, ship and agent limits, orbit
 * position, score, three timestamps, description, image file names, reward tids and the finder.
 * The object is created empty and filled by Parse, and its properties derive a contribution
 * percentage and the full image paths.
 */
using System;

using CaGameLib;
using CA;
using Zenbenia;
using Zenbenia.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	public class CASD_Raid
	{
		public long Id;
		public string Name;
		public int Tier;
		public int Contribution;
		public string Tid;
		public int MaxShip;
		public int AgentMin = 0;
		public int orbitX;		// 개벌 궤도
		public int orbitY;		// 고유 궤도
		public int orbitZ;		// 거리
		public long Score;
		public DateTime CreateDt;
		public DateTime ExpireDt;
		public DateTime CompleteDt;
		public CATIDCount[] rewards;
		public string Desc;
		public string FileImgOrbit;
		public string FileImgDetail;

		public CAUserSimple finder;

		public int ContributionRateInt
		{
			get
			{
				// Guards the division, so with Contribution 0 the rate is 0. Otherwise a Score of
				// 250 against a Contribution of 1000 gives 25, truncated toward zero.
				if(Contribution == 0)
					return 0;
				return (int) ( ((double)Score / (double)Contribution) * 100 );
			}
		}
		public string PathImgOrbit
		{
			get
			{
				// Appends the file name directly to CAPath.data_path without adding a separator.
				return string.Format("{0}{1}", CAPath.data_path, FileImgOrbit);
			}
		}
		public string PathImgDetail
		{
			get
			{
				return string.Format("{0}{1}", CAPath.data_path, FileImgDetail);
			}
		}

		public CASD_Raid()
		{
		}

		public void Parse(JToken tx)
		{
			GJSConvert.To(ref Id, tx, "Id", true);
			GJSConvert.To(ref Name, tx, "Name", true);
			GJSConvert.To(ref Tier, tx, "Tier", true);
			GJSConvert.To(ref Contribution, tx, "Contribution", true);
			GJSConvert.To(ref Tid, tx, "Tid", true);
			GJSConvert.To( ref MaxShip, tx, "MaxShip", false );
			// A missing, zero or negative MaxShip becomes 1.
			if( MaxShip <= 1 )
				MaxShip = 1;
            GJSConvert.To( ref AgentMin, tx, "AgentMin", false );
			GJSConvert.To(ref orbitX, tx, "X", true);
			GJSConvert.To(ref orbitY, tx, "Y", true);
			GJSConvert.To(ref orbitZ, tx, "Z", true);
			GJSConvert.To(ref Score, tx, "Score", true);

			// Each timestamp is overwritten only when its key is present, so an absent one keeps
			// its previous value.
			if( GJSConvert.Has(tx, "CreateDt") )
				CreateDt = CAPlay.ParseServerTime( GJSConvert.To< string >(tx, "CreateDt", ' ') );
			if( GJSConvert.Has(tx, "ExpireDt") )
				ExpireDt = CAPlay.ParseServerTime( GJSConvert.To< string >(tx, "ExpireDt", ' ') );
			if( GJSConvert.Has(tx, "CompleteDt") )
				CompleteDt = CAPlay.ParseServerTime( GJSConvert.To< string >(tx, "CompleteDt", ' ') );

			GJSConvert.To(ref Desc, tx, "Desc", true);

			GJSConvert.To(ref FileImgOrbit, tx, "FileImgOrbit", true);
			GJSConvert.To(ref FileImgDetail, tx, "FileImgDetail", true);

			JObject txReward = GJSConvert.GetObject(tx, "Reward");
			JArray txItem = GJSConvert.GetArray(txReward, "Item");
			if( txItem != null )
			{
				// Each item string becomes a CATIDCount with count 0; with no "Item" array,
				// rewards is an empty array rather than null.
				rewards = new CATIDCount[ txItem.Count ];
				for(int i = 0, c = txItem.Count; i < c; i++)
					rewards[i] = new CATIDCount( GJSConvert.ToString(txItem[i]), 0 );
			}
			else
			{
				rewards = new CATIDCount[ 0 ];
			}

			finder = CAUserSimple.CreateSimple( GJSConvert.GetToken(tx, "finder") );
		}
	}
}
