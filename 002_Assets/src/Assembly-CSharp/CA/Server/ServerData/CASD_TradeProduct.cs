/*
 * Holds one trade shop product read from server JSON, with its prices and remaining amount, and
 * maps its ProductType code to an item type used by the purchase checks.
 */
using System;
using CaGameLib;
using static CA.CACFG;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	public class CASD_TradeProduct
	{
		public long ItemShopId;
		public string ProductTid;
		public string ProductType;  // ITEM/ASH/SCALE/MATERIAL
		public string ItemTid;
		public CAItemType type;
		public int Nyang;
		public int Sphere;
		public int RemainAmount;
		public String ImgName;
		
		public bool isTypeItem{get; private set;}
		/// <summary>
		/// A product is disallowed when neither price is positive, or when a resource type is
		/// priced in sphere; for example, Sphere 5 on rscA makes isNyang false and blocks it.
		/// </summary>
		public bool isDisAllow
		{
			get
			{
				if (this.Nyang <= 0 && this.Sphere <= 0)
					return true;
                if (CAG.GetItemTypeIsRsc(this.type) && !isNyang)
					return true;
				return false;
			}
		}
		public bool isNyang
		{
			get
			{
				// Counts as a nyang purchase whenever no positive sphere price is set.
				return this.Sphere <= 0;
			}
		}

		public void SetFromServerJS(JToken tx)
		{
			GJSConvert.To(ref ItemShopId, tx, "ItemShopId", false);
			GJSConvert.To(ref ProductTid, tx, "ProductTid", false);
			GJSConvert.To(ref ProductType, tx, "ProductType", false);
			GJSConvert.To(ref ItemTid, tx, "ItemTid", false);
			GJSConvert.To(ref Nyang, tx, "Nyang", false);
			GJSConvert.To(ref Sphere, tx, "Sphere", false);
			GJSConvert.To(ref RemainAmount, tx, "RemainAmount", false);
			GJSConvert.To(ref ImgName, tx, "ImgName", false);
	
			// "ITEM" looks up the type from ItemTid and sets isTypeItem. "A" to "D" map to the
			// rscA to rscD types, and lowercase "a" to "d" map to their raw variants. Any other
			// code leaves type unchanged.
			switch(ProductType)
			{
				case "ITEM":
					type = CACFG.GetItemType(ItemTid);
					isTypeItem = true;
					break;
				case "A":
					type = CAItemType.rscA;
					break;
				case "B":
					type = CAItemType.rscB;
					break;
				case "C":
					type = CAItemType.rscC;
					break;
				case "D":
					type = CAItemType.rscD;
					break;
				case "a":
					type = CAItemType.rscA_raw;
					break;
				case "b":
					type = CAItemType.rscB_raw;
					break;
				case "c":
					type = CAItemType.rscC_raw;
					break;
				case "d":
					type = CAItemType.rscD_raw;
					break;
				case "FOOD":
					type = CAItemType.food;
					break;
			}
		}
	}
}
