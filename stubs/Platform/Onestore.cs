// Stand-in for the ONE store in-app purchase SDK (namespace Onestore).
// OnestoreResponse and OnestoreError are what the SDK hands back for a payment request. No store is
// reachable: every payment request ends in an OnestoreError (unpaid). Only a test, in its own code, may set
// OnestoreIap.TestApprovePurchases (false by default, never read from a setting or the environment), after
// which a request is answered with result code "0000" and a test receipt that no server accepts as payment.
using System;

namespace Onestore
{
	public class OnestoreResult
	{
		public string code;
		public string message;
		public string txid;
		public string receipt;
	}

	public class OnestoreResponse
	{
		public OnestoreResult result;
	}

	public class OnestoreError
	{
		public string errorCode;
		public string errorMessage;
	}

	public static class OnestoreIap
	{
		/// <summary> Test-only: when a test sets it to true, payment requests are approved. False by default. </summary>
		public static bool TestApprovePurchases = false;

		/// <summary> Asks ONE store to charge for a product; the answer comes to one of the two callbacks. </summary>
		public static void RequestPayment(string productId, string productName, Action<OnestoreResponse> onResponse, Action<OnestoreError> onError)
		{
			if (!TestApprovePurchases)
			{
				if (onError != null)
				{
					onError(new OnestoreError { errorCode = "PAYMENT_NOT_MADE", errorMessage = "The payment for " + productId + " was not made." });
				}
				return;
			}
			if (onResponse != null)
			{
				onResponse(new OnestoreResponse
				{
					result = new OnestoreResult
					{
						code = "0000",
						message = "test approval",
						txid = "TEST-" + Guid.NewGuid().ToString("N"),
						receipt = "test-receipt-" + productId
					}
				});
			}
		}
	}
}
