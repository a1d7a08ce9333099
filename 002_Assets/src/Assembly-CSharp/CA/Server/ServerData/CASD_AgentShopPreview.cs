/*
 * Reads one preview row from a JSON token in its constructor: the agent Tid, tier and appearance
 * rate, plus up to four optional times.
 */
using System;
using CA;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	/// <summary>
	/// 요원 상점 예약현황 한 줄 (product/agent_preview). 어떤 요원이 어떤 확률로, 언제 나오는지.
	/// </summary>
	public class CASD_AgentShopPreview
	{
		public string AgentTid = string.Empty;
		public int Tier;
		public float Rate;					// 등장 확률(%)

		// 기간 한정
		public bool OpenDateTime_has;
		public DateTime OpenDateTime;
		public bool CloseDateTime_has;
		public DateTime CloseDateTime;

		// 매일 열리는 시간대
		public bool DailyOpenTime_has;
		public DateTime DailyOpenTime;
		public bool DailyCloseTime_has;
		public DateTime DailyCloseTime;

		public CASD_AgentShopPreview(JToken jt)
		{
			GJSConvert.To(ref AgentTid, jt, "AgentTid", true);
			GJSConvert.To(ref Tier, jt, "Tier", true);
			GJSConvert.To(ref Rate, jt, "Rate", true);
			// Each time has a paired _has flag filled by CAPlay.ParseServerTime, so a caller
			// checks the flag before trusting the DateTime next to it.
			CAPlay.ParseServerTime(ref OpenDateTime_has, ref OpenDateTime, jt, "OpenDateTime");
			CAPlay.ParseServerTime(ref CloseDateTime_has, ref CloseDateTime, jt, "CloseDateTime");
			CAPlay.ParseServerTime(ref DailyOpenTime_has, ref DailyOpenTime, jt, "DailyOpenTime");
			CAPlay.ParseServerTime(ref DailyCloseTime_has, ref DailyCloseTime, jt, "DailyCloseTime");
		}
	}
}
