/*
 * Edits one bout party on a working copy. Init takes a clone of the party, or a new empty one for
 * the given sequence, then lays out eight agent slots in a 4-by-2 grid and shows the name, record,
 * score and total power. Clicking an empty slot opens an agent selector, while clicking a filled
 * slot shows a change/remove menu at that slot. Every edit sets _hasChanged, which makes closing
 * ask for confirmation. Save sends the agent ids and name to the server and closes the screen on
 * success.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenbenia.Unity;
using CA.UI;
using CA.ServerData;
using CaGameLib;
using Zenbenia.Util;
namespace CA.PvpBout
{
 public class CABoutPartyEdit : GMonoBehaviour, IBackButton
 {
  public const string PREFAB = "Scenes/PVPBout/CABoutPartyEdit";

  const float X_START = -260f;
  const float Y_START = 147f;
  const float X_TERM = 170f;
  const float Y_TERM = -215f;

  public UILabel lb_name;
  public CAButton btn_edit_name;
  public UILabel lb_count_win_lose;
  public UILabel lb_score;
  public UILabel lb_power;
  public CAButton btn_close;
  public CAButton btn_save;
  public GameObject group_menu;
  public CAButton btn_menu_change;
  public CAButton btn_menu_remove;


  private List<CABoutPartyEditSlot> _slots = new List<CABoutPartyEditSlot>();
  private CASD_PvpBoutUserParty _data;
  private List<CAUO_Agent> _agent_in_another_party;
  /// <summary>
  /// Holds the 1-based slot number the change/remove menu acts on, or -1 while the menu is hidden.
  /// </summary>
  private int _seleted_slotNo = -1;
  private bool _hasChanged;

  public override void Start()
  {
   base.Start();

   eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
   eventManager.AddEventListener(btn_edit_name, EVENT_CLICK, OnClickEditName);
   eventManager.AddEventListener(btn_save, EVENT_CLICK, OnClickSave);
   eventManager.AddEventListener(btn_menu_change, EVENT_CLICK, OnClickMenuChange);
   eventManager.AddEventListener(btn_menu_remove, EVENT_CLICK, OnClickMenuRemove);

   GUnity.ActiveOff(group_menu);
  }



  void OnClickEditName(GEvent evt)
  {
   if (_data == null) return;

   var popup = PopTextInput.New();
   popup.SetTexts(CAText.Get("INPUT_BOUT_PARTY_NAME_CHANGE_TITLE"), CAText.Get("INPUT_BOUT_PARTY_NAME_CHANGE_MID"), _data.Name);
   eventManager.AddEventListener(popup, EVENT_DISPOSE, this.OnDisposeTarget);
   eventManager.AddEventListener(popup, "OnOk", (e) =>
   {
    // Unhooks the popup's listeners before disposing it. An empty name is ignored and the old name
    // stays.
    eventManager.RemoveEventListener(e.currentTarget);
    if (_data == null) return;
    var cPTI = e.GetTarget<PopTextInput>();
    string sName = cPTI.text_input;
    e.currentTarget.Dispose();
    if (string.IsNullOrEmpty(sName)) return;
    _data.Name = sName;
    GNGUI.SetText(lb_name, _data.Name);
    _hasChanged = true;
   });
  }

  public void OnBackButton()
  {
   OnClickClose();
  }

  void OnClickClose(GEvent evt=null)
  {
   if (_hasChanged)
   {
    var dialog = PopBasic.Confirm(null, CAText.Get("MSG_BOUT_CLOSE_WITHOUT_SAVE"));
    dialog.addEventListener("OnYes", (ev_yes) =>
    {
     Dispose();
    });
   }
   else
   {
    Dispose();
   }
  }

  /// <summary>
  /// 파티 정보를 셋팅한다.
  /// </summary>
  /// <param name="arr_ag_in_another_party">이 파티를 제외한 다른 파티들에 속한 에이젼트.</param>
  public void Init(int iPartyNum, CASD_PvpBoutUserParty party, List<CAUO_Agent> arr_ag_in_another_party)
  {
   // Works on a Clone of the given party, or on a new party numbered iPartyNum when none is given.
   // An empty name becomes the default text followed by the party number.
   _data = party != null ? party.Clone() : new CASD_PvpBoutUserParty(iPartyNum);
   _agent_in_another_party = arr_ag_in_another_party;
   if (string.IsNullOrEmpty(_data.Name))
   {
    _data.Name = CAText.Get("DEFAULT_NAME_BOUT_PARTY") + iPartyNum;
   }
   GNGUI.SetText(lb_name, _data.Name);
   GNGUI.SetText(lb_count_win_lose, CAText.Get("TXT_WIN_LOSE", _data.WinCount, _data.LoseCount));

   // A positive score shows alongside the ranking; a score of zero or less shows alone.
   if (_data.Score > 0)
   {
    GNGUI.SetText(lb_score, CAText.Get("TXT_BOUT_SCORE_RANK", _data.Score, _data.Ranking));
   }
   else
   {
    GNGUI.SetText(lb_score, CAText.Get("TXT_BOUT_SCORE", _data.Score));
   }

   for (int i = 0; i < CABout.MAX_AGENT_IN_PARTY; ++i)
   {
    var slot = New<CABoutPartyEditSlot>("Scenes/PVPBout/CABoutPartyEditSlot", this.transform, null);
    slot.SetSlotNo(i + 1);
    // Slot i goes to column i % 4 and row i / 4. For example, i = 5 gives x = -260 + 170 = -90 and
    // y = 147 - 215 = -68.
    GUnity.SetXY(slot, X_START + X_TERM * (i % 4), Y_START + Y_TERM * (i / 4));
    _slots.Add(slot);
    eventManager.AddEventListener(slot, "OnSelectAgent", OnSlotSelectAgent);
    eventManager.AddEventListener(slot, "OnSelectBlank", OnSlotSelectBlank);

    // Reads one id per slot, so Ids_Agent must hold at least MAX_AGENT_IN_PARTY entries.
    long id_ag_in_slot = _data.Ids_Agent[i];
    var ag = CAPlay.GetAgent(id_ag_in_slot);
    slot.SetAgent(ag);
   }
   RefreshPower();
   CAPlay.RegistIBackButton(this);
  }

  void OnSlotSelectBlank(GEvent evt)
  {
   var sender = evt.GetTarget<CABoutPartyEditSlot>();
   if (sender == null) return;
   if (_data == null) return;

   int slot_no = sender.SlotNo;

   ViewAgentSelector(slot_no);

   this.HideMenu();
  }

  /// <summary>
  /// 에이젼트 선택기를 띄운다.
  /// </summary>
  private void ViewAgentSelector(int i_slotNo)
  {
   if (_data == null) return;

   // 기존 셋팅 저장.
   long l_Id_Agent_Prev = _data.Ids_Agent[i_slotNo - 1];
   CAUO_Agent ag_prev = l_Id_Agent_Prev > 0 ? CAPlay.GetAgent(l_Id_Agent_Prev) : null;

   List<CAUO_Agent> arr_ag = new List<CAUO_Agent>();
   // 에이젼트 목록.
   var arr_hv = CAPlay.user.havenList;
   foreach (var hv in arr_hv)
   {
    arr_ag.AddRange(hv.agents);
   }
   // 필터 적용.
   arr_ag.RemoveAll((ag) =>
   {
    if (ag == ag_prev) return false;
    if (System.Array.IndexOf(_data.Ids_Agent, ag.Id) >= 0) return true;
    return false;
   }); // 이미 파티에 들어간 애들 제외.

   arr_ag.RemoveAll((ag) => _agent_in_another_party.IndexOf(ag) >= 0);  //다른 파티에 들어간 에이젼트 제외.

   var cbs = CAScreenBlock.New(CAPlay.trans);
   // The selector is built only when the screen block fires OnJobStart. Picking an agent fills the
   // slot and disposes the selector.
   cbs.addEventListener("OnJobStart", (evt_screen) =>
   {
    var selParty = SelectorAgent.New();
    cbs.SetTarget(selParty);
    selParty.mode = SelectorAgent.MODE.SELECT_ONLY;
    if (l_Id_Agent_Prev > 0)
    {
     selParty.SetDefaultSelectId(l_Id_Agent_Prev);
    }
    selParty.SetAgentList(arr_ag, true);
    selParty.window_view_position = CAUIWindow.VIEW_POSITION.RIGHT;
    GNGUI.BringForward(selParty, true);
    eventManager.AddEventListener(selParty, EVENT_DISPOSE, OnDisposeTarget);
    eventManager.AddEventListener(selParty, "OnAgentCommand", (ev) =>
    {
     CAUO_Agent ag = ev.GetValue<CAUO_Agent>();
     if (ag == null) return;
     OnSelectorAgentSelect(ag, i_slotNo);
     ev.DisposeCurrentTarget();
    });
   });
  }

  private void OnSelectorAgentSelect(CAUO_Agent ag, int i_slotNo)
  {
   if (_data == null) return;
   if (_slots == null) return;
   var slot = _slots.Find(s => s.SlotNo == i_slotNo);
   if (slot == null) return;
   slot.SetAgent(ag);
   // Passing a null agent empties the slot, which is how the remove menu clears it.
   _data.SetAgent(ag, i_slotNo);
   _hasChanged = true;
   RefreshPower();
  }

  private void RefreshPower()
  {
   // Sums TotalScore for every id that resolves to an agent; ids with no agent add nothing.
   long iPower = 0;
   if (_data != null && _data.Ids_Agent != null)
   {
    foreach (long l in _data.Ids_Agent)
    {
     var ag = CAPlay.GetAgent(l);
     if (ag != null) iPower += ag.TotalScore;
    }
   }
   GNGUI.SetText(lb_power, CAG.FormatNum(iPower));
  }

  void OnSlotSelectAgent(GEvent evt)
  {
   var sender = evt.GetTarget<CABoutPartyEditSlot>();
   if (sender == null) return;
   var cagMenu = group_menu;
   GUnity.ActiveOn(cagMenu);
   GUnity.SetXY(cagMenu, sender.x, sender.y);
   _seleted_slotNo = sender.SlotNo;
  }

  void HideMenu()
  {
   GUnity.ActiveOff(group_menu);
   _seleted_slotNo = -1;
  }

  void OnClickMenuRemove(GEvent evt)
  {
   if (_seleted_slotNo < 1) return;
   OnSelectorAgentSelect(null, _seleted_slotNo);
   this.HideMenu();
  }

  void OnClickMenuChange(GEvent evt)
  {
   if (_seleted_slotNo < 1) return;
   ViewAgentSelector(_seleted_slotNo);
   this.HideMenu();
  }

  void OnClickSave(GEvent evt)
  {
   if (_data == null) return;

   this.HideMenu();

   // A party left with no agents asks for confirmation before saving.
   if (!_data.hasAgent)
   {
    var dialogRemove = PopBasic.Confirm(null, CAText.Get("MSG_BOUT_PARTY_ALERT_REMOVE"));
    dialogRemove.addEventListener("OnYes", (ev_yes) =>
    {
     Save();
    });
   }
   else
   {
    Save();
   }
  }

  private void Save()
  {
   if (_data == null) return;
   CAPlay.net.Req_Bout_Party_Set(_data.PartySeq, _data.Ids_Agent, _data.Name).Add((wrlt) =>
   {
    // On an error the screen stays open with its edits. On success a toast is shown and the screen
    // closes.
    if (wrlt.CheckError(false) == true)
    {
     return;
    }
    CAToast.New(CAText.Get("MSG_BOUT_PARTY_SAVED"));
    Dispose();
   });
  }
 }
}
