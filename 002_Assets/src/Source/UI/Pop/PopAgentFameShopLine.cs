/*
 * One row of the fame shop list, holding a CASD_AgentShop. The background button's click is
 * re-dispatched as this row's EVENT_CLICK. SetData only stores the entry; SetContents fills the
 * labels from the agent config and loads the character image.
 */
using UnityEngine;

using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using UI = Zenbenia.Unity.GNGUI;

using CA;
using CA.App;
using CA.Graphic;
using CA.ServerData;
using CA.UI;


public class PopAgentFameShopLine : GScrollItem
{
  public const string PREFAB = "Scenes/Sim/Pop/PopAgentFameShopLine";


  public UITexture     tx_check;
  public UIPanel       pn_img;
  public UILabel       lb_name_sub;
  public UILabel       lb_name;
  public GameObject    go_unique;
  public UITexture     tx_chr;
  public UILabel       lb_price;
  public CAButton      btn_bg;


  public CASD_AgentShop data { get; private set; }

  public override void Awake ()
  {
    base.Awake ();

    // The picture stays hidden until its texture loads. The callback shows it only if a texture
    // arrived and tx_chr still exists.
    GUnity.ActiveOff(tx_chr);

    eventManager.AddEventListener(btn_bg, EVENT_CLICK, (GEvent evt) => { dispatchEvent(EVENT_CLICK); });
  }

  public void SetData(CASD_AgentShop ags)
  {
    data = ags;
  }

  public override void SetContents()
  {
    if (data == null) return;

    var cfg_chr = CACFG_Agent.Get(data.AgentTid);
    if (cfg_chr == null) return;

    // Owned unique entries show the check mark and dim the image panel to half alpha.
    GUnity.SetActive(tx_check, data.HasUnique);
    pn_img.alpha = (data.HasUnique) ? 0.5f : 1f;

		string url = CAPath.GetPathFullBigImage(cfg_chr.ImgName, "png");

    CAPlay.rsc.SetTextureFullPath(tx_chr, url, (GLoaderTexture gtx) => 
      {
        if (!gtx.hasTexture || tx_chr == null) return;

        GUnity.SetActive(tx_chr, true);
      });

    // The face-position config is looked up by the same image path that was loaded.
    var cfg_grc = CA.Graphic.CACFG_Grp_Chr.Get(url);
    if (cfg_grc != null) {
      cfg_grc.SetTexturePosWithFace(tx_chr, 0, 100, 0.9f);
    }


    UI.SetText(lb_price, data.FamePoint);

    UI.SetText(lb_name_sub, cfg_chr.SubName);
    UI.SetText(lb_name, cfg_chr.Name);

    GUnity.SetActive(go_unique, cfg_chr.IsUnique);
  }
}
