/*
 * Sends game-server requests and routes their responses. Each Req_ method builds a JSON body from
 * the client fields of NewClientReq plus its own key/value pairs, then calls Request with a path
 * and a REQ code. Request starts CoroutineRequest, which POSTs the body to CAApp.url plus the
 * path, shows a shared loading popup and waits up to TIME_OUT seconds. OnResponse wraps the
 * outcome in a CAWebResult, updates CAPlay state, fires the act-file events, runs the caller's
 * callbacks in order, and then raises the general OnWebResponse event. A counter lets overlapping
 * requests share one popup, and the static IS_FRD flag stops every request before it is sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

using Zenbenia.Unity;
using CaGameLib;

using CA;
using CA.Act;
using CA.Service;
using CA.UI;

/// <summary>
/// 게임서버 통신. 요청은 CAApp.url + path 로 JSON 을 POST 하고,
/// 응답({"ErrCode":0,"Result":{...}})을 CAWebResult 로 만들어 콜백과 "OnWebResponse" 이벤트로 넘긴다.
/// </summary>
public class CANet : GMonoBehaviour
{
    /// <summary>
    /// Request codes are used only on the client in this class. GetPath switches on them to pick a
    /// path, OnResponse switches on them to fire act-file events, and ShowLoading passes the code's
    /// name to the popup. The server sees only the path and body.
    /// </summary>
    public enum REQ
    {
        /// <summary>
        /// Default for Request; it has no special path or event handling.
        /// </summary>
        NONE,

        // 로그인
        LOGIN_FIRST_CONNECTION,
        LOGIN_NEW_INSTALL_FILE,
        LOGIN_AUTH_LOGIN,
        LOGIN_AUTH_NEW_ACCOUNT,

        // 유저
        USER_GET,
        USER_CHANGE_NAME,
        USER_SET_REPRE_AGENT,
        USER_HOI_BUY,
        USER_SCRIPT_READ,
        USER_PVP_ATTACKED_UNSET,
        USER_CHALLENGE_POINT_RECOVER,
        USER_DAILY_GIFT_LIST,
        USER_DAILY_GIFT_GET,
        USER_GALLERY,
        USER_USE_CODE,
        USER_GAMESETTING_PUSH_LOAD,
        USER_GAMESETTING_PUSH_SAVE,

        // 메일
        MAIL_LIST,
        MAIL_RECEIVE,
        MAIL_SEND,
        MAIL_SEND_FRIEND,

        // 액트
        ACT_QUEST_INFO,
        ACT_READY,
        ACT_DATA_FILE,
        ACT_DATA_FILES,
        ACT_INVASION_START,
        QUEST_CLEAR,

        // 요원
        AGENT_STAT_UPGRADE,
        AGENT_EQUIP_SLOT_ADD,
        AGENT_EQUIP_SET,
        AGENT_EQUIP_UNSET,
        AGENT_FIRST_MEDICAL,
        AGENT_GRADUATE,
        AGENT_GRADUATE_INFO,
        AGENT_INJURY_PRICE,
        AGENT_INJURY_REMOVE,
        AGENT_ITEM_USE,
        AGENT_NAME_CHANGE,
        AGENT_RESTORE,
        AGENT_UPGRADE,
        SHOP_AGENT_LIST,
        SHOP_AGENT_PREVIEW,
        SHOP_AGENT_BUY_AGENT,
        SHOP_AGENT_BUY_AGENT_DIRECT,
        SHOP_AGENT_BUY_FAME,

        // 그라디아
        GLADIA_SET,
        GLADIA_UNSET,
        GLADIA_UNSET_PRICE,
        GLADIA_UPGRADE,

        // 대전
        BOUT_INFO,
        BOUT_HISTORY,
        BOUT_PARTY_SET,
        BOUT_START,
        BOUT_SHOP_LIST,
        BOUT_SHOP_BUY,

        // 건물
        BUILD_DELETE,
        BUILD_MANAGER_SET,
        BUILD_MANAGER_UNSET,
        BUILD_MOVE,
        BUILD_REPAIR,
        COCOON_DELETE,

        // 파견 / 사냥
        DISPATCH_LIST,
        DISPATCH_START,
        DISPATCH_COMPLETE,
        DISPATCH_SLOT_ADD,
        DISPATCH_SLOT_ADD_PRICE,
        DISPATCH_TIMECUT_PRICE,
        DISPATCH_TIMECUT,
        HUNT_LIST,
        HUNT_START,
        HUNT_COMPLETE,
        HUNT_SLOT_ADD,
        HUNT_SLOT_ADD_PRICE,
        HUNT_TIMECUT_PRICE,
        HUNT_TIMECUT,

        // 해븐
        HAVEN_INFO,
        HAVEN_EXTEND,
        HAVEN_EXTEND_PRICE,
        HAVEN_HOI_SET,
        HAVEN_ITEM_USE,
        HAVEN_CHANGE_NAME,
        HAVEN_NEUTRAL,
        HAVEN_REDUCE,
        HAVEN_TURN_REFRESH,

        // 아이템
        ITEM_DELETE,
        ITEM_DELETE_SINGLE,
        ITEM_ENHANCE_PRICE,
        ITEM_ENHANCE_CASH,
        ITEM_ENHANCE_EQUIP,

        // 퀘스트
        QUEST_LIST,
        QUEST_START,
        QUEST_REPLAY_LIST,
        QUEST_REPLAY_START,

        // 연구
        RESEARCH_START,
        RESEARCH_COMPLETE,
        RESEARCH_TIMECUT_PRICE,
        RESEARCH_TIMECUT,

        // 함선
        SHIP_CANNON_SET,
        SHIP_CANNON_UNSET,
        SHIP_DELETE,
        SHIP_ITEM_USE,
        SHIP_ITEM_USE_SET,
        SHIP_ITEM_USE_UNSET,
        SHIP_NAME_CHANGE,
        SHIP_REPAIR_PRICE,
        SHIP_REPAIR,
        SHIP_SET_AGENT,
        SHIP_UNSET_AGENT,
        SHIP_SET_STARTING,

        // 교역소
        SHOP_TRADE_LIST,
        SHOP_TRADE_BUY,
        SHOP_TRADE_SELL,
        SHOP_TRADE_REFRESH,
        SHOP_TRADE_REFRESH_PRICE,
        SHOP_TRADE_SIMPLE,

        // 결제
        SVR_IAP_LIST,
        SVR_IAP_CHECK_BUYABLE,
        SVR_IAP_CHECK_PRODUCT,
        SVR_IAP_BUY_GOOGLE,
        SVR_IAP_BUY_APPLE,
        SVR_IAP_BUY_ONESTORE,
        SVR_SPHERE_LOG,

        // 수송
        TRANSPORT_START,
        TRANSPORT_COMPLETE,
        TRANSPORT_PRICE,
        TRANSPORT_TIMECUT_PRICE,
        TRANSPORT_TIMECUT,

        // 작업
        WORK_BUILD_NEW,
        WORK_BUILD_NEW_ITEM,
        WORK_BUILD_UPGRADE,
        WORK_CANON_NEW,
        WORK_CANON_UPGRADE,
        WORK_COCOON_INCUBATE,
        WORK_COMPLETE,
        WORK_FORGE_NEW,
        WORK_FORGE_UPGRADE,
        WORK_SHIP_NEW,
        WORK_SHIP_UPGRADE,
        WORK_WORKSHOP_NEW,
        WORK_TIMECUT_PRICE,
        WORK_TIMECUT,

        // 월드
        WORLD_ORBIT_DATA_ALL,
        WORLD_PVP_TICKET,
        WORLD_RAID_START,
        WORLD_RANK,
        WORLD_WAR_GENERAL_PRICE,
        WORLD_WAR_GENERAL_RUN,
        WORLD_WAR_PILLAGE_PRICE,
        WORLD_WAR_PILLAGE_RUN,
        WORLD_WAR_SCOUT_PRICE,
        WORLD_WAR_SCOUT_RUN,
        WORLD_WAR_LOG_DEF,
    }

    /// <summary>
    /// Raised after every handled response, following the per-request callbacks, with the
    /// CAWebResult as payload.
    /// </summary>
    public const string EVENT_WEB_RESPONSE = "OnWebResponse";
    /// <summary>
    /// Raised only for ACT_DATA_FILE responses. The payload is the compact JSON of the result, or
    /// null on a network error or a positive ErrCode.
    /// </summary>
    public const string EVENT_ACT_STRING = "onlyForActString";
    /// <summary>
    /// Raised only for ACT_DATA_FILES responses with a CsLoadingManager.ActFiles payload. On
    /// failure the payload is still sent, holding no entries.
    /// </summary>
    public const string EVENT_ACT_STRINGS = "onlyForActStrings";

    /// <summary> 응답 대기 시간(초) </summary>
    private const float TIME_OUT = 15f;

    /// <summary>
    /// PlayerPrefs key under which GetUniqueID keeps the generated device ID between runs.
    /// </summary>
    private const string PREFS_KEY_UID = "uniqueId";

    /// <summary> 루팅 단말로 판정되면 true. 이후 통신하지 않는다. </summary>
    public static bool IS_FRD = false;

    /// <summary>
    /// Number of requests still showing the loading popup. ShowLoading adds one and HideLoading
    /// takes one away, so the popup stays up until the last of them finishes.
    /// </summary>
    private int _count_view_loading;
    /// <summary>
    /// The single popup shared by all loading requests. It is null whenever no loading request is
    /// open.
    /// </summary>
    private PopNetworking _pop_networking;

    /// <summary>
    /// 모든 요청에 공통으로 들어가는 클라이언트 정보
    /// </summary>
    public static JObject NewClientReq()
    {
        // Every body starts from these three fields. NewReq writes its pairs over them, so a pair
        // with the same key replaces the value, as Req_Svr_IAP_List does with "platform".
        JObject jo = new JObject();
        jo.Add("ver", CAApp.VER_CLIENT);
        jo.Add("platform", (int)CAApp.PLATFORM_SERVER);
        jo.Add("uid", CAAccount.UID);
        return jo;
    }

    /// <summary>
    /// 단말 고유 ID. 처음 한번 만들어 저장해 둔다.
    /// </summary>
    public string GetUniqueID()
    {
        // An empty string is treated the same as a missing key, so a stored empty value also
        // causes a new ID to be made.
        string s_uid = PlayerPrefs.GetString(PREFS_KEY_UID, string.Empty);
        if (string.IsNullOrEmpty(s_uid))
        {
            // The "N" format gives 32 hex digits with no hyphens. The ID is made once and reused
            // on every later call and run.
            s_uid = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(PREFS_KEY_UID, s_uid);
            // Flushes the new value to storage right away, so the ID survives even if the app
            // stops before PlayerPrefs would save on its own.
            PlayerPrefs.Save();
        }
        return s_uid;
    }

    #region Request

    /// <summary>
    /// 요청을 보낸다. 돌려받은 목록에 콜백을 Add 하면 응답시 불린다.
    /// </summary>
    public List<CAWebResultCallBack> Request(string path, object query, REQ req_code = REQ.NONE, bool isViewLoading = true, bool isUseToken = true)
    {
        // CAPlay.view_haven_Id is captured now, at request time, not when the response arrives.
        CAWebRequest wreq = new CAWebRequest(path, query, req_code, isViewLoading, CAPlay.view_haven_Id, isUseToken);
        wreq.callbacks = new List<CAWebResultCallBack>();

        // When the device has been flagged, the request is never sent. The empty list is returned,
        // so callbacks added to it are never called and no events fire.
        if (IS_FRD)
        {
            return wreq.callbacks;
        }

        // The callback list is read only in OnResponse, after the response is handled. Callers
        // therefore add their callbacks to the returned list right after this call.
        StartCoroutine(CoroutineRequest(wreq));
        return wreq.callbacks;
    }

    /// <summary>
    /// 요청 경로. 앱 정보 요청은 app/ 아래에 있다.
    /// </summary>
    private static string GetPath(CAWebRequest wreq)
    {
        // The two first-login codes ignore the path they were given and always go to fixed app/
        // paths.
        switch (wreq.req_code)
        {
            case REQ.LOGIN_FIRST_CONNECTION: return "app/appVersion";
            case REQ.LOGIN_NEW_INSTALL_FILE: return "app/appInfo";
        }
        // Leading slashes are stripped, so "user" and "/user" both resolve to CAApp.url + "user".
        // CAApp.url is therefore expected to end with a slash.
        return wreq.path.TrimStart('/');
    }

    private IEnumerator CoroutineRequest(CAWebRequest wreq)
    {
        string url = CAApp.url + GetPath(wreq);

        // A request without a query still sends a valid empty JSON object, not an empty body.
        string s_body = wreq.hasQuery ? JsonConvert.SerializeObject(wreq.query) : "{}";

        Dic<string, string> headers = new Dic<string, string>();
        headers.Add("Content-Type", "application/json");
        if (wreq.isUseToken)
        {
            // The auth header joins the account ID and access token with '#'. For example, userId
            // 42 with token "abc" gives "42#abc". Requests made with isUseToken false, such as
            // first-login calls, carry no such header.
            headers.Add("CA-Auth", CAAccount.userId + "#" + CAAccount.accessToken);
        }

        if (wreq.isViewLoading)
        {
            // Shown before the request starts, so the popup covers the whole wait, including any
            // timeout.
            ShowLoading(wreq.req_code);
        }

        WWW www = new WWW(url, Encoding.UTF8.GetBytes(s_body), headers);

        float timeOutTimer = 0f;
        // The timer adds one frame's Time.deltaTime per loop, and that value follows
        // Time.timeScale. The loop ends when the download is done or about 15 seconds of counted
        // time have passed, whichever comes first.
        while (!www.isDone && timeOutTimer <= TIME_OUT)
        {
            timeOutTimer += Time.deltaTime;
            yield return null;
        }

        // Stays null on a timeout, a transport error or a missing body. OnResponse still runs in
        // each of these cases, so callbacks always get a result, and CAWebResult is left to tell
        // the failure apart.
        string s_res = null;
        if (www.isDone && string.IsNullOrEmpty(www.error) && www.bytes != null)
        {
            s_res = Encoding.UTF8.GetString(www.bytes);
        }

        if (wreq.isViewLoading)
        {
            // Hidden before OnResponse runs. A callback that starts a new loading request then
            // raises the count from zero and gets a new popup, instead of having its popup closed
            // by this one.
            HideLoading();
        }

        // The WWW object is handed on so CAWebResult can read the transport error as well as the
        // text.
        OnResponse(wreq, www, s_res);
    }

    private void OnResponse(CAWebRequest wreq, WWW www, string s_res)
    {
        // Everything below reads wrlt. The result block runs only when the response parsed into a
        // result object.
        CAWebResult wrlt = new CAWebResult(www, wreq.req_code, s_res);

        if (wrlt.result != null)
        {
            // The service status is parsed from every result. An alert is shown only when the
            // parse succeeds and the status is stop. The response is still processed after the
            // alert.
            if (CAPlay.svr_status.Parse(wrlt.result) && CAPlay.svr_status.status == CASvr_ServiceStatus.STATUS.stop)
            {
                PopBasic.Alert(null, CAPlay.svr_status.Message);
            }

            // User data is merged only when the request asked for it, a user is loaded, and
            // ErrCode is 0. Failed calls therefore never change CAPlay.user.
            if (wreq.isAutoParseUserData && CAPlay.user != null && wrlt.ErrCode == 0)
            {
                CAPlay.user.ParseServerData(wrlt.result);
            }

            // Act results are parsed for every result, whatever the ErrCode, before any callback
            // runs.
            CAPlay.ParseActResult(wrlt.result);
        }

        switch (wreq.req_code)
        {
            case REQ.ACT_DATA_FILE:
                // '||' binds tighter than '?:', so the payload is null when either the network
                // failed or ErrCode is positive. Otherwise it is the whole result as one-line
                // JSON.
                dispatchEvent(new GEvent<string>(EVENT_ACT_STRING, wrlt.isNetworkError || wrlt.ErrCode > 0 ? null : wrlt.result.ToString(Formatting.None)));
                break;
            case REQ.ACT_DATA_FILES:
                {
                    CsLoadingManager.ActFiles files = new CsLoadingManager.ActFiles();
                    if (!wrlt.isNetworkError && wrlt.ErrCode == 0)
                    {
                        // Each result key becomes a file entry. String values are kept as they
                        // are, and any other token is turned into compact JSON. For example,
                        // {"a":"x","b":{"k":1}} gives a → x and b → {"k":1}. A later duplicate key
                        // overwrites the earlier one.
                        foreach (KeyValuePair<string, JToken> kv in wrlt.result)
                        {
                            files.actFiles[kv.Key] = kv.Value.Type == JTokenType.String ? (string)kv.Value : kv.Value.ToString(Formatting.None);
                        }
                    }
                    dispatchEvent(new GEvent<CsLoadingManager.ActFiles>(EVENT_ACT_STRINGS, files));
                }
                break;
        }

        // Callbacks run in the order they were added, after state updates and the act events, so
        // they already see the updated CAPlay data. An exception here stops the remaining
        // callbacks and the final event.
        for (int i = 0; i < wreq.callbacks.Count; i++)
        {
            wreq.callbacks[i](wrlt);
        }

        // Raised last, so general listeners see the response after the request's own callbacks
        // have run.
        dispatchEvent(new GEvent<CAWebResult>(EVENT_WEB_RESPONSE, wrlt));
    }

    private void ShowLoading(REQ req_code)
    {
        // Only the first open request creates the popup, and its code's name is the popup's
        // argument. Later overlapping requests only raise the count.
        _count_view_loading++;
        if (_pop_networking == null)
        {
            _pop_networking = PopNetworking.New(req_code.ToString());
        }
    }

    private void HideLoading()
    {
        // For example, with two loading requests open the count is 2. The first to finish leaves 1
        // and returns here with the popup kept. The second brings it to 0 and closes the popup.
        _count_view_loading--;
        if (_count_view_loading > 0)
        {
            return;
        }
        // Clamps the count back to zero, so an extra HideLoading cannot leave it negative and
        // block the next popup from closing.
        _count_view_loading = 0;
        if (_pop_networking != null)
        {
            _pop_networking.Dispose();
        }
        _pop_networking = null;
    }

    /// <summary> 공통 클라이언트 정보에 key, value 쌍을 더한 요청 본문 </summary>
    private static JObject NewReq(params object[] key_values)
    {
        JObject jo = NewClientReq();
        // Arguments are read as key, value pairs. With an odd count the last key has no value and
        // is skipped. A key that is not a string throws InvalidCastException.
        for (int i = 0; i + 1 < key_values.Length; i += 2)
        {
            // A null value becomes an explicit JSON null. Lists and arrays become JSON arrays
            // through JToken.FromObject. Because the indexer is used, a repeated key keeps the
            // last value.
            jo[(string)key_values[i]] = key_values[i + 1] == null ? JValue.CreateNull() : JToken.FromObject(key_values[i + 1]);
        }
        return jo;
    }

    #endregion

    #region User

    /// <summary> 유저정보 (푸시 토큰이 있으면 함께 보낸다) </summary>
    public List<CAWebResultCallBack> Req_User_Get(string s_push_token = null)
    {
        // Built directly from the client fields, because pushToken is added only when one is
        // given; a null or empty token leaves the key out.
        JObject jo = NewClientReq();
        if (!string.IsNullOrEmpty(s_push_token))
        {
            jo.Add("pushToken", s_push_token);
        }
        return Request("user", jo, REQ.USER_GET);
    }

    public List<CAWebResultCallBack> Req_User_NameChange(string s_name)
    {
        return Request("user/name_change", NewReq("name", s_name), REQ.USER_CHANGE_NAME);
    }

    public List<CAWebResultCallBack> Req_User_SetRepreAgent(long l_Id_Agent)
    {
        return Request("user/repre_agent", NewReq("agentId", l_Id_Agent), REQ.USER_SET_REPRE_AGENT);
    }

    public List<CAWebResultCallBack> Req_User_HOI_buy(string s_tid_hoi)
    {
        return Request("user/hoi_buy", NewReq("tid", s_tid_hoi), REQ.USER_HOI_BUY);
    }

    public List<CAWebResultCallBack> Req_User_ScriptRead(string s_tid)
    {
        // Sent with isViewLoading false, so no loading popup is shown while the script read is
        // recorded.
        return Request("script/read", NewReq("tid", s_tid), REQ.USER_SCRIPT_READ, false);
    }

    public List<CAWebResultCallBack> Req_User_PvpAttackedUnset()
    {
        // Also sent without the loading popup.
        return Request("pvp/is_attacked_unset", NewClientReq(), REQ.USER_PVP_ATTACKED_UNSET, false);
    }

    public List<CAWebResultCallBack> Req_User_ChallengePointRecover()
    {
        return Request("user/raid_ticket_recover", NewClientReq(), REQ.USER_CHALLENGE_POINT_RECOVER);
    }

    public List<CAWebResultCallBack> Req_User_DailyGift_List()
    {
        return Request("sns/gift_daily_list", NewClientReq(), REQ.USER_DAILY_GIFT_LIST);
    }

    public List<CAWebResultCallBack> Req_User_DailyGift_Get()
    {
        return Request("sns/gift_daily", NewClientReq(), REQ.USER_DAILY_GIFT_GET);
    }

    public List<CAWebResultCallBack> Req_User_Gallery()
    {
        return Request("sns/gallery_full", NewClientReq(), REQ.USER_GALLERY);
    }

    public List<CAWebResultCallBack> Req_UseCode(string s_code)
    {
        return Request("user/use_code", NewReq("code", s_code), REQ.USER_USE_CODE);
    }

    #endregion

    #region Mail

    public List<CAWebResultCallBack> Req_Mail_List()
    {
        return Request("mail/list", NewClientReq(), REQ.MAIL_LIST);
    }

    public List<CAWebResultCallBack> Req_Mail_Receive(long l_Id_Haven, long l_Id_Mail)
    {
        // Wraps the single ID in a one-item list, so the server always receives "mailIds" as an
        // array.
        return Req_Mail_Receive(l_Id_Haven, new List<long> { l_Id_Mail });
    }

    public List<CAWebResultCallBack> Req_Mail_Receive(long l_Id_Haven, List<long> arr_Id_Mail)
    {
        return Request("mail/read", NewReq("havenId", l_Id_Haven, "mailIds", arr_Id_Mail), REQ.MAIL_RECEIVE);
    }

    public List<CAWebResultCallBack> Req_Mail_Send(long l_Id_User, string s_msg)
    {
        return Request("mail/send", NewReq("userId", l_Id_User, "message", s_msg), REQ.MAIL_SEND);
    }

    public List<CAWebResultCallBack> Req_Mail_Send_Friend(long l_Id_User, string s_msg, long l_a, long l_b, long l_c, long l_d, long l_food, long l_nyang)
    {
        // Resource and currency amounts go as separate keys next to the message.
        return Request("mail/send_friend", NewReq("userId", l_Id_User, "message", s_msg,
            "a", l_a, "b", l_b, "c", l_c, "d", l_d, "food", l_food, "nyang", l_nyang), REQ.MAIL_SEND_FRIEND);
    }

    #endregion

    #region Act

    /// <summary> 액트 입장 정보 (ACT_DATA) </summary>
    public List<CAWebResultCallBack> Req_Act_Quest_Info(long l_Id_Act, string s_tid_act)
    {
        return Request("act/enter", NewReq("actId", l_Id_Act, "tid", s_tid_act), REQ.ACT_QUEST_INFO);
    }

    public List<CAWebResultCallBack> Req_Act_Ready(long l_Id_Act, string s_tid_act)
    {
        return Request("act/ready", NewReq("actId", l_Id_Act, "tid", s_tid_act), REQ.ACT_READY);
    }

    /// <summary> 액트 데이타 파일 하나. 응답은 "onlyForActString" 이벤트로 </summary>
    public List<CAWebResultCallBack> Req_Act_DataFile(long l_Id_Haven, string s_path)
    {
        // Sent with isViewLoading false. The result reaches listeners through EVENT_ACT_STRING as
        // well as through the callbacks.
        return Request("act/data_file", NewReq("havenId", l_Id_Haven, "path", s_path), REQ.ACT_DATA_FILE, false);
    }

    /// <summary> 액트 데이타 파일 여러개. 응답은 "onlyForActStrings" 이벤트로 </summary>
    public List<CAWebResultCallBack> Req_Act_DataFiles(long l_Id_Haven, string s_files)
    {
        // Sent with isViewLoading false. The files go out as one string, and each key of the
        // result becomes one entry in the ActFiles event payload.
        return Request("act/data_files", NewReq("havenId", l_Id_Haven, "files", s_files), REQ.ACT_DATA_FILES, false);
    }

    /// <summary> 액트 결과 보고. 응답의 ACT_PLAY_RESULT 는 로비에서 보상으로 보인다 </summary>
    public List<CAWebResultCallBack> Req_Act_Play(long l_Id_Act, string s_tid_act, bool bClear, int i_play_sec)
    {
        // Reported under REQ.QUEST_CLEAR, not an ACT_ code, so handlers switching on req_code see
        // it as a quest clear.
        return Request("act/play", NewReq("actId", l_Id_Act, "tid", s_tid_act, "isClear", bClear, "playSec", i_play_sec), REQ.QUEST_CLEAR);
    }

    public List<CAWebResultCallBack> Req_Act_Invasion_Start(long l_Id_Invasion, List<long> arr_Id_Agent)
    {
        return Request("invasion/start", NewReq("invasionId", l_Id_Invasion, "agentIds", arr_Id_Agent), REQ.ACT_INVASION_START);
    }

    #endregion

    #region Agent

    public List<CAWebResultCallBack> Req_Agent_AddStat(long l_Id_Agent, CONSTANT.ACTOR_STAT stat, int i_point)
    {
        // The stat enum is sent as its integer value.
        return Request("agent/stat_upgrade", NewReq("agentId", l_Id_Agent, "stat", (int)stat, "point", i_point), REQ.AGENT_STAT_UPGRADE);
    }

    public List<CAWebResultCallBack> Req_Agent_EqiupSlot_Add(long l_Id_Agent)
    {
        return Request("agent/equip_slot_add", NewReq("agentId", l_Id_Agent), REQ.AGENT_EQUIP_SLOT_ADD);
    }

    public List<CAWebResultCallBack> Req_Agent_EquipSet(long l_Id_Item, long l_Id_Agent, int i_slot_no)
    {
        return Request("agent/equip_set", NewReq("itemId", l_Id_Item, "agentId", l_Id_Agent, "slotNo", i_slot_no), REQ.AGENT_EQUIP_SET);
    }

    public List<CAWebResultCallBack> Req_Agent_EquipUnset(long l_Id_Agent, int i_slot_no)
    {
        return Request("agent/equip_unset", NewReq("agentId", l_Id_Agent, "slotNo", i_slot_no), REQ.AGENT_EQUIP_UNSET);
    }

    public List<CAWebResultCallBack> Req_Agent_FirstMedical(long l_Id_Agent)
    {
        return Request("agent/first_medical", NewReq("agentId", l_Id_Agent), REQ.AGENT_FIRST_MEDICAL);
    }

    public List<CAWebResultCallBack> Req_Agent_Graduate(long l_Id_Agent)
    {
        return Request("agent/graduate", NewReq("agentId", l_Id_Agent), REQ.AGENT_GRADUATE);
    }

    public List<CAWebResultCallBack> Req_Agent_Graduate_Info(long l_Id_Agent)
    {
        return Request("agent/graduate_info", NewReq("agentId", l_Id_Agent), REQ.AGENT_GRADUATE_INFO);
    }

    public List<CAWebResultCallBack> Req_Agent_Injury_GetPrice(long l_Id_Agent, CAUO_Agent.INJURY injury)
    {
        // Asks for the price only, through an item/ path; the matching removal is
        // Req_Agent_Injury_Remove.
        return Request("item/cal_injury_repair_nyang", NewReq("agentId", l_Id_Agent, "injury", (int)injury), REQ.AGENT_INJURY_PRICE);
    }

    public List<CAWebResultCallBack> Req_Agent_Injury_Remove(long l_Id_Agent, CAUO_Agent.INJURY injury)
    {
        return Request("agent/injury_remove", NewReq("agentId", l_Id_Agent, "injury", (int)injury), REQ.AGENT_INJURY_REMOVE);
    }

    public List<CAWebResultCallBack> Req_Agent_ItemUse(long l_Id_Item, string s_tid_item, long l_Id_Agent, int i_count)
    {
        return Request("use/effect_item", NewReq("itemId", l_Id_Item, "tid", s_tid_item, "agentId", l_Id_Agent, "count", i_count), REQ.AGENT_ITEM_USE);
    }

    public List<CAWebResultCallBack> Req_Agent_NameChange(long l_Id_Agent, string s_name)
    {
        return Request("agent/name_change", NewReq("agentId", l_Id_Agent, "name", s_name), REQ.AGENT_NAME_CHANGE);
    }

    public List<CAWebResultCallBack> Req_Agent_Restore(long[] arr_Id_Agent)
    {
        return Request("agent/restore", NewReq("agentIds", arr_Id_Agent), REQ.AGENT_RESTORE);
    }

    public List<CAWebResultCallBack> Req_Agent_Upgrade(string s_tid, long l_Id_Agent)
    {
        return Request("agent/upgrade", NewReq("tid", s_tid, "agentId", l_Id_Agent), REQ.AGENT_UPGRADE);
    }

    public List<CAWebResultCallBack> Req_Agent_ShopList(int i_tier, bool bRefresh)
    {
        return Request("product/agent_list", NewReq("tier", i_tier, "refresh", bRefresh), REQ.SHOP_AGENT_LIST);
    }

    public List<CAWebResultCallBack> Req_Agent_Shop_Preview()
    {
        return Request("product/agent_preview", NewClientReq(), REQ.SHOP_AGENT_PREVIEW);
    }

    public List<CAWebResultCallBack> Req_Agent_Shop_BuyAgent(long l_Id_Product, CONSTANT.REWARD_TYPE reward_type)
    {
        return Request("product/agent_product", NewReq("productId", l_Id_Product, "rewardType", (int)reward_type), REQ.SHOP_AGENT_BUY_AGENT);
    }

    public List<CAWebResultCallBack> Req_Agent_Shop_BuyAgentDirect(long l_Id_Product)
    {
        // Reports the same request code as Req_Agent_Shop_BuyAgent, so handlers switching on
        // req_code cannot tell the two apart; only the path and body differ.
        return Request("product/agent_product_direct", NewReq("productId", l_Id_Product), REQ.SHOP_AGENT_BUY_AGENT);
    }

    public List<CAWebResultCallBack> Req_Agent_Shop_BuyFame(bool bCash)
    {
        return Request("product/fame_product", NewReq("cash", bCash), REQ.SHOP_AGENT_BUY_FAME);
    }

    #endregion

    #region Gladia

    public List<CAWebResultCallBack> Req_Gladia_Set(long l_Id_Gladia, long l_Id_Agent, int i_slot_no)
    {
        return Request("agent/gladia_set", NewReq("gladiaId", l_Id_Gladia, "agentId", l_Id_Agent, "slotNo", i_slot_no), REQ.GLADIA_SET);
    }

    public List<CAWebResultCallBack> Req_Gladia_Unset(long l_Id_Agent, int i_slot_no)
    {
        return Request("agent/gladia_unset", NewReq("agentId", l_Id_Agent, "slotNo", i_slot_no), REQ.GLADIA_UNSET);
    }

    public List<CAWebResultCallBack> Req_Gladia_UnsetPrice(long l_Id_Agent, int i_slot_no)
    {
        return Request("agent/gladia_unset_price", NewReq("agentId", l_Id_Agent, "slotNo", i_slot_no), REQ.GLADIA_UNSET_PRICE);
    }

    public List<CAWebResultCallBack> Req_Gladia_Upgrade(long l_Id_Gladia, string s_tid)
    {
        return Request("agent/gladia_upgrade", NewReq("gladiaId", l_Id_Gladia, "tid", s_tid), REQ.GLADIA_UPGRADE);
    }

    #endregion

    #region Bout

    public List<CAWebResultCallBack> Req_Bout_Info()
    {
        return Request("party/info", NewClientReq(), REQ.BOUT_INFO);
    }

    public List<CAWebResultCallBack> Req_Bout_History()
    {
        return Request("party/history", NewClientReq(), REQ.BOUT_HISTORY);
    }

    public List<CAWebResultCallBack> Req_Bout_Party_Set(int i_party_seq, long[] arr_Id_Agent, string s_name)
    {
        // The agent IDs array is serialized as a JSON array under "agentIds".
        return Request("party/set", NewReq("partySeq", i_party_seq, "agentIds", arr_Id_Agent, "name", s_name), REQ.BOUT_PARTY_SET);
    }

    public List<CAWebResultCallBack> Req_Bout_Start(int i_party_seq)
    {
        return Request("party/start", NewReq("partySeq", i_party_seq), REQ.BOUT_START);
    }

    #endregion

    #region Building

    public List<CAWebResultCallBack> Req_Build_Delete(long l_Id_Build)
    {
        return Request("building/delete", NewReq("buildingId", l_Id_Build), REQ.BUILD_DELETE);
    }

    public List<CAWebResultCallBack> Req_Build_ManagerSet(long l_Id_Build, long l_Id_Agent)
    {
        return Request("building/manager_set", NewReq("buildingId", l_Id_Build, "agentId", l_Id_Agent), REQ.BUILD_MANAGER_SET);
    }

    public List<CAWebResultCallBack> Req_Build_ManagerUnset(long l_Id_Build)
    {
        return Request("building/manager_unset", NewReq("buildingId", l_Id_Build), REQ.BUILD_MANAGER_UNSET);
    }

    public List<CAWebResultCallBack> Req_Build_Move(long l_Id_Build, int i_x, int i_y)
    {
        return Request("building/move", NewReq("buildingId", l_Id_Build, "x", i_x, "y", i_y), REQ.BUILD_MOVE);
    }

    public List<CAWebResultCallBack> Req_Build_Repair(long l_Id_Build)
    {
        return Request("building/repair", NewReq("buildingId", l_Id_Build), REQ.BUILD_REPAIR);
    }

    public List<CAWebResultCallBack> Req_Cocoon_Delete(long l_Id_Cocoon)
    {
        return Request("cocoon/delete", NewReq("cocoonId", l_Id_Cocoon), REQ.COCOON_DELETE);
    }

    #endregion

    #region Dispatch / Hunt

    public List<CAWebResultCallBack> Req_Dispatch_List(int i_tier)
    {
        return Request("dispatch/list", NewReq("tier", i_tier), REQ.DISPATCH_LIST);
    }

    public List<CAWebResultCallBack> Req_Dispatch_Start(string s_tid, long l_Id_Ship)
    {
        return Request("dispatch/start", NewReq("tid", s_tid, "shipId", l_Id_Ship), REQ.DISPATCH_START);
    }

    public List<CAWebResultCallBack> Req_Dispatch_Complete(long l_Id_Acting, bool bThrow)
    {
        return Request("dispatch/end", NewReq("actingId", l_Id_Acting, "throw", bThrow), REQ.DISPATCH_COMPLETE);
    }

    public List<CAWebResultCallBack> Req_Dispatch_SlotAdd()
    {
        return Request("dispatch/slot_add", NewClientReq(), REQ.DISPATCH_SLOT_ADD);
    }

    public List<CAWebResultCallBack> Req_Dispatch_SlotAdd_GetPrice()
    {
        return Request("dispatch/slot_add_price", NewClientReq(), REQ.DISPATCH_SLOT_ADD_PRICE);
    }

    public List<CAWebResultCallBack> Req_Dispatch_TimeCut_GetPrice(long l_Id_Acting)
    {
        return Request("dispatch/timecut_price", NewReq("actingId", l_Id_Acting), REQ.DISPATCH_TIMECUT_PRICE);
    }

    public List<CAWebResultCallBack> Req_Dispatch_TimeCut_Excute(long l_Id_Acting, bool bSphere)
    {
        return Request("dispatch/timecut", NewReq("actingId", l_Id_Acting, "sphere", bSphere), REQ.DISPATCH_TIMECUT);
    }

    public List<CAWebResultCallBack> Req_Hunt_List(int i_tier)
    {
        return Request("hunting/list", NewReq("tier", i_tier), REQ.HUNT_LIST);
    }

    public List<CAWebResultCallBack> Req_Hunt_Start(string s_tid, long l_Id_Ship)
    {
        return Request("hunting/start", NewReq("tid", s_tid, "shipId", l_Id_Ship), REQ.HUNT_START);
    }

    public List<CAWebResultCallBack> Req_Hunt_Complete(long l_Id_Acting, bool bThrow)
    {
        return Request("hunting/end", NewReq("actingId", l_Id_Acting, "throw", bThrow), REQ.HUNT_COMPLETE);
    }

    public List<CAWebResultCallBack> Req_Hunt_SlotAdd()
    {
        return Request("hunting/slot_add", NewClientReq(), REQ.HUNT_SLOT_ADD);
    }

    public List<CAWebResultCallBack> Req_Hunt_SlotAdd_GetPrice()
    {
        return Request("hunting/slot_add_price", NewClientReq(), REQ.HUNT_SLOT_ADD_PRICE);
    }

    public List<CAWebResultCallBack> Req_Hunt_TimeCut_GetPrice(long l_Id_Acting)
    {
        return Request("hunting/timecut_price", NewReq("actingId", l_Id_Acting), REQ.HUNT_TIMECUT_PRICE);
    }

    public List<CAWebResultCallBack> Req_Hunt_TimeCut_Excute(long l_Id_Acting, bool bSphere)
    {
        return Request("hunting/timecut", NewReq("actingId", l_Id_Acting, "sphere", bSphere), REQ.HUNT_TIMECUT);
    }

    #endregion

    #region Haven

    /// <summary> 해븐 정보 중 요청한 종류만 </summary>
    public List<CAWebResultCallBack> Req_Haven_Info(long l_Id_Haven, params CONSTANT.DB_DATA_TYPE[] arr_types)
    {
        // Types are combined with bitwise OR into one mask. For example, types with values 1 and 4
        // give 5. Repeating a type changes nothing, and passing no types sends 0.
        int i_types = 0;
        for (int i = 0; i < arr_types.Length; i++)
        {
            i_types |= (int)arr_types[i];
        }
        return Request("haven/info", NewReq("havenId", l_Id_Haven, "dataType", i_types), REQ.HAVEN_INFO);
    }

    /// <summary> 해븐 정보 전부 </summary>
    public List<CAWebResultCallBack> Req_Haven_Info_full(long l_Id_Haven)
    {
        // Asks for every data type in one call through the ALL value, not a built mask.
        return Request("haven/info", NewReq("havenId", l_Id_Haven, "dataType", (int)CONSTANT.DB_DATA_TYPE.ALL), REQ.HAVEN_INFO);
    }

    public List<CAWebResultCallBack> Req_Haven_Extend(int i_size, bool bCash)
    {
        // The haven methods from here on read CAPlay.view_haven_Id at call time, so they act on
        // the haven currently being viewed.
        return Request("haven/extend", NewReq("havenId", CAPlay.view_haven_Id, "size", i_size, "cash", bCash), REQ.HAVEN_EXTEND);
    }

    public List<CAWebResultCallBack> Req_Haven_Extend_Price(int i_size)
    {
        return Request("haven/extend_price", NewReq("havenId", CAPlay.view_haven_Id, "size", i_size), REQ.HAVEN_EXTEND_PRICE);
    }

    public List<CAWebResultCallBack> Req_Haven_HOI_Set(long l_Id_UserHoi)
    {
        return Request("haven/hoi_set", NewReq("havenId", CAPlay.view_haven_Id, "userHoiId", l_Id_UserHoi), REQ.HAVEN_HOI_SET);
    }

    public List<CAWebResultCallBack> Req_Haven_ItemUse(long l_Id_Item)
    {
        // Shares its path with Req_Agent_ItemUse; the two differ only in sending havenId instead
        // of agentId, tid and count.
        return Request("use/effect_item", NewReq("havenId", CAPlay.view_haven_Id, "itemId", l_Id_Item), REQ.HAVEN_ITEM_USE);
    }

    public List<CAWebResultCallBack> Req_Haven_NameChange(string s_name)
    {
        return Request("haven/name_change", NewReq("havenId", CAPlay.view_haven_Id, "name", s_name), REQ.HAVEN_CHANGE_NAME);
    }

    public List<CAWebResultCallBack> Req_Haven_Neutral()
    {
        return Request("haven/neutral", NewReq("havenId", CAPlay.view_haven_Id), REQ.HAVEN_NEUTRAL);
    }

    public List<CAWebResultCallBack> Req_Haven_Reduce(CAItemType item_type, long l_count, int i_amount)
    {
        return Request("haven/reduce", NewReq("havenId", CAPlay.view_haven_Id, "itemType", (int)item_type, "count", l_count, "amount", i_amount), REQ.HAVEN_REDUCE);
    }

    public List<CAWebResultCallBack> Req_Haven_Turn_Refresh(long l_Id_Haven)
    {
        // Targets the given haven, not the viewed one, and shows no loading popup.
        return Request("turn/force", NewReq("havenId", l_Id_Haven), REQ.HAVEN_TURN_REFRESH, false);
    }

    #endregion

    #region Item

    public List<CAWebResultCallBack> Req_Item_Delete(string s_tid, int i_count)
    {
        return Request("item/delete", NewReq("tid", s_tid, "count", i_count), REQ.ITEM_DELETE);
    }

    public List<CAWebResultCallBack> Req_Item_DeleteSingle(long l_Id_Item)
    {
        return Request("item/delete_single", NewReq("itemId", l_Id_Item), REQ.ITEM_DELETE_SINGLE);
    }

    public List<CAWebResultCallBack> Req_Item_Equip_Enhance_Price(long l_Id_Item, int i_quality)
    {
        // Asks for the price only. The run methods below share the path "agent/item_enhance" and
        // differ only in sending "quality" or "materialId".
        return Request("agent/item_enhance_before", NewReq("itemId", l_Id_Item, "quality", i_quality), REQ.ITEM_ENHANCE_PRICE);
    }

    public List<CAWebResultCallBack> Req_Item_Equip_Enhance_Run_Cash(long l_Id_Item, int i_quality)
    {
        return Request("agent/item_enhance", NewReq("itemId", l_Id_Item, "quality", i_quality), REQ.ITEM_ENHANCE_CASH);
    }

    public List<CAWebResultCallBack> Req_Item_Equip_Enhance_Run_Equip(long l_Id_Item, long l_Id_Item_Material)
    {
        return Request("agent/item_enhance", NewReq("itemId", l_Id_Item, "materialId", l_Id_Item_Material), REQ.ITEM_ENHANCE_EQUIP);
    }

    #endregion

    #region Quest

    public List<CAWebResultCallBack> Req_Quest_List(int i_tier)
    {
        return Request("quest", NewReq("tier", i_tier), REQ.QUEST_LIST);
    }

    public List<CAWebResultCallBack> Req_Quest_Start(string s_tid, List<long> arr_Id_Ship = null)
    {
        // A null ship list is sent as an empty JSON array, so "shipIds" is never null.
        return Request("quest/start", NewReq("tid", s_tid, "shipIds", arr_Id_Ship ?? new List<long>()), REQ.QUEST_START);
    }

    public List<CAWebResultCallBack> Req_Quest_Replay_List(int i_tier)
    {
        return Request("quest/replay_list", NewReq("tier", i_tier), REQ.QUEST_REPLAY_LIST);
    }

    public List<CAWebResultCallBack> Req_Quest_Replay_Start(string s_tid, List<long> arr_Id_Ship = null)
    {
        // The same null-to-empty rule as Req_Quest_Start.
        return Request("quest/replay_start", NewReq("tid", s_tid, "shipIds", arr_Id_Ship ?? new List<long>()), REQ.QUEST_REPLAY_START);
    }

    #endregion

    #region Research

    public List<CAWebResultCallBack> Req_Research_Start(string s_tid)
    {
        return Request("user/research_start", NewReq("tid", s_tid), REQ.RESEARCH_START);
    }

    public List<CAWebResultCallBack> Req_Research_Complete(string s_tid)
    {
        return Request("user/research_complete", NewReq("tid", s_tid), REQ.RESEARCH_COMPLETE);
    }

    public List<CAWebResultCallBack> Req_Research_TimeCut_GetPrice(string s_tid)
    {
        return Request("user/research_timecut_price", NewReq("tid", s_tid), REQ.RESEARCH_TIMECUT_PRICE);
    }

    public List<CAWebResultCallBack> Req_Research_TimeCut_Excute(string s_tid, bool bSphere)
    {
        return Request("user/research_timecut", NewReq("tid", s_tid, "sphere", bSphere), REQ.RESEARCH_TIMECUT);
    }

    #endregion

    #region Ship

    public List<CAWebResultCallBack> Req_Ship_CanonSet(long l_Id_Ship, string s_tid_canon)
    {
        return Request("ship/canon_set", NewReq("shipId", l_Id_Ship, "tid", s_tid_canon), REQ.SHIP_CANNON_SET);
    }

    public List<CAWebResultCallBack> Req_Ship_CanonUnset(long l_Id_Ship)
    {
        return Request("ship/canon_unset", NewReq("shipId", l_Id_Ship), REQ.SHIP_CANNON_UNSET);
    }

    public List<CAWebResultCallBack> Req_Ship_Delete(long l_Id_Ship)
    {
        return Request("ship/delete", NewReq("shipId", l_Id_Ship), REQ.SHIP_DELETE);
    }

    public List<CAWebResultCallBack> Req_Ship_ItemUse(long l_Id_Item, long l_Id_Ship)
    {
        return Request("ship/item_use", NewReq("itemId", l_Id_Item, "shipId", l_Id_Ship), REQ.SHIP_ITEM_USE);
    }

    public List<CAWebResultCallBack> Req_Ship_ItemUseSet(long l_Id_Item, long l_Id_Ship, int i_slot_no)
    {
        return Request("ship/item", NewReq("itemId", l_Id_Item, "shipId", l_Id_Ship, "slotNo", i_slot_no), REQ.SHIP_ITEM_USE_SET);
    }

    public List<CAWebResultCallBack> Req_Ship_ItemUseUnset(long l_Id_Ship, int i_slot_no)
    {
        return Request("ship/item_unset", NewReq("shipId", l_Id_Ship, "slotNo", i_slot_no), REQ.SHIP_ITEM_USE_UNSET);
    }

    public List<CAWebResultCallBack> Req_Ship_NameChange(long l_Id_Ship, string s_name)
    {
        return Request("ship/name_change", NewReq("shipId", l_Id_Ship, "name", s_name), REQ.SHIP_NAME_CHANGE);
    }

    public List<CAWebResultCallBack> Req_Ship_Repair_Price(List<long> arr_Id_Ship)
    {
        return Request("ship/repair_price", NewReq("shipIds", arr_Id_Ship), REQ.SHIP_REPAIR_PRICE);
    }

    public List<CAWebResultCallBack> Req_Ship_Repare(List<long> arr_Id_Ship)
    {
        return Request("ship/repair", NewReq("shipIds", arr_Id_Ship), REQ.SHIP_REPAIR);
    }

    /// <summary> 함선 슬롯에 요원 배치 (요원 0 이면 해제) </summary>
    public List<CAWebResultCallBack> Req_Ship_SetAgent(long l_Id_Ship, int i_slot_no, long l_Id_Agent)
    {
        // An agent ID of zero or less means clear the slot. For example, agent 0 for slot 2 sends
        // ship/unset_agent with no agentId, while agent 77 sends ship/set_agent.
        if (l_Id_Agent <= 0)
        {
            return Request("ship/unset_agent", NewReq("shipId", l_Id_Ship, "slotNo", i_slot_no), REQ.SHIP_UNSET_AGENT);
        }
        return Request("ship/set_agent", NewReq("shipId", l_Id_Ship, "slotNo", i_slot_no, "agentId", l_Id_Agent), REQ.SHIP_SET_AGENT);
    }

    public List<CAWebResultCallBack> Req_Ship_SetStarting(long l_Id_Ship, int i_slot_no, bool bStarting)
    {
        return Request("ship/set_starting", NewReq("shipId", l_Id_Ship, "slotNo", i_slot_no, "starting", bStarting), REQ.SHIP_SET_STARTING);
    }

    #endregion

    #region Trade

    public List<CAWebResultCallBack> Req_Shop_Trade_List()
    {
        return Request("trade/list", NewReq("havenId", CAPlay.view_haven_Id), REQ.SHOP_TRADE_LIST);
    }

    public List<CAWebResultCallBack> Req_Shop_Trade_Buy(long l_Id_Trader, string s_tid, int i_count)
    {
        // The trade methods send the viewed haven's ID along with the trader.
        return Request("trade/buy", NewReq("havenId", CAPlay.view_haven_Id, "traderId", l_Id_Trader, "tid", s_tid, "count", i_count), REQ.SHOP_TRADE_BUY);
    }

    public List<CAWebResultCallBack> Req_Shop_Trade_Sell_Item(long l_Id_Trader, string s_tid, int i_count)
    {
        // The three sell methods share the path and the SHOP_TRADE_SELL code. They differ in
        // whether the body names a tid and count, an item ID, or a gladia ID.
        return Request("trade/sell", NewReq("havenId", CAPlay.view_haven_Id, "traderId", l_Id_Trader, "tid", s_tid, "count", i_count), REQ.SHOP_TRADE_SELL);
    }

    public List<CAWebResultCallBack> Req_Shop_Trade_Sell_ItemEquip(long l_Id_Trader, long l_Id_Item)
    {
        return Request("trade/sell", NewReq("havenId", CAPlay.view_haven_Id, "traderId", l_Id_Trader, "itemId", l_Id_Item), REQ.SHOP_TRADE_SELL);
    }

    public List<CAWebResultCallBack> Req_Shop_Trade_Sell_Gladia(long l_Id_Trader, long l_Id_Gladia)
    {
        return Request("trade/sell", NewReq("havenId", CAPlay.view_haven_Id, "traderId", l_Id_Trader, "gladiaId", l_Id_Gladia), REQ.SHOP_TRADE_SELL);
    }

    public List<CAWebResultCallBack> Req_Shop_Trade_Refresh(bool bCash)
    {
        return Request("trade/refresh", NewReq("havenId", CAPlay.view_haven_Id, "cash", bCash), REQ.SHOP_TRADE_REFRESH);
    }

    public List<CAWebResultCallBack> Req_Shop_Trade_Refresh_GetPrice()
    {
        return Request("trade/refresh_price", NewReq("havenId", CAPlay.view_haven_Id), REQ.SHOP_TRADE_REFRESH_PRICE);
    }

    public List<CAWebResultCallBack> Req_Shop_Trade_Simple()
    {
        // Sent without the loading popup.
        return Request("trade/simple", NewReq("havenId", CAPlay.view_haven_Id), REQ.SHOP_TRADE_SIMPLE, false);
    }

    #endregion

    #region IAP

    public List<CAWebResultCallBack> Req_Svr_IAP_List(CONSTANT.DEVICE_PLATFORM platform)
    {
        // "platform" here overwrites the client platform field set by NewClientReq, so the server
        // receives the device platform given, not CAApp.PLATFORM_SERVER.
        return Request("billing/product_full", NewReq("platform", (int)platform), REQ.SVR_IAP_LIST);
    }

    public List<CAWebResultCallBack> Req_Svr_IAP_CheckBuyable(CONSTANT.DEVICE_PLATFORM platform, string s_product_id)
    {
        return Request("billing/check", NewReq("platform", (int)platform, "productId", s_product_id), REQ.SVR_IAP_CHECK_BUYABLE);
    }

    public List<CAWebResultCallBack> Req_Svr_IAP_CheckProduct(CONSTANT.DEVICE_PLATFORM platform, string s_product_id)
    {
        return Request("billing/check_product", NewReq("platform", (int)platform, "productId", s_product_id), REQ.SVR_IAP_CHECK_PRODUCT);
    }

    public List<CAWebResultCallBack> Req_Svr_IAP_Buy_Google(string s_receipt)
    {
        return Request("billing/reward/google", NewReq("receipt", s_receipt), REQ.SVR_IAP_BUY_GOOGLE);
    }

    public List<CAWebResultCallBack> Req_Svr_IAP_Buy_Apple(string s_receipt)
    {
        return Request("billing/reward/apple", NewReq("receipt", s_receipt), REQ.SVR_IAP_BUY_APPLE);
    }

    public List<CAWebResultCallBack> Req_Svr_IAP_Buy_Onestore(string s_txid, string s_receipt)
    {
        // Unlike the Google and Apple calls, this one also sends a transaction ID next to the
        // receipt.
        return Request("billing/reward/onestore", NewReq("txid", s_txid, "receipt", s_receipt), REQ.SVR_IAP_BUY_ONESTORE);
    }

    #endregion

    #region Transport

    public List<CAWebResultCallBack> Req_Transport_Start(long l_Id_Haven_To, long l_Id_Ship, long l_nyang, long l_food, string s_items,
        long l_raw_a, long l_raw_b, long l_raw_c, long l_raw_d, long l_a, long l_b, long l_c, long l_d)
    {
        // The viewed haven is the source and toHavenId is the destination. The items go as one
        // string, and raw and refined amounts for a to d go as separate keys.
        return Request("transport/start", NewReq("havenId", CAPlay.view_haven_Id, "toHavenId", l_Id_Haven_To, "shipId", l_Id_Ship,
            "nyang", l_nyang, "food", l_food, "items", s_items,
            "rawA", l_raw_a, "rawB", l_raw_b, "rawC", l_raw_c, "rawD", l_raw_d,
            "a", l_a, "b", l_b, "c", l_c, "d", l_d), REQ.TRANSPORT_START);
    }

    public List<CAWebResultCallBack> Req_Transport_Complete(long l_Id_Haven_To, long l_Id_Transport)
    {
        // Unlike the start call, the later transport calls identify the transport by destination
        // haven and transport ID, not by the viewed haven.
        return Request("transport/end", NewReq("toHavenId", l_Id_Haven_To, "transportId", l_Id_Transport), REQ.TRANSPORT_COMPLETE);
    }

    public List<CAWebResultCallBack> Req_Transport_GetPrice(long l_Id_Haven_To)
    {
        return Request("user/transport_fee_duration", NewReq("havenId", CAPlay.view_haven_Id, "toHavenId", l_Id_Haven_To), REQ.TRANSPORT_PRICE);
    }

    public List<CAWebResultCallBack> Req_Transport_TimeCut_GetPrice(long l_Id_Haven_To, long l_Id_Transport)
    {
        return Request("transport/timecut_price", NewReq("toHavenId", l_Id_Haven_To, "transportId", l_Id_Transport), REQ.TRANSPORT_TIMECUT_PRICE);
    }

    public List<CAWebResultCallBack> Req_Transport_TimeCut_Excute(long l_Id_Haven_To, long l_Id_Transport, bool bSphere)
    {
        return Request("transport/timecut", NewReq("toHavenId", l_Id_Haven_To, "transportId", l_Id_Transport, "sphere", bSphere), REQ.TRANSPORT_TIMECUT);
    }

    #endregion

    #region Work

    public List<CAWebResultCallBack> Req_Work_Build_New(long l_Id_Build_Worker, string s_tid, int i_x, int i_y)
    {
        return Request("work/build_new", NewReq("workerId", l_Id_Build_Worker, "tid", s_tid, "x", i_x, "y", i_y), REQ.WORK_BUILD_NEW);
    }

    public List<CAWebResultCallBack> Req_Work_Build_NewItem(long l_Id_Item, int i_x, int i_y)
    {
        return Request("work/build_new_item", NewReq("itemId", l_Id_Item, "x", i_x, "y", i_y), REQ.WORK_BUILD_NEW_ITEM);
    }

    public List<CAWebResultCallBack> Req_Work_Build_Upgrade(long l_Id_Build, long l_Id_Build_Worker, string s_tid)
    {
        return Request("work/build_upgrade", NewReq("buildingId", l_Id_Build, "workerId", l_Id_Build_Worker, "tid", s_tid), REQ.WORK_BUILD_UPGRADE);
    }

    public List<CAWebResultCallBack> Req_Work_Canon_New(string s_tid, long l_Id_Build_Worker)
    {
        return Request("work/canon_new", NewReq("tid", s_tid, "workerId", l_Id_Build_Worker), REQ.WORK_CANON_NEW);
    }

    public List<CAWebResultCallBack> Req_Work_Canon_Upgrade(long l_Id_Build_Worker, string s_tid)
    {
        return Request("work/canon_upgrade", NewReq("workerId", l_Id_Build_Worker, "tid", s_tid), REQ.WORK_CANON_UPGRADE);
    }

    public List<CAWebResultCallBack> Req_Work_CocoonIncubate(long l_Id_Cocoon, long l_Id_Build_Hospital)
    {
        // The hospital building's ID is sent under the "workerId" key, the same key the other work
        // requests use for their worker building.
        return Request("work/cocoon_incubate", NewReq("cocoonId", l_Id_Cocoon, "workerId", l_Id_Build_Hospital), REQ.WORK_COCOON_INCUBATE);
    }

    public List<CAWebResultCallBack> Req_Work_Complete(long l_Id_Work)
    {
        return Request("work/complete", NewReq("workId", l_Id_Work), REQ.WORK_COMPLETE);
    }

    public List<CAWebResultCallBack> Req_Work_Forge_New(string s_tid, long l_Id_Build_Worker)
    {
        return Request("work/forge_new", NewReq("tid", s_tid, "workerId", l_Id_Build_Worker), REQ.WORK_FORGE_NEW);
    }

    public List<CAWebResultCallBack> Req_Work_Forge_Upgrade(string s_tid, long l_Id_Build_Worker, long l_Id_Item)
    {
        return Request("work/forge_upgrade", NewReq("tid", s_tid, "workerId", l_Id_Build_Worker, "itemId", l_Id_Item), REQ.WORK_FORGE_UPGRADE);
    }

    public List<CAWebResultCallBack> Req_Work_Ship_New(string s_tid, long l_Id_Build_Worker)
    {
        return Request("work/ship_new", NewReq("tid", s_tid, "workerId", l_Id_Build_Worker), REQ.WORK_SHIP_NEW);
    }

    public List<CAWebResultCallBack> Req_Work_Ship_Upgrade(long l_Id_Build_Worker, long l_Id_Ship, string s_tid)
    {
        return Request("work/ship_upgrade", NewReq("workerId", l_Id_Build_Worker, "shipId", l_Id_Ship, "tid", s_tid), REQ.WORK_SHIP_UPGRADE);
    }

    public List<CAWebResultCallBack> Req_Work_Workshop_New(string s_tid, long l_Id_Build_Worker, int i_count)
    {
        return Request("work/workshop_new", NewReq("tid", s_tid, "workerId", l_Id_Build_Worker, "count", i_count), REQ.WORK_WORKSHOP_NEW);
    }

    public List<CAWebResultCallBack> Req_Work_TimeCut_GetPrice(long l_Id_Work)
    {
        return Request("work/timecut_price", NewReq("workId", l_Id_Work), REQ.WORK_TIMECUT_PRICE);
    }

    public List<CAWebResultCallBack> Req_Work_TimeCut_Excute(long l_Id_Work, bool bSphere)
    {
        return Request("work/timecut", NewReq("workId", l_Id_Work, "sphere", bSphere), REQ.WORK_TIMECUT);
    }

    #endregion

    #region World

    public List<CAWebResultCallBack> Req_World_Orbit_DataAll()
    {
        return Request("world/orbit", NewClientReq(), REQ.WORLD_ORBIT_DATA_ALL);
    }

    public List<CAWebResultCallBack> Req_World_PVP_Ticket()
    {
        // Sent without the loading popup.
        return Request("pvp/ticket", NewClientReq(), REQ.WORLD_PVP_TICKET, false);
    }

    public List<CAWebResultCallBack> Req_World_Raid_Start(long l_Id_Raid, List<long> arr_Id_Agent)
    {
        return Request("raid/start", NewReq("raidId", l_Id_Raid, "agentIds", arr_Id_Agent), REQ.WORLD_RAID_START);
    }

    public List<CAWebResultCallBack> Req_World_Rank(long l_Id_Raid)
    {
        return Request("raid/rank", NewReq("raidId", l_Id_Raid), REQ.WORLD_RANK);
    }

    public List<CAWebResultCallBack> Req_World_War_GeneralPrice(long l_Id_Haven)
    {
        return Request("pvp/battle_price", NewReq("havenId", l_Id_Haven), REQ.WORLD_WAR_GENERAL_PRICE);
    }

    public List<CAWebResultCallBack> Req_World_War_GeneralRun(long l_Id_Haven, List<long> arr_Id_Ship)
    {
        return Request("pvp/battle", NewReq("havenId", l_Id_Haven, "shipIds", arr_Id_Ship), REQ.WORLD_WAR_GENERAL_RUN);
    }

    public List<CAWebResultCallBack> Req_World_War_PillagePrice(long l_Id_Haven)
    {
        return Request("pvp/combat_price", NewReq("havenId", l_Id_Haven), REQ.WORLD_WAR_PILLAGE_PRICE);
    }

    public List<CAWebResultCallBack> Req_World_War_PillageRun(long l_Id_Haven, long l_Id_Ship)
    {
        return Request("pvp/combat", NewReq("havenId", l_Id_Haven, "shipId", l_Id_Ship), REQ.WORLD_WAR_PILLAGE_RUN);
    }

    public List<CAWebResultCallBack> Req_World_War_ScoutPrice(long l_Id_Agent, long l_Id_Haven)
    {
        return Request("pvp/scout_price", NewReq("agentId", l_Id_Agent, "havenId", l_Id_Haven), REQ.WORLD_WAR_SCOUT_PRICE);
    }

    public List<CAWebResultCallBack> Req_World_War_ScoutRun(long l_Id_Agent, long l_Id_Haven)
    {
        // The path is pvp/scout_result, not pvp/scout, and the body carries the scouting agent and
        // the target haven.
        return Request("pvp/scout_result", NewReq("agentId", l_Id_Agent, "havenId", l_Id_Haven), REQ.WORLD_WAR_SCOUT_RUN);
    }

    #endregion
}
