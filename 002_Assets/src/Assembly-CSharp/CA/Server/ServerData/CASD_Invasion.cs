/*
 * Holds an invasion shown on the haven field, parsed again in place by CASD_Invasion.Parse on each
 * update, and the losses from invasions, which CASD_InvasionPenalty reads from JSON and GetTotal
 * sums over several entries.
 */
using System;
using System.Collections.Generic;

using CA;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	/// <summary>
	/// 해븐에 나타난 침공 (몹). 해븐 필드 위 x, y 에 표시되고 ExpireDt 에 사라진다.
	/// </summary>
	public class CASD_Invasion
	{
		public long Id;
		public long Id_Haven;
		public string Tid;
		public string Name;
		public string Desc;
		public string ImgName;
		public int UseFatigue;
		public int MaxShip;
		public int AgentMin;
		public int x;
		public int y;
		public DateTime ExpireDt;

		/// <summary>
		/// Seconds left until ExpireDt, computed from the server clock by
		/// CAPlay.GetRemainSecServerTime on every read.
		/// </summary>
		public int remain_sec
		{
			get { return CAPlay.GetRemainSecServerTime(ExpireDt); }
		}

		/// <summary>
		/// CAHaven calls this both for new invasions and for updates of existing ones, so the same
		/// object is parsed repeatedly.
		/// </summary>
		public void Parse(JToken tx)
		{
			GJSConvert.To(ref Id, tx, "Id", false);
			GJSConvert.To(ref Id_Haven, tx, "HolId", false);
			GJSConvert.To(ref Tid, tx, "Tid", false);
			GJSConvert.To(ref Name, tx, "Name", false);
			GJSConvert.To(ref Desc, tx, "Desc", false);
			GJSConvert.To(ref ImgName, tx, "ImgName", false);
			GJSConvert.To(ref UseFatigue, tx, "UseFatigue", false);
			GJSConvert.To(ref MaxShip, tx, "MaxShip", false);
			// A zero or negative MaxShip becomes 1, so at least one ship is always allowed.
			if (MaxShip <= 1)
				MaxShip = 1;
			GJSConvert.To(ref AgentMin, tx, "AgentMin", false);
			GJSConvert.To(ref x, tx, "PositionX", false);
			GJSConvert.To(ref y, tx, "PositionY", false);
			// ExpireDt is only touched when the key is present, so an update without it keeps the
			// earlier expiry.
			if (GJSConvert.Has(tx, "ExpireDt"))
				ExpireDt = CAPlay.ParseServerTime(GJSConvert.To<string>(tx, "ExpireDt", ' '));
		}
	}

	/// <summary>
	/// 침공에 져서 잃은 것 (재화, 자원, 물건)
	/// </summary>
	public class CASD_InvasionPenalty
	{
		public long Nyang;
		public long Food;
		public CAResourceSet rsc = new CAResourceSet();
		public CAResourceSet rsc_raw = new CAResourceSet();
		public List<CATIDCount> TidCounts = new List<CATIDCount>();
		public List<CATIDID> TidIds = new List<CATIDID>();

		/// <summary>
		/// Empty constructor that GetTotal uses as its running sum.
		/// </summary>
		public CASD_InvasionPenalty()
		{
		}

		public CASD_InvasionPenalty(JToken tx)
		{
			GJSConvert.To(ref Nyang, tx, "Nyang");
			GJSConvert.To(ref Food, tx, "Food");
			JObject jo_resource = GJSConvert.GetObject(tx, "Resource");
			rsc.ParseJson(GJSConvert.GetToken(jo_resource, "Refined"));
			rsc_raw.ParseJson(GJSConvert.GetToken(jo_resource, "Raw"));
			TidCounts = CATIDCount.ParseJObject(GJSConvert.GetObject(tx, "TidCounts"));
			TidIds = CATIDID.ParseJObject(GJSConvert.GetObject(tx, "TidIds"));
		}

		/// <summary>
		/// One row each for positive Nyang and Food, plus both resource sets' rowCount and one row
		/// per Tid entry, e.g. Nyang 50, Food 0, a set with two rows and one item give 4.
		/// </summary>
		public int rowCount
		{
			get
			{
				int iRow = 0;
				if (Nyang > 0) iRow++;
				if (Food > 0) iRow++;
				iRow += rsc.rowCount;
				iRow += rsc_raw.rowCount;
				iRow += TidCounts.Count;
				iRow += TidIds.Count;
				return iRow;
			}
		}

		/// <summary>
		/// 여러 침공의 손실 합계
		/// </summary>
		public static CASD_InvasionPenalty GetTotal(List<CASD_InvasionPenalty> arr)
		{
			// Starting from an empty penalty, an empty list returns all zeros; Tid lists are
			// merged through CombineList rather than appended.
			CASD_InvasionPenalty total = new CASD_InvasionPenalty();
			for (int i = 0, imax = arr.Count; i < imax; i++)
			{
				CASD_InvasionPenalty d = arr[i];
				total.Nyang += d.Nyang;
				total.Food += d.Food;
				total.rsc.Add(d.rsc);
				total.rsc_raw.Add(d.rsc_raw);
				total.TidCounts = CATIDCount.CombineList(total.TidCounts, d.TidCounts);
				total.TidIds = CATIDID.CombineList(total.TidIds, d.TidIds);
			}
			return total;
		}
	}
}
