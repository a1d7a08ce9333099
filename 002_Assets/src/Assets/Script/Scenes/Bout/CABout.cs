/*
 * Runs the bout lobby screen. Awake clones a template party view into three slots, and Init
 * listens for web responses and requests bout info. That response fills party and rank data and
 * rebuilds the rank list from BoutRankLine items. Party data lives in a fixed three-entry array
 * indexed by party sequence minus one, which the start, edit and shop handlers share. Editing
 * opens CABoutPartyEdit with the agents already used by the other parties, and any party-set
 * response seen through OnRecvWebData refreshes the slot views. Starting a bout sends a request
 * guarded by a flag, so only one request is in flight at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using CaGameLib;
using Zenbenia.Unity;
using Zenbenia.Util;
using Newtonsoft.Json.Linq;
using CA.ServerData;
using Zenbenia.Json;
using CA.UI;
using CA.UI.Talk;

namespace CA.PvpBout
{
 public class CABout : GMonoBehaviour, IBackButton
 {
  public const string PREFAB = "Scenes/PVPBout/CABout";

  public CAButton btn_close;
  public CAButton btn_help;
  public CAButtonWithCount btn_record;
  public CAButton btn_archieve;
  public UILabel lb_count_reward;
  public GScrollView list_rank;
  public GameObject go_party;
  public BoutPartyViewUser view_party_org;
  public UITexture tx_bg;

  public const int MAX_DISPLAY_TOP = 3;
  public const int MAX_PARTY = 3;
  public const int MAX_AGENT_IN_PARTY = 8;

  public override void Dispose(EventManager evtm=null)
  {
   base.Dispose(evtm);

   btn_close = null;
   list_rank = null;
   btn_record = null;
   btn_archieve = null;
  }


  /// <summary>
  /// Holds at most one party per slot, indexed by PartySeq - 1. A slot stays null when the server
  /// sent no party for it.
  /// </summary>
  private CASD_PvpBoutUserParty[] _user_party = new CASD_PvpBoutUserParty[MAX_PARTY];
  private List<CASD_PvpBoutRank> _rank = new List<CASD_PvpBoutRank>();


  private bool _isRequesting;
  private const float TERM_X_MY_PARTY = 224f;
  private BoutPartyViewUser[] _view_party;

  public override void Awake()
  {
   base.Awake();
   CAPlay.rsc.SetTexture(tx_bg, "Etc/bg_bout_blured.jpg");

   // 더미 생성.
   if (_view_party == null)
   {
    // Builds MAX_PARTY copies of the template, numbered 1 to 3 and placed at x = 0, 224 and 448.
    // The template is then disposed, so the null check lets this run only once per instance.
    _view_party = new BoutPartyViewUser[MAX_PARTY];
    for (int i = 0; i < MAX_PARTY; ++i)
    {
     GameObject cg = GameObject.Instantiate<GameObject>(view_party_org.gameObject, go_party.transform);
     BoutPartyViewUser cv = cg.GetComponent<BoutPartyViewUser>();
     cv.SetPartySeq(i + 1);
     _view_party[i] = cv;
     GUnity.SetX(cv, TERM_X_MY_PARTY * i);
     eventManager.AddEventListener(cv, "OnClickStart", OnBoutPartyStart);
     eventManager.AddEventListener(cv, "OnClickEdit", OnBoutPartyEdit);
    }
    view_party_org.Dispose();
    view_party_org = null;
   }
  }

  void OnChangeBoutHistory(GEvent evt = null)
  {
   if (btn_record != null)
    btn_record.SetCount(CAPlay.user.bout_history_unread_count, CAIndicatorNewCount.Color.orange);
  }

  public void Init()
  {
   eventManager.AddEventListener(CAPlay.net, "OnWebResponse", OnRecvWebData);
   
   // The info data itself arrives through OnRecvWebData. This callback only closes the screen when
   // the request reports an error.
   CAPlay.net.Req_Bout_Info().Add((wrlt) =>
   {
    if (wrlt.CheckError() == true)
    {
     Dispose();
     return;
    }
   });
   
   eventManager.AddEventListener(CAPlay.user, "OnBoutHistoryChange", OnChangeBoutHistory);

   // Called once directly so that the unread record count shows before any history change event
   // fires.
   OnChangeBoutHistory();
  }

  private void ParsePartyList(JArray jar)
  {
   if (jar == null) return;
   if (_user_party == null) return;

   // Clears every slot first, so a party missing from the new list ends up null instead of keeping
   // old data.
   for (int i = 0; i < _user_party.Length; ++i)
   {
    _user_party[i] = null;
   }

   for (int i = 0; i < jar.Count; ++i)
   {
    var jo = GJSConvert.GetObject(jar[i]);
    if (jo == null) continue;
    var data = new CASD_PvpBoutUserParty(jo);
    // PartySeq is 1-based. A sequence outside 1 to MAX_PARTY, such as 0 or 4, is skipped.
    int idx = data.PartySeq - 1;
    if (idx < 0 || idx >= _user_party.Length) continue;
    _user_party[idx] = data;
   }
  }

  private void ParseRankList(JArray jar)
  {
   if (jar == null) return;
   for (int i = 0; i < jar.Count; ++i)
   {
    var jo = GJSConvert.GetObject(jar[i]);
    if (jo == null) continue;
    CASD_PvpBoutRank data = new CASD_PvpBoutRank(jo);
    // Keeps the first record seen for each ranking. OnRecvInfo parses the top list before the
    // general list, so a ranking present in both keeps its top-list entry.
    if (_rank.FindIndex(r => r.Ranking == data.Ranking) >= 0) continue;   // 중복 제거
    _rank.Add(data);
   }
  }

  public void OnRecvWebData(GEvent evt)
  {
   CAWebResult retData = evt.GetValue<CAWebResult>();

   if (retData == null) return;

   // Responses to any other request code are ignored.
   switch (retData.request_code)
   {
    case CANet.REQ.BOUT_INFO:
     OnRecvInfo(retData.result);
     break;
    case CANet.REQ.BOUT_PARTY_SET:
     OnRecvPartyChange(retData.result);
     break;
   }
  }

  private void OnRecvPartyChange(JToken root)
  {
   ParsePartyList(GJSConvert.FirstArrayInTree(root, GString.EnumToString(CONSTANT.PACKET_CODE.PVP_BOUT_USER_PARTY_LIST)));
   for (int i = 0; i < MAX_PARTY; ++i)
   {
    CASD_PvpBoutUserParty party = _user_party[i];
    _view_party[i].Set(party);
   }
  }

  public void OnRecvInfo(JToken root)
  {
   // Ignores a response that arrives after the screen has been disposed.
   if (isDisposed) return;
   OnRecvPartyChange(root);

   // 전체 랭크 리스트.
   _rank.Clear();
   ParseRankList(GJSConvert.FirstArrayInTree(root, GString.EnumToString(CONSTANT.PACKET_CODE.PVP_BOUT_RANKING_TOP)));
   ParseRankList(GJSConvert.FirstArrayInTree(root, GString.EnumToString(CONSTANT.PACKET_CODE.PVP_BOUT_RANKING)));

   var jo = GJSConvert.FirstObjectInTree(root, GString.EnumToString(CONSTANT.PACKET_CODE.PVP_BOUT_TICKET_REWARD_COUNT));
   GJSConvert.To(ref _TodayRewardCount, jo, "TodayRewardCount", true);
   GJSConvert.To(ref _DailyRewardCount, jo, "DailyRewardCount", true);
   // Shows today's count over the daily limit, for example "2/5".
   GNGUI.SetText(lb_count_reward, _TodayRewardCount + "/" + _DailyRewardCount);

   // 랭크 리스트 셋팅.
   list_rank.ClearLines(eventManager);
   foreach (CASD_PvpBoutRank rank in _rank)
   {
    var rLine = New<BoutRankLine>("Scenes/PVPBout/BoutRankLine", null, null);
    rLine.SetData(rank);
    list_rank.AddLine(rLine, false);
   }
  }

  public void OnBackButton()
  {
   OnClickClose(null);
  }

  public override void Start()
  {
   base.Start();
   CAPlay.RegistIBackButton(this);
   eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
   eventManager.AddEventListener(btn_record, EVENT_CLICK, OnClickRecord);
   eventManager.AddEventListener(btn_archieve, EVENT_CLICK, OnClickAchieve);
   eventManager.AddEventListener(btn_help, EVENT_CLICK, OnClickHelp);
  }

  void OnClickHelp(GEvent evt)
  {
   CATalk.New(CAPlayConst.Get("sc_help_bout"));
  }

  void OnClickClose(GEvent evt)
  {
   Dispose();
  }

  void OnClickAchieve(GEvent evt)
  {
   if (_user_party == null)
    return;

   // Starts at 7 and takes the lowest grade_as_int among parties that have a rating. With no rated
   // party, the shop opens with 7.
   int iMaxClass = 7;

   foreach (var party in _user_party)
   {
    if (party == null)
     continue;
    if (party.elo == null)
     continue;
    if (party.elo.grade_as_int < iMaxClass)
     iMaxClass = party.elo.grade_as_int;
   }

   PopBoutShop popup = New<PopBoutShop>("Scenes/PVPBout/PopBoutShop", CAPlay.trans, null);
   popup.Init(iMaxClass);
  }

  void OnClickRecord(GEvent evt)
  {
   CABoutRecord cabr = New<CABoutRecord>("Scenes/PVPBout/CABoutRecord", CAPlay.trans, null);
   cabr.Init();
  }

  void OnBoutPartyEdit(GEvent evt)
  {
   var sender = evt.GetTarget<BoutPartyViewUser>();
   if (sender == null) return;
   // Maps the 1-based sequence to an array index and ignores views whose sequence falls outside
   // the array.
   int idx = sender.PartySeq - 1; 
   if (idx < 0 || idx >= _user_party.Length) return;
   CABoutPartyEdit cBPE = New<CABoutPartyEdit>(CABoutPartyEdit.PREFAB, CAPlay.trans, null);
   CASD_PvpBoutUserParty cPBUP = _user_party[idx];
   cBPE.Init(sender.PartySeq, cPBUP, GetAgentInParty(idx));
  }

  /// <summary>
  /// 지정한 파티를 제외한 파티들에 들어간 에이젼트 목록을 추출한다.
  /// </summary>
  public List<CAUO_Agent> GetAgentInParty(int i_idx_exception=-1)
  {
   var arr = new List<CAUO_Agent>();
   for (int i = 0; i < CABout.MAX_PARTY; ++i)
   {
    // Skips the party at i_idx_exception; the default of -1 matches no index, so all parties are
    // included. Ids of 0 or less mark empty positions and are skipped.
    if (i == i_idx_exception) continue;

    var party = _user_party[i];
    if (party == null) continue;
    if (party.Ids_Agent == null) continue;
    foreach (var id in party.Ids_Agent)
    {
     if (id <= 0) continue;

     var ag = CAPlay.GetAgent(id);
     if (ag != null) arr.Add(ag);
    }
   }
   return arr;
  }

  private int _TodayRewardCount;
  private int _DailyRewardCount;

  void OnBoutPartyStart(GEvent evt)
  {
   var sender = evt.GetTarget<BoutPartyViewUser>();
   if (sender == null) return;
   CASD_PvpBoutUserParty party = CASD_PvpBoutUserParty.GetFromArray(_user_party, sender.PartySeq);
   // A party with no agents cannot start. Instead, the edit screen opens for that slot and an
   // alert is shown.
   if (party == null || !party.hasAgent)
   {
    OnBoutPartyEdit(evt);
    PopBasic.Alert(null, CAText.Get("MSG_BOUT_CANNOT_START_NO_AGENT"));
    return;
   }

   // _isRequesting is cleared only in the response callback, so clicks made while waiting send
   // nothing. A successful bout result is stored as the prepared act.
   if (_isRequesting) return;
   _isRequesting = true;
   CAPlay.net.Req_Bout_Start(party.PartySeq).Add((wrlt) =>
   {
    _isRequesting = false;

    if (wrlt.CheckError(true) == true)
    {
     return;
    }

    CASD_ActEnter aer = CASD_ActEnter.Get(wrlt.result, CASD_ActEnter.ACT_TYPE.bout);
    if(aer != null)
    {
     CAPlay.preparedAct = aer;
    }
   });
  }
 }
}
