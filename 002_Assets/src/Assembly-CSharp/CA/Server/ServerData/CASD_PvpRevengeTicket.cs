/*
 * Builds a revenge ticket from server JSON, holding a user id and an expiry time converted by the
 * server-time parser.
 */
using System;

using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	public class CASD_PvpRevengeTicket
	{
		public long UserId;
		public DateTime ExpireDt;

		public CASD_PvpRevengeTicket(JToken jt)
		{
			UserId = GJSConvert.ToInt64( jt, "UserId" );
			ExpireDt = CAPlay.ParseServerTime( GJSConvert.ToString( jt, "ExpireDt" ) );
		}
	}
}
