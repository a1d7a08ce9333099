using System;
using Zenbenia.Unity;
using Onestore;

namespace CA.UI.Shop
{
	/// <summary>
	/// ONE store 결제 클라이언트. CAIAP 가 ONE store 마켓일 때 붙여서 쓴다.
	/// 결제 요청은 ONE store SDK(Onestore.OnestoreIap)에 넘기고, SDK 의 응답을 이벤트로 알린다.
	///   EVENT_PURCHASE_COMPLETE : value = OnestoreResponse (result.code "0000" 이 성공, txid/receipt 는 서버 검증용)
	///   EVENT_PURCHASE_ERROR    : value = OnestoreError
	/// 지급은 하지 않는다. 영수증을 받은 CAIAP 가 서버(Req_Svr_IAP_Buy_Onestore)에 검증을 요청한다.
	/// </summary>
	public class OneStoreIAP : GMonoBehaviour
	{
		public const string EVENT_PURCHASE_COMPLETE = "OnPurchaseComplete";
		public const string EVENT_PURCHASE_ERROR = "OnPurchaseError";

		private Action<OnestoreResponse> _on_response;
		private Action<OnestoreError> _on_error;

		/// <summary> SDK 응답을 받을 콜백 준비 </summary>
		public void Init()
		{
			_on_response = OnResponse;
			_on_error = OnError;
		}

		/// <summary> 상품 결제 요청 </summary>
		public void RequestPaymenet(string productId, string productName)
		{
			OnestoreIap.RequestPayment(productId, productName, _on_response, _on_error);
		}

		private void OnResponse(OnestoreResponse response)
		{
			dispatchEvent<OnestoreResponse>(EVENT_PURCHASE_COMPLETE, response);
		}

		private void OnError(OnestoreError error)
		{
			dispatchEvent<OnestoreError>(EVENT_PURCHASE_ERROR, error);
		}
	}
}
