/*
 * Fills the first haven info page with the user name, coordinates, three scores and altitude. It
 * then shows weight, food and Nyang, each as value, limit and percent with a 0.8 warning ratio,
 * plus the food use per 10 turns.
 */
using Zenbenia.Unity;
using CaGameLib;
//--------------------------------------------------------------------------------
namespace CA.UI.HavenInfo
{
    //--------------------------------------------------------------------------------
    public class PopHavenInfoPage_1 : PopHavenInfoPage
    {
        public UILabel lb_name_user;
        public UILabel lb_coord;
        public UILabel lb_score_research;
        public UILabel lb_score_hol;
        public UILabel lb_score_agent;
        public UILabel lb_altitude;
        public UILabel lb_weight;
        public UILabel lb_weight_max;
        public UILabel lb_weight_per;
        public UILabel lb_food;
        public UILabel lb_food_max;
        public UILabel lb_food_per;
        public UILabel lb_food_use;
        public UILabel lb_nyang;
        public UILabel lb_nyang_max;
        public UILabel lb_nyang_per;

        //--------------------------------------------------------------------------------
        public override void OnChangeHaven(GEvent ev = null)
        {
            // A haven passed in the event is used directly; without an event, the page loads
            // CAPlay.GetHaven(Id_Haven). Events for any other haven Id are ignored.
            CAHaven haven = ev != null ? ev.GetValue<CAHaven>() : CAPlay.GetHaven(Id_Haven);
            if (haven == null)
                return;
            if (haven.Id != base.Id_Haven)
                return;
            lb_name_user.SetText(CAPlay.user.Name);
            lb_coord.SetText(haven.orbitXYZ);
            lb_score_research.SetText(CAG.FormatNum(haven.ResearchScore));
            lb_score_hol.SetText(CAG.FormatNum(haven.HolScore));
            lb_score_agent.SetText(CAG.FormatNum(haven.AgentScore));
            CAUIUtil.SetTextAltitude(lb_altitude, haven.Altitude, new UnityEngine.Color(1, 1, 1));

            SetTextHavenStatus(lb_weight, lb_weight_max, lb_weight_per, haven.weight, haven.limit_weight, 0.8, new UnityEngine.Color(1, 1, 1));
            SetTextHavenStatus(lb_food, lb_food_max, lb_food_per, haven.Food, haven.limit_food, 0.8, new UnityEngine.Color(1, 1, 1));
            lb_food_use.SetText(CAG.FormatNum(haven.Food_using_per_10_turn));
            SetTextHavenStatus(lb_nyang, lb_nyang_max, lb_nyang_per, haven.Nyang, haven.limit_nyang, 0.8, new UnityEngine.Color(1, 1, 1));

            // The appear animation runs after every refresh, ordered left to right, and it skips
            // widgets that already carry a GMotion component.
            ProcAppearAnimate();
        }
    }
}
