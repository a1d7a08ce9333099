using System.Collections.Generic;

using CA;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	/// <summary>
	/// 사냥 (배 활동). 보상 : 요원 한 명당 식량 RewardFoodEach, 보상 아이템 목록 "RewardTids"
	/// </summary>
	public class CASD_Hunt : CAServerData_ShipAct
	{
		public int RewardFoodEach;
		public List<string> reward_list_tID = new List<string>();

		public CASD_Hunt(JToken tx)
			: base(tx)
		{
			_shipact_type = TYPE.hunt;
			GJSConvert.To(ref RewardFoodEach, tx, "RewardFoodEach");
			reward_list_tID.AddRange(GJSConvert.ToStringArray(tx, "RewardTids", '&'));
		}
	}

	/// <summary>
	/// 파견 (배 활동). 보상 : 경험치 Exp, 원석 "Resource":{"Raw":{..}}, 보상 아이템 목록 "RewardTids"
	/// </summary>
	public class CASD_Dispatch : CAServerData_ShipAct
	{
		public int Exp;
		public CAResourceSet reward_rsc_raw;
		public List<string> reward_list_tID = new List<string>();

		public CASD_Dispatch(JToken tx)
			: base(tx)
		{
			_shipact_type = TYPE.dispatch;
			GJSConvert.To(ref Exp, tx, "Exp");
			reward_rsc_raw = CAResourceSet.NewFromJson(GJSConvert.GetToken(GJSConvert.GetObject(tx, "Resource"), "Raw"));
			reward_list_tID.AddRange(GJSConvert.ToStringArray(tx, "RewardTids", '&'));
		}
	}
}
