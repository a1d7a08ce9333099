/*
 * Fetches the user's sphere data from the server and fills a popup with the current pay, free and
 * total counts. It then builds one SphereLogLine per grant that still has a remainder and adds
 * them to a scroll list in sorted order, with expired grants first.
 */
using Zenbenia.Unity;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;
using CaGameLib;

namespace CA.UI.GameMenu {
    public class SphereLog : GMonoBehaviour {
        public UILabel lb_uID;
        public UILabel lb_sphere_total;
        public UILabel lb_sphere_pay;
        public UILabel lb_sphere_free;
        public GScrollView list_view;

        public void Load() {
            JObject jreq = CANet.NewClientReq();
            CAPlay.net.Request("user/sphere/list", jreq, CANet.REQ.SVR_SPHERE_LOG, false, true).Add((wrlt) => {
                // A true result from CheckError means the error path applies, so nothing is shown.
                if (wrlt.CheckError(false, false)) { return; }

                GNGUI.SetText(lb_uID, ("" + CAPlay.user.Id));
                JObject result = wrlt.result;
                // The sphere object is searched for anywhere in the result tree under the string
                // form of PACKET_CODE.SPHERE.
                JObject sphere = GJSConvert.FirstObjectInTree(result, Zenbenia.Util.GString.EnumToString(CONSTANT.PACKET_CODE.SPHERE));

                JObject cur = GJSConvert.GetObject(sphere, "Current");
                int p_sphere = GJSConvert.ToInt32(cur, "Pay");
                int f_sphere = GJSConvert.ToInt32(cur, "Free");
                int t_sphere = GJSConvert.ToInt32(cur, "Total");
                GNGUI.SetText(lb_sphere_pay, p_sphere);
                GNGUI.SetText(lb_sphere_free, f_sphere);
                GNGUI.SetText(lb_sphere_total, t_sphere);

                JArray jarr = sphere.GetArray("List");
                // The panel is switched on and the list cleared only when a List array exists;
                // otherwise only the labels above change.
                if(jarr != null) {
                    GUnity.ActiveOn(this);
                    list_view.ClearLines(eventManager);

                    List<SphereLogLine> sphlines = new List<SphereLogLine>();
                    for (int ni = 0, nj = jarr.Count; ni < nj; ni++) {
                        // Entries that are not JSON objects are skipped.
                        if(jarr[ni].Type != Newtonsoft.Json.Linq.JTokenType.Object) { continue; }
                        JObject one = (JObject)jarr[ni];
                        string id = one.To<string>("Id", ' ');
                        // An empty ExpireDt means no expiry. The date is still parsed, but the
                        // line ignores it when the flag is false.
                        bool hasExpireDt = !string.IsNullOrEmpty(one.ToString("ExpireDt"));
                        System.DateTime expireDt = CAPlay.ParseServerTime(one.ToString("ExpireDt"));
                        long add = one.To<long>("Add");
                        long remain = one.To<long>("Remain");
                        bool isPay = one.To<bool>("IsPay");
                        // Only grants with Remain above 0 get a line. Remain becomes the shown
                        // count and Add becomes the original amount.
                        if (remain > 0) {
                            SphereLogLine line = New<SphereLogLine>("Scenes/Sim/Pop/sub/SphereLogLine");
                            line.Set(id, remain, add, isPay, expireDt, hasExpireDt);
                            sphlines.Add(line);
                        }
                    }
                    // Expired lines sort before unexpired ones. Expired lines are ordered latest
                    // expiry first, because the comparison is negated, and unexpired lines
                    // earliest first. For example, expired on day 5 and day 3 gives 5 then 3, and
                    // unexpired on day 10 and day 20 gives 10 then 20.
                    sphlines.Sort((s1, s2)=> {
                        if(s1.hasExpired != s2.hasExpired) {
                            return (s1.hasExpired ? -1 : 1);
                        }
                        return s1.expireDt.CompareTo(s2.expireDt) * (s1.hasExpired ? -1 : 1);
                    });

                    // Lines are added in sorted order, and the view position is reset after each
                    // add.
                    for (int ni = 0, nj = sphlines.Count; ni < nj; ni++) {
                        list_view.AddLine(sphlines[ni]);
                        list_view.ResetPosition();
                    }

                }
            });
        }
    }

}
