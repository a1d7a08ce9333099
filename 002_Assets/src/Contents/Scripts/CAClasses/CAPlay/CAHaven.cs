/*
 * Keeps the client copy of one haven and answers questions about it. ParseServerData walks the
 * packet codes of one haven object and routes each to a Refresh method that sets fields or merges
 * lists by Id, adding a GEvent per change to the caller's event_record instead of sending it.
 * After every packet is read, OnCompleteParseServerData must run to link activities and works onto
 * ships, agents and buildings, because it reads op_works and the user's data. The rest derives
 * limits from buildings, counts what is owned by Tid and grades creations, research and costs as
 * ExcuteStatus, reading user-wide points through the CAUser given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

using Zenbenia.Util;
using Zenbenia.Json;
using Zenbenia.Unity;

using CaGameLib;

using CA.ServerData;

namespace CA {

/// <summary>
/// 내 해븐(기지) 하나 : 건물, 요원, 그라디아, 고치, 창고의 물건, 배, 진행 중인 작업, 자원, 턴.
///
/// 서버의 해븐 데이타 (Sv_G_getHavenAll 의 해븐 하나) 는 패킷 코드 (CONSTANT.PACKET_CODE 의 이름) 를 키로 한다.
///   HAVEN_DATA          : 기본 정보 (CAHavenSimple.Parse) + "ShieldExpireDt", "ShieldDisableDt", "Exists" (CONSTANT.HAVEN_EXISTS 비트)
///   STORAGE             : "Nyang", "Food", "Weight", "Altitude", "FoodUsingPer10Turn", "Resource":{"Raw":{A..D},"Refined":{A..D}},
///                         "RefinePerTurn":{A..D}, "MaxCocoon", "MaxGladia"
///   TURN_RESULT         : "Turn", "NextTurnDt", "Report" (CAHavenReport), "ManagerActivity":[{AgentId,Message}, ..]
///   AGENT_LIST / _FULL, GLADIA_LIST / _FULL, COCOON_LIST / _FULL, BUILDING_LIST / _FULL, HOL_ITEM_LIST / _FULL, SHIP_LIST / _FULL,
///   WORKING_LIST / _FULL, INVASION_LIST / _FULL : 배열. 원소마다 "Id", 지울 때 "IsDeleted":true. _FULL 은 목록 전체 (없는 것은 지운다).
///   AGENT_QUEUE_LIST    : 치료 대기 요원 Id 배열 (순서대로)
///   INVASION_PENALTY_LIST : 침공 손실 배열 (CASD_InvasionPenalty)
///   DISASTER_LIST       : 재해 배열 (CASD_Disaster)
///   HAVEN_MESSAGE_FULL  : 상단 알림 배열 (CASD_HavenMsgServer)
/// </summary>
public class CAHaven : CAHavenSimple {

    /// <summary>
    /// Ordered from least to most runnable; CheckBuildUpgradable compares values with &gt; to keep
    /// the best, so new members must keep this order.
    /// </summary>
    public enum ExcuteStatus
    {
        S1_NO_VIEW,                 // 보이지 않음
        S2_LIMIT_MAX_COUNT,         // 최대 개수 제한
        S3_VIEW_BUT_CANNOT_DO,      // 보이지만 조건 미충족
        S4_DO_BUT_NO_HAVE_PRICE,    // 조건은 되지만 비용 부족
        S5_EXCUTE_BUT_NO_WORKER,    // 비용도 되지만 일할 건물이 없음
        S6_EXCUTEABLE,              // 실행 가능
    }

    /// <summary>
    /// Immutable pair of a create config and its checked status.
    /// </summary>
    public class WorkCheckedCreate
    {
        public readonly CACFG_Create config;
        public readonly ExcuteStatus status;

        public WorkCheckedCreate(CACFG_Create cfg, ExcuteStatus s)
        {
            config = cfg;
            status = s;
        }
    }

    /// <summary>
    /// Same pairing for a building and its upgrade status.
    /// </summary>
    public class WorkUpgradeCheckedBuild
    {
        public readonly CAUO_Building build;
        public readonly ExcuteStatus status;

        public WorkUpgradeCheckedBuild(CAUO_Building bd, ExcuteStatus s)
        {
            build = bd;
            status = s;
        }
    }

    // MARK: properties

    CAUser _user;

    /// <summary>
    /// Set from STORAGE; CheckQuestStart compares it with a quest's altitude bounds.
    /// </summary>
    public int Altitude;
    /// <summary>
    /// Turn and NextTurnDt come from TURN_RESULT.
    /// </summary>
    public int Turn;
    public DateTime NextTurnDt;

    /// <summary>
    /// Haven-local currencies from STORAGE that CheckPrice compares costs against; sphere and
    /// points live on the user instead.
    /// </summary>
    public long Nyang;
    public long Food;
    public long weight;
    public long Food_using_per_10_turn;
    /// <summary>
    /// Refined and raw stock come from STORAGE "Resource", the per-turn set from "RefinePerTurn".
    /// </summary>
    public CAResourceSet rsc = new CAResourceSet();
    public CAResourceSet rsc_Raw = new CAResourceSet();
    public CAResourceSet rsc_refine_per_turn = new CAResourceSet();

    /// <summary>
    /// Read straight from STORAGE MaxCocoon and MaxGladia, not summed from buildings like the
    /// limits below; CheckCreation blocks gladias once gladias.Count reaches limit_gladia.
    /// </summary>
    public long limit_cocoon;
    public int limit_gladia;

    public DateTime ShieldExpireDt;
    public DateTime ShieldDisableDt;
    /// <summary>
    /// True until HAVEN_DATA brings the date; while isNull_ShieldDisableDt is true,
    /// isDisableNuetralByAttack ignores ShieldDisableDt.
    /// </summary>
    public bool isNull_ShieldExpireDt = true;
    public bool isNull_ShieldDisableDt = true;

    /// <summary>
    /// Bits from HAVEN_DATA "Exists", tested against CONSTANT.HAVEN_EXISTS flags by is_shop_exist
    /// and is_raid_exist.
    /// </summary>
    int _exists;

    /// <summary>
    /// Object lists kept by RefreshObjects, one entry per server Id.
    /// </summary>
    public List<CAUO_Agent> agents = new List<CAUO_Agent>();
    public List<CAUO_Gladia> gladias = new List<CAUO_Gladia>();
    public List<CAUO_Cocoon> cocoons = new List<CAUO_Cocoon>();
    public List<CAUO_Building> buildings = new List<CAUO_Building>();
    public List<CAUO_Item> items = new List<CAUO_Item>();
    public List<CAUO_Ship> ships = new List<CAUO_Ship>();

    /// <summary>
    /// Running works kept by RefreshWorks; OnCompleteParseServerData links them to ships and
    /// buildings, and many checks below scan this list.
    /// </summary>
    public List<CAOP_Work> op_works = new List<CAOP_Work>();
    /// <summary>
    /// Rebuilt whole on each AGENT_QUEUE_LIST, in server order.
    /// </summary>
    public List<CAOP_AgentMedicalQueue> op_agent_medical_queue = new List<CAOP_AgentMedicalQueue>();

    public List<CASD_Invasion> invasions = new List<CASD_Invasion>();
    /// <summary>
    /// Appended to on each INVASION_PENALTY_LIST and never cleared by parsing;
    /// RemoveInvasionPenalty empties it.
    /// </summary>
    public List<CASD_InvasionPenalty> invasion_penalties = new List<CASD_InvasionPenalty>();
    /// <summary>
    /// Replaced on each DISASTER_LIST; ClearDisasters empties it.
    /// </summary>
    public List<CASD_Disaster> disasters = new List<CASD_Disaster>();
    public List<CASD_HavenMsgClient> msgs_client = new List<CASD_HavenMsgClient>();
    public List<CASD_HavenMsgServer> msgs_server = new List<CASD_HavenMsgServer>();
    /// <summary>
    /// Appended to by RefreshTurn; within this class only Dispose clears it.
    /// </summary>
    public List<CASD_ManagerActivity> manager_activity = new List<CASD_ManagerActivity>();

    /// <summary>
    /// Latest turn report, replaced when a TURN_RESULT carries one and kept until RemoveReport.
    /// </summary>
    CAHavenReport _report;

    /// <summary>
    /// UserId is taken from the user, which is kept for points, research and acting lookups.
    /// </summary>
    public CAHaven(CAUser user, long l_Id)
    {
        _user = user;
        _Id = l_Id;
        UserId = user.Id;
    }

    /// <summary>
    /// Empties every list and drops the report and the user; afterwards any member reading _user,
    /// such as GetPoint for sphere, throws a NullReferenceException.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        agents.Clear();
        gladias.Clear();
        cocoons.Clear();
        buildings.Clear();
        items.Clear();
        ships.Clear();
        op_works.Clear();
        op_agent_medical_queue.Clear();
        invasions.Clear();
        invasion_penalties.Clear();
        disasters.Clear();
        msgs_client.Clear();
        msgs_server.Clear();
        manager_activity.Clear();
        _report = null;
        _user = null;
    }

    public CAHavenReport report { get { return _report; } }

    public void RemoveReport()
    {
        _report = null;
    }

    /// <summary>
    /// Shortcuts into the refined set only, not the raw one.
    /// </summary>
    public long rsc_A { get { return rsc.A; } }
    public long rsc_B { get { return rsc.B; } }
    public long rsc_C { get { return rsc.C; } }
    public long rsc_D { get { return rsc.D; } }

    /// <summary>
    /// If Exists holds the ITEM_SHOP bit, is_shop_exist is true whatever the other bits are.
    /// </summary>
    public bool is_shop_exist { get { return (_exists & (int) CONSTANT.HAVEN_EXISTS.ITEM_SHOP) != 0; } }
    public bool is_raid_exist { get { return (_exists & (int) CONSTANT.HAVEN_EXISTS.RAID) != 0; } }

    public bool hasInvasion { get { return invasions.Count > 0; } }
    public bool hasInvasionPenalty { get { return invasion_penalties.Count > 0; } }
    public bool HasDisaster { get { return disasters.Count > 0; } }

    public void RemoveInvasionPenalty()
    {
        invasion_penalties.Clear();
    }

    public void ClearDisasters()
    {
        disasters.Clear();
    }

    /// <summary>
    /// Null when no invasion has this Id.
    /// </summary>
    public CASD_Invasion GetInvasion(long l_Id_Invasion)
    {
        return invasions.Find(iv => iv.Id == l_Id_Invasion);
    }

    // 공격 받은 뒤 ShieldDisableDt 까지는 중립(보호막)을 켤 수 없다
    public bool isDisableNuetralByAttack
    {
        // A missing ShieldDisableDt never blocks; otherwise it blocks while the date is still
        // ahead of CAPlay.server_time, e.g. a date ten minutes ahead blocks for those ten minutes.
        get { return !isNull_ShieldDisableDt && ShieldDisableDt > CAPlay.server_time; }
    }

    // 이미 보호막 중이면 중립을 켤 수 없다
    public bool isDisableNuetralByShield
    {
        get { return Shield; }
    }

    /// <summary>
    /// Either reason alone blocks.
    /// </summary>
    public bool isDisableNuetral
    {
        get { return isDisableNuetralByAttack || isDisableNuetralByShield; }
    }

    // MARK: limits (건물들의 최대치 합)

    public long limit_nyang { get { return buildings.Sum(bd => (long) bd.value_MaxNyang); } }
    /// <summary>
    /// Each limit sums over every building, destroyed ones included; the long limits cast before
    /// summing so large totals can't overflow int.
    /// </summary>
    public long limit_food { get { return buildings.Sum(bd => (long) bd.value_MaxFood); } }
    public long limit_rsc { get { return buildings.Sum(bd => (long) bd.value_MaxResource); } }
    public long limit_rscRaw { get { return buildings.Sum(bd => (long) bd.value_MaxResourceRaw); } }
    public long limit_weight { get { return buildings.Sum(bd => (long) bd.value_MaxWeight); } }
    /// <summary>
    /// Count limits are summed as int.
    /// </summary>
    public int limit_agent { get { return buildings.Sum(bd => bd.value_MaxAgentCount); } }
    public int limit_ship { get { return buildings.Sum(bd => bd.value_MaxShipCount); } }
    public int limit_item { get { return buildings.Sum(bd => bd.value_MaxInventory); } }

    /// <summary>
    /// Size squared, e.g. Size 6 gives 36 tiles.
    /// </summary>
    public int FloorTotal { get { return Size * Size; } }

    // 지어진 건물과 신축 중인 건물이 차지하는 칸 수
    public int FloorBuildUse
    {
        get
        {
            // Floor taken by buildings plus floor reserved by new-building works; upgrade works
            // are skipped because the building being upgraded is already counted, and works whose
            // TargetTid is no building create config add nothing. Buildings of 4 and 2 tiles plus
            // one 3-tile build in progress give 9.
            int n = buildings.Sum(bd => bd.config.SizeFloor);
            for(int i = 0, len = op_works.Count; i < len; ++i)
            {
                CACFG_Create_Building cfg = CACFG_Create_Building.Get(op_works[i].TargetTid);
                if(cfg == null || cfg.isUpgrade)
                    continue;
                CACFG_Building cfg_bd = CACFG_Building.Get(cfg.ResultTid);
                if(cfg_bd != null)
                    n += cfg_bd.SizeFloor;
            }
            return n;
        }
    }

    // MARK: parse

    public void ParseServerData(JObject jo_haven, List<GEvent> event_record)
    {
        // Each key is one packet code, handled in JSON order. Null values are skipped, so a key
        // sent as null leaves the current data alone.
        foreach(KeyValuePair<string, JToken> kv in jo_haven)
        {
            JToken jsvalue = kv.Value;
            if(jsvalue == null || jsvalue.Type == JTokenType.Null)
                continue;

            // Keys that match no handled code fall through to default and are ignored.
            var jpair = CONSTANT.GetPacketCode(kv.Key);
            switch(jpair)
            {
            case CONSTANT.PACKET_CODE.HAVEN_DATA:
                // A value of the wrong JSON type is skipped without an error.
                if(jsvalue.Type == JTokenType.Object)
                    RefreshBaseInfo((JObject) jsvalue, event_record);
                break;
            case CONSTANT.PACKET_CODE.STORAGE:
                if(jsvalue.Type == JTokenType.Object)
                    RefreshStorage((JObject) jsvalue, event_record);
                break;
            case CONSTANT.PACKET_CODE.TURN_RESULT:
                if(jsvalue.Type == JTokenType.Object)
                    RefreshTurn((JObject) jsvalue, event_record);
                break;
            // _LIST and _FULL share a case; is_full is true only for _FULL, which also removes
            // objects missing from the array.
            case CONSTANT.PACKET_CODE.AGENT_LIST:
            case CONSTANT.PACKET_CODE.AGENT_FULL:
                if(jsvalue.Type == JTokenType.Array)
                    RefreshObjects(agents, (JArray) jsvalue, CONSTANT.PACKET_CODE.AGENT_FULL == jpair, CAUO_Agent.New, ag => ag.Id,
                        CAEvent.AGENT_ADD, CAEvent.AGENT_UPDATE, CAEvent.AGENT_REMOVE, CAEvent.AGENT_CHANGE_LIST, event_record);
                break;
            case CONSTANT.PACKET_CODE.GLADIA_LIST:
            case CONSTANT.PACKET_CODE.GLADIA_FULL:
                if(jsvalue.Type == JTokenType.Array)
                    RefreshObjects(gladias, (JArray) jsvalue, CONSTANT.PACKET_CODE.GLADIA_FULL == jpair, CAUO_Gladia.New, gl => gl.Id,
                        CAEvent.GLADIA_ADD, CAEvent.GLADIA_UPDATE, CAEvent.GLADIA_REMOVE, CAEvent.GLADIA_CHANGE_LIST, event_record);
                break;
            case CONSTANT.PACKET_CODE.COCOON_LIST:
            case CONSTANT.PACKET_CODE.COCOON_FULL:
                if(jsvalue.Type == JTokenType.Array)
                    RefreshObjects(cocoons, (JArray) jsvalue, CONSTANT.PACKET_CODE.COCOON_FULL == jpair, CAUO_Cocoon.New, cc => cc.Id,
                        CAEvent.COCOON_ADD, CAEvent.COCOON_UPDATE, CAEvent.COCOON_REMOVE, CAEvent.COCOON_CHANGE_LIST, event_record);
                break;
            case CONSTANT.PACKET_CODE.BUILDING_LIST:
            case CONSTANT.PACKET_CODE.BUILDING_FULL:
                if(jsvalue.Type == JTokenType.Array)
                    RefreshObjects(buildings, (JArray) jsvalue, CONSTANT.PACKET_CODE.BUILDING_FULL == jpair, CAUO_Building.New, bd => bd.Id,
                        CAEvent.BUILDING_ADD, CAEvent.BUILDING_UPDATE, CAEvent.BUILDING_REMOVE, CAEvent.BUILDING_CHANGE_LIST, event_record);
                break;
            case CONSTANT.PACKET_CODE.HOL_ITEM_LIST:
            case CONSTANT.PACKET_CODE.HOL_ITEM_FULL:
                if(jsvalue.Type == JTokenType.Array)
                    RefreshObjects(items, (JArray) jsvalue, CONSTANT.PACKET_CODE.HOL_ITEM_FULL == jpair, CAUO_Item.NewWith, it => it.Id,
                        CAEvent.ITEM_ADD, CAEvent.ITEM_UPDATE, CAEvent.ITEM_REMOVE, CAEvent.ITEM_CHANGE_LIST, event_record);
                break;
            case CONSTANT.PACKET_CODE.SHIP_LIST:
            case CONSTANT.PACKET_CODE.SHIP_FULL:
                if(jsvalue.Type == JTokenType.Array)
                    RefreshObjects(ships, (JArray) jsvalue, CONSTANT.PACKET_CODE.SHIP_FULL == jpair, CAUO_Ship.New, sh => sh.Id,
                        CAEvent.SHIP_ADD, CAEvent.SHIP_UPDATE, CAEvent.SHIP_REMOVE, CAEvent.SHIP_CHANGE_LIST, event_record);
                break;
            case CONSTANT.PACKET_CODE.WORKING_LIST:
            case CONSTANT.PACKET_CODE.WORKING_FULL:
                if(jsvalue.Type == JTokenType.Array)
                    RefreshWorks((JArray) jsvalue, CONSTANT.PACKET_CODE.WORKING_FULL == jpair, event_record);
                break;
            case CONSTANT.PACKET_CODE.AGENT_QUEUE_LIST:
                if(jsvalue.Type == JTokenType.Array)
                    RefreshMedicalQueue((JArray) jsvalue, event_record);
                break;
            case CONSTANT.PACKET_CODE.INVASION_LIST:
            case CONSTANT.PACKET_CODE.INVASION_FULL:
                if(jsvalue.Type == JTokenType.Array)
                    RefreshInvasions((JArray) jsvalue, CONSTANT.PACKET_CODE.INVASION_FULL == jpair, event_record);
                break;
            case CONSTANT.PACKET_CODE.INVASION_PENALTY_LIST:
                if(jsvalue.Type == JTokenType.Array)
                {
                    // Penalties are appended, so several packets before RemoveInvasionPenalty pile
                    // up; the change event fires even for an empty array.
                    JArray jar = (JArray) jsvalue;
                    for(int i = 0, len = jar.Count; i < len; ++i)
                        invasion_penalties.Add(new CASD_InvasionPenalty(jar[i]));
                    CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.INVASION_PENALTY_CHANGE_LIST, this));
                }
                break;
            case CONSTANT.PACKET_CODE.DISASTER_LIST:
                if(jsvalue.Type == JTokenType.Array)
                {
                    JArray jar = (JArray) jsvalue;
                    // Unlike penalties, disasters replace the previous list.
                    disasters.Clear();
                    for(int i = 0, len = jar.Count; i < len; ++i)
                        disasters.Add(new CASD_Disaster(jar[i]));
                    CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.DISASTER_CHANGE_LIST, this));
                }
                break;
            case CONSTANT.PACKET_CODE.HAVEN_MESSAGE_FULL:
                if(jsvalue.Type == JTokenType.Array)
                {
                    JArray jar = (JArray) jsvalue;
                    // Server messages replace the previous list; msgs_client is left alone.
                    msgs_server.Clear();
                    for(int i = 0, len = jar.Count; i < len; ++i)
                        msgs_server.Add(new CASD_HavenMsgServer(jar[i]));
                    CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.HAVEN_MSG_CHANGE_LIST, this));
                }
                break;
            default:
                break;
            }
        }
    }

    // 모든 패킷을 읽은 뒤 : 작업, 활동, 이동을 배, 요원, 건물에 이어 준다
    public void OnCompleteParseServerData(List<GEvent> event_record)
    {
        // Must run after every packet of this haven is parsed, since it reads op_works and the
        // user's acting and transport data; run earlier, it would link works that are stale or not
        // yet read.
        for(int i = 0, len = ships.Count; i < len; ++i)
        {
            CAUO_Ship sh = ships[i];
            sh.acting = _user.GetActing(sh);
            sh.transport = _user.GetTransport(sh);
            // upgrading is the first ship-upgrade work targeting this ship, or null.
            sh.upgrading = op_works.Find(wk => wk.isShipUpgrade && wk.TargetId == sh.Id);
        }
        for(int i = 0, len = agents.Count; i < len; ++i)
        {
            CAUO_Agent ag = agents[i];
            // Agents on no ship (ShipId 0 or less) get null acting and transport without asking
            // the user.
            ag.acting = ag.ShipId > 0 ? _user.GetActing(ag) : null;
            ag.transport = ag.ShipId > 0 ? _user.GetTransport(ag) : null;
            ag.ClearStatTotal();
        }
        for(int i = 0, len = buildings.Count; i < len; ++i)
        {
            CAUO_Building bd = buildings[i];
            // Each building gets a new list of the works it is the worker of, empty if none.
            bd.works = op_works.FindAll(wk => wk.WorkerId == bd.Id);
        }
    }

    void RefreshBaseInfo(JObject jo, List<GEvent> event_record)
    {
        // Base fields go through CAHavenSimple.Parse before the shield dates and Exists are read.
        Parse(jo);
        bool has_dt = false;
        CAPlay.ParseServerTime(ref has_dt, ref ShieldExpireDt, jo, "ShieldExpireDt");
        // Each flag mirrors whether its key produced a time.
        isNull_ShieldExpireDt = !has_dt;
        CAPlay.ParseServerTime(ref has_dt, ref ShieldDisableDt, jo, "ShieldDisableDt");
        isNull_ShieldDisableDt = !has_dt;

        // The shop and raid events are raised together whenever the bits change at all, e.g. going
        // from 0 to ITEM_SHOP also raises the raid event.
        int exists_before = _exists;
        GJSConvert.To(ref _exists, jo, "Exists", false);

        // The base-info event is raised on every HAVEN_DATA.
        CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.HAVEN_UPDATE_BASE_INFO, this));
        if(exists_before != _exists)
        {
            CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.HAVEN_UPDATE_SHOP_EXIST, this));
            CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.HAVEN_UPDATE_RAID_EXIST, this));
        }
    }

    void RefreshStorage(JObject jo, List<GEvent> event_record)
    {
        GJSConvert.To(ref Nyang, jo, "Nyang", false);
        GJSConvert.To(ref Food, jo, "Food", false);
        GJSConvert.To(ref weight, jo, "Weight", false);
        GJSConvert.To(ref Altitude, jo, "Altitude", false);
        GJSConvert.To(ref Food_using_per_10_turn, jo, "FoodUsingPer10Turn", false);

        JObject jo_resource = GJSConvert.GetObject(jo, "Resource");
        // Both resource sets and the hold event need the "Resource" object; without it both sets
        // stay as they were.
        if(jo_resource != null)
        {
            rsc.ParseJson(GJSConvert.GetToken(jo_resource, "Refined"));
            rsc_Raw.ParseJson(GJSConvert.GetToken(jo_resource, "Raw"));
            CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.HAVEN_UPDATE_STORAGE_HOLD, this));
        }
        // Per-turn refining is only replaced when the key exists.
        if(GJSConvert.Has(jo, "RefinePerTurn"))
        {
            rsc_refine_per_turn.ParseJson(GJSConvert.GetToken(jo, "RefinePerTurn"));
            CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.HAVEN_UPDATE_STORAGE_REFINE, this));
        }
        // The single | makes both To calls run; with || a true result for MaxCocoon would skip
        // reading MaxGladia. The limit event fires when either returned true.
        if(GJSConvert.To(ref limit_cocoon, jo, "MaxCocoon", false) | GJSConvert.To(ref limit_gladia, jo, "MaxGladia", false))
        {
            CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.HAVEN_UPDATE_STORAGE_LIMIT, this));
        }

        // The general storage event is raised on every STORAGE, after the narrower ones.
        CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.HAVEN_UPDATE_STORAGE, this));
    }

    void RefreshTurn(JObject jo, List<GEvent> event_record)
    {
        GJSConvert.To(ref Turn, jo, "Turn", false);
        // Turn and NextTurnDt are set and the turn event raised even when no report or activity
        // comes with them.
        CAPlay.ParseServerTime(ref NextTurnDt, jo, "NextTurnDt");
        CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.HAVEN_UPDATE_TURN, this));

        JObject jo_report = GJSConvert.GetObject(jo, "Report");
        if(jo_report != null)
        {
            // A new report replaces the old one and stays until RemoveReport.
            _report = new CAHavenReport(jo_report);
            CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.HAVEN_UPDATE_REPORT, this));
        }

        JArray jar_activity = GJSConvert.GetArray(jo, "ManagerActivity");
        if(jar_activity != null)
        {
            // Activities are appended, so entries from earlier turns stay in manager_activity.
            for(int i = 0, len = jar_activity.Count; i < len; ++i)
                manager_activity.Add(new CASD_ManagerActivity(jar_activity[i]));
            CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.HAVEN_MANAGER_ACTIVITY_LIST, this));
        }
    }

    /// <summary>
    /// Merges one packet array into list by Id. In full mode it first drops objects whose Id is
    /// absent from the array; then each object element is deleted, updated in place or created
    /// through fn_new, each with its own event, and the change_list event comes last. Example: list
    /// holds 1, 2, 3 and a full array has 2 (IsDeleted) and 4: 1 and 3 go in the first pass, 2 in
    /// the loop, and 4 is added.
    /// </summary>
    void RefreshObjects<T>(List<T> list, JArray jar, bool is_full, Func<string, T> fn_new, Func<T, long> fn_id,
        string evt_add, string evt_update, string evt_remove, string evt_change_list, List<GEvent> event_record) where T : CAUO_InHaven
    {
        if(is_full)
        {
            // Ids of every element are collected, IsDeleted ones included, so those survive the
            // first pass and are removed by the loop below.
            List<long> ids = new List<long>();
            for(int i = 0, len = jar.Count; i < len; ++i)
                ids.Add(GJSConvert.ToInt64(jar[i], "Id"));
            // Walks backwards so RemoveAt does not shift entries still to be checked.
            for(int i = list.Count - 1; i >= 0; --i)
            {
                T uo_old = list[i];
                if(ids.IndexOf(fn_id(uo_old)) >= 0)
                    continue;
                list.RemoveAt(i);
                CAEvent.Add(event_record, new GEvent<T>(evt_remove, uo_old));
            }
        }

        for(int i = 0, len = jar.Count; i < len; ++i)
        {
            JToken jitem = jar[i];
            if(jitem == null || jitem.Type != JTokenType.Object)
                continue;

            long Id = GJSConvert.To<long>(jitem, "Id");
            bool IsDelete = GJSConvert.To<bool>(jitem, "IsDeleted");

            // Linear lookup by Id; a duplicate Id in the array updates the same object twice.
            T uo = list.Find(o => fn_id(o) == Id);

            if(IsDelete)
            {
                // Deleting an Id that isn't held is ignored and adds no event.
                if(uo != null)
                {
                    list.Remove(uo);
                    CAEvent.Add(event_record, new GEvent<T>(evt_remove, uo));
                }
                continue;
            }

            if(uo != null)
            {
                uo.SetFromServerJS(jitem, event_record);
                CAEvent.Add(event_record, new GEvent<T>(evt_update, uo));
            }
            else
            {
                // A new object is built from its Tid; a null result is skipped with no event.
                uo = fn_new(GJSConvert.To<string>(jitem, "Tid"));
                if(uo == null)
                    continue;
                uo.Id_Haven = this.Id;
                uo.SetFromServerJS(jitem, event_record);
                list.Add(uo);
                CAEvent.Add(event_record, new GEvent<T>(evt_add, uo));
            }
        }

        // Raised once per packet, even for an empty array.
        CAEvent.Add(event_record, new GEvent<CAHaven>(evt_change_list, this));
    }

    /// <summary>
    /// Same merge as RefreshObjects for op_works, with work events and CAOP_Work created directly
    /// rather than from a Tid.
    /// </summary>
    void RefreshWorks(JArray jar, bool is_full, List<GEvent> event_record)
    {
        if(is_full)
        {
            List<long> ids = new List<long>();
            for(int i = 0, len = jar.Count; i < len; ++i)
                ids.Add(GJSConvert.ToInt64(jar[i], "Id"));
            for(int i = op_works.Count - 1; i >= 0; --i)
            {
                CAOP_Work wk_old = op_works[i];
                if(ids.IndexOf(wk_old.Id) >= 0)
                    continue;
                op_works.RemoveAt(i);
                CAEvent.Add(event_record, new GEvent<CAOP_Work>(CAEvent.OPERATE_WORK_REMOVE, wk_old));
            }
        }

        for(int i = 0, len = jar.Count; i < len; ++i)
        {
            JToken jitem = jar[i];
            if(jitem == null || jitem.Type != JTokenType.Object)
                continue;

            long Id = GJSConvert.To<long>(jitem, "Id");
            // Unlike RefreshObjects, elements with Id 0 or less are skipped, so a work without a
            // server Id is never added.
            if(Id <= 0)
                continue;
            bool IsDelete = GJSConvert.To<bool>(jitem, "IsDeleted");

            CAOP_Work wk = op_works.Find(w => w.Id == Id);

            if(IsDelete)
            {
                if(wk != null)
                {
                    op_works.Remove(wk);
                    CAEvent.Add(event_record, new GEvent<CAOP_Work>(CAEvent.OPERATE_WORK_REMOVE, wk));
                }
                continue;
            }

            if(wk != null)
            {
                // The cast holds because non-object elements were skipped above.
                wk.SetFromServerJS((JObject) jitem);
                CAEvent.Add(event_record, new GEvent<CAOP_Work>(CAEvent.OPERATE_WORK_UPDATE, wk));
            }
            else
            {
                wk = new CAOP_Work();
                // The haven Id is set before the work reads its JSON.
                wk.SetIdHaven(this.Id);
                wk.SetFromServerJS((JObject) jitem);
                op_works.Add(wk);
                CAEvent.Add(event_record, new GEvent<CAOP_Work>(CAEvent.OPERATE_WORK_ADD, wk));
            }
        }

        CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.OPERATE_WORK_CHANGE_LIST, this));
    }

    void RefreshMedicalQueue(JArray jar, List<GEvent> event_record)
    {
        // Rebuilt in array order with Ids of 0 or less dropped, e.g. [7, 0, 3] gives a queue of 7
        // then 3.
        op_agent_medical_queue.Clear();
        for(int i = 0, len = jar.Count; i < len; ++i)
        {
            long l_Id_agent = GJSConvert.ToInt64(jar[i]);
            if(l_Id_agent > 0)
                op_agent_medical_queue.Add(new CAOP_AgentMedicalQueue(this.Id, l_Id_agent));
        }
        CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.OPERATE_UPDATE_AGENT_MEDICAL_QUEUE, this));
    }

    /// <summary>
    /// Same merge as RefreshObjects for invasions, with CASD_Invasion.Parse used for both new and
    /// existing entries.
    /// </summary>
    void RefreshInvasions(JArray jar, bool is_full, List<GEvent> event_record)
    {
        if(is_full)
        {
            List<long> ids = new List<long>();
            for(int i = 0, len = jar.Count; i < len; ++i)
                ids.Add(GJSConvert.ToInt64(jar[i], "Id"));
            for(int i = invasions.Count - 1; i >= 0; --i)
            {
                CASD_Invasion iv_old = invasions[i];
                if(ids.IndexOf(iv_old.Id) >= 0)
                    continue;
                invasions.RemoveAt(i);
                CAEvent.Add(event_record, new GEvent<CASD_Invasion>(CAEvent.INVASION_REMOVE, iv_old));
            }
        }

        for(int i = 0, len = jar.Count; i < len; ++i)
        {
            JToken jitem = jar[i];
            if(jitem == null || jitem.Type != JTokenType.Object)
                continue;

            long Id = GJSConvert.To<long>(jitem, "Id");
            bool IsDelete = GJSConvert.To<bool>(jitem, "IsDeleted");

            CASD_Invasion iv = invasions.Find(v => v.Id == Id);

            if(IsDelete)
            {
                if(iv != null)
                {
                    invasions.Remove(iv);
                    CAEvent.Add(event_record, new GEvent<CASD_Invasion>(CAEvent.INVASION_REMOVE, iv));
                }
                continue;
            }

            if(iv != null)
            {
                iv.Parse(jitem);
                CAEvent.Add(event_record, new GEvent<CASD_Invasion>(CAEvent.INVASION_UPDATE, iv));
            }
            else
            {
                iv = new CASD_Invasion();
                // Id_Haven is set first; Parse then reads "HolId" into the same field.
                iv.Id_Haven = this.Id;
                iv.Parse(jitem);
                invasions.Add(iv);
                CAEvent.Add(event_record, new GEvent<CASD_Invasion>(CAEvent.INVASION_ADD, iv));
            }
        }

        CAEvent.Add(event_record, new GEvent<CAHaven>(CAEvent.INVASION_CHANGE_LIST, this));
    }

    // MARK: points

    public long GetPoint(CAItemType t)
    {
        // Nyang, food and resources come from this haven; sphere and the fame, time and challenge
        // points come from the user. Any other type gives 0.
        switch(t)
        {
        case CAItemType.nyang: return Nyang;
        case CAItemType.food: return Food;
        case CAItemType.sphere: return _user.Sphere;
        case CAItemType.point_fame: return _user.FamePoint;
        case CAItemType.point_time: return _user.TimePoint;
        case CAItemType.point_challenge: return _user.ChanllengePoint;
        case CAItemType.rscA: return rsc.A;
        case CAItemType.rscB: return rsc.B;
        case CAItemType.rscC: return rsc.C;
        case CAItemType.rscD: return rsc.D;
        case CAItemType.rscA_raw: return rsc_Raw.A;
        case CAItemType.rscB_raw: return rsc_Raw.B;
        case CAItemType.rscC_raw: return rsc_Raw.C;
        case CAItemType.rscD_raw: return rsc_Raw.D;
        }
        return 0;
    }

    // 이 Tid 의 것을 몇 개 가지고 있는지 (요원, 건물, 물건, 배, 연구, 퀘스트 클리어 …)
    public int GetOwnCount(string s_tid)
    {
        // The kind is taken from the Tid. Buildings count every building of the same group at or
        // above the Tid's level, hoi and research give 0 or 1, quests give the clear count,
        // unknown kinds give 0.
        switch(CACFG.GetTypeFromTID(s_tid))
        {
        case CACFG.Type.agent: return GetAgentCount(s_tid);
        case CACFG.Type.agent_group: return GetAgentGroupCount(s_tid);
        case CACFG.Type.gladia: return GetGladiaCount(s_tid);
        case CACFG.Type.building: return GetBuildCountLvOver(s_tid);
        case CACFG.Type.cocoon: return GetCocoonCount(s_tid);
        case CACFG.Type.hoi: return _user.HasHoi(s_tid) ? 1 : 0;
        case CACFG.Type.item_canon:
        case CACFG.Type.item_equip:
        case CACFG.Type.item_material:
        case CACFG.Type.item_use: return GetItemCount(s_tid);
        case CACFG.Type.research: return _user.HasResearch(s_tid) ? 1 : 0;
        case CACFG.Type.ship: return GetShipCount(s_tid);
        case CACFG.Type.quest: return _user.GetQuestClearCount(s_tid);
        }
        return 0;
    }

    public bool CheckCondition(CATIDCount tc)
    {
        // Met when the owned count reaches tc.count: owning 3 meets a need of 3 but not 4.
        return GetOwnCount(tc.tid) >= tc.count;
    }

    public bool CheckCondition(CATIDCount[] arr)
    {
        // Stops at the first unmet entry; an empty array counts as met.
        for(int i = 0, len = arr.Length; i < len; ++i)
        {
            if(!CheckCondition(arr[i]))
                return false;
        }
        return true;
    }

    bool CheckPrice(long l_nyang, long l_food, long l_sphere, CAResourceSet rsc_need, CAResourceSet rsc_raw_need)
    {
        // Haven nyang and food and the user's sphere are checked first.
        if(Nyang < l_nyang || Food < l_food || _user.Sphere < l_sphere)
            return false;
        // Resources are compared index by index; a null need set skips that set.
        for(int i = 0; i < CAResourceSet.COUNT; ++i)
        {
            if(rsc_need != null && rsc.GetAt(i) < rsc_need.GetAt(i))
                return false;
            if(rsc_raw_need != null && rsc_Raw.GetAt(i) < rsc_raw_need.GetAt(i))
                return false;
        }
        return true;
    }

    bool CheckRequirePrice(CARequire req)
    {
        // Checks refined resources only (raw need is passed as null) plus the material Tid counts.
        return CheckPrice(req.PriceNyang, req.PriceFood, req.PriceSphere, req.PriceRefine, null) && CheckCondition(req.PriceMaTidCount);
    }

    public bool CheckRequirePriceAttach(CASvr_Attach cost)
    {
        // A null cost counts as affordable.
        if(cost == null)
            return true;
        if(!CheckPrice(cost.Nyang, cost.Food, cost.Sphere, cost.rsc, cost.rsc_raw))
            return false;
        // Also checks the user's fame, time and challenge points, the last against RaidTicket.
        if(_user.FamePoint < cost.FamePoint || _user.TimePoint < cost.TimePoint || _user.ChanllengePoint < cost.RaidTicket)
            return false;
        return CheckCondition(cost.TidCounts.ToArray());
    }

    public ExcuteStatus CheckRequireServer(CASD_Require req)
    {
        // Only S3, S4 or S6 come back: unmet requirements first, then price and materials.
        if(!CheckCondition(req.Requires))
            return ExcuteStatus.S3_VIEW_BUT_CANNOT_DO;
        if(!CheckPrice(req.Nyang, req.Food, req.Sphere, req.rsc, req.rsc_raw) || !CheckCondition(req.Materials.ToArray()))
            return ExcuteStatus.S4_DO_BUT_NO_HAVE_PRICE;
        return ExcuteStatus.S6_EXCUTEABLE;
    }

    public bool CheckQuestStart(CASD_Quest q)
    {
        if(!CheckCondition(q.require_tid_counts.ToArray()))
            return false;
        // A bound of 0 or less means no limit; min 100 with max 0 passes any altitude of 100 or
        // more.
        if(q.require_altitude_min > 0 && Altitude < q.require_altitude_min)
            return false;
        if(q.require_altitude_max > 0 && Altitude > q.require_altitude_max)
            return false;
        // A quest with a next-playable date stays locked until server time passes it.
        if(q.require_hasNextPlayableDt && q.require_NextPlayableDt > CAPlay.server_time)
            return false;
        return true;
    }

    // MARK: create / research check

    public ExcuteStatus CheckCreation(CACFG_Create_Agent cfg, CAUO_Agent ag)
    {
        return CheckCreation(cfg, ag.Tid);
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure decides the status: hidden config, upgrade
    /// target, DoRequireTid, count limits, price, then a free worker building. An affordable new
    /// ship that would exceed limit_ship returns S2 before price is looked at.
    /// </summary>
    public ExcuteStatus CheckCreation(CACFG_Create cfg, string s_tid_upgrade_target)
    {
        if(!cfg.IsUse)
            return ExcuteStatus.S1_NO_VIEW;

        if(cfg.isUpgrade)
        {
            if(string.IsNullOrEmpty(s_tid_upgrade_target))
            {
                // With no target given, an upgrade needs some haven object with the config's
                // BeforeTid.
                if(GetCreateUpgradeTarget(cfg) == null)
                    return ExcuteStatus.S3_VIEW_BUT_CANNOT_DO;
            }
            else if(!cfg.GetUpgradeable(s_tid_upgrade_target))
            {
                // A given target that this config can't upgrade hides the config.
                return ExcuteStatus.S1_NO_VIEW;
            }
        }

        if(!CheckCondition(cfg.require.DoRequireTid))
            return ExcuteStatus.S3_VIEW_BUT_CANNOT_DO;

        switch(cfg.config_type)
        {
        case CACFG.Type.create_building:
            // The building count cap applies only to new buildings, since an upgrade keeps the
            // count.
            if(!cfg.isUpgrade && CheckBuildMaxCount(CACFG_Building.Get(cfg.ResultTid)))
                return ExcuteStatus.S2_LIMIT_MAX_COUNT;
            break;
        case CACFG.Type.create_gladia:
            if(gladias.Count >= limit_gladia)
                return ExcuteStatus.S2_LIMIT_MAX_COUNT;
            break;
        case CACFG.Type.create_ship:
            if(!cfg.isUpgrade)
            {
                CACFG_Ship cfg_sh = CACFG_Ship.Get(cfg.ResultTid);
                // Ships count by total size: sizes 1 and 2 plus a new size-2 ship make 5, over a
                // limit of 4. A missing ship config counts as size 1.
                if(GetShipsTotalSize() + (cfg_sh != null ? cfg_sh.Size : 1) > limit_ship)
                    return ExcuteStatus.S2_LIMIT_MAX_COUNT;
            }
            break;
        }

        if(!CheckRequirePrice(cfg.require))
            return ExcuteStatus.S4_DO_BUT_NO_HAVE_PRICE;

        // Agents and gladias need no worker; every other creation needs a free, alive building of
        // build_tgroup_work at MinBdLv or above.
        if(cfg.config_type != CACFG.Type.create_agent && cfg.config_type != CACFG.Type.create_gladia
            && GetBuildFreeFirst(cfg.build_tgroup_work, cfg.MinBdLv) == null)
            return ExcuteStatus.S5_EXCUTE_BUT_NO_WORKER;

        return ExcuteStatus.S6_EXCUTEABLE;
    }

    public ExcuteStatus CheckResearch(CACFG_Research rs)
    {
        // CannotRun and unmet requirements both give S3.
        if(rs.CannotRun)
            return ExcuteStatus.S3_VIEW_BUT_CANNOT_DO;
        if(!CheckCondition(rs.require.DoRequireTid))
            return ExcuteStatus.S3_VIEW_BUT_CANNOT_DO;
        // 한 번에 하나만 연구한다
        if(_user.research_progress != null)
            return ExcuteStatus.S3_VIEW_BUT_CANNOT_DO;
        // Price is only checked after the requirements and the one-research rule pass.
        if(!CheckRequirePrice(rs.require))
            return ExcuteStatus.S4_DO_BUT_NO_HAVE_PRICE;
        return ExcuteStatus.S6_EXCUTEABLE;
    }

    // i_tier 가 0 이면 모든 단계
    public int GetResearchCountExcuteable(int i_tier)
    {
        // Runs CACFG_Research.GetStatus over the whole research table; i_tier 0 counts every tier.
        return CACFG_Research.table.GetList().Count(rs =>
            (i_tier == 0 || rs.Tier == i_tier) && CACFG_Research.GetStatus(rs, this) == ResearchStatus.s3_excuteable);
    }

    public ExcuteStatus CheckBuildUpgradable(CAUO_Building bd)
    {
        // Starts at S1 and keeps the highest status among all upgrade configs for this building,
        // so one runnable path gives S6; a building with no upgrade configs stays S1.
        ExcuteStatus status = ExcuteStatus.S1_NO_VIEW;
        List<CACFG_Create_Building> creates = GetCreatesBuildUpgrade(bd);
        for(int i = 0, len = creates.Count; i < len; ++i)
        {
            ExcuteStatus s = CheckCreation(creates[i], bd.Tid);
            if(s > status)
                status = s;
        }
        // 작업 중인 건물은 업그레이드 할 수 없다
        if(status > ExcuteStatus.S3_VIEW_BUT_CANNOT_DO && IsBuildWorking(bd))
            status = ExcuteStatus.S3_VIEW_BUT_CANNOT_DO;
        return status;
    }

    public List<CACFG_Create_Building> GetCreatesBuildUpgrade(CAUO_Building bd)
    {
        // Every building create config that can upgrade this building's Tid.
        return CACFG_Create_Building.GetList().FindAll(ccbd => ccbd.GetUpgradeable(bd.Tid));
    }

    // 업그레이드 재료가 되는 해븐의 것 (BeforeTid)
    public CAUO_InHaven GetCreateUpgradeTarget(CACFG_Create cfg)
    {
        // First haven object with BeforeTid; config kinds not listed are searched among items.
        string s_tid = cfg.BeforeTid;
        switch(cfg.config_type)
        {
        case CACFG.Type.create_building: return buildings.Find(bd => bd.Tid == s_tid);
        case CACFG.Type.create_ship: return ships.Find(sh => sh.Tid == s_tid);
        case CACFG.Type.create_agent: return agents.Find(ag => ag.Tid == s_tid);
        case CACFG.Type.create_gladia: return gladias.Find(gl => gl.Tid == s_tid);
        }
        return items.Find(it => it.Tid == s_tid);
    }

    // 아직 이 종류의 건물이 없으면 새 것
    public bool GetCreateBuildIsNew(CACFG_Create_Building cfg)
    {
        // New means not an upgrade and no building of the result group exists yet.
        return !cfg.isUpgrade && !HasBuild(cfg.build_tgroup_result);
    }

    public List<CACFG_Create_Building> GetListCreateBuildNewExcutable()
    {
        // Runs CheckCreation on every non-upgrade building config on each call; the Count and Has
        // variants below repeat all of it.
        return CACFG_Create_Building.GetList().FindAll(ccbd => !ccbd.isUpgrade && CheckCreation(ccbd, null) == ExcuteStatus.S6_EXCUTEABLE);
    }

    public int GetCountCreateBuildNewExcutable()
    {
        return GetListCreateBuildNewExcutable().Count;
    }

    public bool GetHasCreateBuildNewExcutable()
    {
        return GetCountCreateBuildNewExcutable() > 0;
    }

    // 최대 레벨이고 진화(업그레이드)를 바로 할 수 있는 요원
    public List<CAUO_Agent> GetAgentsUpgradeable()
    {
        List<CACFG_Create_Agent> lstCfg = CACFG_Create_Agent.GetList();
        // An agent qualifies only at or above MaxLevel and when some agent create config can
        // upgrade its Tid and checks as S6.
        return agents.FindAll(ag => ag.Level >= ag.MaxLevel
            && lstCfg.Exists(cfg => cfg.GetUpgradeable(ag.Tid) && CheckCreation(cfg, ag) == ExcuteStatus.S6_EXCUTEABLE));
    }

    public bool GetHasCreateAgentNewExcutable()
    {
        // True when GetAgentsUpgradeable returns any agent.
        return GetAgentsUpgradeable().Count > 0;
    }

    // MARK: buildings

    public CAUO_Building GetBuilding(long l_id)
    {
        return buildings.Find(bd => bd.Id == l_id);
    }

    public List<CAUO_Building> GetBuilds(BUILD_TGROUP tgroup)
    {
        return buildings.FindAll(bd => bd.Tgroup == tgroup);
    }

    public bool HasBuild(BUILD_TGROUP tgroup)
    {
        return buildings.Exists(bd => bd.Tgroup == tgroup);
    }

    public bool GetBuildHave(string s_tid)
    {
        return buildings.Exists(bd => bd.Tid == s_tid);
    }

    bool IsBuildWorking(CAUO_Building bd)
    {
        // A building is working when any non-medical work names it as worker; medical works don't
        // make it busy.
        return op_works.Exists(wk => wk.WorkerId == bd.Id && !wk.isAgentMedical);
    }

    // b_alive : 부서진 건물 (Hp 0) 은 세지 않는다
    public int GetBuildCount(BUILD_TGROUP tgroup, bool b_alive)
    {
        // With b_alive false, destroyed buildings are counted too.
        return buildings.Count(bd => bd.Tgroup == tgroup && (!b_alive || bd.Hp > 0));
    }

    public int GetBuildCountWork(BUILD_TGROUP tgroup)
    {
        return buildings.Count(bd => bd.Tgroup == tgroup && IsBuildWorking(bd));
    }

    public int GetBuildCountFree(BUILD_TGROUP tgroup, bool b_alive)
    {
        // Free means not working; b_alive also drops buildings with Hp 0 or less.
        return buildings.Count(bd => bd.Tgroup == tgroup && (!b_alive || bd.Hp > 0) && !IsBuildWorking(bd));
    }

    // 이 생산을 맡는 건물 중 쉬고 있는 수
    public int GetBuildCountFree(CACFG.Type create_type)
    {
        // Ships and cannons both use free dockyards; create types not listed give 0.
        switch(create_type)
        {
        case CACFG.Type.create_building: return GetBuildCountFree(BUILD_TGROUP.BUILDER, true);
        case CACFG.Type.create_ship:
        case CACFG.Type.create_canon: return GetBuildCountFree(BUILD_TGROUP.DOCKYARD, true);
        case CACFG.Type.create_forge: return GetBuildCountFree(BUILD_TGROUP.FORGE, true);
        case CACFG.Type.create_workshop: return GetBuildCountFree(BUILD_TGROUP.WORKSHOP, true);
        }
        return 0;
    }

    public int GetBuildCountFreeHospital()
    {
        return GetBuildCountFree(BUILD_TGROUP.HOSPITAL, true);
    }

    public CAUO_Building GetBuildFreeFirst(BUILD_TGROUP tgroup, int i_min_lv)
    {
        // First match in list order that is alive, at least i_min_lv and not working.
        return buildings.Find(bd => bd.Tgroup == tgroup && bd.Hp > 0 && bd.Lv >= i_min_lv && !IsBuildWorking(bd));
    }

    // 같은 종류의 이 레벨 이상 건물 수
    public int GetBuildCountLvOver(string s_tid)
    {
        CACFG_Building cfg = CACFG_Building.Get(s_tid);
        if(cfg == null)
            return 0;
        // Buildings of the same group whose level is at least the Tid's, e.g. for a level-3 Tid
        // and buildings at levels 2, 3 and 5 the count is 2.
        return buildings.Count(bd => bd.Tgroup == cfg.Tgroup && bd.Lv >= cfg.Lv);
    }

    public List<CAUO_Building> GetBuildsNeedRepair()
    {
        // Damaged or destroyed buildings, i.e. Hp below MaxHp.
        return buildings.FindAll(bd => bd.Hp < bd.MaxHp);
    }

    public int GetBuildCountNeedRepair()
    {
        return GetBuildsNeedRepair().Count;
    }

    public bool HasBuildDestroy()
    {
        return buildings.Exists(bd => bd.Hp <= 0);
    }

    public bool CheckBuildDeleteable(CAUO_Building bd)
    {
        // The HOL group can never be deleted, nor can a building that is working.
        return bd.Tgroup != BUILD_TGROUP.HOL && !IsBuildWorking(bd);
    }

    // 더 지을 수 없으면 true (건설소, 의료원은 연구에 따른 최대 수, 불가사의는 하나)
    public bool CheckBuildMaxCount(CACFG_Building cfg)
    {
        // A null config is never at the limit. A wonder is capped at one per Tid. Builders and
        // hospitals count destroyed ones too against the user's maximum; other groups have no cap
        // here.
        if(cfg == null)
            return false;
        if(cfg.IsWonder)
            return GetBuildHave(cfg.Tid);
        switch(cfg.Tgroup)
        {
        case BUILD_TGROUP.BUILDER: return GetBuildCount(BUILD_TGROUP.BUILDER, false) >= _user.MaxBuildConstruct;
        case BUILD_TGROUP.HOSPITAL: return GetBuildCount(BUILD_TGROUP.HOSPITAL, false) >= _user.MaxBuildMedical;
        }
        return false;
    }

    public int GetLvFinance()
    {
        // Highest LvFinance among alive buildings; 0 when none is alive.
        int lv = 0;
        for(int i = 0, len = buildings.Count; i < len; ++i)
        {
            CAUO_Building bd = buildings[i];
            if(bd.Hp > 0)
                lv = Math.Max(lv, bd.config.LvFinance);
        }
        return lv;
    }

    // MARK: managers

    public CAUO_Building GetBuildAgentManaging(CAUO_Agent ag)
    {
        // First building whose manager is this agent, or null.
        return buildings.Find(bd => bd.AgentId == ag.Id);
    }

    public CAUO_Agent GetAgentBuildManager(CAUO_Building bd)
    {
        // AgentId 0 or less means no manager.
        return bd.AgentId > 0 ? GetAgent(bd.AgentId) : null;
    }

    public int GetAgentManagerCount()
    {
        return buildings.Count(bd => bd.AgentId > 0);
    }

    public int GetBuildCountManagable()
    {
        return buildings.Count(bd => bd.UseManager);
    }

    // 이 건물을 맡을 수 있는, 아직 관리자가 아닌 요원이 있는지
    public bool HasBuildManagable(BUILD_TGROUP tgroup)
    {
        // True when some agent can manage this group and manages no building yet.
        return agents.Exists(ag => ag.CheckBuildManagable(tgroup) && GetBuildAgentManaging(ag) == null);
    }

    // MARK: agents

    public CAUO_Agent GetAgent(long l_id)
    {
        return agents.Find(ag => ag.Id == l_id);
    }

    public CAUO_Agent GetAgentPerson(string s_tid)
    {
        return agents.Find(ag => ag.Tid == s_tid);
    }

    public int GetAgentCount()
    {
        return agents.Count;
    }

    public int GetAgentCount(string s_tid)
    {
        return agents.Count(ag => ag.Tid == s_tid);
    }

    public int GetAgentGroupCount(string s_group_tid)
    {
        // Matches on each agent's config GroupTid.
        return agents.Count(ag => ag.config.GroupTid == s_group_tid);
    }

    // 능력치를 올릴 재료가 있는 능력치 수
    public int GetAgentCountStatUp(CAUO_Agent ag)
    {
        if(ag.AddableStat == null)
            return 0;
        // An entry with no material counts as raisable; otherwise the haven must own the material.
        return ag.AddableStat.Count(req => req.material == null || CheckCondition(req.material));
    }

    public int GetAgentCountInShip(long l_Id_Ship)
    {
        return agents.Count(ag => ag.ShipId == l_Id_Ship);
    }

    public bool HasAgentInShip(long l_Id_Ship)
    {
        return agents.Exists(ag => ag.ShipId == l_Id_Ship);
    }

    public long[] GetAgentIdsInShip(long l_Id_Ship, List<long> rlt = null)
    {
        // A passed list is appended to, not cleared, and everything in it ends up in the returned
        // array.
        if(rlt == null)
            rlt = new List<long>();
        for(int i = 0, len = agents.Count; i < len; ++i)
        {
            if(agents[i].ShipId == l_Id_Ship)
                rlt.Add(agents[i].Id);
        }
        return rlt.ToArray();
    }

    public CAUO_Agent GetAgentInShipAt(long l_Id_Ship, int i_slot)
    {
        return agents.Find(ag => ag.ShipId == l_Id_Ship && ag.ShipSlotNo == i_slot);
    }

    // 의료원들의 치료 자리 수
    public int AgentMedicalSlotCount
    {
        // Only alive buildings give medical slots.
        get { return buildings.Sum(bd => bd.Hp > 0 ? bd.SlotMedical : 0); }
    }

    public int GetAgentCountNeedMedical()
    {
        return agents.Count(ag => ag.isNeedMedical);
    }

    public CAOP_Work GetWorkMedical(CAUO_Agent ag)
    {
        return op_works.Find(wk => wk.isAgentMedical && wk.TargetId == ag.Id);
    }

    public long GetWorkIdMedical(CAUO_Agent ag)
    {
        CAOP_Work wk = GetWorkMedical(ag);
        // 0 when the agent has no medical work.
        return wk != null ? wk.Id : 0;
    }

    public bool GetAgentInMedical(CAUO_Agent ag)
    {
        return GetWorkMedical(ag) != null;
    }

    // MARK: gladias

    public CAUO_Gladia GetGladia(long l_id)
    {
        return gladias.Find(gl => gl.Id == l_id);
    }

    public int GetGladiaCount()
    {
        return gladias.Count;
    }

    public int GetGladiaCount(string s_tid)
    {
        return gladias.Count(gl => gl.Tid == s_tid);
    }

    public CAUO_Gladia GetGladiaInAgent(long l_Id_Agent, int i_slot)
    {
        return gladias.Find(gl => gl.AgentId == l_Id_Agent && gl.AgentSlotNo == i_slot);
    }

    public List<CAUO_Gladia> GetGladiasInAgent(long l_Id_Agent)
    {
        return gladias.FindAll(gl => gl.AgentId == l_Id_Agent);
    }

    // MARK: cocoons

    public CAUO_Cocoon GetCocoon(long l_id)
    {
        return cocoons.Find(cc => cc.Id == l_id);
    }

    public int GetCocoonCount(string s_tid)
    {
        return cocoons.Count(cc => cc.Tid == s_tid);
    }

    // b_except_working : 부화 중인 고치는 빼고
    public CAUO_Cocoon GetCocoonFirst(string s_tid, bool b_except_working = false)
    {
        // With b_except_working, cocoons targeted by a cocoon-release work are skipped.
        return cocoons.Find(cc => cc.Tid == s_tid
            && (!b_except_working || !op_works.Exists(wk => wk.isCocoonRelease && wk.TargetId == cc.Id)));
    }

    public int GetWorkCountCocoon()
    {
        return op_works.Count(wk => wk.isCocoonRelease);
    }

    // 고치를 정해서 부화 중인 작업 수
    public int GetWorkCountCocoonWithID()
    {
        // Release works with TargetId 0 or less are tied to no cocoon and are left out.
        return op_works.Count(wk => wk.isCocoonRelease && wk.TargetId > 0);
    }

    // MARK: works

    public int GetWorkCount(CONSTANT.WORKER_TYPE worker_type, string s_tid)
    {
        return op_works.Count(wk => wk.WorkerType == worker_type && wk.TargetTid == s_tid);
    }

    public int GetWorkCountComplete()
    {
        return op_works.Count(wk => wk.isComplete);
    }

    public CAOP_Work GetWorkUpgradeItem(CAUO_Item_Equipable it)
    {
        // A non-medical work on this item whose TargetTid is an upgrade create config.
        return op_works.Find(wk => !wk.isAgentMedical && wk.TargetId == it.Id && CACFG_Create.GetConfig(wk.TargetTid) != null && CACFG_Create.GetConfig(wk.TargetTid).isUpgrade);
    }

    public CAOP_Work GetWorkUpgradeOrRelease(CAUO_Item it)
    {
        // Any non-medical work on this item, upgrade or release.
        return op_works.Find(wk => !wk.isAgentMedical && wk.TargetId == it.Id);
    }

    // MARK: items

    public CAUO_Item GetItem(long l_id)
    {
        return items.Find(it => it.Id == l_id);
    }

    public CAUO_Item_Equip GetItemEquip(long l_id)
    {
        // Null when the item is missing or not a CAUO_Item_Equip.
        return GetItem(l_id) as CAUO_Item_Equip;
    }

    public List<CAUO_Item> GetItems(CACFG.Type t)
    {
        return items.FindAll(it => it.config_type == t);
    }

    // b_except_upgrading : 개량 중인 것은 빼고
    public int GetItemCount(string s_tid, bool b_except_upgrading = false)
    {
        // Sums stack sizes, not entries: stacks of 5 and 3 give 8.
        int n = 0;
        for(int i = 0, len = items.Count; i < len; ++i)
        {
            CAUO_Item it = items[i];
            if(it.Tid != s_tid)
                continue;
            if(b_except_upgrading && GetWorkUpgradeOrRelease(it) != null)
                continue;
            n += it.item_count;
        }
        return n;
    }

    public List<CAUO_Item_Equip> GetItemsEquipInAgent(long l_Id_Agent)
    {
        List<CAUO_Item_Equip> rlt = new List<CAUO_Item_Equip>();
        for(int i = 0, len = items.Count; i < len; ++i)
        {
            // Items that are not equips become null through as and are skipped.
            CAUO_Item_Equip eq = items[i] as CAUO_Item_Equip;
            if(eq != null && eq.AgentId == l_Id_Agent)
                rlt.Add(eq);
        }
        return rlt;
    }

    public CAUO_Item_Equip GetItemEquipInAgent(long l_Id_Agent, int i_slot)
    {
        return GetItemsEquipInAgent(l_Id_Agent).Find(eq => eq.AgentSlotNo == i_slot);
    }

    public long[] GetItemIdsInAgent(long l_Id_Agent)
    {
        return GetItemsEquipInAgent(l_Id_Agent).Select(eq => eq.Id).ToArray();
    }

    public int GetItemCountInAgent(long l_Id_Agent)
    {
        return GetItemsEquipInAgent(l_Id_Agent).Count;
    }

    // 강화 재료로 쓸 수 있는 같은 장비 (장착 안 된 것, 개량 중 아닌 것)
    public List<CAUO_Item_Equip> GetItemEquipsForEnhance(CAUO_Item_Equip target)
    {
        List<CAUO_Item_Equip> rlt = new List<CAUO_Item_Equip>();
        for(int i = 0, len = items.Count; i < len; ++i)
        {
            CAUO_Item_Equip eq = items[i] as CAUO_Item_Equip;
            // Leaves out the target itself, other Tids, equipped items and items busy in a work.
            if(eq == null || eq == target || eq.Tid != target.Tid || eq.AgentId > 0)
                continue;
            if(GetWorkUpgradeOrRelease(eq) != null)
                continue;
            rlt.Add(eq);
        }
        return rlt;
    }

    // MARK: ships

    public CAUO_Ship GetShip(long l_id)
    {
        return ships.Find(sh => sh.Id == l_id);
    }

    public int GetShipCount(string s_tid)
    {
        return ships.Count(sh => sh.Tid == s_tid);
    }

    // 항구에 있는 배 (활동, 이동 중이 아닌 것)
    public List<CAUO_Ship> GetShips()
    {
        // In port means neither acting nor in transport.
        return ships.FindAll(sh => !sh.isActing && !sh.isTransport);
    }

    public int GetShipCountFree()
    {
        return GetShips().Count;
    }

    public List<CAUO_Ship> GetShipsActing(CONSTANT.ACT_TYPE act_type)
    {
        // Ships whose acting is of this type; ships without acting are skipped.
        return ships.FindAll(sh => sh.acting != null && sh.acting.ActType == act_type);
    }

    public List<CAUO_Ship> GetShipsNeedRepair()
    {
        // Ships with Hp below Hp_max.
        return ships.FindAll(sh => sh.Hp < sh.Hp_max);
    }

    public int GetShipCountNeedRepair()
    {
        return GetShipsNeedRepair().Count;
    }

    public int GetShipsTotalSize()
    {
        // Total size of every ship, busy or not; CheckCreation compares it with limit_ship.
        return ships.Sum(sh => sh.Size);
    }

    // 배에 탄 요원들의 전투력 합
    public long GetShipTotalPower(CAUO_Ship sh)
    {
        // Sum of TotalScore over agents whose ShipId is this ship.
        return agents.Where(ag => ag.ShipId == sh.Id).Sum(ag => ag.TotalScore);
    }

    public long GetShipTotalPower(List<CAUO_Ship> arr_sh)
    {
        // Total power over the given ships.
        return arr_sh.Sum(sh => GetShipTotalPower(sh));
    }
}

} //end namespace
