/*
 * Holds trader data from the server together with class-wide sell prices. InitClass fills the
 * static prices from the NON_ITEM_PRICE_NYANG object, and GetPriceSell and GetPointServerName map
 * item types to those prices and to the matching server keys. Parse fills one trader from its JSON
 * token: it derives buy flags from TradeTypes, converts EndDt with the server time parser and
 * resolves the trader group config from CdGrpTrader.
 */
namespace CA.ServerData
{
	using System;
	using System.Linq;
    using Graphic;

	public class CASD_Trader
	{
		public long Id ;
		public string Tid ;
		public int Tier ;
		public string Name;
		public long Nyang;
		public DateTime EndDt;
		public int[] TradeTypes = new int[0];

        public CACFG_Grp_Trader grp;

        public static int GetPriceSell(CAItemType t)
        {
            switch (t)
            {
                case CAItemType.food: return PriceSell_Food;
                case CAItemType.rscA: return PriceSell_RscA;
                case CAItemType.rscB: return PriceSell_RscB;
                case CAItemType.rscC: return PriceSell_RscC;
                case CAItemType.rscD: return PriceSell_RscD;
            }
            // Types other than food and the four resources price at 0.
            return 0;
        }
        public static string GetPointServerName(CAItemType t)
        {
            switch (t)
            {
                case CAItemType.food: return "FOOD";
                case CAItemType.rscA: return "A";
                case CAItemType.rscB: return "B";
                case CAItemType.rscC: return "C";
                case CAItemType.rscD: return "D";
            }
            // These are the same keys InitClass reads, so the name returned for a type also
            // indexes the price object; other types give an empty string.
            return string.Empty;
        }

        public static int PriceSell_Food { get; private set; }
        public static int PriceSell_RscA { get; private set; }
        public static int PriceSell_RscB { get; private set; }
        public static int PriceSell_RscC { get; private set; }
        public static int PriceSell_RscD { get; private set; }

		/// <summary>
		/// When the root has no NON_ITEM_PRICE_NYANG object the prices are left unchanged, which
		/// means 0 if InitClass never found it.
		/// </summary>
		public static void InitClass(Newtonsoft.Json.Linq.JToken root)
        {
            Newtonsoft.Json.Linq.JObject jo = Zenbenia.Json.GJSConvert.GetObject(root, "NON_ITEM_PRICE_NYANG");
            if (jo != null)
            {
                PriceSell_Food = Zenbenia.Json.GJSConvert.ToInt32(jo, "FOOD");
                PriceSell_RscA = Zenbenia.Json.GJSConvert.ToInt32(jo, "A");
                PriceSell_RscB = Zenbenia.Json.GJSConvert.ToInt32(jo, "B");
                PriceSell_RscC = Zenbenia.Json.GJSConvert.ToInt32(jo, "C");
                PriceSell_RscD = Zenbenia.Json.GJSConvert.ToInt32(jo, "D");
            }
        }


        public bool isBuyFood { get; private set; }
        public bool isBuyRscA { get; private set; }
        public bool isBuyRscB { get; private set; }
        public bool isBuyRscC { get; private set; }
        public bool isBuyRscD { get; private set; }

        /// <summary>
        /// Reads TradeTypes directly, so it reflects the current array even where the cached isBuy
        /// flags were not recomputed.
        /// </summary>
        public bool CheckBuy(CaGameLib.CONSTANT.TRADE_TYPE t)
        {
            return Zenbenia.Util.GArray.Has(TradeTypes, (int)t);
        }

		public void Parse(Newtonsoft.Json.Linq.JToken tx)
		{
			Zenbenia.Json.GJSConvert.To(ref  Id,        tx, "Id",        false);
			Zenbenia.Json.GJSConvert.To(ref  Tid,       tx, "Tid",       false);
			Zenbenia.Json.GJSConvert.To(ref  Tier,      tx, "Tier",      false);
			Zenbenia.Json.GJSConvert.To(ref  Name, tx, "Name", false);
			Zenbenia.Json.GJSConvert.To(ref  Nyang,     tx, "Nyang", false);

            // The isBuy flags are only recomputed when TradeTypes is present; a token without it
            // keeps both the array and the flags from the previous Parse.
            if (Zenbenia.Json.GJSConvert.Has(tx, "TradeTypes"))
            {
                Zenbenia.Json.GJSConvert.ToArray(ref TradeTypes,     tx, "TradeTypes", false);

                isBuyFood       = Zenbenia.Util.GArray.Has(TradeTypes, (int)CaGameLib.CONSTANT.TRADE_TYPE.FOOD);
                isBuyRscA       = Zenbenia.Util.GArray.Has(TradeTypes, (int)CaGameLib.CONSTANT.TRADE_TYPE.A);
                isBuyRscB       = Zenbenia.Util.GArray.Has(TradeTypes, (int)CaGameLib.CONSTANT.TRADE_TYPE.B);
                isBuyRscC       = Zenbenia.Util.GArray.Has(TradeTypes, (int)CaGameLib.CONSTANT.TRADE_TYPE.C);
                isBuyRscD       = Zenbenia.Util.GArray.Has(TradeTypes, (int)CaGameLib.CONSTANT.TRADE_TYPE.D);
            }
            

            if (Zenbenia.Json.GJSConvert.Has(tx, "EndDt"))
            {
                System.DateTime EndDt2 = CAPlay.ParseServerTime(Zenbenia.Json.GJSConvert.To<string>(tx, "EndDt"));
                
                if (EndDt2 != EndDt)
                {
                    EndDt = EndDt2;
                }
            }

            // Without CdGrpTrader the earlier group stays; with it, grp becomes whatever
            // CACFG_Grp_Trader.Get returns for that code.
            if (Zenbenia.Json.GJSConvert.Has(tx, "CdGrpTrader"))
            {
                long Cd = Zenbenia.Json.GJSConvert.ToInt64(tx, "CdGrpTrader");
                grp = CACFG_Grp_Trader.Get(Cd);
            }
        }
	}
}
