using UnityEngine;
using Zenbenia.Unity;
using static Zenbenia.Unity.GEvent;
using Zenbenia.Unity.Motion;

namespace CA.UI
{
	public class PopNetworking : GMonoBehaviour
	{
		public const string PREFAB = "UICommon/Popup/PopNetworking";
		
		/// <summary>
		/// Static, so Start reads the code from the latest New call. A second New before Start
		/// overwrites it.
		/// </summary>
		static string reqCode = string.Empty;
		
		//통신이 오래 걸리는 경우 띄워 두는 팝업.
		
		public UITexture backGroundTex;
		
		public static PopNetworking New(string req_code = null)
		{
			reqCode = req_code;
			return LoadResource<PopNetworking>(PREFAB, CAPlay.trans);
		}

		public override void Start()
		{
			//복귀 버튼으로 접속한 경우에만 처리한다.
			if(!CA.Act.AC.backToLobby)												return;
			if(string.IsNullOrEmpty(reqCode))										return;
			
			
			// These three codes make the background opaque black. HAVEN_INFO also ends the
			// back-to-lobby handling.
			if(reqCode.Equals("USER_GET") || reqCode.Equals("HAVEN_INFO") || reqCode.Equals("QUEST_CLEAR"))
			{
				Color one = Color.black;
				if(backGroundTex != null)backGroundTex.color = one;
				
				if(reqCode.Equals("HAVEN_INFO"))
				{
					//HAVEN_INFO가 호출 되었으므로 복귀버튼 처리는 완료했다고 판단 한다.
					CA.Act.AC.backToLobby = false;
				}
			}
		}
	}
}
