/*
 * Popup listing agent shop entries priced in fame points. Init clears the scroll list, widens its
 * drag area and adds rows in three filtered passes. It then shows the empty label if no rows were
 * added, subscribes to user changes to refresh the fame counter, and picks a random dialog line.
 * Clicking a row re-rolls the dialog and dispatches EVENT_BUY carrying that row's CASD_AgentShop;
 * the popup changes no data itself. The close button disposes the popup.
 */
using UnityEngine;
using System.Collections.Generic;

using Zenbenia;
using Zenbenia.Unity;
using UI = Zenbenia.Unity.GNGUI;

using CA;
using CA.App;
using CA.Graphic;
using CA.ServerData;

using CA.UI;


//=================================
// 에이전트 포인트샵
//=================================
public class PopAgentFameShop : GMonoBehaviour
{
  public const string PREFAB = "Scenes/Sim/Pop/PopAgentFameShop";

  public const string EVENT_BUY = "EVENT_BUY";

  public UITexture   tx_chr;

  public UIPanel	     pn_group_ui;
  public CAButton    btn_close;

  public GScrollView list_view;
  public UILabel     lb_no_list;

  public UILabel     lb_fame;
  public UILabel     lb_fame_max;

  public GameObject  go_dialog;
  public UILabel     lb_dialog;

  private const int COUNT_DIALOG = 4;

  //----------------------------------------------
  // Life Context
    
  public override void Awake()
  {
    base.Awake();

    GUnity.ActiveOff(tx_chr);
  }

  public override void Start()
  {
    base.Start();


    eventManager.AddEventListener(btn_close, EVENT_CLICK, (GEvent evt) => 
      {
        Dispose();
      });
  }

  private void OnChangeUser(GEvent evt = null)
  {
    UI.SetText(lb_fame, CAPlay.user.FamePoint.ToString("n0"));
    // "n0" formats with group separators and no decimals. The maximum comes from the user's tier.
    UI.SetText(lb_fame_max, "/" + CACFG_Fame.GetMax(CAPlay.user.tier).ToString("n0"));
  }

  //----------------------------------------------
  // Interface
  // 
  private void AddLines(List<CASD_AgentShop> arr, bool bIsUnique, bool bHasUnique)
  {   	
    // Keeps only entries that have a config, whose IsUnique and HasUnique match the flags, and
    // that are both Enabled and isUse. Rows are appended in list order.
    for (int i=0, n=arr.Count; i<n; i++)
    {
      CASD_AgentShop ags = arr[i]; 

      if (ags == null || ags.config == null) {
		continue;
	  }

	  if (ags.config.IsUnique != bIsUnique) {
		continue;
	  }

	  if (ags.HasUnique != bHasUnique) {
	    continue;
	  }

	  if (! (ags.Enabled && ags.isUse)) {
		continue;
	  }

      var line = GMonoBehaviour.New<PopAgentFameShopLine>(PopAgentFameShopLine.PREFAB);
      line.SetData(ags);


      list_view.AddLine(line);

      eventManager.AddEventListener(line, EVENT_CLICK, (GEvent evt) => 
        {
          
          SetDialogTextRandom();
        	dispatchEvent<CASD_AgentShop>(EVENT_BUY, line.data);
        });

      // 뷰 우선
      line.BringForward();
    }
  }
  public void Init(List<CASD_AgentShop> arr)
  {
    if (arr == null || list_view == null) return;   	
    list_view.ClearLines(eventManager);
   
    if (list_view.areaGDrag != null)
    {
    	// The drag area becomes 310 wider than the list area, and its offset moves 310 to the
    	// left.
    	list_view.areaGDrag.width = list_view.AreaWidth + 310;
		list_view.areaGDrag.offsetX = list_view.areaGDrag.offsetX - 310;
    }

    // Display order is unowned unique entries, then unowned non-unique entries, then owned unique
    // entries. Non-unique entries with HasUnique set are never listed.
    AddLines(arr, true, false);
    AddLines(arr, false, false);
    AddLines(arr, true, true);

    // 뷰 우선
    pn_group_ui.BringForward();

    list_view.ResetPosition();

    GUnity.SetActive(lb_no_list, list_view.CountLine <= 0);

    eventManager.AddEventListener(CAPlay.user, "OnUserChange", OnChangeUser);
    // Called once directly, so the labels are filled before any user change event arrives.
    OnChangeUser();

    SetDialogTextRandom();
  }

  private void SetDialogTextRandom()
  {
  	// Picks 0 to 3. A missing text key leaves s empty, which hides the dialog bubble.
  	int no = new System.Random().Next(COUNT_DIALOG);
    string s = string.Empty;


    string t = "DLG_AGENT_FAME_SHOP_" + no;
    if (CAText.Has(t))
	{
		s = CAText.Get(t);
	}

	SetDialogText(s);
  }

  public void SetDialogText(string s)
  {
    UI.SetText(this.lb_dialog, s);

  	// A null or empty string hides go_dialog.
  	GUnity.SetActive(go_dialog, !string.IsNullOrEmpty(s));
  }
}
