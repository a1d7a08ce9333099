/*
 * Shows a player's ELO standing: grade icon, localized grade name, point total and rank. It also
 * has a help button that opens an alert with a help message. Init maps the grade to a text key and
 * icon path, then fills the labels.
 */
namespace CA.UI.Haviour
{
    using UnityEngine;
    using Zenbenia.Unity;

    public class CAEloDisplay : GMonoBehaviour
    {
        public UITexture tx_img;

        public UILabel lb_rank;

        public UILabel lb_point;

        public UILabel lb_name;

        public CAButton btn_help;


        public override void Awake()
        {
            base.Awake();

            // The listener is added in Awake, so btn_help must already be assigned (from the
            // prefab) when the component wakes.
            eventManager.AddEventListener(btn_help, EVENT_CLICK, this.OnClickHelp);
        }

        void OnClickHelp(GEvent evt)
        {
            // Opens a basic alert with no title argument and the help text looked up from
            // CAPlayConst.
            PopBasic.Alert(null, CAPlayConst.Get("msgHelpELO"));
        }

        public void Init(CAElo dt)
        {
            string s_img = string.Empty;
            string s_name = string.Empty;
            // Master and Unrank names take no sub-grade argument; the five middle grades pass
            // grade_sub into the text. A grade outside these seven cases leaves both the name and
            // the image path empty.
            switch (dt.grade)
            {
                case CaGameLib.CONSTANT.ELO_GRADE.E1_MASTER:
                    s_name = CAText.Get("ELO_GRADE.E1_MASTER");
                    s_img = "Image/UI_Icon/elo_rank_1";
                    break;
                case CaGameLib.CONSTANT.ELO_GRADE.E2_DIAMOND:
                    s_name = CAText.Get("ELO_GRADE.E2_DIAMOND", dt.grade_sub);
                    s_img = "Image/UI_Icon/elo_rank_2";
                    break;
                case CaGameLib.CONSTANT.ELO_GRADE.E3_PLATINUM:
                    s_name = CAText.Get("ELO_GRADE.E3_PLATINUM", dt.grade_sub);
                    s_img = "Image/UI_Icon/elo_rank_3";
                    break;
                case CaGameLib.CONSTANT.ELO_GRADE.E4_GOLD:
                    s_name = CAText.Get("ELO_GRADE.E4_GOLD", dt.grade_sub);
                    s_img = "Image/UI_Icon/elo_rank_4";
                    break;
                case CaGameLib.CONSTANT.ELO_GRADE.E5_SILVER:
                    s_name = CAText.Get("ELO_GRADE.E5_SILVER", dt.grade_sub);
                    s_img = "Image/UI_Icon/elo_rank_5";
                    break;
                case CaGameLib.CONSTANT.ELO_GRADE.E6_BRONZE:
                    s_name = CAText.Get("ELO_GRADE.E6_BRONZE", dt.grade_sub);
                    s_img = "Image/UI_Icon/elo_rank_6";
                    break;
                case CaGameLib.CONSTANT.ELO_GRADE.E7_UNRANK:
                    s_name = CAText.Get("ELO_GRADE.E7_UNRANK");
                    s_img = "Image/UI_Icon/elo_rank_7";
                    break;
            }

            // Only the texture is null-checked here; the label updates go straight to
            // GNGUI.SetText.
            if (tx_img != null)
            {
                tx_img.SetTexture(GUnity.LoadTexture(s_img));
            }
            GNGUI.SetText(lb_name, s_name);
            GNGUI.SetText(lb_point, CAText.Get("TEXT_POINT", dt.point));
            // Ranks above 10000 show the unknown-rank text: rank 10000 prints as a number, 10001
            // does not.
            GNGUI.SetText(lb_rank, dt.rank > 10000 ? CAText.Get("TEXT_RANK_UNKNOWN") : CAText.Get("TEXT_RANK", dt.rank));
        }
    }
}
