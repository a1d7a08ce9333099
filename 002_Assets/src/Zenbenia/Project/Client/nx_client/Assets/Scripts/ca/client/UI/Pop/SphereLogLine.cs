/*
 * Shows one row of the sphere history. Set stores a grant's remaining and original amounts, pay or
 * free type, and expiry, and SetContents draws them. hasExpired is recomputed against server time
 * on every read and is used both for sorting and for dimming.
 */
using CaGameLib.UTIL;
using Zenbenia.Unity;
using System;

namespace CA.UI.GameMenu {
    public class SphereLogLine : GScrollItem {
        public const string PREFAB = "Scenes/Sim/Pop/sub/SphereLogLine";

        public UILabel lb_id;
        public UILabel lb_remain;
        public UILabel lb_org;
        public UILabel lb_type;
        public UILabel lb_expire;

        public string id { get; private set; }
        public long count { get; private set; }
        public long count_org { get; private set; }
        public bool isPurchase { get; private set; }
        public DateTime expireDt { get; private set; }
        public bool hasExpireDt { get; private set; }
        /// <summary>
        /// Always false when there is no date. Because it reads CAPlay.server_time on each call, it
        /// can change between sorting and drawing.
        /// </summary>
        public bool hasExpired { get { return (hasExpireDt && (expireDt < CAPlay.server_time)); } }
        public override void SetContents() {
            GNGUI.SetText(lb_id, id);
            GNGUI.SetText(lb_remain, count);
            // The original amount is drawn after a slash, so 40 remaining of 100 shows as 40 and
            // /100.
            GNGUI.SetText(lb_org, "/" + count_org);
            GNGUI.SetText(lb_type, isPurchase ? CAText.Get("SPHERE_TYPE_PAY") : CAText.Get("SPHERE_TYPE_FREE"));

            // The expiry is shown in local time, and the label is blank when the grant has no
            // expiry date.
            if (hasExpireDt) {
                GNGUI.SetText(lb_expire, CAText.Get("SPHERE_EXPIRE", expireDt.ToLocalTime().ToString("yyyy /MM/dd")));
            }
            else {
                GNGUI.SetText(lb_expire, string.Empty);
            }

            // Expired rows are drawn at half alpha.
            if (hasExpired) {
                alpha = 0.5f;
            }
        }

        public void Set(string s_id, long l_count, long l_count_org, bool bPurchase, DateTime expireDt, bool bHasExpireDate) {
            this.id = s_id;
            this.count = l_count;
            this.count_org = l_count_org;
            this.isPurchase = bPurchase;
            this.expireDt = expireDt;
            this.hasExpireDt = bHasExpireDate;
            
        }
    }

}
