/*
 * Queue entry for an agent waiting for medical care in a haven; both ids are fixed at
 * construction, and the haven id goes into the inherited _Id_Haven.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;


namespace CA
{
	public class CAOP_AgentMedicalQueue : CAOperate
	{
		public	readonly	long						Id_agent;



		public CAOP_AgentMedicalQueue( long l_Id_Haven, long l_Id_agent )
		{
			this._Id_Haven		= l_Id_Haven;
			this.Id_agent		= l_Id_agent;
		}
	}
};
