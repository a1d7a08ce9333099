/*
 * Holds the client-side state of the logged-in player: currencies, slot counts, option bits, raid
 * tickets, and collections of havens, items, researches, quest clears, holds, operations, scripts,
 * revenge tickets and friends. ParseServerData walks each top-level key of a server response, maps
 * it to a packet code and routes its value to a Refresh method. That method merges entries into
 * the matching collection, and for full-list codes the collection is cleared first. Every refresh
 * appends GEvents to one shared list; after all keys, each haven finalizes with that list, and
 * only then are the events dispatched in order. Lookups by id either target one haven or scan them
 * all, and tier and the research-derived maxima are cached lazily and reset when havens or
 * researches refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

using Zenbenia.Util;
using Zenbenia.Json;
using Zenbenia.Unity;

using CaGameLib;

using CA.Service;
using CA.ServerData;

using CACFGSourceProcessor;

namespace CA {
    
/// <summary>
/// Extends CAUserSimple with the full owned state. After Dispose every collection field is null, so
/// the instance cannot be refreshed or queried again.
/// </summary>
public class CAUser : CAUserSimple {

    // MARK: properties
    public static int RAID_TICKET_MAX_COUNT { get; private set; }
    /// <summary>
    /// Both raid ticket limits are static and stay 0 until InitClass reads them from the static
    /// data object.
    /// </summary>
    public static int RAID_TICKET_RECOVER_SPHERE { get; private set; }

    public long Sphere; // by CORE: 火球
    public int FamePoint; // by CORE: 義勇軍風
    public int TimePoint; // by CORE: 大空戦ボーナス

    public int SlotCountHunting; // 狩りスロット数に　なる
    public int SlotCountDispatch; // 派遣スロット数に　なる
    public bool SlotOpenableHunting; // 狩りスロットの拡張UI解放
    public bool SlotOpenableDispatch; // 派遣スロットの拡張UI解放

    /// <summary>
    /// Rebuilt from the integer "Option" field by each SetBaseFromJson call. It is null until the
    /// first call, which is why that method starts from 0 when no flags exist yet.
    /// </summary>
    GBitFlagByValue _Option;
    

    public int RenameDay;

    /// <summary>
    /// Filled from the "RaidTicket" key, and the next date from "RaidTicketNextDt" through
    /// CAPlay.ParseServerTime, both in SetBaseFromJson.
    /// </summary>
    public int ChanllengePoint; // by CORE: raid_ticket
    public DateTime ChanllengePointNextDt; // by CORE: raid_ticket_next_dt

    public int QuestFlag;

    /// <summary>
    /// Cache for the tier property, where 0 means "not computed yet". RefreshHavens resets it to 0
    /// so the next read takes the maximum again.
    /// </summary>
    int _tier;
    /// <summary>
    /// Changed in two places only: SetViewHavenId, which accepts ids present in havens, and
    /// RefreshHavens, which selects a haven reporting IsActive.
    /// </summary>
    long _selected_haven_Id;

    /// <summary>
    /// Set by RefreshResearches to the first research, in the dictionary's enumeration order, whose
    /// status is not completed. It is null when every research is completed or none exist.
    /// </summary>
    CAUO_Research _research_progress;

    /// <summary>
    /// Keyed by the haven id parsed from the JSON object key in RefreshHavens. Most per-object
    /// lookups below scan these havens.
    /// </summary>
    public Dic<long, CAHaven> havens = new Dic<long, CAHaven>();
    public List<CAUO_Item> items_user = new List<CAUO_Item>();
    public List<CAUO_HOI> HOIs = new List<CAUO_HOI>();
    public Dic<string, CAUO_Research> research = new Dic<string, CAUO_Research>();
    public Dic<string, CAUO_Quest_Clear> quest_clear = new Dic<string, CAUO_Quest_Clear>();
    
    public List<CASD_Script> scripts = new List<CASD_Script>();
    public List<CASD_PvpRevengeTicket> pvp_revenge_ticket = new List<CASD_PvpRevengeTicket>();

    /// <summary>
    /// Both operation lists are merged by Id through linear Find calls, so each lookup or merge
    /// step costs one pass over the list.
    /// </summary>
    public List<CAOP_Acting> operate_acting = new List<CAOP_Acting>();
    public List<CAOP_Transport> operate_transport = new List<CAOP_Transport>();
    public List<CAUserSimple> friends = new List<CAUserSimple>();

    public int mail_count;
    public bool isPvpAttacked;

    public int bout_history_unread_count;
    public CASvr_DailyGift daily_gift;

    /// <summary>
    /// Filled from the "invited" and "raid" keys of the friend-count packet.
    /// </summary>
    int _count_friend_invited;
    int _count_friend_raid;

    // MARK: methods

    // 生まれたときから持ってる Havenの数 （Research 依存）
    public const int MAX_BUILD_DEFAULT_CONSTRUCT = 2;
    /// <summary>
    /// These defaults are added on top of the research sums in MaxBuildConstruct and
    /// MaxBuildMedical. For example, research contributions of 1 and 0 give 1 + 2 = 3.
    /// </summary>
    public const int MAX_BUILD_DEFAULT_MEDICAL = 2;

    // のびしろ
    public const int HAVEN_SIZE_DEFAULT = 20;
    /// <summary>
    /// HAVEN_SIZE_DEFAULT is the base that MaxHavenSize adds research contributions to. For
    /// example, research sums of 4 give 24.
    /// </summary>
    public const int HAVEN_SIZE_MAX = 32;

    public bool has_tutorial_end
    {
        // Reads flag 1 of _Option, which SetBaseFromJson builds from the "Option" integer.
        get { return _Option.Get(1);}
    }

    public static void InitClass(JObject jo_static_data)
    {
        // Copies the two static raid ticket limits from the static data object. Call this before
        // any code reads RAID_TICKET_MAX_COUNT or RAID_TICKET_RECOVER_SPHERE.
        RAID_TICKET_MAX_COUNT = GJSConvert.ToInt32(jo_static_data, "RAID_TICKET_MAX_COUNT");
        RAID_TICKET_RECOVER_SPHERE = GJSConvert.ToInt32(jo_static_data, "RAID_TICKET_RECOVER_SPHERE");
    }
    
    public int tier
    {
        get
        {
            // 0 doubles as "not cached", so if every haven's tier is 0 the maximum is recomputed
            // on each read. With no havens, Enumerable.Max on an empty sequence throws
            // InvalidOperationException, so read this only after havens are loaded.
            if (_tier == 0)
            {
                _tier = havens.Max(hv => hv.Value.tier);
            }
            return _tier;
        }
    }

    public long view_haven_Id { get { return _selected_haven_Id;} }
    /// <summary>
    /// Yields null when the selected id is not a key of havens, for instance before any haven data
    /// arrives or after the haven is gone.
    /// </summary>
    public CAHaven view_haven { get { return havens.ContainsKey(_selected_haven_Id) ? havens[_selected_haven_Id] : null;} }

    public void SetViewHavenId(long l_id)
    {
        // An unknown id is ignored and the previous selection stays in place.
        var hv_tmp = GetHaven(l_id);
        if (hv_tmp == null)
            return;

        _selected_haven_Id = l_id;
    }

    /// <summary>
    /// Builds a new list on every read, so callers can iterate it while the dictionary changes.
    /// </summary>
    public List<CAHaven> havenList { get {return havens.Values.ToList();} }
    public CAUO_Research research_progress { get {return _research_progress;} }
    public int count_friend_invited { get { return _count_friend_invited;} }
    public int count_friend_raid { get {return _count_friend_raid;} }

    /// <summary>
    /// Calls the base Dispose first, then clears and nulls each owned collection. Havens are
    /// disposed one by one from a snapshot list before the dictionary itself is cleared.
    /// </summary>
    public override void Dispose(EventManager evtm = null)
    {
        base.Dispose(evtm);
        if(_list_wonder_build_tids != null)
        {
            _list_wonder_build_tids.Clear();
        }
        _list_wonder_build_tids = null;

        if(operate_transport != null)
        {
            operate_transport.Clear();
        }
        operate_transport = null;
        if(operate_acting != null)
        {
            operate_acting.Clear();
        }
        operate_acting = null;

        if(pvp_revenge_ticket != null)
        {
            pvp_revenge_ticket.Clear();
        }
        pvp_revenge_ticket = null;

        if(scripts != null)
        {
            scripts.Clear();
        }
        scripts = null;
        
        _research_progress = null;

        if(quest_clear != null)
        {
            quest_clear.Clear();
        }
        quest_clear = null;
        
        if(research != null)
        {
            research.Clear();
        }
        research = null;
        if(HOIs != null)
        {
            HOIs.Clear();
        }
        HOIs = null;
        if(items_user != null)
        {
            items_user.Clear();
        }
        items_user = null;

        // Takes the snapshot while havens is still non-null; the dictionary is cleared only after
        // every haven has been disposed.
        List<CAHaven> havens_tmp = this.havenList;
        if(havens_tmp != null)
        {
            for(int i = havens_tmp.Count-1; i >= 0; --i)
            {
                CAHaven hv = havens_tmp[i];
                if(hv != null)
                {
                    hv.Dispose();
                }
                hv = null;
            }
        }
        if(havens != null)
        {
            havens.Clear();
        }
        havens = null;
    }

    /// <summary>
    /// Returns the highest resource level found anywhere. It gives 4 if any haven holds D in rsc or
    /// rsc_Raw or has a REFINERY_D building, then 3 for C, then 2 for B, and 1 otherwise. For
    /// example, havens holding only rsc.C = 5 and a REFINERY_B building give 3, because C is tested
    /// before B.
    /// </summary>
    public int GetResourceTypeEnable()
    {
        if(havens.Values.FirstOrDefault( hv => (hv.rsc.D > 0 || hv.rsc_Raw.D > 0)) != null)
            return 4;

        if(havens.Values.FirstOrDefault( hv => hv.HasBuild(BUILD_TGROUP.REFINERY_D)) != null)
            return 4;

        if(havens.Values.FirstOrDefault( hv => (hv.rsc.C > 0 || hv.rsc_Raw.C > 0)) != null)
            return 3;

        if(havens.Values.FirstOrDefault( hv => hv.HasBuild(BUILD_TGROUP.REFINERY_C)) != null)
            return 3;

        if(havens.Values.FirstOrDefault( hv => (hv.rsc.B > 0 || hv.rsc_Raw.B > 0)) != null)
            return 2;

        if(havens.Values.FirstOrDefault( hv => hv.HasBuild(BUILD_TGROUP.REFINERY_B)) != null)
            return 2;

        return 1;
    }

    // Received Sever Case
    public void ParseServerData(JObject result)
    {
        // Events are only queued while the response is applied, so listeners never see a partially
        // updated user.
        List<GEvent> recorded_events = new List<GEvent>();
        foreach(KeyValuePair<string, JToken> kv_global_info in result)
        {
            JToken jsvalue = kv_global_info.Value;
            // A key whose value is JSON null is skipped, leaving the related state untouched.
            if(jsvalue == null || jsvalue.Type == JTokenType.Null)
                continue;

            // Keys whose packet code has no case below fall to default and are ignored.
            var jpair = CONSTANT.GetPacketCode(kv_global_info.Key);
            switch(jpair)
            {
            case CONSTANT.PACKET_CODE.Sv_G_userProfile:
                {
                    // Each case checks the token type and silently skips a value of the wrong
                    // shape.
                    if(jsvalue.Type != JTokenType.Object)
                        break;
                    SetBaseFromJson((JObject) jsvalue, recorded_events);
                    break;
                }
            // Reset clears every research before the merge; save only merges. Both paths
            // invalidate the Max* caches inside RefreshResearches.
            case CONSTANT.PACKET_CODE.Sv_G_saveUserResearches:
            case CONSTANT.PACKET_CODE.Sv_G_resetUserResearches:
                {
                    if(jsvalue.Type != JTokenType.Array)
                        break;
                    if (CONSTANT.PACKET_CODE.Sv_G_resetUserResearches == jpair)
                        research.Clear();
                    RefreshResearches(jsvalue, recorded_events);
                    break;
                }
            case CONSTANT.PACKET_CODE.Sv_G_zSaveAndContinueService:
            // getItems is a full list, so it clears items first. The other code merges deltas,
            // including IsDeleted entries. An empty array still clears on getItems, but
            // RefreshUserItem returns before queuing OnUserItemChangeList.
            case CONSTANT.PACKET_CODE.Sv_G_getItems:
                {
                    if(jsvalue.Type != JTokenType.Array)
                        break;
                    if (CONSTANT.PACKET_CODE.Sv_G_getItems == jpair)
                        items_user.Clear();
                    RefreshUserItem((JArray) jsvalue, recorded_events);
                    break;
                }
            // No type check is done here; the token goes straight to GJSConvert.ToInt32.
            case CONSTANT.PACKET_CODE.Sv_G_user_mail_unread_count:
                {
                    RefreshMailCount(jsvalue, recorded_events);
                    break;
                }
            // Havens are merged by id and never cleared here, so a haven missing from the object
            // stays in the dictionary.
            case CONSTANT.PACKET_CODE.Sv_G_getHavenAll:
                {
                    if(jsvalue.Type != JTokenType.Object)
                        break;
                    RefreshHavens((JObject) jsvalue, recorded_events);
                    break;
                }
            case CONSTANT.PACKET_CODE.Sv_G_setQuestCounts:
            // userZeroClear drops all quest clear counts before applying the object.
            // setQuestCounts updates only the tids it carries.
            case CONSTANT.PACKET_CODE.Sv_G_userZeroClear:
                {
                    if(jsvalue.Type != JTokenType.Object)
                        break;
                    if(CONSTANT.PACKET_CODE.Sv_G_userZeroClear == jpair)
                        quest_clear.Clear();
                    RefreshQuestClear((JObject) jsvalue, recorded_events);
                    break;
                }
            case CONSTANT.PACKET_CODE.Sv_G_setHolds:
            // getHolds rebuilds the hold list from scratch, while setHolds adds or updates entries
            // by Tid.
            case CONSTANT.PACKET_CODE.Sv_G_getHolds:
                {
                    if(jsvalue.Type != JTokenType.Array)
                        break;
                    if (CONSTANT.PACKET_CODE.Sv_G_getHolds == jpair)
                        HOIs.Clear();
                    RefreshHOIs((JArray) jsvalue, recorded_events);
                    break;
                }
            case CONSTANT.PACKET_CODE.Sv_G_getOperationCompletes:
            // getOperations replaces the acting list. The completes code merges into it, including
            // IsDeleted removals.
            case CONSTANT.PACKET_CODE.Sv_G_getOperations:
                {
                    if(jsvalue.Type != JTokenType.Array)
                        break;
                    if (CONSTANT.PACKET_CODE.Sv_G_getOperations == jpair)
                        operate_acting.Clear();
                    RefreshList_Acting((JArray) jsvalue, recorded_events);
                    break;
                }
            case CONSTANT.PACKET_CODE.Sv_G_getMoveOperationCompletes:
            // Same rules as the acting operations, applied to operate_transport.
            case CONSTANT.PACKET_CODE.Sv_G_getMoveOperations:
                {
                    if(jsvalue.Type != JTokenType.Array)
                        break;
                    if (CONSTANT.PACKET_CODE.Sv_G_getMoveOperations == jpair)
                        operate_transport.Clear();
                    RefreshList_Transport((JArray) jsvalue, recorded_events);
                    break;
                }
            case CONSTANT.PACKET_CODE.Sv_G_getScripts:
            // getScripts replaces the list, while syncronizeScripts merges. Neither queues events.
            case CONSTANT.PACKET_CODE.Sv_G_syncronizeScripts:
                {
                    if(jsvalue.Type != JTokenType.Array)
                        break;
                    if (CONSTANT.PACKET_CODE.Sv_G_getScripts == jpair)
                        scripts.Clear();
                    RefreshList_Scripts((JArray) jsvalue);
                    break;
                }
            // This case always clears first, so each response replaces the ticket list.
            // RefreshList_PvpRevengeTicket only appends.
            case CONSTANT.PACKET_CODE.Sv_G_get_pvp_revenge_ticket:
                {
                    if(jsvalue.Type != JTokenType.Array)
                        break;
                    if (CONSTANT.PACKET_CODE.Sv_G_get_pvp_revenge_ticket == jpair)
                        pvp_revenge_ticket.Clear();
                    RefreshList_PvpRevengeTicket((JArray) jsvalue);
                    break;
                }
            case CONSTANT.PACKET_CODE.Sv_G_pvp_update:
                {
                    // The value is coerced to bool and broadcast even when it equals the current
                    // value.
                    var v = GJSConvert.ToBoolean(jsvalue);
                    isPvpAttacked = v;
                    CAEvent.Add(recorded_events, new GEvent<bool>("OnPvpAttackedChange", v));
                    break;
                }
            case CONSTANT.PACKET_CODE.Sv_G_get_daily_gifts:
                {
                    // The gift object is created lazily, then reused and reparsed in place. No
                    // event is queued for it.
                    if(daily_gift == null)
                    {
                        daily_gift = new CASvr_DailyGift();
                    }
                    daily_gift.Parse(jsvalue);
                    break;
                }
            case CONSTANT.PACKET_CODE.Sv_G_bout_history_unread_count:
                {
                    var v = GJSConvert.ToInt32(jsvalue);
                    bout_history_unread_count = v;
                    CAEvent.Add(recorded_events, new GEvent<int>("OnBoutHistoryChange", v));
                    break;
                }
            case CONSTANT.PACKET_CODE.Sv_G_get_friends_num:
                {
                    // OnUserFriendInfoChange is queued after both counters are read, whatever the
                    // payload contained.
                    GJSConvert.To(ref _count_friend_invited, jsvalue, "invited");
                    GJSConvert.To(ref _count_friend_raid, jsvalue, "raid");
                    CAEvent.Add(recorded_events, new GEvent<CAUser>("OnUserFriendInfoChange", this));
                    break;
                }
            case CONSTANT.PACKET_CODE.Sv_G_getFriends:
                {
                    // The friend list is replaced only for an array value. The change event below
                    // is queued in every case.
                    if(jsvalue.Type == JTokenType.Array)
                    {
                        friends.Clear();
                        JArray jarr = (JArray) jsvalue;
                        if(jarr != null)
                        {
                            for(int i = 0, len = jarr.Count; i < len; ++i)
                            {
                                JToken tk_fri = jarr[i];
                                CAUserSimple usr = CAUserSimple.CreateSimple(tk_fri);
                                friends.Add(usr);
                            }
                        }
                    }
                    CAEvent.Add(recorded_events, new GEvent<CAUser>("OnUserFriendListChange", this));
                    break;
                }
            default:
                break;
            }
        }
        // Every haven finalizes with the shared event list after each response, even one that
        // touched no haven data.
        if(havens.Count > 0)
        {
            foreach (CAHaven haven in havens.Values)
            {
                haven.OnCompleteParseServerData(recorded_events);
            }
        }

        // Send queued events
        foreach (GEvent eventObj in recorded_events)
        {
            // Events are dispatched in the order they were queued, after all state updates and
            // haven finalization.
            dispatchEvent(eventObj);
        }
    }

    public bool GetIsFriend(long l_id_user)
    {
        // Linear search of the current friend list by user Id.
        return friends.FindIndex(fr => fr.Id == l_id_user) >= 0;
    }

    /// <summary>
    /// Stores the unread count and queues OnMailChangeCount without comparing to the old value.
    /// </summary>
    void RefreshMailCount(JToken tk_mail_count, List<GEvent> evt_record)
    {
        mail_count = GJSConvert.ToInt32(tk_mail_count);
        CAEvent.Add(evt_record, new GEvent<CAUser>("OnMailChangeCount", this));
    }

    /// <summary>
    /// Applies the user profile object. The bool results of the GJSConvert.To calls are OR-ed
    /// together, and if any is true, OnUserChange is queued once. The AgentTid result also drives
    /// its own event. A null object changes nothing.
    /// </summary>
    public void SetBaseFromJson(JObject jo, List<GEvent> evt_record)
    {
        if(jo == null)
            return;

        bool warning_flag = false;

        // `|=` always evaluates its right side, so every field is read even after one returns
        // true. Rewriting this with `||` would skip the later fields.
        warning_flag |= GJSConvert.To(ref Id, jo, "Id");
        warning_flag |= GJSConvert.To(ref _Name, jo, "Name");
        warning_flag |= GJSConvert.To(ref Sphere, jo, "Sphere");
        warning_flag |= GJSConvert.To(ref FamePoint, jo, "FamePoint");
        warning_flag |= GJSConvert.To(ref TimePoint, jo, "TimePoint");
        bool is_repre_agent = GJSConvert.To(ref AgentTid, jo, "AgentTid");
        warning_flag |= is_repre_agent;

        JObject jo_slot_count = GJSConvert.GetObject(jo, "SlotCount");
        if(jo_slot_count != null)
        {
            // The sub-object keys are the ACT_TYPE enum's integer value turned into a string, so
            // the server must key slots by those numbers.
            warning_flag |= GJSConvert.To(ref SlotCountHunting, jo_slot_count, ((int) CONSTANT.ACT_TYPE.HUNTING).ToString());
            warning_flag |= GJSConvert.To(ref SlotCountDispatch, jo_slot_count, ((int) CONSTANT.ACT_TYPE.DISPATCH).ToString());
        }

        JObject jo_slot_openable = GJSConvert.GetObject(jo, "SlotOpenable");
        if(jo_slot_openable != null)
        {
            warning_flag |= GJSConvert.To(ref SlotOpenableHunting, jo_slot_openable, ((int) CONSTANT.ACT_TYPE.HUNTING).ToString());
            warning_flag |= GJSConvert.To(ref SlotOpenableDispatch, jo_slot_openable, ((int) CONSTANT.ACT_TYPE.DISPATCH).ToString());
        }
        
        // Starting from the current flag value means a profile without "Option" keeps the existing
        // flags. On the first call the start value is 0.
        int opt_tmp = null == _Option ? 0 : _Option.value;
        warning_flag |= GJSConvert.To(ref opt_tmp, jo, "Option");
        _Option = new GBitFlagByValue(opt_tmp);
        
        warning_flag |= GJSConvert.To(ref RenameDay, jo, "RenameDay");
        
        warning_flag |= GJSConvert.To(ref ChanllengePoint, jo, "RaidTicket");

        warning_flag |= CAPlay.ParseServerTime(ref ChanllengePointNextDt, jo, "RaidTicketNextDt");

        warning_flag |= GJSConvert.To(ref QuestFlag, jo, "QuestFlag");

        if(warning_flag)
            CAEvent.Add(evt_record, new GEvent<CAUser>("OnUserChange", this));

        if(is_repre_agent)
            CAEvent.Add(evt_record, new GEvent<CAUser>("OnUserChangeRepreAgent", this)); // アバターがかわったよってだけのevent.

        // The "EloRanking" token is passed to elo.Parse on every call, after the user events have
        // been queued.
        elo.Parse(GJSConvert.GetToken(jo, "EloRanking"));

    }

    /// <summary>
    /// Merges research entries by Tid. Callers clear the dictionary first for a reset. Non-array
    /// input returns before the caches are touched.
    /// </summary>
    void RefreshResearches(JToken jo_RESEARCH_LIST, List<GEvent> event_record)
    {
        if(jo_RESEARCH_LIST == null || jo_RESEARCH_LIST.Type != JTokenType.Array)
            return;

        // 施設制限需要のキャッシュをクリア
        _MaxBuildConstruct = -1; // 建築施設の最大数
        // Setting the three caches to -1 makes MaxBuildConstruct, MaxBuildMedical and MaxHavenSize
        // recompute their sums on the next read.
        _MaxBuildMedical = -1; // 治療施設の最大数
        _MaxHavenSize = -1; // ホームセルの最大数

        JArray jarr = (JArray) jo_RESEARCH_LIST;
        int len = jarr.Count;

        for(int i = 0; i < len; ++i)
        {
            // Non-object entries, entries without a Tid, and Tids for which CAUO_Research.New
            // returns null are skipped.
            JObject jo_rcrs = jarr[i].Type == JTokenType.Object ? (JObject) jarr[i] : null;
            if(jo_rcrs == null)
                continue;

            string s_tid = GJSConvert.ToString(jo_rcrs, "Tid");
            if(s_tid == null || s_tid.Length <= 0)
                continue;

            CAUO_Research cauo_rcrs = research.ContainsKey(s_tid) ? research[s_tid] : null;

            if(cauo_rcrs == null)
            {                
                cauo_rcrs = CAUO_Research.New(s_tid);
                if(cauo_rcrs == null)
                    continue;
                research.Add(s_tid, cauo_rcrs);                
                // The Add or Update event is queued before SetFromServerJS runs. Dispatch happens
                // only at the end of ParseServerData, so listeners still see the filled-in data.
                CAEvent.Add(event_record, new GEvent<CAUO_Research>("OnUserResearchAdd", cauo_rcrs));
                
            }
            else
            {
                CAEvent.Add(event_record, new GEvent<CAUO_Research>("OnUserResearchUpdate", cauo_rcrs));
            }
            
            cauo_rcrs.SetFromServerJS(jo_rcrs, event_record);
        }

        // The progress pointer is recomputed when entries arrived or the dictionary is empty. For
        // example, a reset with [] leaves 0 researches, so progress becomes null and the list
        // event is queued. A save with [] over existing researches skips both.
        if(0 < len || 0 == research.Count)
        {

            if(research != null)
            {
                _research_progress = null;
                foreach(CAUO_Research res in research.Values)
                {
                    if(res.status != WorkStatus.completed)
                    {
                        _research_progress = res;
                        break;
                    }
                }
            }

            CAEvent.Add(event_record, new GEvent<CAUser>("OnUserResearchChangeList", this));
        }
    }
    /// <summary>
    /// Takes an object of tid to clear count. Known tids are overwritten in place, and new ones are
    /// created through CAUO_Quest_Clear.New, skipping tids it returns null for.
    /// OnUserQuestClearChangeList is queued even for an empty object.
    /// </summary>
    void RefreshQuestClear(JObject jo_QUEST_CLEAR, List<GEvent> event_record)
    {
        if(jo_QUEST_CLEAR == null)
            return;

        
        foreach(var kv_tid_clearcount in jo_QUEST_CLEAR)
        {
            string s_tid = kv_tid_clearcount.Key;
            int n_clear_count = GJSConvert.To<int>(kv_tid_clearcount.Value);

            if(quest_clear.ContainsKey(s_tid))
            {
                CAUO_Quest_Clear ocq = quest_clear[s_tid];
                ocq.count_clear = n_clear_count;
                CAEvent.Add(event_record, new GEvent<CAUO_Quest_Clear>("OnUserQuestClearUpdate", ocq));
                continue;
            }

            CAUO_Quest_Clear qst_clr = CAUO_Quest_Clear.New(s_tid);
            if(qst_clr == null)
                continue;

            qst_clr.count_clear = n_clear_count;
            quest_clear.Add(s_tid, qst_clr);
            CAEvent.Add(event_record, new GEvent<CAUO_Quest_Clear>("OnUserQuestClearAdd", qst_clr));
        }

        CAEvent.Add(event_record, new GEvent<CAUser>("OnUserQuestClearChangeList", this));
    }

    /// <summary>
    /// Holds are matched by Tid, not Id, and only added or updated; removal happens only through
    /// the getHolds clear. Id and Id_Haven, the latter from "HolId", are overwritten on every
    /// match.
    /// </summary>
    void RefreshHOIs(JArray jarr, List<GEvent> event_record)
    {
        if(jarr == null)
            return;

        int len = jarr.Count;
        for(int i = 0; i < len; ++i)
        {
            JToken hol_tk = jarr[i];

            string s_Tid_HOI = GJSConvert.ToString(hol_tk, "Tid");
            long l_Id = GJSConvert.ToInt64(hol_tk, "Id");
            long l_Id_Haven = GJSConvert.ToInt64(hol_tk, "HolId");

            CAUO_HOI hoi = HOIs.Find(hi => hi.Tid == s_Tid_HOI);
            if(hoi == null)
            {
                hoi = CAUO_HOI.New(s_Tid_HOI);
                if(hoi != null)
                {
                    hoi.Id = l_Id;

                    HOIs.Add(hoi);
                }
            }
            if(hoi == null)
                continue;

            hoi.Id = l_Id;
            hoi.Id_Haven = l_Id_Haven;
        }

        CAEvent.Add(event_record, new GEvent<CAUser>("OnHOIChangeList", this));
    }

    /// <summary>
    /// Merges havens keyed by numeric id. A key that fails to parse leaves hvid at 0 and is
    /// skipped, as is a literal "0". For example, "abc" and "0" are ignored, while "15" creates or
    /// updates haven 15.
    /// </summary>
    void RefreshHavens(JObject jo_HAVEN_DATA, List<GEvent> event_record)
    {
        if(jo_HAVEN_DATA == null || jo_HAVEN_DATA.Type != JTokenType.Object)
            return;

        foreach(KeyValuePair<string, JToken> kv_hvid_hvdata in jo_HAVEN_DATA)
        {
            JObject jo_haven = kv_hvid_hvdata.Value as JObject;
            // Non-object values are skipped, which also keeps the `as` cast's null result out of
            // ParseServerData.
            if(kv_hvid_hvdata.Value.Type != JTokenType.Object)
                continue;
            
            Int64 hvid = 0;
            Int64.TryParse(kv_hvid_hvdata.Key, out hvid);
            if(0 == hvid)
                continue;

            CAHaven hv_onset = havens.ContainsKey(hvid) ? havens[hvid] : null;
            if(hv_onset == null)
            {
                hv_onset = new CAHaven(this, hvid);
                if(hv_onset == null)
                    continue;
                havens.Add(hvid, hv_onset);
                // A new haven is added to the dictionary and parsed before OnHavenAdd is queued.
                hv_onset.ParseServerData(jo_haven, event_record);
                CAEvent.Add(event_record, new GEvent<CAHaven>("OnHavenAdd", hv_onset));
                
            }
            else
            {
                hv_onset.ParseServerData(jo_haven, event_record);
                CAEvent.Add(event_record, new GEvent<CAHaven>("OnHavenUpdate", hv_onset));
            }
            // When several havens report IsActive, the last one enumerated becomes the view haven.
            if(hv_onset.IsActive)
            {
                _selected_haven_Id = hv_onset.Id;
            }
        }
        // Clears the tier cache, since haven tiers may have changed.
        _tier = 0;

        CAEvent.Add(event_record, new GEvent<CAUser>("OnHavenChangeList", this));
    }

    /// <summary>
    /// Merges item deltas by Id: IsDeleted removes a known item, an unknown Id is created from its
    /// Tid through CAUO_Item.NewWith, and a known one is updated in place. An empty array returns
    /// without any event.
    /// </summary>
    void RefreshUserItem(JArray jar, List<GEvent> event_record)
    {        
        if(jar == null)
            return;

        int item_len = jar.Count;

        if(item_len <= 0)
            return;
        for(int i = 0; i < item_len; ++i)
        {
            JToken jitem = jar[i];                
            long Id = GJSConvert.To<long>(jitem, "Id");
            bool IsDelete = GJSConvert.To<bool>(jitem, "IsDeleted");

            // The lookup runs before the delete check, so deleting an Id that is not held does
            // nothing and queues nothing.
            CAUO_Item user_item = items_user.Find(it => it.Id == Id);

            if(IsDelete)
            {
                if(user_item != null)
                {
                    items_user.Remove(user_item);
                    CAEvent.Add(event_record, new GEvent<CAUO_Item>("OnUserItemRemove", user_item)); // 消えたイベント (UI向け。)
                }
                continue;
            }

            //deleteじゃなければおそらく以下のような処理になる
            string Tid = GJSConvert.To<string>(jitem, "Tid");
            if(user_item == null)
            {
                // アイテムが所持していなければ、新しく追加する
                user_item = CAUO_Item.NewWith(Tid);

                if(user_item != null)
                {
                    items_user.Add(user_item);
                
                    // The item is listed before SetFromServerJS, and a null from NewWith skips the
                    // entry entirely.
                    user_item.SetFromServerJS(jitem, event_record);
            
                    CAEvent.Add(event_record, new GEvent<CAUO_Item>("OnUserItemAdd", user_item)); // 新規人形イベント(newマーク用)
                }
            }
            else
            {
                user_item.SetFromServerJS(jitem, event_record);
                CAEvent.Add(event_record, new GEvent<CAUO_Item>("OnUserItemUpdate", user_item)); // 通常の更新(新規マーク付けるわけじゃないが、半自動的に反応してかないとダメだよ)
            }
        }

        CAEvent.Add(event_record, new GEvent<CAUser>("OnUserItemChangeList", this));
    }

    /// <summary>
    /// Same merge as items, but keyed on operations. Non-object entries and Ids of 0 or below are
    /// skipped, and new operations are built directly rather than through a factory.
    /// </summary>
    void RefreshList_Acting(JArray jar, List<GEvent> event_record)
    {
        if(jar == null)
            return;

        int len = jar.Count;

        if(len <= 0)
            return;
        for(int i = 0; i < len; ++i)
        {
            JToken jitem = jar[i];

            if(jitem == null || jitem.Type != JTokenType.Object)
                continue;
            
            long Id = GJSConvert.To<long>(jitem, "Id");
            if(Id <= 0)
                continue;

            bool IsDelete = GJSConvert.To<bool>(jitem, "IsDeleted");

            CAOP_Acting opact = operate_acting.Find(oa => oa.Id == Id);

            if(IsDelete)
            {
                if(opact != null)
                {
                    operate_acting.Remove(opact);
                    CAEvent.Add(event_record, new GEvent<CAOP_Acting>("OnOperateActingRemove", opact)); // 消えたイベント (UI向け。)
                }
                continue;
            }
            if(opact != null)
            {
                opact.SetFromServerJS((JObject) jitem);
                CAEvent.Add(event_record, new GEvent<CAOP_Acting>("OnOperateActingUpdate", opact)); // 通常の更新(新規マーク付けるわけじゃないが、半自動的に反応してかないとダメだよ)
            }
            else
            {
                // アイテムが所持していなければ、新しく追加する
                opact = new CAOP_Acting();
                opact.SetFromServerJS((JObject) jitem);
            
                operate_acting.Add(opact);
                
                CAEvent.Add(event_record, new GEvent<CAOP_Acting>("OnOperateActingAdd", opact)); // 新規人形イベント(newマーク用)
            }
        }

        CAEvent.Add(event_record, new GEvent<CAUser>("OnOperateActingChangeList", this));
    }

    /// <summary>
    /// Mirrors RefreshList_Acting for operate_transport, with Transport event names.
    /// </summary>
    void RefreshList_Transport(JArray jar, List<GEvent> event_record)
    {
        if(jar == null)
            return;

        int len = jar.Count;

        if(len <= 0)
            return;
        for(int i = 0; i < len; ++i)
        {
            JToken jitem = jar[i];

            if(jitem == null || jitem.Type != JTokenType.Object)
                continue;
            
            long Id = GJSConvert.To<long>(jitem, "Id");
            if(Id <= 0)
                continue;

            bool IsDelete = GJSConvert.To<bool>(jitem, "IsDeleted");

            CAOP_Transport opact = operate_transport.Find(oa => oa.Id == Id);

            if(IsDelete)
            {
                if(opact != null)
                {
                    operate_transport.Remove(opact);
                    CAEvent.Add(event_record, new GEvent<CAOP_Transport>("OnOperateTransportRemove", opact)); // 消えたイベント (UI向け。)
                }
                continue;
            }
            if(opact != null)
            {
                opact.SetFromServerJS((JObject) jitem);
                CAEvent.Add(event_record, new GEvent<CAOP_Transport>("OnOperateTransportUpdate", opact)); // 通常の更新(新規マーク付けるわけじゃないが、半自動的に反応してかないとダメだよ)
            }
            else
            {
                // アイテムが所持していなければ、新しく追加する
                opact = new CAOP_Transport();
                opact.SetFromServerJS((JObject) jitem);
            
                operate_transport.Add(opact);
                
                CAEvent.Add(event_record, new GEvent<CAOP_Transport>("OnOperateTransportAdd", opact)); // 新規人形イベント(newマーク用)
            }
        }

        CAEvent.Add(event_record, new GEvent<CAUser>("OnOperateTransportChangeList", this));
    }
    
    /// <summary>
    /// Merges scripts by Tid without queuing events. IsDeleted removes every script with that Tid,
    /// and new entries lacking a Tid or FileName are dropped.
    /// </summary>
    void RefreshList_Scripts(JArray jar)
    {
        if(jar == null)
            return;

        int len = jar.Count;

        if(len <= 0)
            return;
        for(int i = 0; i < len; ++i)
        {
            JToken jitem = jar[i];
                
            bool IsDelete = GJSConvert.To<bool>(jitem, "IsDeleted");

            if(IsDelete)
            {
                string s_Tid = GJSConvert.To<string>(jitem, "Tid");

                scripts.RemoveAll(sct => sct.Tid == s_Tid);

                continue;
            }
            
            CASD_Script sc = (new CASD_Script(jitem));

            if(string.IsNullOrEmpty(sc.Tid))
            {
                continue;
            }
            
            if(string.IsNullOrEmpty(sc.FileName))
            {
                continue;
            }

            // An existing Tid is never updated: the first copy stays until it is deleted or
            // getScripts clears the list.
            if(scripts.Find(sct => sct.Tid == sc.Tid) != null)
            {
                //すでに存在しているのでpass
                continue;
            }
            
            scripts.Add(sc);
        }
    }
    /// <summary>
    /// Appends every entry with no duplicate check. Only the clear in ParseServerData keeps the
    /// list from growing.
    /// </summary>
    void RefreshList_PvpRevengeTicket(JArray jar)
    {
        if(jar != null)
        {
            for(int i = 0, len = jar.Count; i < len; ++i)
            {
                JToken tk_rt = jar[i];
                CASD_PvpRevengeTicket d = new CASD_PvpRevengeTicket(tk_rt);
                pvp_revenge_ticket.Add(d);
            }
        }
    }

    public bool GetHasRevengeTicket(long uId_target)
    {
        // Only the first ticket for the user is checked. If that one has expired, the result is
        // false even if a later ticket for the same user is still valid.
        CASD_PvpRevengeTicket target = pvp_revenge_ticket.Find(rt => rt.UserId == uId_target);
        if(target != null)
        {
            // Strictly later than the current server time counts as valid; an expiry equal to the
            // server time does not.
            if(target.ExpireDt > CAPlay.server_time)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Positive-only cache of building Tids found by GetHasWonder. Entries are never removed before
    /// Dispose, so once a wonder is found, later calls return true for the instance's lifetime.
    /// </summary>
    List<string> _list_wonder_build_tids = new List<string>();


    // バグ防止で強制的な incゲッタにしておく。
    public bool GetHasWonder(CACFG_Building cfg_bd, CACFG_Create receipe)
    {
        // Returns false for null arguments without caching. Otherwise each haven is checked in
        // turn for the config's source item, the built building, or a workshop job for the recipe,
        // stopping at the first hit. A negative result is not cached, so it is recomputed on each
        // call.
        if(cfg_bd == null || receipe == null)
        {
            return false;
        }

        string s_build_tid = cfg_bd.Tid;
        if(_list_wonder_build_tids.IndexOf(s_build_tid) >= 0)
        {
            return true;
        }

        CACFG_Item wonder_item = cfg_bd.SourceItem;
        
        bool b_found = false;
        List<CAHaven> hvs_have_this_wonder = havenList;
        for(int i = 0, len = hvs_have_this_wonder.Count; i < len; ++i)
        {
            CAHaven hv = hvs_have_this_wonder[i];
            
            // The source item check runs only when the building config has a SourceItem.
            if(null != wonder_item && hv.GetItemCount(wonder_item.Tid, false) > 0)
            {
                b_found = true;
                break;
            }
            
            if(hv.GetBuildHave(cfg_bd.Tid) == true)
            {
                b_found = true;
                break;
            }

            if(hv.GetWorkCount(CONSTANT.WORKER_TYPE.WORKSHOP, receipe.Tid) > 0)
            {
                b_found = true;
                break;
            }
        }

        if(b_found)
        {
            _list_wonder_build_tids.Add(s_build_tid);
        }

        return b_found;
    }

    /// <summary>
    /// A null input gives an empty list, and ids that resolve to null are dropped, so the result
    /// can be shorter than the input.
    /// </summary>
    public List<CAUO> GetObject(List<CATIDID> arr)
    {
        List<CAUO> objs = new List<CAUO>();
        if(null == arr)
            return objs;

        foreach(CATIDID ridhv in arr)
        {
            CAUO uo = GetObject(ridhv);
            if(uo != null)
                objs.Add(uo);
        }
        return objs;
    }

    /// <summary>
    /// Resolves an object by its config type. Research is looked up by tid, every other type by id
    /// across all havens. A null input, an unknown tid or an unlisted config type yields null.
    /// </summary>
    public CAUO GetObject(CATIDID cti)
    {
        if(cti == null)
            return null;

        var cfg = CACFG.GetConfig(cti.tid);
        if(cfg == null)
            return null;

        switch(cfg.config_type)
        {
        case CACFG.Type.agent:
        case CACFG.Type.agent_group:
            return GetAgent(cti.id);
        case CACFG.Type.building:
            return GetBuilding(cti.id);
        case CACFG.Type.item_canon:
        case CACFG.Type.item_equip:
        case CACFG.Type.item_material:
        case CACFG.Type.item_use:
            return GetItem(cti.id);
        case CACFG.Type.gladia:
            return GetGladia(cti.id);
        case CACFG.Type.cocoon:
            return GetCocoon(cti.id);
        case CACFG.Type.research:
            return GetResearch(cti.tid);
        case CACFG.Type.ship:
            return GetShip(cti.id);
        }
        return null;
    }

    public CAHaven GetHaven(long Id_Haven)
    {
        // Returns null rather than throwing for an unknown haven id.
        return havens.ContainsKey(Id_Haven) ? havens[Id_Haven] : null;
    }
    
    /// <summary>
    /// A positive haven id restricts the search to that haven, returning null when the haven is
    /// unknown. Otherwise the first haven, in enumeration order, that holds the ship wins.
    /// </summary>
    public CAUO_Ship GetShip(long l_id, long l_id_haven = 0)
    {
        CAUO_Ship sh = null;
        if(l_id_haven > 0)
        {
            CAHaven hv = GetHaven(l_id_haven);
            if(hv != null)
                sh = hv.GetShip(l_id);
        }
        else
        {
            foreach(CAHaven hv in havens.Values)
            {
                sh = hv.GetShip(l_id);
                if(sh != null)
                    break;
            }
        }
        return sh;
    }
    
    public List<CAUO_Ship> GetShipAll()
    {
        // Concatenates each haven's ships into a new list in haven enumeration order.
        List<CAUO_Ship> arr = new List<CAUO_Ship>();
        foreach(CAHaven hv in havens.Values)
        {
            arr.AddRange(hv.ships);
        }
        return arr; 
    }
    
    /// <summary>
    /// Same lookup rules as GetShip, applied to agents.
    /// </summary>
    public CAUO_Agent GetAgent(long l_id, long l_id_haven = 0)
    {
        CAUO_Agent ag = null;
        if(l_id_haven > 0)
        {
            CAHaven hv = GetHaven(l_id_haven);
            if(hv != null)
                ag = hv.GetAgent(l_id);
        }
        else
        {
            foreach(CAHaven hv in havens.Values)
            {
                ag = hv.GetAgent(l_id);
                if(ag != null)
                    break;
            }
        }
        return ag;
    }

    /// <summary>
    /// Same lookup rules as GetShip, applied to gladia.
    /// </summary>
    public CAUO_Gladia GetGladia(long l_id, long l_id_haven = 0)
    {
        CAUO_Gladia gl = null;
        if(l_id_haven > 0)
        {
            CAHaven hv = GetHaven(l_id_haven);
            if(hv != null)
                gl = hv.GetGladia(l_id);
        }
        else
        {
            foreach(CAHaven hv in havens.Values)
            {
                gl = hv.GetGladia(l_id);
                if(gl != null)
                    break;
            }
        }
        return gl;
    }

    /// <summary>
    /// Same lookup rules as GetShip, applied to cocoons.
    /// </summary>
    public CAUO_Cocoon GetCocoon(long l_id, long l_id_haven = 0)
    {
        CAUO_Cocoon ch = null;
        if(0 < l_id_haven)
        {
            CAHaven hv = GetHaven(l_id_haven);
            if(null != hv)
                ch = hv.GetCocoon(l_id);
        }
        else
        {
            foreach(CAHaven hv in havens.Values)
            {
                ch = hv.GetCocoon(l_id);
                if(null != ch)
                    break;
            }
        }
        return ch;
    }

    /// <summary>
    /// True as soon as any haven returns a non-null agent for the tid.
    /// </summary>
    public bool HasAgentPerson(string tid_agent)
    {
        foreach(CAHaven hv in havens.Values)
        {
            if(hv.GetAgentPerson(tid_agent) != null)
                return true;
        }
        return false;
    }
    
    public CAUO_Research GetResearch(string tid)
    {
        return research.ContainsKey(tid) ? research[tid] : null;
    }
    
    /// <summary>
    /// Only a completed research counts; one in progress or absent gives false.
    /// </summary>
    public bool HasResearch(string s_tid)
    {
        CAUO_Research rs = research.ContainsKey(s_tid) ? research[s_tid] : null;
        return rs != null ? rs.IsCompleted : false;
    }

    /// <summary>
    /// Same lookup rules as GetShip, applied to haven items. User-level items_user entries are not
    /// searched here.
    /// </summary>
    public CAUO_Item GetItem(long l_id, long l_id_haven = 0)
    {
        CAUO_Item it = null;
        if(l_id_haven > 0)
        {
            CAHaven hv = GetHaven(l_id_haven);
            if(hv != null)
                it = hv.GetItem(l_id);
        }
        else
        {
            foreach(CAHaven hv in havens.Values)
            {
                it = hv.GetItem(l_id);
                if(it != null)
                    break;
            }
        }
        return it;
    }
    
    /// <summary>
    /// Checks user-level items first, then each haven's item count for the tid.
    /// </summary>
    public bool HasItem(string s_tid)
    {
        if(items_user.FindIndex(it => it.Tid == s_tid) >= 0)
            return true;
        foreach(CAHaven hv in havens.Values)
        {
            if(hv.GetItemCount(s_tid, false) > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Same lookup rules as GetShip, applied to buildings.
    /// </summary>
    public CAUO_Building GetBuilding(long l_id, long l_id_haven = 0)
    {
        CAUO_Building bd = null;
        if(l_id_haven > 0)
        {
            CAHaven hv = GetHaven(l_id_haven);
            if(hv != null)
                bd = hv.GetBuilding(l_id);
        }
        else
        {
            foreach(CAHaven hv in havens.Values)
            {
                bd = hv.GetBuilding(l_id);
                if(bd != null)
                    break;
            }
        }
        return bd;
    }

    public bool HasHoi(string s_tid)
    {
        // The default hold tid counts as owned even with no entry, although GetHoi still returns
        // null for it unless one exists.
        if(CONSTANT.DEFAULT_HOI_TID == s_tid)
            return true;

        return null != HOIs.Find(hi => hi.Tid == s_tid); 
    }
    
    public CAUO_HOI GetHoi(string s_tid)
    {
        return HOIs.Find(hi => hi.Tid == s_tid);
    }
    
    public int GetQuestClearCount(string tid)
    {
        // Unknown tids report 0 clears.
        if(!quest_clear.ContainsKey(tid))
            return 0;

        return quest_clear[tid].count_clear;
    }
    
    public List<CAOP_Acting> GetActings(long l_id_haven)
    {
        // Returns a new list of the acting operations whose Id_Haven matches.
        return operate_acting.FindAll(act => act.Id_Haven == l_id_haven);
    }

    public bool GetIsActing(CAUO_Ship sh)
    {
        return null != GetActing(sh);
    }

    public CAOP_Acting GetActing(CAUO_Ship sh)
    {
        // Matches by ship id, so the ship must not be null or the lambda throws
        // NullReferenceException.
        return operate_acting.Find(act => act.ShipId == sh.Id);
    }

    public bool GetIsTransport(CAUO_Ship sh)
    {
        return null != GetTransport(sh);
    }

    public CAOP_Transport GetTransport(CAUO_Ship sh)
    {
        return operate_transport.Find(act => act.ShipId == sh.Id);
    }

    public CAOP_Acting GetActing(CAUO_Agent ag)
    {
        // The agent overloads match on the agent's ShipId, so an agent is treated as acting when
        // its ship is.
        return operate_acting.Find(act => act.ShipId == ag.ShipId);
    }

    public CAOP_Transport GetTransport(CAUO_Agent ag)
    {
        return operate_transport.Find(act => act.ShipId == ag.ShipId);
    }

    public CAOP_Acting GetActing(long l_Id_Act)
    {
        return operate_acting.Find(at => at.Id == l_Id_Act);
    }

    public CAOP_Transport GetTransport(long l_Id_Act)
    {
        return operate_transport.Find(at => at.Id == l_Id_Act);
    }

    public int GetActingCount(CONSTANT.ACT_TYPE atype)
    {
        // Counts acting operations of one type across all havens.
        return operate_acting.Count(act => act.ActType == atype);
    }

    public int GetActingCountComplete(long l_Id_Haven)
    {
        // Counts completed acting operations for one haven, of any type.
        return operate_acting.Count(act => act.Id_Haven == l_Id_Haven && act.isComplete);
    }

    public int GetTransportComplete()
    {
        return operate_transport.Count(act => act.isComplete);
    }

    public int GetActingCountComplete(long l_Id_Haven, CONSTANT.ACT_TYPE atype)
    {
        return operate_acting.Count(act => (act.Id_Haven == l_Id_Haven && act.ActType == atype && act.isComplete));
    }


    // ↓ Calc MAX cached


    int _MaxBuildConstruct = -1;
    int _MaxBuildMedical = -1;
    int _MaxHavenSize = -1;

    public int MaxBuildConstruct // Research 依存の最大値
    {
        get
        {
            // A value of -1 marks the cache stale. Recalculation sums every research's
            // contribution and adds the default, e.g. contributions of 1 and 2 give 3 + 2 = 5.
            // RefreshResearches is what resets the cache.
            if(_MaxBuildConstruct < 0)
            {
                _MaxBuildConstruct = 0;
                if(research != null && research.Count > 0)
                {
                    _MaxBuildConstruct = research.Sum(t => t.Value.MaxBuildConstruct);
                }
                _MaxBuildConstruct += MAX_BUILD_DEFAULT_CONSTRUCT;
            }
            return _MaxBuildConstruct;
        }
    }

    public int MaxBuildMedical // Research 依存の最大値
    {
        get
        {
            // Same lazy rule with MAX_BUILD_DEFAULT_MEDICAL as the base: contributions summing to
            // 0 give 2.
            if(_MaxBuildMedical < 0)
            {
                _MaxBuildMedical = 0;
                if(research != null && research.Count > 0)
                {
                    _MaxBuildMedical = research.Sum(t => t.Value.MaxBuildMedical);
                }
                _MaxBuildMedical += MAX_BUILD_DEFAULT_MEDICAL;
            }
            return _MaxBuildMedical;
        }
    }

    public int MaxHavenSize // Research 依存の最大値
    {
        get
        {
            // Same lazy rule with HAVEN_SIZE_DEFAULT as the base: contributions summing to 4 give
            // 24.
            if(_MaxHavenSize < 0)
            {
                _MaxHavenSize = 0;
                if(research != null && research.Count > 0)
                {
                    _MaxHavenSize = research.Sum(t => t.Value.MaxHavenSize);
                }
                _MaxHavenSize += HAVEN_SIZE_DEFAULT;
            }
            return _MaxHavenSize;
        }
    }

}

} //end namespace
