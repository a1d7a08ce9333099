/*
 * Holds a summary of one haven and its owner, filled from a JSON object by Parse. Parse falls back
 * to a default haven id when the id is missing and then looks up the haven config for it. It
 * rebuilds the HOI object from "HoiTid", sets orbit coordinates from the "XYZ" array, and creates
 * elo on demand. The read-only properties turn stored fields into display text, replacing empty
 * names with localized defaults. Dispose only clears the config and HOI references.
 */
using UnityEngine;
using CaGameLib;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Util;

namespace CA
{
    public class CAHavenSimple
    {
        #region // variables
        /// <summary>
        /// MAX minus MIN equals RANGE (80000 - 40000 = 40000), and AVG is the midpoint of MIN and
        /// MAX.
        /// </summary>
        public const int ALTITUDE_MAX = 80000;
        public const int ALTITUDE_AVG = 60000;
        public const int ALTITUDE_MIN = 40000;
        public const int ALTITUDE_RANGE = 40000;

        protected CACFG_Haven _config;

        protected long _Id;
        public long UserId;
        protected string _UserName = string.Empty;
        protected string _UserAgentTid;

        public string HavenTid = string.Empty;

        public int tier;
        public bool IsMain;
        public bool IsActive;
        public int Size;

        protected string _Name = string.Empty;
        public long HolScore;
        public long AgentScore;
        public long ResearchScore;

        public int orbitX;
        public int orbitY;
        public int orbitZ;

        public int RenameDay;
        public bool Shield;
        public CAUO_HOI HOI;
        #endregion

        public CAHavenSimple() { }

        public CACFG_Haven config
        {
            get { return this._config; }
        }
        public long Id
        {
            get { return this._Id; }
        }
        public string UserName
        {
            get { return GString.CheckEmpty(this._UserName, CAText.Get("DEFAULT_NAME_USER")); }
        }
        public virtual string UserAgentTid
        {
            get { return this._UserAgentTid; }
        }
        public string Name
        {
            // A null or empty stored name is shown as the localized no-name text. GetName is
            // static so callers can apply the same rule to any name string.
            get { return GetName(_Name); }
        }

        public static string GetName(string s)
        {
            return string.IsNullOrEmpty(s) ? CAText.Get("NO_NAME_HAVEN") : s;
        }

        public string orbitXYZ
        {
            // Joins the three orbit numbers with hyphens, for example 3, 12, 7 gives "3-12-7".
            get { return string.Format("{0}-{1}-{2}", orbitX, orbitY, orbitZ); }
        }

        public string HOI_ImgPath
        {
            // This is empty when no HOI is set; otherwise the path is built from the HOI config's
            // image name with a png extension.
            get { return HOI == null ? string.Empty : CAPath.GetPathFullBigImage(HOI.config.ImgName, "png"); }
        }

        public string HOI_Tid
        {
            get { return HOI == null ? string.Empty : HOI.Tid; }
        }

        public virtual void Dispose()
        {
            this._config = null;
            this.HOI = null;
        }

        public void SetHavenTid(string s)
        {
            HavenTid = s;
            // A null or empty id is replaced with the default before the config lookup, so
            // CACFG_Haven.Get never receives an empty key.
            if (string.IsNullOrEmpty(HavenTid))
            { HavenTid = "HV0001"; } // if // Default Value...
            this._config = CACFG_Haven.Get(HavenTid);
        }

        /// <summary>
        /// haveList나 User info에 있는 _JSON_myHaven으로 Parse
        /// </summary>
        public void Parse(Newtonsoft.Json.Linq.JObject jo_haven)
        {
            if (jo_haven == null)
            { return; }

            // Id is only read while it is still 0. Re-parsing an object that already has an Id
            // keeps the existing one.
            if (this._Id == 0)
            { GJSConvert.To(ref this._Id, jo_haven, "Id", false); }
            GJSConvert.To(ref this.HavenTid, jo_haven, "HavenTid", false);
            if (string.IsNullOrEmpty(this.HavenTid))
            { this.HavenTid = "HV0001"; } // if // Default Value...
            this._config = CACFG_Haven.Get(this.HavenTid);

            GJSConvert.To(ref this.UserId, jo_haven, "UserId", false);
            GJSConvert.To(ref this._UserName, jo_haven, "UserName", false);
            GJSConvert.To(ref this._UserAgentTid, jo_haven, "UserAgentTid", false);
            GJSConvert.To(ref this.tier, jo_haven, "Tier", false);
            GJSConvert.To(ref this.IsMain, jo_haven, "IsMain", false);
            GJSConvert.To(ref this.IsActive, jo_haven, "IsActive", false);
            GJSConvert.To(ref this.Size, jo_haven, "Size", false);

            GJSConvert.To(ref this._Name, jo_haven, "Name", false);
            GJSConvert.To(ref this.HolScore, jo_haven, "HolScore", false);
            GJSConvert.To(ref this.AgentScore, jo_haven, "AgentScore", false);
            GJSConvert.To(ref this.ResearchScore, jo_haven, "ResearchScore", false);

            // The starting value is the current HOI's Tid, or the default. HOI is rebuilt only
            // when the To call for "HoiTid" returns true, and an empty id there becomes the
            // default. The check after this creates a default HOI if HOI is still null.
            string hoiTid = this.HOI != null ? this.HOI.Tid : CONSTANT.DEFAULT_HOI_TID;
            if (GJSConvert.To(ref hoiTid, jo_haven, "HoiTid", false))
            {
                if (string.IsNullOrEmpty(hoiTid))
                { hoiTid = CONSTANT.DEFAULT_HOI_TID; } // if // Default Value...
                this.HOI = CAUO_HOI.New(hoiTid);
            }// if
            if (this.HOI == null)
            { this.HOI = CAUO_HOI.New(CONSTANT.DEFAULT_HOI_TID); }

            Newtonsoft.Json.Linq.JArray arrTemp = GJSConvert.GetArray(jo_haven, "XYZ");
            // Each axis is set only if the array is long enough. Missing entries, or a missing
            // "XYZ" key, leave the earlier coordinates unchanged.
            if (arrTemp != null)
            {
                if (arrTemp.Count > 0)
                { orbitX = GJSConvert.ToInt32(arrTemp[0]); }
                if (arrTemp.Count > 1)
                { orbitY = GJSConvert.ToInt32(arrTemp[1]); }
                if (arrTemp.Count > 2)
                { orbitZ = GJSConvert.ToInt32(arrTemp[2]); }
            } // if
            GJSConvert.To(ref this.RenameDay, jo_haven, "RenameDay", false);
            GJSConvert.To(ref this.Shield, jo_haven, "Shield", false);

            // elo is created only when the key exists, and an existing elo is reused and parsed
            // again. Without the key, elo stays as it was, which may be null.
            if (GJSConvert.Has(jo_haven, "UserEloRanking"))
            {
                if (this.elo == null)
                { this.elo = new CAElo(); }
                this.elo.Parse(GJSConvert.GetToken(jo_haven, "UserEloRanking"));
            }
        } // Parse

        public CAElo elo;

    } // class CAHavenSimple
}
