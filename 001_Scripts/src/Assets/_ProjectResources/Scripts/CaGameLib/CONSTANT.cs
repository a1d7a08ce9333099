namespace CaGameLib
{
	//	Contains all settings & constant values used through out the client and server.
	//	Ensure client matches server. Create script with same enums for server use.
	static public class CONSTANT
	{
		//	App
		public const int TURN_MINUTE = 3;
		/// <summary>
		/// Fourteen days of turns: 14*24*60 = 20160 minutes / 3 = 6720 turns. The divisor is the
		/// literal 3, so changing TURN_MINUTE alone leaves this at 6720.
		/// </summary>
		public const int MAX_TURN_COUNT = (14 * 24 * 60) / 3;
		public readonly static string[] WORKABLE_BUILDINGS = new string[] { "TBuilder", "TDockyard", "TForge", "TForgeFire", "TWorkshop", "THospital" };

		public const int BUILDING_REPAIR_NYANG_PER_HP = 1;
		public const int SHIP_REPAIR_NYANG_PER_HP = 1;
		public const int MAIN_HAVEN_MIN_AGENT_COUNT = 4;
		public const int FAMEPOINT_BUY_PRICE = 100;
		public const int SHIELD_AUTO_EXPIRE_HOUR = 24;
		public const int SHIELD_MANUAL_EXPIRE_HOUR = 72;
		public const int SHIELD_DISABLE_HOUR = 72;

		//	Server
		public readonly static string DEFAULT_HOI_TID = "HI0001";

		//	DB
		public enum ELO_GRADE : byte
		{
			/// <summary>
			/// Values run from 1 (MASTER) to 7 (UNRANK), so a smaller number means a higher grade.
			/// </summary>
			E1_MASTER = 1,
			E2_DIAMOND,
			E3_PLATINUM,
			E4_GOLD,
			E5_SILVER,
			E6_BRONZE,
			E7_UNRANK,
		}

		//	These are for db packet. [Only Add]
		[System.Flags]
		public enum DB_DATA_TYPE
		{
			/// <summary>
			/// ALL is zero and sets no bit, so (x &amp; ALL) is always zero and HasFlag(ALL) is
			/// always true; it cannot be tested like the other members. New members take the next
			/// free bit (1 &lt;&lt; 16) so existing values keep their meaning.
			/// </summary>
			ALL = 0,
			HAVEN = 1 << 0,
			AGENT = 1 << 1,
			COCOON = 1 << 2,
			BUILDING = 1 << 3,
			HOL_ITEM = 1 << 4,
			USER_ITEM = 1 << 5,
			RESEARCH = 1 << 6,
			SHIP = 1 << 7,
			STORAGE = 1 << 8,
			WORKING = 1 << 9,
			WORKED = 1 << 10,
			AGENT_QUEUE = 1 << 11,
			ACTING = 1 << 12,
			INVASION = 1 << 13,
			GLADIA = 1 << 14,
			QUEST = 1 << 15,
		}

		public enum LOGIN_PROVIDER : byte
		{
			GUEST,
			IDPW,
			GOOGLE,
			APPLE,
		}

		public enum USER_OPTION
		{
			NONE,
			/// <summary>
			/// 이미 진행 함.
			/// </summary>
			TUTORIAL,
		}

		public enum GIFT_REPEAT_TYPE : byte
		{
			DAILY = 1,
		}

		//	Act
		public enum ACT_TYPE : byte
		{
			QUEST = 1,
			DISPATCH,
			HUNTING,
			INVASION,
			RAID,
			COMBAT,
			BATTLE,
			//	이진에 받는 액트는 무조건 TPlayAct 로 쏜다.
			DUMMY_RECORD = 100,
			/// <summary>
			/// DUMMY_RECORD is 100, so QUEST_REPLAY is 101 and PARTY is 102, kept apart from the
			/// values 1 to 7 above.
			/// </summary>
			QUEST_REPLAY,
			PARTY,
		}

		//	Event
		public enum WORK_TYPE : byte
		{
			CREATE = 1,
			UPGRADE,
			REPAIR,
			CHANGE,
			CREATE_CANON,
			UPGRADE_CANON,
		}

		public enum WORKER_TYPE : byte
		{
			BUILDER = 1,
			DOCKYARD,
			FORGE,
			WORKSHOP,
			HOSPITAL
		}

		//	Quest
		public enum QUEST_GROUP : byte
		{
			MAIN = 1,
			SUB,
			EVENT,
			FREE,
			DAILY,
			UNIQUE,
			HUNT,
		}

		//	Quest - Reward
		public enum REWARD_TYPE : byte
		{
			NYANG = 1,
			FOOD,
			SPHERE,
			RESOURCE_RAW,
			RESOURCE_REFINED,
			ITEM,
			COCOON,
			FAMEPOINT,
			TIMEPOINT,
		}

		//	Quest - Request
		public enum MANAGER_CONDITION : byte
		{
			/// <summary>
			/// NONE is 1 here, while MANAGER_TRIGGER and MANAGER_RANK use 0 for NONE.
			/// </summary>
			NONE = 1,
			IDLE,
			BUSY,
			INVEN_REMAIN,
			AGENT_COUNT,
			FORGE,
			WORKSHOP,
		}

		//	Quest - Request
		public enum MANAGER_TRIGGER : byte
		{
			NONE = 0,
			QUEST = 1,
			CRAFT,
			SCOUT,
			COMBAT,
			/// <summary>
			/// TURN and ACTIVE are pinned at 101 and 102, apart from the implicit values 1 to 4
			/// above.
			/// </summary>
			TURN = 101,
			ACTIVE = 102,
		}

		public enum MANAGER_RANK : byte
		{
			NONE = 0,
			/// <summary>
			/// D is 1 and S is 5, so comparing values orders ranks from D up to S; NONE (0) sorts
			/// below all of them.
			/// </summary>
			D = 1,
			C,
			B,
			A,
			S,
		}

		//	Quest - Request, Static - cond_target
		public enum MANAGER_TARGET : byte
		{
			/// <summary>
			/// Members after NYANG are numbered by position (A is 2, D_RAW is 9, SCOUT is 18), so
			/// inserting one renumbers every later target.
			/// </summary>
			NYANG = 1,	//	냥
			A,
			B,
			C,
			D,
			A_RAW,
			B_RAW,
			C_RAW,
			D_RAW,
			ITEM,
			FOOD,	//	식량
			WEIGHT,	//	무게
			RESOURCE,	//	주자원
			RESOURCE_RAW,	//	주자원
			AGENT, //	캣 멤버수
			COCOON,	//	고치
			SHIP,	//	배
			SCOUT,	//	정찰
		}

		//	Script - Reward
		public enum MANAGER_EFFECT : byte
		{
			ADD = 1,
			REFINE,
			MAX,
			FATIGUE,
			SUCCESS,
		}

		public enum SHIP_TYPE : byte
		{
			BALANCED = 1,
			ARMED,
			CRUISER,
			FAST,
			SMALL_BOAT,
			LARGE_BOAT
		}

		public enum SHIP_GROUP : byte
		{
			ATTACK = 1,
			GATHER,
		}

		public enum GENDER : byte
		{
			MAN = 1,
			WOMAN,
			OTHER,
		}

		public enum SPHERE_PRICE_TYPE : byte
		{
			RESEARCH = 1,
			HUNTING,
			DISPATCH,
			FORGE,
			WORKSHOP,
			AGENT,
			COCOON,
			BUILDING,
			SHIP,
			CANON,
			ITEMSHOP,
			ITEMSHOP_BUY,
			HUNTING_SLOT,
			DISPATCH_SLOT,
			AGENT_SHOP,
			HOI,
			TRANSPORT,
			RAID_TICKET_RECOVER,
			PARTYSHOP_BUY,
		}

		public enum ITEM_USE_TYPE : byte
		{
			NONE,
			EXP,
			INJURY,
			BUILDING,
			/// <summary>
			/// Use not TID(beacuse, It has two multiplier(fatigue rate) one is before consumming, another is after percentage.), but value. ex, 20 is 20%.
			/// </summary>
			SHIPFATIGUE,
			ITEMSHOPINIT,
			AGENTSHOPINIT,
		}

		public enum USE_EFFECT : byte
		{
			AGENT_EXP = 1,
		}

		public enum AGENT_INJURY : byte
		{
			E0_NONE = 0,
			E1_SERIOUS,
			E2_MAX,
		}

		public enum AGENT_BODY : byte
		{
			E0_HEAD = 0,
			E1_TRUNK,
			E2_ARM,
			E3_LEG
		}

		public enum ACTOR_RACIAL : byte
		{
			EASTERN = 1,
			WESTERN
		}

		public enum ACTOR_STAT : byte
		{
			DPS = 0,
			DEF,
			HP,
			TECH,
		}

		public enum ACTOR_ITEM_STAT : byte
		{
			DPS = 0,
			DEF,
			HP,
			TECH,
			PULSE,
			MOVESPEED,
			WEIGHT,
			TOUGH,
			ATTR_DEF
		}

		public const int ACTOR_ATTR_TOUGH_COUNT = 2;
		public const int ACTOR_ATTR_DEF_COUNT = 7;

		public enum AGENT_SKILL_TYPE : byte
		{
			MANAGER = 1,
			PASSIVE,
			ACTIVE1,
			ACTIVE2,
			ACTIVE3,
		}

		public enum AGENT_SHOP_TYPE : byte
		{
			NORMAL = 1,
			FAMEPOINT,
		}

		public enum ITEM_TYPE : byte
		{
			EQUIP = 1,
			MATERIAL,
			CANON,
			USE
		}

		public enum DEVICE_PLATFORM : byte
		{
			ANDROID = 1,
			IOS,
			ONESTORE,
		}

		public enum TRADE_TYPE : byte
		{
			EQUIP = 1,
			MATERIAL,
			CANON,
			USE,
			/// <summary>
			/// Letter members use their ASCII codes: 'A' to 'D' are 65 to 68, 'F' is 70, 'G' is 71.
			/// The first four repeat ITEM_TYPE's values 1 to 4.
			/// </summary>
			A = (byte)'A',
			B = (byte)'B',
			C = (byte)'C',
			D = (byte)'D',
			FOOD = (byte)'F',
			GLADIA = (byte)'G',
		}

		public enum PVP_TYPE : byte
		{
			SCOUT = 1,
			COMBAT,
			BATTLE
		}

		public enum POINT_CHANGE_TYPE : byte
		{
			/// <summary>
			/// Values are explicit and grouped in ranges (1-3, 12-18, 52-79, 100, 201-203); NONE is
			/// 255, the largest value a byte holds.
			/// </summary>
			PURCHASE = 1, // IOS 결제
			PURCHASE_REPEAT = 2, // IOS 결제
			PURCHASE_ADMIN = 3, // IOS 결제 [운영자용]
			BONUS = 12,
			EVENT = 13,
			ADMIN = 14, // 이벤트/보너스 [운영자용]
			DAILYGIFT = 15,
			COUPON = 16,
			GRADUATE = 17,
			REGISTER = 18,
			AGENTSHOP = 52, // 식당에서 캣 구매
			FAMEPOINTSHOP = 53, // 명예점수로 구매
			RESEARCH = 54, // 조사하기
			TRANSPORT = 55, // 전송소
			HUNTING = 56, // 사냥하기
			DISPATCH = 57, // 파견
			FATIGUE = 58, // 출항 피로도
			WORK = 59, // 작업
			RAID = 60, // 레이드
			QUEST = 61, // 퀘스트
			INVASION = 62, // 침공도전
			COMBAT = 63, // PVP 정찰비
			BATTLE = 64, // PVP 정찰비
			ITEMSHOP_BUY = 65, // 도구점 - 구매
			ITEMSHOP_SELL = 65, // 도구점 - 판매
			ITEMSHOP_REFRESH = 66, // 도구점 - 새로고침
			HUNTING_SLOT = 67, // 사냥 추가 슬롯
			DISPATCH_SLOT = 68, // 파견 추가 슬롯
			FAMEPOINT = 69, // 명예 포인트
			TIMEPOINT = 70, // 시간 포인트
			RAID_TICKET = 71,
			HOI = 72,
			BUILDING = 73, // 파괴된 건물 복구
			HAVENSIZE = 74, // 영지 확장비
			ITEM_ENHANCE = 75, // 장비 강화비
			PARTY_PLAY_DEFEND = 76, // 파티 도전- 방어북 연장시간
			PARTY_PLAY_ATTACK = 77, // 파티 도전- 공격횟수
			RECIPE = 78, // 레시피 정보보기
			PARTY_SHOP = 79, // 파티 교환소
			CANCEL = 100, // 취소 - 미사용
			EXPIRE = 201, // 만료 차감
			WITHDRAW = 202, // 운영자 임의 출금
			REFUND = 203, // 환불 구매 취소 포함
			NONE = 255,
		}

		public enum HAVEN_EXISTS
		{
			/// <summary>
			/// Each member is a single bit, so several can be combined with |.
			/// </summary>
			NONE = 0,
			ITEM_SHOP = 1 << 0,
			RAID = 1 << 1,
		}

		public enum MONSTER_BORN_TYPE : byte
		{
			NONE,
			MONSTER_BORN,
			AGENT_POSITION,
			MONSTER_REMAIN,
		}

		public enum ATTACK_TYPE : byte
		{
			E0_NONE = 0,
			E1_BEAT,
			E2_CHOP,
			E3_FIRE,
			E4_ICE,
			E5_LIGHTNING,
			E6_HOLY,
			E7_DARK,
			PHYSICAL,
			MAGIC,
			SPIRIT,
			UNIQUE,
			TEC_FIRE,
			TEC_WATER,
			TEC_LEAF,
			TEC_LIGHT,
		}

		public enum ATTACK_RANGE : byte
		{
			E0_NONE = 0,
			E1_SHORT,
			E2_MIDDLE,
			E3_LONG,
			E4_REAR,
			TANK,
			MELEE,
			RANGE,
			SUPPORT,
			ASSAULT,
			ZONE,
		}

		public enum PACKET_CODE
		{
			/// <summary>
			/// Members after NONE take consecutive implicit values, so inserting one in the middle
			/// renumbers every later code; the header asks that client and server keep the same
			/// enums.
			/// </summary>
			NONE = 0,
			APP_VERSION, // app/appVersion
			APP_INFO,	// app/appInfo
			AUTH_LOGIN, // auth/login
			AUTH_REGISTER, // auth/register
			ACTING_LIST, // act/list
			ACTING_FULL, // act/list
			MAIL_COUNT, // mail/count
			MAIL_LIST, // mail/list
			MAIL_FULL, // mail/read
			USER, // user
			USER_ITEM_LIST, // user/item_list
			USER_ITEM_FULL, // user/item_full
			RESEARCH_LIST, // user/research
			RESEARCH_FULL, // user/research
			RECIPE_CHECKED_LIST, // user/recipe
			HOI_LIST, // user/hoi
			HOI_FULL, // user/hoi_full
			QUEST_CLEAR_LIST, // user/quest_clear
			QUEST_CLEAR_FULL, // user/quest_clear
			TRANSPORT_FEE_DURATION, //user/transport_fee_duration
			TRANSPORT_LIST, // user/transport
			TRANSPORT_FULL, // user/transport
			AGENT_PRODUCT_FULL, // product/agent_product
			AGENT_FAMEPOINT_PRODUCT_FULL, // product/fame_product
			AGENT_PRODUCT_LIST, // product/agent_list
			AGENT_PRODUCT_PREVIEW_FULL, // product/agent_list
			AGENT_FAMEPOINT_PRODUCT_LIST, // product/fame_list
			FAMEPOINT_PRODUCT, // product/fame_product
			RAID_LIST, // raid/list
			RAID_FULL, // raid
			RAID_RANGKING_FULL, // raid/rank
			RAID_HAVEN_FULL, // raid/enemy_haven
			RAID_NEAR,
			RESULT_PAYTRANSPORT_TIMECUT,
			SERVICE_STOP, //server/service_stop
			SERVICE_STOPPED, //server/service_stopped
			SPHERE_MONTHLY_FULL, // sphere/monthly
			AGENT_SHOP_NEXT_REFRESH_DT,
			STATIC_DATA, // client/static_data
			ERROR_DATA, // client/error_data
			GALLERY_FULL, // sns/gallery_full
			GALLERY_LIST, // sns/gallery_list
			SPHERE_PRICE_LIST, // sphere/price_list
			HAVEN_LIST,
			SPHERE_VALID_FULL, // sphere/valid
			BILLING_PRODUCT_FULL, // billing/product_full
			BILLING_REWARD, // billing/reward
			BILLING_REWARD_REPEAT, // billing/reward_repeat
			BILLING_HISTORY, // billing/history_list
			SCRIPT_UNREAD_FULL, // script/unread
			SCRIPT_UNREAD_LIST, // script/unread_list
			SCRIPT_FULL, // script/load
			PVP_SCOUT_PRICE, // pvp/scout_price
			PVP_COMBAT_PRICE,
			PVP_BATTLE_PRICE,
			PVP_SCOUT_RESULT, // pvp/scout_result
			PVP_SHIP_BATTLE_FULL, //pvp/ship_battle
			PVP_SHIP_BATTLE_HISTORY, // pvp/battle_history
			PVP_SHIP_BATTLE_RESULT, // pvp/battle_result
			PVP_LOG_LIST,
			PVP_TICKET_FULL,
			SHIP_REPAIR_PRICE,
			PVP_IS_ATTACKED, // pvp/is_attacked
			PUSH_ENABLED, // push enabled state changed
			NEED_APP_RESTART, // need restart app

			EVENT_CODE_USED,
			GIFT_DAILY, // sns/gift_daily
			HAVEN_RESIZE_PRICE,
			BILLING_CHECK, // billing/check
			ITEM_ENHANCE_PRICE,

			// party
			PARTY_BEST_FULL,
			PARTY_NEAR_FULL,
			PARTY_HISTORY_LIST,
			PARTY_HISTORY_UNREAD_COUNT,
			PARTY_USER,
			PARTY_SHOP_PRODUCT_FULL,
			PARTY_SHOP_REWARD,
			GLADIA_UNEQUIP_PRICE,

			// 에러 메시지용
			POPUP,
			TOAST,

			// 친구
			FRIEND_FULL,
			FRIEND_INVITE_FULL, // 보낸 요청
			FRIEND_INVITED_FULL, // 받은 요청
			FRIEND_INFO,
			FRIEND_RAID_FULL,
			FRIEND_SEARCH_FULL,

			// user/global info (CAUser.ParseServerData)
			Sv_G_userProfile,
			Sv_G_saveUserResearches,
			Sv_G_resetUserResearches,
			Sv_G_zSaveAndContinueService,
			Sv_G_getItems,
			Sv_G_user_mail_unread_count,
			Sv_G_getHavenAll,
			Sv_G_setQuestCounts,
			Sv_G_userZeroClear,
			Sv_G_setHolds,
			Sv_G_getHolds,
			Sv_G_getOperationCompletes,
			Sv_G_getOperations,
			Sv_G_getMoveOperationCompletes,
			Sv_G_getMoveOperations,
			Sv_G_getScripts,
			Sv_G_syncronizeScripts,
			Sv_G_get_pvp_revenge_ticket,
			Sv_G_pvp_update,
			Sv_G_get_daily_gifts,
			Sv_G_bout_history_unread_count,
			Sv_G_get_friends_num,
			Sv_G_getFriends,

			// bout
			PVP_BOUT_USER_PARTY_LIST,
			PVP_BOUT_RANKING_TOP,
			PVP_BOUT_RANKING,
			PVP_BOUT_TICKET_REWARD_COUNT,
			PVP_BOUT_RECORD,
			PC_PVP_JOIN_PARTY_SHIP_LIST,
			PC_PVP_JOIN_PARTY_HISTORY_LIST,
			PC_PVP_JOIN_PARTY_FIANL_SHIP_LIST,
			WIN_REWARD,

			PvpHistoryRoot, // pvp/history/defence
			Push_Info, // user/push/info
			SPHERE, // user/sphere/list
			Result_Request_BuyProduct, // billing/check_product
			LIST_DEPOSIT, // product/agent_list
			CASHOP_AGENT_RESTORE, // agent/restore
			HAVENAGENT_GRADUATE_INFO, // agent/graduate_info
			HAVENAGENT_ITEM_USE_RESULT_ARR_EFFECT, // use/effect_item
			ION_WEAR_ITEM,
			ANS_COACH_UPGRADE,
			INDEX_DATA_OBJECT_0, // trade/simple
			SHOP_TRADE_INFO,
			SHOP_TRADE_PRODUCT_LIST_ROTATE,
			SHOP_TRADE_PRODUCT_LIST_CHANGE,
			orbits,
			worldorbits,

			///////////////////////////////////////////////////////
			HAVEN_PACKET = 10000,
			HAVEN_DATA, // act/enter
			ACT_PLAY_RESULT, // act/play
			AGENT_LIST, // agent/list
			AGENT_FULL, // agent
			AGENT_QUEUE_LIST,
			AGENT_QUEUE_FULL,
			AGENT_SLOT_PRICE,
			GLADIA_SLOT_PRICE,
			AGENT_STAT_UPGRADE, // agent/stat_upgrade
			BUILDING_LIST, // building/list
			BUILDING_FULL, // building
			COCOON_LIST, // cocoon/list
			COCOON_FULL, // cocoon
			DISASTER_LIST, // Disaster List
			DISPATCH_ACT_ID, // dispatch/start
			DISPATCH_FULL, // dispatch/list
			DISPATCH_RESULT, // dispatch/end
			DISPATCH_FAIL, // dispatch/cancel
			HOL_ITEM_LIST, // hol/item_list
			HOL_ITEM_FULL, // hol/item_full
			HUNTING_ACT_ID, // hunting/start
			HUNTING_FULL, // hunting/list
			HUNTING_RESULT, // hunting/end
			HUNTING_FAIL, // hunting/cancel
			ITEM_SHOP, // itemshop
			ITEM_USE_EFFECT, // use/effect_item
			ITEM_USE_EFFECT_FULL, // use/effect_full
			ITEM_SHOP_PRODUCT_LIST, // product/item_list
			ITEM_SHOP_PRODUCT_FULL, // product/item_full
			INVASION_COMPLETE,
			INVASION_LIST, // invasion/list
			INVASION_FULL, // invasion/list
			INVASION_STAGE, // invasion/stage_full
			INVASION_PENALTY_LIST, // invasion/penalty
			QUEST_FULL, // quest
			QUEST_REPLAY_FULL,
			SHIP_LIST, // ship/list
			SHIP_FULL, // ship/reload
			STORAGE, // user/recalc_storage
			TEMPLATE_QUEST_REQUIE_LIST,	// template/quest_require
			TURN_RESULT, // turn/force
			RESULT_PAYACT_TIMECUT,
			RESULT_PAYWORK_TIMECUT,
			RESULT_PAYWORK_TIMECUT_LIST,
			WORKED_LIST,
			WORKING_LIST,
			WORKING_FULL,
			PURCHASED_AGENT_ID, // agent_hospital/result_purchase
			SHIP_ITEM_FULL, // ship/item
			AGENT_GRADUATE_REWARD, // agent/graduate
			HAVEN_MESSAGE_FULL,
			ACT_ID_TID,
			ACTIVE_SKILL_RESULT, // agent/active_skill
			AGENT_INJURY_REPAIR_NYANG, // item/cal_injury_repair_nyang
			ITEM_ENHANCE_BEFORE, // agent/item_enhance_before
			PARTY_FULL,
			PARTY_LIST,
			GLADIA_LIST, //agent/gladia_list
			GLADIA_FULL, //agent/gladia
			_MAX_ // 10060,
				  //////////////////////////////////////////////////////
		}

		#region Device

		/// <summary>
		/// Name lookup ignores case. Null, empty or unknown text makes Enum.Parse throw, which is
		/// turned into NONE. Numeric text such as "5" parses too, even to a value no member has.
		/// </summary>
		public static PACKET_CODE GetPacketCode(string packetCode)
		{
			try
			{
				return (CONSTANT.PACKET_CODE)System.Enum.Parse(typeof(CONSTANT.PACKET_CODE), packetCode, true);
			}
			catch (System.Exception)
			{
				return PACKET_CODE.NONE;
			}
		}

		#endregion
	}
}
