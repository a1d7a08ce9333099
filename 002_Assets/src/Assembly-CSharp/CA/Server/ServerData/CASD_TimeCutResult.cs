/*
 * Reads the sphere and time points spent and the bonus time points from server JSON; a null token
 * leaves all three at 0.
 */
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	public class CASD_TimeCutResult
	{
		public int UseSphere;
		public int UseTimePoint;
		public int AddTimePoint;

		public CASD_TimeCutResult(JToken tx)       
		{
			if( tx == null )
				return;
			UseSphere = GJSConvert.ToInt32( tx, "Sphere" );
			UseTimePoint = GJSConvert.ToInt32( tx, "TimePoint" );
			AddTimePoint = GJSConvert.ToInt32( tx, "BonusTimePoint" );
		}
	}
}
