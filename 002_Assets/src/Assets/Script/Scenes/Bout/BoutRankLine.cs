/*
 * Shows one entry of a ranking list as a scroll-list line. A caller stores a rank record with
 * SetData, and the scroll view's SetContents then writes the ranking, crown, thumbnail, names and
 * rating into the line's widgets. Clear blanks the texts and thumbnail and hides the rating
 * display.
 */
using UnityEngine;
using Zenbenia.Unity;
using CA.ServerData;
using CA.UI;
using CA.UI.Haviour;


namespace CA.PvpBout
{

 public class BoutRankLine : GScrollItem
 {
  public const string PREFAB = "Scenes/PVPBout/BoutRankLine";

  /// <summary>
  /// Hides the base class's data member with a typed rank record. It is set only through SetData
  /// and is nulled on Dispose, and SetContents does nothing while it is null.
  /// </summary>
  public new CASD_PvpBoutRank data
  {
   get;
   private set;
  }
  public UILabel lb_rank;
  public UITexture tx_crown;
  public UITexture tx_thumb;
  public UILabel lb_name_user;
  public UILabel lb_name_party;
  public CAEloDisplay dp_elo;

  public override void Dispose(EventManager evtm = null)
  {
   base.Dispose(evtm);
   data = null;
  }
  public void SetData(CASD_PvpBoutRank dt)
  {
   data = dt;
  }
  public override void SetContents()
  {
   if (data == null) return;
   GNGUI.SetText(lb_rank, data.Ranking);
   Texture crownTexture = null;
   // Only rankings 1, 2 and 3 load a crown texture. Any other ranking, such as 4, leaves
   // crownTexture null, so the crown widget is hidden below.
   switch (data.Ranking)
   {
    case 1:
     crownTexture = GUnity.LoadTexture("Image/Rank/LaurelCrown_Rank1");
     break;
    case 2:
     crownTexture = GUnity.LoadTexture("Image/Rank/LaurelCrown_Rank2");
     break;
    case 3:
     crownTexture = GUnity.LoadTexture("Image/Rank/LaurelCrown_Rank3");
     break;
   }
   if (crownTexture != null)
   {
    GUnity.ActiveOn(tx_crown);
    GNGUI.SetTexture(tx_crown, crownTexture);
   }
   else
   {
    GUnity.ActiveOff(tx_crown);
   }
   CAUIUtil.SetAgentThumbTexture(tx_thumb, data.AgentTid);
   GNGUI.SetText(lb_name_user, CAUserSimple.GetName(data.NameUser));
   GNGUI.SetText(lb_name_party, data.NameParty);
   
   if (dp_elo != null)
   {
    GUnity.ActiveOn(dp_elo);
    dp_elo.Init(data.elo);
   }

  }

  public void Clear()
  {
   GNGUI.SetText(lb_rank, string.Empty);
   if (tx_thumb != null) tx_thumb.mainTexture = null;
   GNGUI.SetText(lb_name_user, string.Empty);
   GNGUI.SetText(lb_name_party, string.Empty);
   GUnity.ActiveOff(dp_elo);
  }
  
 }

}
