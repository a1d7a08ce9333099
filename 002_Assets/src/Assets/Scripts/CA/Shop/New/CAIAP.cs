/*
 * Loads the purchasable product list from the game server and hands it to a store backend: Unity
 * IAP in general, or a child OneStoreIAP component when the market is ONESTORE. Init requests the
 * list, and its callback fills _product_list and calls OnRecvIAPList, which sets up the backend;
 * "OnInited" is dispatched once that backend is ready. Unity purchases reach ProcessPurchase,
 * which queues the product, and Update drains that queue one receipt at a time through
 * CheckReceipets. A purchase is confirmed with the store only after the server accepts its
 * receipt. OneStore purchases go to the server directly from OnPurchaseCompleteOnestore, and both
 * paths show rewards through OnRecvBuyResult and dispatch "OnEndProcess".
 */
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace CA.UI.Shop
{
	public class CAIAP : GMonoBehaviour, IStoreListener
	{
		public enum CURRENCY
		{
			KRW,
			USD
		}

		private IStoreController _storeController;

		private IExtensionProvider _extensionProvider;

		/// <summary>
		/// First-in, first-out queue of products handed over by ProcessPurchase and waiting for
		/// server verification; CheckReceipets takes index 0 and sends one request at a time.
		/// </summary>
		private List<Product> _receipes = new List<Product>();

		private List<CAIAPProduct> _product_list = new List<CAIAPProduct>();

		public bool isInitFailed
		{
			get;
			private set;
		}

		/// <summary>
		/// For ONESTORE this turns true as soon as OnRecvIAPList creates _one_store, even if its
		/// Init threw; otherwise it waits until OnInitialized has stored both Unity handles.
		/// </summary>
		public bool isInited
		{
			get
			{
				if (CAApp.IAP_MARKET == CAApp.AppMarket.ONESTORE)
				{
					return this._one_store != null;
				}
				return this._storeController != null && this._extensionProvider != null;
			}
		}

		public List<CAIAPProduct> product_list
		{
			get
			{
				return this._product_list;
			}
		}

		public const string PID_O_CASH_100 = "0910089720";

		public const string PID_O_CASH_500 = "0910089721";

		public const string PID_O_CASH_1000 = "0910089722";

		public const string PID_O_CASH_3000 = "0910089723";

		public const string PID_O_CASH_5000 = "0910089724";

		public const string PID_O_CASH_10000 = "0910089725";

		public const string PID_O_MONTH_REGULAR = "0910089730";

		public const string PID_G_CASH_100 = "ca_inapp_google_sphere100";

		public const string PID_G_CASH_500 = "ca_inapp_google_sphere500";

		public const string PID_G_CASH_1000 = "ca_inapp_google_sphere1000";

		public const string PID_G_CASH_3000 = "ca_inapp_google_sphere3000";

		public const string PID_G_CASH_5000 = "ca_inapp_google_sphere5000";

		public const string PID_G_CASH_10000 = "ca_inapp_google_sphere10000";

		public const string PID_G_MONTH_REGULAR = "ca_inapp_google_package_monthly_regular_02";

		public const string PID_I_CASH_100 = "ca_inapp_ios_sphere100";

		public const string PID_I_CASH_500 = "ca_inapp_ios_sphere500";

		public const string PID_I_CASH_1000 = "ca_inapp_ios_sphere1000";

		public const string PID_I_CASH_3000 = "ca_inapp_ios_sphere3000";

		public const string PID_I_CASH_5000 = "ca_inapp_ios_sphere5000";

		public const string PID_I_CASH_10000 = "ca_inapp_ios_sphere10000";

		public const string PID_I_MONTH_REGULAR = "ca_inapp_ios_package_monthly_regular_02";

		public const string EVENT_INITED = "OnInited";

		public const string EVENT_END_PROCESS = "OnEndProcess";

		private OneStoreIAP _one_store;

		/// <summary>
		/// True while a receipt request is in flight, so Update starts no second one; the reply
		/// callback clears it before checking for errors, so an error still frees the queue.
		/// </summary>
		private bool _isRequesting;

		/// <summary>
		/// Returns the first product whose ProductId matches, or null.
		/// </summary>
		public CAIAPProduct GetProduct(string pid)
		{
			return this._product_list.Find(delegate(CAIAPProduct pdt)
			{
				return pdt.ProductId == pid;
			});
		}

		public void Init()
		{
			// A repeat call on a ready instance just re-dispatches "OnInited", so late listeners
			// are still notified.
			if (this.isInited)
			{
				base.dispatchEvent("OnInited");
				return;
			}
			List<CAWebResultCallBack> list = null;
			if (CAApp.IAP_MARKET == CAApp.AppMarket.ONESTORE)
			{
				list = CAPlay.net.Req_Svr_IAP_List(CaGameLib.CONSTANT.DEVICE_PLATFORM.ONESTORE);
			}
			else
			{
				list = CAPlay.net.Req_Svr_IAP_List(CAApp.PLATFORM_SERVER);
			}
			// On a server error, or when parsing yields null, nothing further happens and
			// "OnInited" is never dispatched.
			list.Add(delegate(CAWebResult wrlt)
			{
				if (wrlt.CheckError(false, false))
				{
				}
				else
				{
					JObject result = wrlt.result;
					List<CAIAPProduct> list2 = CAIAPProduct.ParseServerData(result);
					if (list2 != null)
					{
						int i = 0;
						int count = list2.Count;
						while (i < count)
						{
							this._product_list.Add(list2[i]);
							i++;
						}
						this.OnRecvIAPList(wrlt);
					}
				}
			});
		}

		private void OnRecvIAPList(CAWebResult wrlt)
		{
			ConfigurationBuilder configurationBuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance(), new IPurchasingModule[0]);
			int i = 0;
			int count = this._product_list.Count;
			while (i < count)
			{
				string productId = this._product_list[i].ProductId;
				GUnityPlatform.OS os = GUnityPlatform.os;
				// Every product is registered as Consumable: under its own id for "AppleAppStore"
				// on iOS, and for "GooglePlay" on Android and Windows; other OS values register
				// nothing.
				if (os != GUnityPlatform.OS.IOS)
				{
					if (os == GUnityPlatform.OS.Android || os == GUnityPlatform.OS.Windows)
					{
						configurationBuilder.AddProduct(productId, ProductType.Consumable, new IDs
						{
							{
								productId,
								new string[]
								{
									"GooglePlay"
								}
							}
						});
					}
				}
				else
				{
					configurationBuilder.AddProduct(productId, ProductType.Consumable, new IDs
					{
						{
							productId,
							new string[]
							{
								"AppleAppStore"
							}
						}
					});
				}
				i++;
			}
			// For ONESTORE the builder goes no further; the OneStore component is created and
			// wired instead, and "OnInited" is dispatched right away without waiting for any store
			// callback.
			if (CAApp.IAP_MARKET == CAApp.AppMarket.ONESTORE)
			{
				GameObject gameObject = new GameObject("OneStoreIAP");
				GUnity.AddChildTo(gameObject, base.gameObject, true, true);
				this._one_store = gameObject.AddComponent<OneStoreIAP>();
				this._one_store.name = "OneStoreIAP";
				try
				{
					this._one_store.Init();
				}
				catch (Exception arg)
				{
					// A throwing OneStore Init is only logged; setup goes on, so the listeners are
					// still attached.
					Debug.Log(arg);
				}
				base.eventManager.AddEventListener(this._one_store, "OnPurchaseComplete", new GEvent.EventFunction(this.OnPurchaseCompleteOnestore));
				base.eventManager.AddEventListener(this._one_store, "OnPurchaseError", new GEvent.EventFunction(this.OnPurchaseErrorOnestore));
				base.dispatchEvent("OnInited");
				return;
			}
			// Unity IAP answers later through OnInitialized or OnInitializeFailed on this
			// listener.
			UnityPurchasing.Initialize(this, configurationBuilder);
		}

		public void OnInitialized(IStoreController sc, IExtensionProvider ep)
		{
			this._storeController = sc;
			this._extensionProvider = ep;
			base.dispatchEvent("OnInited");
		}

		public void OnInitializeFailed(InitializationFailureReason reason)
		{
			// Only the flag is set and no event is dispatched; BuyProductID reads the flag to show
			// a retry alert.
			this.isInitFailed = true;
			Debug.Log("IAP Error. InitializationFailureReason:" + reason);
		}

		public void RestorePurchases()
		{
			if (!this.isInited)
			{
				return;
			}
			// Restore runs only on iPhone and OSX players, and its result is ignored.
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
			{
				IAppleExtensions appleExtensions = this._extensionProvider.GetExtension<IAppleExtensions>();
				if (appleExtensions != null)
				{
					appleExtensions.RestoreTransactions(delegate(bool result)
					{
					});
				}
			}
		}

		public void BuyProductID(string productId)
		{
			try
			{
				// Buying is silently skipped when not logged in, or when setup is neither finished
				// nor failed.
				if (!CA.Service.CAAccount.isLogin)
				{
				}
				else if (this.isInitFailed)
				{
					PopBasic.Alert(string.Empty, "Failed Initialize shop. Please close shop and retry.", null, null);
				}
				else if (this.isInited)
				{
					if (CAApp.IAP_MARKET == CAApp.AppMarket.ONESTORE)
					{
						CAIAPProduct cAIAPProduct = this._product_list.Find(delegate(CAIAPProduct pd)
						{
							return pd.ProductId == productId;
						});
						// Unknown ids are dropped for ONESTORE; the title is looked up only to
						// pass to the payment request.
						if (cAIAPProduct == null)
						{
							return;
						}
						string title = (cAIAPProduct == null) ? string.Empty : cAIAPProduct.Title;
						this._one_store.RequestPaymenet(productId, title);
					}
					else
					{
						Product product = this._storeController.products.WithID(productId);
						// The store result arrives later, through ProcessPurchase or
						// OnPurchaseFailed.
						if (product != null && product.availableToPurchase)
						{
							this._storeController.InitiatePurchase(product);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Debug.Log(string.Concat(new object[]
				{
					"IAP Error. BuyProductID. (",
					productId,
					")",
					ex
				}));
			}
		}

		/// <summary>
		/// Queues the product for the server check in Update and returns Complete; a null product
		/// returns Pending.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
		{
			Product purchasedProduct = args.purchasedProduct;
			if (purchasedProduct == null)
			{
				return PurchaseProcessingResult.Pending;
			}
			string receipt = purchasedProduct.receipt;
			this._receipes.Add(purchasedProduct);
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
		{
			// User cancellations stay silent; any other reason shows an alert with the
			// store-specific id and the reason.
			if (failureReason != PurchaseFailureReason.UserCancelled)
			{
				PopBasic.Alert(string.Empty, CAText.Get("IAP_FAILED",
					product.definition.storeSpecificId,
					failureReason
				), null, null);
			}
		}

		public override void Update()
		{
			base.Update();
			// Each frame polls the receipt queue, starting at most one server request.
			this.CheckReceipets();
		}

		private void CheckReceipets()
		{
			if (this._isRequesting || this._receipes == null || this._receipes.Count <= 0)
			{
				return;
			}
			// The head is removed before the hasReceipt check, so a product without a receipt is
			// dropped for good.
			Product prd = this._receipes[0];
			this._receipes.RemoveAt(0);
			if (!prd.hasReceipt)
			{
				return;
			}
			this._isRequesting = true;
			string receipt = prd.receipt;
			List<CAWebResultCallBack> list;
			// iOS receipts go to the Apple request; every other OS, not just Android, uses the
			// Google request.
			switch (GUnityPlatform.os)
			{
			case GUnityPlatform.OS.IOS:
				list = CAPlay.net.Req_Svr_IAP_Buy_Apple(receipt);
				break;
			case GUnityPlatform.OS.Android:
				list = CAPlay.net.Req_Svr_IAP_Buy_Google(receipt);
				break;
			default:
				list = CAPlay.net.Req_Svr_IAP_Buy_Google(receipt);
				break;
			}
			list.Add(delegate(CAWebResult wrlt)
			{
				this._isRequesting = false;
				if (wrlt.CheckError(true, false))
				{
				}
				else
				{
					// The store confirmation happens only on success; after an error the product
					// is neither confirmed nor queued again.
					this._storeController.ConfirmPendingPurchase(prd);
					this.OnRecvBuyResult(wrlt.result);
					// "OnEndProcess" fires only if the queue is empty when this reply arrives, so
					// one purchase batch yields one event.
					if (this._receipes == null || this._receipes.Count <= 0)
					{
						base.dispatchEvent("OnEndProcess");
					}
				}
			});
		}

		/// <summary>
		/// Parses the BILLING_REWARD object into attachments and shows them. A true "HasMailReward"
		/// token selects the package success message; a missing or false one gives the plain
		/// message.
		/// </summary>
		private void OnRecvBuyResult(JObject root)
		{
			JObject root2 = GJSConvert.FirstObjectInTree(root, GString.EnumToString(CaGameLib.CONSTANT.PACKET_CODE.BILLING_REWARD));
			CASvr_Attach cASvr_Attach = new CASvr_Attach();
			cASvr_Attach.Parse(root2);
			bool withPackage = false;
			JToken jToken = GJSConvert.FirstTokenInTree(root, "HasMailReward");
			if (jToken != null)
			{
				withPackage = GJSConvert.ToBoolean(jToken, false);
			}
			string title = CAText.Get("TITLE_IAP_SUCCESS");
			string msg = (!withPackage) ? CAText.Get("MSG_IAP_SUCCESS") : CAText.Get("MSG_IAP_SUCCESS_PACKAGE");
			CAUIUtil.ShowAttachStart(cASvr_Attach, title, msg);
		}

		public ProductMetadata GetProductMetadata(string sId)
		{
			if (!this.isInited)
			{
				return null;
			}
			// Reads metadata from the Unity store controller.
			return this._storeController.products.WithID(sId).metadata;
		}

		private void OnPurchaseErrorOnestore(GEvent evt)
		{
			Onestore.OnestoreError value = evt.GetValue<Onestore.OnestoreError>();
			if (value == null)
			{
				return;
			}
			// The error code goes into the title and the store's message into the body.
			PopBasic.Alert("Error " + value.errorCode, value.errorMessage, null, null);
		}

		private void OnPurchaseCompleteOnestore(GEvent evt)
		{
			Onestore.OnestoreResponse value = evt.GetValue<Onestore.OnestoreResponse>();
			if (value == null || value.result == null)
			{
				return;
			}
			// "0000" is treated as success here; any other result code is shown as an error.
			if (value.result.code != "0000")
			{
				PopBasic.Alert("Error " + value.result.code, value.result.message, null, null);
			}
			else
			{
				string txid = value.result.txid;
				string receipt = value.result.receipt;
				// An empty receipt ends the flow silently, with no server call and no
				// "OnEndProcess".
				if (string.IsNullOrEmpty(receipt))
				{
					return;
				}
				CAPlay.net.Req_Svr_IAP_Buy_Onestore(txid, receipt).Add(delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true, false))
					{
					}
					else
					{
						this.OnRecvBuyResult(wrlt.result);
						// Unlike the Unity path, every accepted OneStore purchase dispatches
						// "OnEndProcess" itself.
						base.dispatchEvent("OnEndProcess");
					}
				});
			}
		}
	}
}
