using Newtonsoft.Json.Linq;
using Zenbenia.Json;

namespace CA
{
	/// <summary>
	/// 턴이 지난 동안 해븐에 생긴 일 (턴 결과 보고서)
	/// 서버 JSON : {"TurnBefore":1,"TurnCurrent":3,"Food":-20,"Resource":{"Refined":{"A":0,"B":0,"C":0,"D":0}}}
	/// </summary>
	public class CAHavenReport
	{
		public int turn_before;
		public int turn_current;
		public long Food;
		public CAResourceSet rsc_Refined;

		public CAHavenReport(JToken tx)
		{
			GJSConvert.To(ref turn_before, tx, "TurnBefore");
			GJSConvert.To(ref turn_current, tx, "TurnCurrent");
			GJSConvert.To(ref Food, tx, "Food");
			rsc_Refined = CAResourceSet.NewFromJson(GJSConvert.GetToken(GJSConvert.GetObject(tx, "Resource"), "Refined"));
		}
	}
}
