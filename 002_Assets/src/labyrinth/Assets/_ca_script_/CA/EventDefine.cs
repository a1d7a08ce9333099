namespace CA
{
    /// <summary>
    /// 서버로부터 수신한 이벤트를 포함하여,
    /// 클라이언트 내부의 UI/게임 요소 간 통신에 사용하는 이벤트를 정의하는 클래스.
    /// </summary>
    public class CAEvent
    {
        /// <summary>플레이어 정보 변경 이벤트.</summary>
        public const string USER_CHANGE = "OnUserChange";

        /// <summary>
        /// 플레이어 대리인 정보 변경 이벤트.
        /// </summary>
        public const string USER_CHANGE_REPRE_AGENT = "OnUserChangeRepreAgent";

        /// <summary>
        /// 전투 정보 변경 이벤트.
        /// </summary>
        public const string BOUT_HISTORY_CHANGE = "OnBoutHistoryChange";

        /// <summary>
        /// pvp에 공격 당했다는 이벤트.
        /// </summary>
        public const string PVP_ATTACKED_CHANGE = "OnPvpAttackedChange";

        /// <summary>
        /// 우편 요약 정보 변경 이벤트.
        /// </summary>
        public const string MAIL_CHANGE_COUNT = "OnMailChangeCount";

        /// <summary>
        /// 유리구슬의 정보들이 로드 완료되었을 때, 발생하는 이벤트.
        /// </summary>
        public const string HOI_CHANGE_LIST = "OnHOIChangeList";

        /// <summary>
        /// 플레이어의 연구 전체 정보 변경 이벤트.
        /// </summary>
        public const string RESEARCH_CHANGE_LIST = "OnUserResearchChangeList";

        /// <summary>
        /// 플레이어의 연구 정보 Add 이벤트.
        /// </summary>
        public const string RESEARCH_ADD = "OnUserResearchAdd";

        /// <summary>
        /// 플레이어의 연구 정보 Update 이벤트.
        /// </summary>
        public const string RESEARCH_UPDATE = "OnUserResearchUpdate";

        /// <summary>
        /// 플레이어의 퀘스트 클리어 전체 정보 변경 이벤트.
        /// </summary>
        public const string QUESTCLEAR_CHANGE_LIST = "OnUserQuestClearChangeList";

        /// <summary>
        /// 플레이어의 퀘스트 정보 Add 이벤트.
        /// </summary>
        public const string QUESTCLEAR_ADD = "OnUserQuestClearAdd";

        /// <summary>
        /// 플레이어의 퀘스트 정보 Update 이벤트.
        /// </summary>
        public const string QUESTCLEAR_UPDATE = "OnUserQuestClearUpdate";

        /// <summary>
        /// 플레이어의 안식처 정보 변경 이벤트.
        /// </summary>
        public const string HAVEN_CHANGE_LIST = "OnHavenChangeList";

        /// <summary>플레이어의 안식처 정보 추가 이벤트.</summary>
        public const string HAVEN_ADD = "OnHavenAdd";

        /// <summary>플레이어의 안식처 정보 변경 이벤트.</summary>
        public const string HAVEN_UPDATE = "OnHavenUpdate";

        /// <summary>
        /// 유저 아이템 정보 변경 이벤트.
        /// </summary>
        public const string USER_ITEM_CHANGE_LIST = "OnUserItemChangeList";

        /// <summary>
        /// 유저 아이템 정보 삭제 이벤트.
        /// </summary>
        public const string USER_ITEM_REMOVE = "OnUserItemRemove";

        /// <summary>
        /// 유저 아이템 정보 변경 이벤트.
        /// </summary>
        public const string USER_ITEM_UPDATE = "OnUserItemUpdate";

        /// <summary>
        /// 유저 아이템 정보 추가 이벤트.
        /// </summary>
        public const string USER_ITEM_ADD = "OnUserItemAdd";

        /// <summary>
        /// 안식처 기본 정보 구조체 변경된 이벤트.
        /// </summary>
        public const string HAVEN_UPDATE_BASE_INFO = "OnHavenUpdateBaseInfo";

        /// <summary>
        /// 안식처 턴 정보 구조체 변경된 이벤트.
        /// </summary>
        public const string HAVEN_UPDATE_TURN = "OnHavenUpdateTurn";

        /// <summary>
        /// 안식처 보고서 정보 구조체 변경된 이벤트.
        /// </summary>
        public const string HAVEN_UPDATE_REPORT = "OnHavenUpdateReport";

        /// <summary>
        /// 안식처 약탈 선박 정보 구조체 변경된 이벤트.
        /// </summary>
        public const string HAVEN_UPDATE_RAID_EXIST = "OnHavenUpdateRaidExist";

        /// <summary>
        /// 안식처 대장간 매매 상인 정보 구조체 변경된 이벤트.
        /// </summary>
        public const string HAVEN_UPDATE_SHOP_EXIST = "OnHavenUpdateShopExist";

        /// <summary>
        /// 안식처 재화 정보 구조체 변경된 이벤트.
        /// </summary>
        public const string HAVEN_UPDATE_STORAGE = "OnHavenUpdateStorage";

        /// <summary>
        /// 안식처 재화 임시 정보 구조체 변경된 이벤트.
        /// </summary>
        public const string HAVEN_UPDATE_STORAGE_HOLD = "OnHavenUpdateStorageHold";

        /// <summary>
        /// 안식처 재화 정제 정보 구조체 변경된 이벤트.
        /// </summary>
        public const string HAVEN_UPDATE_STORAGE_REFINE = "OnHavenUpdateStorageRefine";

        /// <summary>
        /// 안식처 재화 한도 정보 구조체 변경된 이벤트.
        /// </summary>
        public const string HAVEN_UPDATE_STORAGE_LIMIT = "OnHavenUpdateStorageLimit";

        /// <summary>
        /// 전사들 목록 정보 변경 이벤트.
        /// </summary>
        public const string AGENT_CHANGE_LIST = "OnAgentChangeList";

        /// <summary>
        /// 전사 정보 삭제 이벤트.
        /// </summary>
        public const string AGENT_REMOVE = "OnAgentRemove";

        /// <summary>
        /// 전사 정보 변경 이벤트.
        /// </summary>
        public const string AGENT_UPDATE = "OnAgentUpdate";

        /// <summary>
        /// 전사 정보 추가 이벤트.
        /// </summary>
        public const string AGENT_ADD = "OnAgentAdd";

        /// <summary>
        /// 유리구슬 정보 변경 이벤트.
        /// </summary>
        public const string COCOON_CHANGE_LIST = "OnCocoonChangeList";

        /// <summary>
        /// 유리구슬 정보 삭제 이벤트.
        /// </summary>
        public const string COCOON_REMOVE = "OnCocoonRemove";

        /// <summary>
        /// 유리구슬 정보 변경 이벤트.
        /// </summary>
        public const string COCOON_UPDATE = "OnCocoonUpdate";

        /// <summary>
        /// 유리구슬 정보 추가 이벤트.
        /// </summary>
        public const string COCOON_ADD = "OnCocoonAdd";

        /// <summary>
        /// 투기장 선수 목록 정보 변경 이벤트.
        /// </summary>
        public const string GLADIA_CHANGE_LIST = "OnGladiaChangeList";

        /// <summary>
        /// 투기장 선수 정보 삭제 이벤트.
        /// </summary>
        public const string GLADIA_REMOVE = "OnGladiaRemove";

        /// <summary>
        /// 투기장 선수 정보 변경 이벤트.
        /// </summary>
        public const string GLADIA_UPDATE = "OnGladiaUpdate";

        /// <summary>
        /// 투기장 선수 정보 추가 이벤트.
        /// </summary>
        public const string GLADIA_ADD = "OnGladiaAdd";

        /// <summary>
        /// 건물 정보 목록 변경 이벤트.
        /// </summary>
        public const string BUILDING_CHANGE_LIST = "OnBuildChangeList";

        /// <summary>
        /// 건물 정보 삭제 이벤트.
        /// </summary>
        public const string BUILDING_REMOVE = "OnBuildRemove";

        /// <summary>
        /// 건물 정보 추가 이벤트.
        /// </summary>
        public const string BUILDING_ADD = "OnBuildAdd";

        /// <summary>
        /// 건물 정보 변경 이벤트.
        /// </summary>
        public const string BUILDING_UPDATE = "OnBuildUpdate";

        /// <summary>
        /// 위협 아이템 목록 정보 변경 이벤트.
        /// </summary>
        public const string ITEM_CHANGE_LIST = "OnItemChangeList";

        /// <summary>
        /// 위협 아이템 정보 삭제 이벤트.
        /// </summary>
        public const string ITEM_REMOVE = "OnItemRemove";

        /// <summary>
        /// 위협 아이템 정보 변경 이벤트.
        /// </summary>
        public const string ITEM_UPDATE = "OnItemUpdate";

        /// <summary>
        /// 위협 아이템 정보 추가 이벤트.
        /// </summary>
        public const string ITEM_ADD = "OnItemAdd";

        /// <summary>
        /// 선박 정보 목록 변경 이벤트.
        /// </summary>
        public const string SHIP_CHANGE_LIST = "OnShipChangeList";

        /// <summary>
        /// 선박 정보 인벤토리 삭제 이벤트(전투선은 해당 없음).
        /// </summary>
        public const string SHIP_REMOVE = "OnShipRemove";

        /// <summary>
        /// 선박 정보 인벤토리 변경 이벤트.
        /// </summary>
        public const string SHIP_UPDATE = "OnShipUpdate";

        /// <summary>
        /// 선박 정보 인벤토리 추가 이벤트.
        /// </summary>
        public const string SHIP_ADD = "OnShipAdd";

        /// <summary>
        /// 영입 검사 정보 삭제 및 변경 이벤트.
        /// </summary>
        public const string OPERATE_UPDATE_AGENT_MEDICAL_QUEUE = "OnOperateUpdateAgentMedicalQueue";

        /// <summary>
        /// 작업실 작업 정보 목록 변경 이벤트.
        /// </summary>
        public const string OPERATE_WORK_CHANGE_LIST = "OnOperateWorkChangeList";

        /// <summary>
        /// 작업실 작업 정보 추가 이벤트.
        /// </summary>
        public const string OPERATE_WORK_ADD = "OnOperateWorkAdd";

        /// <summary>
        /// 작업실 작업 정보 삭제 이벤트.
        /// </summary>
        public const string OPERATE_WORK_REMOVE = "OnOperateWorkRemove";

        /// <summary>
        /// 작업실 작업 정보 변경 이벤트.
        /// </summary>
        public const string OPERATE_WORK_UPDATE = "OnOperateWorkUpdate";

        /// <summary>
        /// 회랑 견학 정보 목록 변경 이벤트.
        /// </summary>
        public const string OPERATE_ACTING_CHANGE_LIST = "OnOperateActingChangeList";

        /// <summary>
        /// 회랑 견학 정보 추가 이벤트.
        /// </summary>
        public const string OPERATE_ACTING_ADD = "OnOperateActingAdd";

        /// <summary>
        /// 회랑 견학 정보 삭제 이벤트.
        /// </summary>
        public const string OPERATE_ACTING_REMOVE = "OnOperateActingRemove";

        /// <summary>
        /// 회랑 견학 정보 변경 이벤트.
        /// </summary>
        public const string OPERATE_ACTING_UPDATE = "OnOperateActingUpdate";

        /// <summary>
        /// 원정 이동 정보 목록 변경 이벤트.
        /// </summary>
        public const string OPERATE_TRANSPORT_CHANGE_LIST = "OnOperateTransportChangeList";

        /// <summary>
        /// 원정 이동 정보 추가 이벤트.
        /// </summary>
        public const string OPERATE_TRANSPORT_ADD = "OnOperateTransportAdd";

        /// <summary>
        /// 원정 이동 정보 삭제 이벤트.
        /// </summary>
        public const string OPERATE_TRANSPORT_REMOVE = "OnOperateTransportRemove";

        /// <summary>
        /// 원정 이동 정보 변경 이벤트.
        /// </summary>
        public const string OPERATE_TRANSPORT_UPDATE = "OnOperateTransportUpdate";

        /// <summary>
        /// 약탈 정보 리스트 변경 이벤트.
        /// </summary>
        public const string INVASION_CHANGE_LIST = "OnInvasionChangeList";

        /// <summary>
        /// 약탈 정보 추가 이벤트.
        /// </summary>
        public const string INVASION_ADD = "OnInvasionAdd";

        /// <summary>
        /// 약탈 정보 삭제 이벤트.
        /// </summary>
        public const string INVASION_REMOVE = "OnInvasionRemove";

        /// <summary>
        /// 약탈 정보 변경 이벤트.
        /// </summary>
        public const string INVASION_UPDATE = "OnInvasionUpdate";

        /// <summary>
        /// 약탈 치료 시간과 체력 정보 리스트 변경 이벤트.
        /// </summary>
        public const string INVASION_PENALTY_CHANGE_LIST = "OnInvasionPenaltyChangeList";

        /// <summary>
        /// 재해 정보 리스트 변경 이벤트.
        /// </summary>
        public const string DISASTER_CHANGE_LIST = "OnDisasterChangeList";

        /// <summary>
        /// 이벤트 메시지 리스트 변경 이벤트.
        /// </summary>
        public const string HAVEN_MSG_CHANGE_LIST = "OnHavenMsgChangeList";

        /// <summary>
        /// 활동 내역 리스트 변경 이벤트.
        /// </summary>
        public const string HAVEN_MANAGER_ACTIVITY_LIST = "OnHavenManagerActivityList";

        /// <summary>
        /// 상세 친구 정보 변경 이벤트.
        /// </summary>
        public const string FRIEND_INFO_CHANGE = "OnUserFriendInfoChange";

        /// <summary>
        /// 친구 리스트 변경 이벤트.
        /// </summary>
        public const string FRIEND_LIST_CHANGE = "OnUserFriendListChange";

        /// <summary>
        /// 이벤트를 이벤트 리스트에 추가함.
        /// </summary>
        /// <param name="arr">추가할 리스트.</param>
        /// <param name="evt">리스트에 추가할 이벤트.</param>
        public static void Add(System.Collections.Generic.List<Zenbenia.Unity.GEvent> arr, Zenbenia.Unity.GEvent evt)
        {
            // A null list or a null event is silently skipped, with no exception and no change to
            // the list, so callers can pass either without checking first. Nothing is checked for
            // duplicates: adding the same event twice leaves two entries, and each new event is
            // appended after the ones already in the list, so the list keeps the order of the
            // calls.
            if (arr != null && evt != null)
                arr.Add(evt);
        }
    }
}
