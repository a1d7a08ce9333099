using System;
using CaGameLib;
using CA;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	/// <summary>
	/// 파티 대전 상점의 상품 하나 (item/partyshop/list 의 PARTY_SHOP_PRODUCT_FULL).
	/// </summary>
	public class CASD_BoutShop
	{
		public string Tid = string.Empty;
		public CATIDCount Product;			// 받는 것 (없으면 null)
		public CASD_Require Require;		// 내는 것
		public int MinPartyGrade;			// 살 수 있는 최저 파티 등급 (1 MASTER .. 7 UNRANK)
		public bool HasUnique;				// 중복 구매가 안 되는 것을 이미 가짐

		public CASD_BoutShop(JToken jt)
		{
			GJSConvert.To(ref Tid, jt, "Tid", true);

			string s_tid_product = GJSConvert.ToString(jt, "ProductTid");
			if (!string.IsNullOrEmpty(s_tid_product))
				Product = new CATIDCount(s_tid_product, GJSConvert.ToInt32(jt, "ProductCount"));

			Require = new CASD_Require(GJSConvert.GetToken(jt, "Require"));
			GJSConvert.To(ref MinPartyGrade, jt, "MinPartyGrade", true);
			GJSConvert.To(ref HasUnique, jt, "HasUnique", true);
		}

		public CONSTANT.ELO_GRADE MinPartyGradeAsEnum
		{
			get
			{
				CAElo elo = new CAElo();
				elo.SetGrade(MinPartyGrade);
				return elo.grade;
			}
		}
	}
}
