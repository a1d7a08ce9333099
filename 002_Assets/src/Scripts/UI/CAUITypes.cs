using UnityEngine;
namespace CA {
	/// <summary>
	/// Resource paths for shared textures.
	/// </summary>
	public static class CATexture {
#region PathUtils.BLANK
		public const string BLANK_ICON = "UICommon/Blank/Blank_icon";
		public const string BLANK_ICON_SKILL = "UICommon/Blank/Blank_icon_skill";
		public const string BLANK_ICON_AGENT = "UICommon/Blank/img_empty_repre_agent";
#endregion
#region PathUtils.CROWN
		public const string RANK_CROWN_1 = "Image/Rank/LaurelCrown_Rank1";
		public const string RANK_CROWN_2 = "Image/Rank/LaurelCrown_Rank2";
		public const string RANK_CROWN_3 = "Image/Rank/LaurelCrown_Rank3";
#endregion
	}
	namespace Act {
		public static class ACConst {
			/// <summary>
			/// Top 60 and bottom -180 span 240 units.
			/// </summary>
			public const int KEEP_THE_LIMIT_TOP = 60;
			public const int KEEP_THE_LIMIT_BOTTOM = -180;
			public const int KEEP_THE_GAP_Y = 55;
			public const float KEEP_THE_GAP_ADD_PER_FRAME = 1f;

			public const int SPAWN_Y = -80;
			public const double MAX_EL_REGIST = 0.99;

			public const float RATE_PUSH_GUARD_OR_SUPERARMOR = 0.2f;
		}
		public static class ACJSON {
			/// <summary>
			/// Integer used as the NULL marker; a real value equal to it cannot be told apart.
			/// </summary>
			public const int NULL = -931278;
		}
		/// <summary>
		/// Modes are numbered in blocks of ten: 1-3, 11-12 and 21.
		/// </summary>
		public static class ACMODE {
			public const byte NONE =  0;
			public const byte QUEST = 1;
			public const byte INVANDE = 2;
			public const byte RAID = 3;

			public const byte WAR_THIEF = 11;
			public const byte WAR_TOTAL = 12;

			public const byte BOUT = 21;
		}

		public delegate void ChrFactorFunction(GActObject.GAOFactor of);
		
		/// <summary>
		/// SK1 to SK8 are the consecutive values 6 to 13, so the SK number is the value minus 5.
		/// </summary>
		public enum AI_PATTERN {
			NORMAL = 0,
			RUN_AWAY = 1,
			DASH_BACK = 2,
			HEAD_DIS = 3,
			KEEP_DISTANCE = 4,
			DEFENCE = 5,
			SK1 = 6,
			SK2 = 7,
			SK3 = 8,
			SK4 = 9,
			SK5 = 10,
			SK6 = 11,
			SK7 = 12,
			SK8 = 13,
			KEEP_GUARD = 14,
			DASH_FRONT = 15,
			DASH_LEFT = 16,
			DASH_RIGHT = 17,
			ATTACK_FORCED = 18,
			FEAR = 19,
		}

		public enum BACK_DASH_METHOD {
			BACK = 1,
			FRONT = 2,
			LEFT = 3,
			RIGHT = 4,
		}

		/// <summary>
		/// Values 1 and 2 are not defined.
		/// </summary>
		public enum IMPACT_TYPE {
			Normal = 0,
			Fly = 3,
			Upper = 4,
		}

		public enum EFFECT {
			BOTTOM_SMASH = 0,
			BLUNT = 1,
			SLASH = 2,
			FIRE = 3,
			ICE = 4,
			ELECTRIC = 5,
			LIGHT = 6,
			DARK = 7,
			DUST_LAND	 = 8,
			DUST_BACK	 = 9,
			HEMORRHAGE	 = 10
		}

		public static class STATE {
			public const int NormalAlive = 0;
			public const int Hide = 1;
			public const int Die = 2;
			public const int BackDash = 3;
			public const int ClearMove = 4;
			public const int Sleep = 5;
		}

		public static class SUB_ACTION {
			public const int NORMAL = 0;		
			public const int RUSH = 1;
			public const int CHARGE = 2;	
		}
	}

	namespace App {
		public static class CASpineCommon {
			public const string FX_BUILD_BURNING = "Effect/EF20024";
		}
	}

	/// <summary>
	/// UI에 쓰이는 정렬 방식
	/// </summary>
	public enum AgentSort {
		NONE,
		POWER,
		LV,
		DPS,
		DEF,
		HP,
	};

	/// <summary>
	/// 장비 쓰는 정렬 방식
	/// </summary>
	public enum EquipSort {
		/// <summary>
		/// Values follow declaration order, so inserting a member shifts every later value.
		/// </summary>
		SCORE,	// 점수
		ID,		// 번호
		DPS,	// DPS
		TECH,	// 회피치
		DEF,	// 방어력
		HP,		// HP
	};

	/// <summary>
	/// 아이템 타입
	/// </summary>
	public enum CAItemType {
		/// <summary>
		/// Values are explicit, from 0 to 27. Each raw resource is its refined one plus 4, for
		/// example rscA 7 and rscA_raw 11.
		/// </summary>
		none = 0,
		nyang = 1,		// 재화
		sphere = 2,		// 스피어
		food = 3,		// 식량
		point_fame = 4,
		point_time = 5,	// 시간 포인트
		point_challenge = 6,// 모험 포인트
		rscA = 7,		// 보르카
		rscB = 8,		// 오스트론광
		rscC = 9,		// 디굼
		rscD = 10,		// 느로릴룸
		rscA_raw = 11,	// 원석 보르카
		rscB_raw = 12,	// 원석 오스트론광
		rscC_raw = 13,	// 원석 디굼
		rscD_raw = 14,	// 원석 느로릴룸

		agent = 15,		// 요원
		agent_group = 16,// 요원 단체
		building = 17,
		cocoon = 18,
		gladia = 19,	// 그라디아
		item_canon = 20,
		item_equip = 21,// 아이템
		item_material = 22,// 아이템 재료 (퀘스트 클리어용)
		item_use = 23,	// 상용품
		research = 24,	// 리서치
		ship = 25,		// 함선
		quest_clear = 26, // 퀘스트 클리어 타입
		fatigue = 27	//피로도
	};

	/// <summary>
	/// 요원 스킬 타입
	/// </summary>
	public enum CASkillType {
		/// <summary>요원 기본공격을 그냥 스킬에 포함시켜 처리</summary>
		none = 0,
		/// <summary>요원 매니저 스킬</summary>
		manager = 1,
		/// <summary>요원 패시브 스킬</summary>
		passive= 2,
		/// <summary>요원 액티브 스킬</summary>
		active = 3,
	};

	/// <summary>
	/// 소속그룹 고유번호
	/// </summary>
	public enum BUILD_TGROUP {
		/// <summary>
		/// Members after NONE get 1 to 16 by position, so reordering changes their values.
		/// </summary>
		NONE = 0,
		HOL,
		HOSPITAL,
		HOUSE,
		FORGE,
		WORKSHOP,
		POST,
		LAB,
		HANGAR,
		DOCKYARD,
		REFINERY_A,
		REFINERY_B,
		REFINERY_C,
		REFINERY_D,
		BUILDER,
		BANK,
		STORAGE,
	};

	/// <summary>
	/// 리서치 상태
	/// </summary>
	public enum ResearchStatus {
		/// <summary>
		/// Numbered 0 to 5 in order, as the s0 to s5 prefixes show.
		/// </summary>
		s0_no_view,	//표시 안함
		s1_cannot_do,//시작 불가(선행 조건 미충족)
		s2_no_have_price,//클릭 시 리소스 부족 메세지 표시
		s3_excuteable,//실행 가능
		s4_progress,//진행 중
		s5_complete//완료
	};

	/// <summary>
	/// 공정(건설, 생산) 진행 상태
	/// </summary>
	public enum WorkStatus {
		/// <summary>완료됨</summary>
		completed,
		/// <summary>진행 중</summary>
		in_progress,
		/// <summary>
		/// Gets value 2, after completed (0) and in_progress (1).
		/// </summary>
		ready_to_complete,
	};

	namespace UI {
		public static class CAButtonPrefab {
			public const string PREFAB_ATLAS 	= "UICommon/Button/Images/Atlas_Buttons";
			public const string MID_BLUE_151x63 = "UICommon/Button/btn_mid_blue_151x63";
			public const string MID_RED_153x63 	= "UICommon/Button/btn_mid_red_153x63";
			public const string MID_YELLOW_154x63 = "UICommon/Button/btn_mid_yellow_154x63";
			public const string BLUE_147x81 	= "UICommon/Button/button_blue_147x81";
			public const string YELLOW_145x79 	= "UICommon/Button/btn_yellow_145x79";
			public const string GOLD_316x72 	= "UICommon/Button/button_gold_316x72";
			public const string SMALL 			= "UICommon/Button/button_small";
			public const string SMALL_RED_124x41	= "UICommon/Button/btn_small_red_124x41";
			public const string SMALL_BLUE_124x41	= "UICommon/Button/btn_small_blue_124x41";
			public const string TOGGLEACTIVE_117x38	= "UICommon/Button/btn_toggleactive_117x38";
			public const string MEMBERSELECT_102x114= "UICommon/Button/btn_memberselect_102x114";
			public const string SMALL_YELLOW_124x41 = "UICommon/Button/btn_small_yellow_124x41";
		}
		/// <summary>
		/// Integer percentage, readable and settable.
		/// </summary>
		internal interface IDisplayPercent {
			void SetPer(int iPer);
			int GetPer();
		}
		public interface ICAAgentSetable {
			void SetAgent(CAUO_Agent ag);
			/// <summary>
			/// The interface exposes only the setter.
			/// </summary>
			bool isSelected { set; }
		}
		public interface IHaveSubWindow {
			CAUIWindow RemoveSubWindow();
		}
	}
}
