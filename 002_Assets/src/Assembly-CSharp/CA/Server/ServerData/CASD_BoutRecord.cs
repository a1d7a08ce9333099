/*
 * Reads one bout record from a JSON object in its constructor: the user's side, result and score
 * change, the user's party, and the enemy's agent, names and score.
 */
using System;
using CA;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	/// <summary>
	/// 파티 대전(bout) 전적 한 줄. 유저 쪽이 공격했는지, 이겼는지, 점수 변화.
	/// </summary>
	public class CASD_BoutRecord
	{
		public long Id;
		public bool IsAttack;				// 유저가 공격측
		public bool IsWin;					// 유저가 이김
		public int AddScore;				// 유저 점수 변화
		public DateTime EndDt;

		public string UserPartyName = string.Empty;
		public int UserScore;

		public string EnemyAgentTid = string.Empty;
		public string EnemyName = string.Empty;
		public string EnemyPartyName = string.Empty;
		public int EnemyScore;

		public CASD_BoutRecord(JObject jo)
		{
			GJSConvert.To(ref Id, jo, "Id", true);
			GJSConvert.To(ref IsAttack, jo, "IsAttack", true);
			GJSConvert.To(ref IsWin, jo, "IsWin", true);
			GJSConvert.To(ref AddScore, jo, "AddScore", true);
			// EndDt is read as a string and converted by CAPlay.ParseServerTime, while the other
			// fields are filled directly by GJSConvert.To.
			EndDt = CAPlay.ParseServerTime(GJSConvert.ToString(jo, "EndDt"));

			GJSConvert.To(ref UserPartyName, jo, "UserPartyName", true);
			GJSConvert.To(ref UserScore, jo, "UserScore", true);

			GJSConvert.To(ref EnemyAgentTid, jo, "EnemyAgentTid", true);
			GJSConvert.To(ref EnemyName, jo, "EnemyName", true);
			GJSConvert.To(ref EnemyPartyName, jo, "EnemyPartyName", true);
			GJSConvert.To(ref EnemyScore, jo, "EnemyScore", true);
		}
	}
}
