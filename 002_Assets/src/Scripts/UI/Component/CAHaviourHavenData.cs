/*
 * Fills a haven info panel from a CAHaven. It sets the tier, name and orbit coordinates, plus
 * three score labels. It also toggles the main-haven and shield objects and loads the orbit image
 * by full path.
 */
namespace CA.UI.Haviour
{
    using UnityEngine;
    using Zenbenia.Unity;

    public class CAHaviourHavenData : GMonoBehaviour
    {
        public UILabel lb_tier;

        public UILabel lb_name;

        public UILabel lb_XYZ;

        public GameObject go_main_haven;

        public GameObject go_shield;

        public UITexture tx_haven;

        public UILabel lb_score_hol;
        public UILabel lb_score_agent;
        public UILabel lb_score_research;
        public void Set(CAHaven haven)
        {
            GNGUI.SetText(lb_tier, haven.tier);
            GNGUI.SetText(lb_name, haven.Name);
            GNGUI.SetText(lb_XYZ, haven.orbitXYZ);

            GUnity.SetActive(go_main_haven, haven.IsMain);
            GNGUI.SetText(lb_score_hol, haven.HolScore);
            GNGUI.SetText(lb_score_agent, haven.AgentScore);
            GNGUI.SetText(lb_score_research, haven.ResearchScore);

            GUnity.SetActive(go_shield, haven.Shield);
            // haven.config must be non-null here; the image path comes from the haven's
            // configuration.
            CAPlay.rsc.SetTextureFullPath(tx_haven, haven.config.PathImgOrbit);
        }
    }
}
