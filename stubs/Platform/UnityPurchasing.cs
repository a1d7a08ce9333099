// Stand-in for Unity IAP (UnityEngine.Purchasing, .Extension, .Security).
// Initialization works and the store controller lists the products the caller added to its
// ConfigurationBuilder; no store is reachable, so every purchase fails with PaymentDeclined (unpaid).
// The one way a purchase goes through is StandardPurchasingModule.TestApprovePurchases, false by default,
// which only a test sets in its own code; it is never read from a setting or the environment. An approved
// purchase carries Unity's fake-store receipt, which no server accepts as payment.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule
	{
	}

	public interface IStoreExtension
	{
	}
}

namespace UnityEngine.Purchasing.Security
{
	// Receipt validation lives here in Unity IAP; the game only imports the namespace.
	public interface IPurchaseReceipt
	{
	}
}

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule : IPurchasingModule
	{
		/// <summary>
		/// Test-only: when a test sets it to true, InitiatePurchase approves the purchase (with a fake-store
		/// receipt) instead of failing it. False by default; nothing outside a test sets it.
		/// </summary>
		public static bool TestApprovePurchases = false;

		private static StandardPurchasingModule _instance;

		private StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			if (_instance == null) _instance = new StandardPurchasingModule();
			return _instance;
		}
	}

	public enum ProductType
	{
		Consumable
	}

	public enum InitializationFailureReason
	{
		NoProductsAvailable
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined,
		UserCancelled
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	/// <summary> A product's id in each store: { productId, storeNames... }. </summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly Dictionary<string, string> _byStore = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores) _byStore[store] = id;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return _byStore.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		private ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeSpecificId = id;
			if (storeIDs != null)
			{
				foreach (KeyValuePair<string, string> kv in storeIDs)
				{
					storeSpecificId = kv.Value;
					break;
				}
			}
			products.RemoveAll(p => p.id == id);
			products.Add(new ProductDefinition(id, storeSpecificId, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		internal ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	/// <summary> A product's localized price and texts, which come from the store: there is none here. </summary>
	public class ProductMetadata
	{
	}

	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata();
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public class ProductCollection
	{
		private readonly List<Product> _products;

		internal ProductCollection(List<Product> products)
		{
			_products = products;
		}

		public Product WithID(string id)
		{
			return _products.Find(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public static class UnityPurchasing
	{
		/// <summary> Sets up the store with the builder's products; fails (NoProductsAvailable) when there are none. </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (listener == null) throw new ArgumentNullException("listener");
			if (builder == null) throw new ArgumentNullException("builder");
			if (builder.products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			StoreController controller = new StoreController(listener, builder.products);
			listener.OnInitialized(controller, controller);
		}

		private class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
		{
			private readonly IStoreListener _listener;
			private readonly List<Product> _pending = new List<Product>();

			public StoreController(IStoreListener listener, List<ProductDefinition> definitions)
			{
				_listener = listener;
				products = new ProductCollection(definitions.ConvertAll(d => new Product(d)));
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(Product product)
			{
				if (product == null) throw new ArgumentNullException("product");
				if (!StandardPurchasingModule.TestApprovePurchases)
				{
					_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N")
					+ "\",\"Payload\":\"ThisIsFakeReceiptData\"}";
				if (_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
				{
					_pending.Add(product);
				}
			}

			public void ConfirmPendingPurchase(Product product)
			{
				_pending.Remove(product);
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return this is T ? (T)(object)this : default(T);
			}

			/// <summary> Nothing was ever bought from a store, so there is nothing to restore: reports failure. </summary>
			public void RestoreTransactions(Action<bool> callback)
			{
				if (callback != null) callback(false);
			}
		}
	}
}
