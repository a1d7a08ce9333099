using System;
using System.Collections.Generic;
using CaGameLib;
using CA;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	/// <summary>
	/// 요원 상점의 판매 요원 하나 (product/agent_list 의 리스트 한 줄).
	/// 같은 Id 로 다시 받으면 Parse 로 갱신한다.
	/// </summary>
	public class CASD_AgentShop
	{
		public long Id;
		public string AgentTid = string.Empty;
		public int Tier;
		public int Discount;				// 할인율(%)
		public bool Enabled;
		public bool isUse;
		public int Nyang;					// 냥 가격 (0 이면 냥으로 못 산다)
		public int Sphere;					// 구슬 가격
		public int FamePoint;				// 명성 가격
		public CATIDCount material;			// 재료 아이템 가격 (없으면 null)
		public bool HasUnique;				// 유니크 요원을 이미 보유 -> 구매 불가
		public List<CACFG_Skill> skills = new List<CACFG_Skill>();

		public CACFG_Agent config { get; private set; }
		public bool isFameShop { get; set; }	// 명성상점(바로구매) 리스트의 것인가

		public bool isBuyableNyang { get { return Nyang > 0; } }
		public bool isBuyableSphere { get { return Sphere > 0; } }
		public bool isBuyableFame { get { return FamePoint > 0; } }
		public bool isBuyableItem { get { return material != null; } }

		public void Parse(JToken jt)
		{
			GJSConvert.To(ref Id, jt, "Id", true);
			GJSConvert.To(ref AgentTid, jt, "AgentTid", true);
			GJSConvert.To(ref Tier, jt, "Tier", true);
			GJSConvert.To(ref Discount, jt, "Discount", true);
			GJSConvert.To(ref Enabled, jt, "Enabled", true);
			GJSConvert.To(ref isUse, jt, "IsUse", true);
			GJSConvert.To(ref Nyang, jt, "Nyang", true);
			GJSConvert.To(ref Sphere, jt, "Sphere", true);
			GJSConvert.To(ref FamePoint, jt, "FamePoint", true);
			GJSConvert.To(ref HasUnique, jt, "HasUnique", true);

			// 재료 { "Tid" : count }
			List<CATIDCount> materials = CATIDCount.ParseJObject(GJSConvert.GetObject(jt, "Materials"));
			material = materials.Count > 0 ? materials[0] : null;

			// 스킬 { "1" : { "Tid" : .. }, "2" : .. }
			skills.Clear();
			JObject jo_sk = GJSConvert.GetObject(jt, "Skill");
			if (jo_sk != null)
			{
				for (int i = 1; ; i++)
				{
					JToken js_one = GJSConvert.GetToken(jo_sk, i.ToString());
					if (js_one == null)
						break;
					CACFG_Skill sk = CACFG_Skill.Get(GJSConvert.ToString(js_one, "Tid"));
					if (sk != null)
						skills.Add(sk);
				}
			}

			config = CACFG_Agent.Get(AgentTid);
		}
	}
}
