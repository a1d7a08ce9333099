/*
 * Builds shop product records from server JSON and works out each product's purchase-limit state
 * and display price. ParseServerData finds the first array under the billing-product packet key
 * and makes one CAIAPProduct per element. Each constructor reads its fields, parses up to three
 * optional server times and keeps the latest of them. The opt_N_isDisabled properties combine the
 * purchase flag with each limit option, and CurrencyText formats the price in the currency chosen
 * by CAApp.IAP_DISPLAY.
 */
namespace CA.UI.Shop
{
	using System;
	using System.Collections.Generic;
	using System.Security.Cryptography;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.SceneManagement;
	using UnityEngine.Purchasing;
	using UnityEngine.Purchasing.Security;
	using Zenbenia;
	using Zenbenia.Util;
	using Zenbenia.Asset;
	using Zenbenia.Json;
	using CA.Play805;
	using Newtonsoft.Json.Linq;

	public class CAIAPProduct
	{
		/// <summary>
		/// Set to true only by the product-id switch at the end of the constructor; any other id
		/// leaves it false.
		/// </summary>
		public readonly bool isFixedProduct;
		public readonly string ProductId;
		public readonly string Title;
		public readonly string Description;
		public readonly string Thumbnail;
		public readonly int price_KRW;
		public readonly double price_USD;
		public readonly bool CanPurchase;

		//==========
		public readonly int opt_1_MaxCountPerUser;
		public readonly int opt_1_SumCountPerUser;

		public readonly int opt_2_MaxCountPerDay;
		public readonly int opt_2_SumCountPerDay;
		public readonly DateTime opt_2_MaxCountPerDayEnableDt;
		public readonly bool opt_2_has_MaxCountPerDayEnableDt;

		public readonly int opt_3_MinDurationDay;
		public readonly DateTime opt_3_MinDurationDayEnableDt;
		public readonly bool opt_3_has_MinDurationDayEnableDt;

		public readonly int opt_4_RepeatDurationDay;
		public readonly DateTime opt_4_RepeatDurationDayEnableDt;
		public readonly bool opt_4_has_RepeatDurationDayEnableDt;

		public CAIAPProduct(JToken jt)
		{
			GJSConvert.To(ref this.ProductId, jt, "ProductId", true);
			GJSConvert.To(ref this.Title, jt, "Title", true);
			GJSConvert.To(ref this.Description, jt, "Description", true);
			// The server sends line breaks as the two-character escape backslash-n, so they are
			// turned into real newlines for multi-line display.
			this.Description = this.Description.Replace("\\n", "\n");
			GJSConvert.To(ref this.Thumbnail, jt, "Thumbnail", true);
			GJSConvert.To(ref this.price_KRW, jt, "KRW", true);
			GJSConvert.To(ref this.price_USD, jt, "USD", true);
			GJSConvert.To(ref this.CanPurchase, jt, "CanPurchase", true);
			//==========
			GJSConvert.To(ref this.opt_1_MaxCountPerUser, jt, "MaxCountPerUser", true);
			GJSConvert.To(ref this.opt_1_SumCountPerUser, jt, "SumCountPerUser", true);
			GJSConvert.To(ref this.opt_2_MaxCountPerDay, jt, "MaxCountPerDay", true);
			GJSConvert.To(ref this.opt_2_SumCountPerDay, jt, "SumCountPerDay", true);
			CAPlay.ParseServerTime(ref this.opt_2_has_MaxCountPerDayEnableDt, ref this.opt_2_MaxCountPerDayEnableDt, jt, "MaxCountPerDayEnableDt");
			GJSConvert.To(ref this.opt_3_MinDurationDay, jt, "MinDurationDay", true);
			CAPlay.ParseServerTime(ref this.opt_3_has_MinDurationDayEnableDt, ref this.opt_3_MinDurationDayEnableDt, jt, "MinDurationDayEnableDt");
			GJSConvert.To(ref this.opt_4_RepeatDurationDay, jt, "RepeatDurationDay", true);
			CAPlay.ParseServerTime(ref this.opt_4_has_RepeatDurationDayEnableDt, ref this.opt_4_RepeatDurationDayEnableDt, jt, "RepeatDurationDayEnableDt");
			// True when at least one of the three option times was present in the JSON.
			this.hasEnableDt = (this.opt_2_has_MaxCountPerDayEnableDt || this.opt_3_has_MinDurationDayEnableDt || this.opt_4_has_RepeatDurationDayEnableDt);
			if (this.hasEnableDt) {
				List<DateTime> dts = new List<DateTime> ();
				dts.Add(this.opt_2_MaxCountPerDayEnableDt);
				dts.Add(this.opt_3_MinDurationDayEnableDt);
				dts.Add(this.opt_4_RepeatDurationDayEnableDt);
				// The comparison is negated, so the sort is descending and index 0 is the latest
				// of the three times; for example 5th, 1st and 3rd sort to 5th, 3rd, 1st, so
				// lastEnableDt becomes the 5th.
				dts.Sort((DateTime s1, DateTime s2) => {
					return s1.CompareTo (s2) * -1;
				});
				this.lastEnableDt = dts [0];
			}

			// Only the listed product ids are marked as fixed products.
			switch (this.ProductId) {
			case "0910089720":
			case "0910089721":
			case "0910089722":
			case "0910089723":
			case "0910089724":
			case "0910089725":
			case "0910089730":
			case "ca_inapp_google_sphere100":
			case "ca_inapp_google_sphere500":
			case "ca_inapp_google_sphere1000":
			case "ca_inapp_google_sphere3000":
			case "ca_inapp_google_sphere5000":
			case "ca_inapp_google_sphere10000":
			case "ca_inapp_google_package_monthly_regular_02":
			case "ca_inapp_ios_sphere100":
			case "ca_inapp_ios_sphere500":
			case "ca_inapp_ios_sphere1000":
			case "ca_inapp_ios_sphere3000":
			case "ca_inapp_ios_sphere5000":
			case "ca_inapp_ios_sphere10000":
			case "ca_inapp_ios_package_monthly_regular_02":
				this.isFixedProduct = true;
				break;
			}
		}

		public static List<CAIAPProduct> ParseServerData(JObject result)
		{
			// Returns null rather than an empty list when no product array is found; an empty
			// array gives an empty list.
			List<CAIAPProduct> products = null;
			JArray productArray = GJSConvert.FirstArrayInTree(result, GString.EnumToString(CaGameLib.CONSTANT.PACKET_CODE.BILLING_PRODUCT_FULL));
			if (productArray != null) {
				products = new List<CAIAPProduct> ();
				for (int i = 0, iCount = productArray.Count; i < iCount; i++)
					products.Add (new CAIAPProduct (productArray [i]));
			}
			return products;
		}

		//======================================================================
		public bool opt_1_isDisabled {
			get {
				// A limit of 0 means no per-user limit. For example, with CanPurchase false, max 3
				// and sum 3, the result is true; whenever CanPurchase is true the result is false.
				return (!this.CanPurchase && this.opt_1_MaxCountPerUser > 0 && this.opt_1_SumCountPerUser >= this.opt_1_MaxCountPerUser);
			}
		}
		public bool opt_2_isDisabled {
			get {
				// Like the per-user check, but it also needs the daily enable time to be present.
				return (!this.CanPurchase && this.opt_2_MaxCountPerDay > 0 && this.opt_2_SumCountPerDay >= this.opt_2_MaxCountPerDay && this.opt_2_has_MaxCountPerDayEnableDt);
			}
		}
		public bool opt_3_isDisabled {
			get {
				// Has no count check: a positive day count plus a parsed enable time is enough
				// while CanPurchase is false.
				return (!this.CanPurchase && this.opt_3_MinDurationDay > 0 && this.opt_3_has_MinDurationDayEnableDt);
			}
		}
		public bool opt_4_isDisabled {
			get {
				return (!this.CanPurchase && this.opt_4_RepeatDurationDay > 0 && this.opt_4_has_RepeatDurationDayEnableDt);
			}
		}
		/// <summary>
		/// Set only in the constructor, and lastEnableDt is assigned only when this is true;
		/// otherwise lastEnableDt keeps its default value.
		/// </summary>
		public bool hasEnableDt { get; private set; }
		public DateTime lastEnableDt { get; private set; }
		public string CurrencyText {
			get {
				// Any display setting other than KRW or USD falls through to the KRW text below.
				switch (CAApp.IAP_DISPLAY) {
				case CAIAP.CURRENCY.KRW: return CAText.Get ("CURRENCY_KRW", this.price_KRW);
				case CAIAP.CURRENCY.USD: return CAText.Get ("CURRENCY_USD", this.price_USD);
				}
				return CAText.Get ("CURRENCY_KRW", this.price_KRW);
			}
		}
	}
}
