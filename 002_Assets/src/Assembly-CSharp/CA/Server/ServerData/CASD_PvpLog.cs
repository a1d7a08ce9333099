/*
 * Reads one PvP log entry from server JSON: the log id, the enemy's haven summary, its own id, PvP
 * type, start time, success flag and reward. The constructor just calls ParseServerData, which can
 * also refill an existing entry.
 */
using System;

using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using CaGameLib;

namespace CA.ServerData
{
    public class CASD_PvpLog
    {
		public long Id_Log;
		public long MyHolId;
		public CONSTANT.PVP_TYPE PvpType;
		public DateTime StartDt;
        public bool IsSuccess;

		public CAHavenSimple HavenEnemy = new CAHavenSimple();
        public CASvr_Attach Reward = new CASvr_Attach();

        public CASD_PvpLog(JToken jo)
        {
            ParseServerData(jo);
        }

        public void ParseServerData(JToken jo)
        {
			GJSConvert.To(ref Id_Log, jo, "Id", true);

			// Recreates the nested objects if they were set to null, so the Parse calls always
			// have a target.
			if (this.HavenEnemy == null)
				this.HavenEnemy = new CAHavenSimple();
            this.HavenEnemy.Parse(GJSConvert.GetObject(jo, "EnemyHol"));

			GJSConvert.To(ref MyHolId, jo, "MyHolId", true);

			// Only codes 2 and 3 map to a type; any other code leaves PvpType as it was, which on
			// the first parse is the enum default.
			int i_log_type = 0;
			GJSConvert.To(ref i_log_type, jo, "PvpType", true);
			switch(i_log_type)
			{
				case 2: this.PvpType = CONSTANT.PVP_TYPE.COMBAT; break;
				case 3: this.PvpType = CONSTANT.PVP_TYPE.BATTLE; break;
			}

			StartDt = CAPlay.ParseServerTime( GJSConvert.ToString(jo, "StartDt") );
			GJSConvert.To(ref IsSuccess, jo, "IsSuccess", true);

            if (Reward == null)
                Reward = new CASvr_Attach();
            var o = GJSConvert.GetObject( jo, "Reward" );
            Reward.Parse(o);
        }
	}
}
