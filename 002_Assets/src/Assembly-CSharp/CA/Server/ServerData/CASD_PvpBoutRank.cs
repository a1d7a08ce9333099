using System;
using CA;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	/// <summary>
	/// 파티 대전 랭킹 한 줄 (순위, 유저, 파티, elo).
	/// </summary>
	public class CASD_PvpBoutRank
	{
		public string AgentTid = string.Empty;	// 유저 대표 요원
		public string NameUser = string.Empty;
		public string NameParty = string.Empty;
		public CAElo elo = new CAElo();

		public CASD_PvpBoutRank(JObject jo)
		{
			GJSConvert.To(ref AgentTid, jo, "AgentTid", true);
			GJSConvert.To(ref NameUser, jo, "UserName", true);
			GJSConvert.To(ref NameParty, jo, "PartyName", true);
			elo.Parse(GJSConvert.GetToken(jo, "Ranking"));
		}

		public int Ranking
		{
			get
			{
				return elo.rank;
			}
		}
	}
}
