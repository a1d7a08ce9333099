using Newtonsoft.Json.Linq;

namespace CaGameLib.UTIL {
	/// <summary>
	/// 서버데이타(CA.ServerData)를 CaGameLib.UTIL 에서 ServerData.X 로 부르기 위한 이름.
	/// </summary>
	public static class ServerData {
		/// <summary> 로비에서 지급할 액트 결과 </summary>
		public class CASD_ActResult : CA.ServerData.CASD_ActResult {
			public CASD_ActResult(JToken tx) : base(tx) {
			}
		}

		public static class CASD_ActEnter {
			/// <summary> CA.ServerData.CASD_ActEnter.ACT_TYPE 의 값 </summary>
			public static class ACT_TYPE {
				public const CA.ServerData.CASD_ActEnter.ACT_TYPE bout = CA.ServerData.CASD_ActEnter.ACT_TYPE.bout;
			}
		}
	}
}
