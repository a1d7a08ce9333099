/*
 * Holds the battle state of one character and the per-frame bookkeeping that acts on it. An
 * instance comes from CreateAsQuestAgent, CreateAsEnemyStamp, CreateAsSummon or Clone, and its
 * stats are then layered: InitByAD_AGENT takes server data, InitForQuestStamp stores a quest spec,
 * and InitSpec applies the action file spec, then the quest spec, then PVP HP scaling, and refills
 * the gauges. The current action lives in the linked CsCharacterController, so every nowAction
 * query reads chaCon and falls back to IDLE without it. Buffs and passives feed factor_value
 * through RefreshFactorValues, which AddBuff and RemoveBuff rerun before raising
 * EVENT_CHANGE_BUFF.
 */
using System;
using System.Collections.Generic;
using CA.GActData;
using CA.GActObject;
using Zenbenia;
using Zenbenia.Unity;
using UnityEngine;

namespace CA.Act
{
	/// <summary>
	/// 전투 캐릭터 한 명의 상태 : 능력치, 생명력/가드/슈퍼아머, 위치와 밀림, 동작, 스킬 쿨, 버프와 패시브, 소환, AI 패턴.
	/// 화면의 오브젝트(CsCharacterController)는 chaCon, 스파인은 spiCon.
	/// </summary>
	public class ChrState : EventDispatcher
	{
		/// <summary>
		/// Dispatched after every successful AddBuff or RemoveBuff, once the factor values have
		/// been recomputed.
		/// </summary>
		public const string EVENT_CHANGE_BUFF = "OnChangeBuff";

		/// <summary>
		/// Size of every per-skill array; skill indexes run 0 to 7, and GetSKUseable, SetSkillCool
		/// and InitSkillCoolByADSkill reject anything outside that range.
		/// </summary>
		public const int MAX_SKILL = 8;
		/// <summary>
		/// AddUltiGauge fills only slots 0 to 2, matching the three cases GetSKIsUlti can answer
		/// true for.
		/// </summary>
		public const int COUNT_ULTI = 3;
		public const int BACK_DASH_FRAME_MAX = 31;
		public const int DOWN_KEEP_TIME_MAX = 40;
		public const int GUARD_ON_FRAME_SET = 10;
		/// <summary>
		/// Frames the hpNow setter loads into redStopFrame on HP loss; UpdateGameProcess counts it
		/// down by one per frame.
		/// </summary>
		public const int RED_STOP_FRAME = 30;
		/// <summary>
		/// Summon lifetime when the summon data has no time formula: about 1.07 billion frames, so
		/// such a summon does not expire in practice.
		/// </summary>
		public const int SUMMON_ALIVE_FRAME_DEFAULT = int.MaxValue / 2;
		/// <summary>
		/// MoveXByStrongPush multiplies push by this each frame, so a push of 10 becomes 7, then
		/// 4.9, then 3.43.
		/// </summary>
		public const float PUSH_FRICTION = 0.7f;

		/// <summary>
		/// 캐릭터 종류
		/// </summary>
		public static class TidType
		{
			/// <summary>
			/// Values stored in tid_type; IsAgent and is_tid_type_war_npc compare against them.
			/// </summary>
			public const int NONE = 0;
			public const int AGENT = 1;
			public const int MOB = 2;
			public const int TROOP = 3;
			public const int BUILD = 4;
			public const int SUMMON = 5;
		}

		/// <summary>
		/// 예약된 동작(스킬, 백대시). 지금 쓸 수 없을 때 예약해 두었다가 쓸 수 있게 되면 실행한다.
		/// </summary>
		public class ActionReserve
		{
			/// <summary>
			/// An ACTION constant to run once the character can act again.
			/// </summary>
			public readonly int act;

			public ActionReserve(int i_act)
			{
				act = i_act;
			}
		}

		/// <summary>
		/// 버프/패시브에서 더해지는 값 (ACCalculator 의 Dps, Tech 에 더해진다)
		/// </summary>
		public class FactorValue
		{
			/// <summary>
			/// Sums rebuilt from fx_always formulas on every RefreshFactorValues; sk_cool_add_per
			/// is a percent read by InitSkillCoolByADSkill.
			/// </summary>
			public int dps;
			public int tech;
			public int sk_cool_add_per;

			/// <summary>
			/// Called first in RefreshFactorValues so the sums are rebuilt rather than piled onto
			/// old values.
			/// </summary>
			public void Clear()
			{
				dps = 0;
				tech = 0;
				sk_cool_add_per = 0;
			}
		}

		#region identity
		public long ID_agent_from_server;
		public int GID;
		public int stageId;
		public string tid = string.Empty;
		public int tid_type = TidType.NONE;
		public string name = string.Empty;
		public string imgName = string.Empty;
		public string spineFileName = string.Empty;
		public string tribe = string.Empty;
		public AD_AGENT agentServerData;
		public Dictionary<string, AD_Skill> SkillDic;
		/// <summary>
		/// Four entries; InitByAD_AGENT replaces the array with the server one or a fresh zeroed
		/// one, and Clone gives each copy its own.
		/// </summary>
		public int[] injury = new int[4];
		public bool isTroop;
		public bool isBuild;
		public bool isBoss;
		/// <summary>
		/// True until a Create method runs; isAlive, IsInPrepare and isEnableHeal all require it to
		/// be false.
		/// </summary>
		public bool empty = true;
		public bool enemy;
		/// <summary>
		/// Starts as Hide, which keeps isAlive false until the character is put on the field.
		/// </summary>
		public int state = STATE.Hide;
		#endregion

		#region spec
		public int level = 1;
		public int tier = 1;
		public int dps;
		public int def;
		public int tech;
		public int hpMax;
		public int weight;
		public float moveSpeed;
		public int attackRange;
		public int size = 1;
		public int elementAttackType;
		/// <summary>
		/// Seven element slots; GetElRegist maps element numbers 1 to 7 onto indexes 0 to 6.
		/// </summary>
		public int[] elementResistance = new int[7];
		public int criticalAtk;
		public int criticalSk;
		public int criticalDefAtk;
		public int criticalDefSk;
		public int criticalRate;
		public int cognition;
		/// <summary>
		/// Raw stats hold the base values; InitByAD_AGENT falls back to the plain stat when the
		/// server sends 0, and ApplySpec sets both together.
		/// </summary>
		public int RawDps;
		public int RawDef;
		public int RawHp;
		public int RawTech;
		/// <summary>
		/// Type strings checked by HasImmune; the entry "cc" covers every crowd control flag of a
		/// buff.
		/// </summary>
		public string[] immune;
		public bool skillGuardBreak;
		public int antPulLv;
		/// <summary>
		/// -1 means unset; otherwise InitSpec forces superArmorMax to this value after all specs
		/// are applied.
		/// </summary>
		public int fixedSuperArmor = -1;
		public FactorValue factor_value = new FactorValue();
		#endregion

		#region summon
		public int summonSpecId;
		public int summonSpecId2;
		public int summonSpecId3;
		public int summonAiId;
		public int summonRandomX;
		public int summonPositionX;
		/// <summary>
		/// The owner a summon was created for; CreateAsSummon also copies its GID and attack
		/// element.
		/// </summary>
		public ChrState cs_summoner;
		public string name_summon;
		public int frame_summon_alive;
		/// <summary>
		/// Set only by CreateAsSummon; Clone carries it over through MemberwiseClone.
		/// </summary>
		private bool _is_summoned;
		#endregion

		#region gauges
		/// <summary>
		/// Backing field for hpNow; writing through the property keeps the clamp and the HP change
		/// timers, while ResetGauges writes it directly and skips them.
		/// </summary>
		private int _hpNow;
		/// <summary>
		/// Trailing HP value: the hpNow setter raises it on heals and UpdateGameProcess lifts it to
		/// current HP whenever it falls below.
		/// </summary>
		public float redNow;
		public int redStopFrame;
		/// <summary>
		/// Reset to 0 by the hpNow setter on any real HP change, up or down.
		/// </summary>
		public int hpChangeFrame = 200;
		public int guardMax;
		public int guardNow;
		public int guardOnFrame;
		public int keepGuardTime;
		public float superArmorMax;
		public float superArmorNow;
		/// <summary>
		/// While above 0 the super armor counts as broken; Update_SuperArmorState counts it down
		/// and refills superArmorMax when it reaches 0.
		/// </summary>
		public int stiffStateFrame;
		public int mpMax;
		public int mpNow;
		public int[] ultiGaugeMax = new int[MAX_SKILL];
		public int[] ultiGaugeNow = new int[MAX_SKILL];
		public int ultiGaugeNotUpFrame;
		/// <summary>
		/// Full cooldown length in frames per skill; skill_CoolTimeNow holds the frames left,
		/// skill_CoolTimeComp flips true when that reaches 0, and sk_blocked disables a slot in
		/// GetSKUseable.
		/// </summary>
		public int[] skill_CoolTime = new int[MAX_SKILL];
		public int[] skill_CoolTimeNow = new int[MAX_SKILL];
		public bool[] skill_CoolTimeComp = new bool[MAX_SKILL];
		public bool[] sk_blocked = new bool[MAX_SKILL];
		#endregion

		#region position, push
		public float x;
		public float y;
		/// <summary>
		/// Height above ground; above 1 the character counts as airborne in SetPush and
		/// isEnableBackDash.
		/// </summary>
		public float air;
		public float backDashAir;
		public float nowHoldingX;
		public float nowHoldingY;
		/// <summary>
		/// x is the half width used by x_left, x_right and KeepTheMapLimit; y doubled is the head
		/// height when no exData is set.
		/// </summary>
		public Vector2 damageRange = new Vector2(25f, 85f);
		public float scale = 1f;
		public float scaleAdd;
		public float scaleInStage = 1f;
		public float spineZ;
		public float spriteRotate;
		public float spriteRotateBefore;
		/// <summary>
		/// Facing; AddX moves along it and the attacker overload of AddPush pushes along the
		/// attacker's facing.
		/// </summary>
		public bool leftView;
		/// <summary>
		/// Horizontal ground push per frame, decayed by MoveXByStrongPush.
		/// </summary>
		public float push;
		public float push_aerial_x;
		public float push_aerial_y;
		/// <summary>
		/// Cleared by every airborne hit in SetPush; OnAerialDownEnd turns it into bounce height,
		/// capped at 25.
		/// </summary>
		public int bound_air;
		public float bound_push;
		public float bound_upper;
		/// <summary>
		/// Counts airborne hits taken; SetPush adds one each time.
		/// </summary>
		public int count_aerial_pulsed;
		public int nowDownFrame;
		public int downKeepTime;
		public int backDashFrame;
		public bool backForDropReservation;
		public int backForDrop = 100;
		public bool jumpSpawn;
		public int jumpSpawnFrame;
		public bool fadeSpawn;
		public int fadeSpawnFrame;
		/// <summary>
		/// Pulling fields are set together by SetPullingStun, which also drops any earlier pullingX
		/// list.
		/// </summary>
		public ChrState pullingAttacker;
		public int pullingRestFrame;
		public int pullingMaxFrame;
		public int pullingNowFrame;
		public List<int> pullingX;
		#endregion

		#region action
		public int coolTimeAI;
		public int stiffTime;
		public int frameImmortal;
		public int frameDisableControl;
		public int frame_ai_sk_block;
		public int normalAttackTurn = 1;
		public int normalAttackResetFrame;
		/// <summary>
		/// -1 means no pause; SetPauseTime sets it and pauseTimeFrameMax to the same length.
		/// </summary>
		public int pauseTimeFrame = -1;
		public int pauseTimeFrameMax = -1;
		public bool pauseTimeFirst;
		public float vibFrame;
		public int dieFrame;
		public int thisFrameDamageDisable = -1;
		public bool fxRemoveRequestAll;
		public bool nowGuardException;
		public ChrState provoker;
		public int provokeRestFrame;
		/// <summary>
		/// Clone gives each copy an empty list of its own.
		/// </summary>
		public List<int> LogIdDamaged = new List<int>();
		/// <summary>
		/// Hits landed per frame event of the current action; ResetHitCount clears the entries of
		/// one action so it can hit again.
		/// </summary>
		private Dic<FRAME_EVENT, int> _hit_count = new Dic<FRAME_EVENT, int>();
		private Dic<FRAME_EVENT, int> _damage_id = new Dic<FRAME_EVENT, int>();
		/// <summary>
		/// One reserved action at a time; SetReserveAction replaces any earlier one.
		/// </summary>
		private ActionReserve _reserve;
		/// <summary>
		/// Frames left in the current floor damage tick, counted down in UpdateGameProcess.
		/// </summary>
		private int _frame_damage_foe;
		#endregion

		#region AI
		/// <summary>
		/// Reset to NORMAL by ClearPattern, and by UpdateAIPatternCoolDecrease when any pattern's
		/// doTimeRemain runs out.
		/// </summary>
		public AI_PATTERN nowPattern = AI_PATTERN.NORMAL;
		/// <summary>
		/// When null, autoAtk and autoMove both answer true.
		/// </summary>
		public AiPattern pattern;
		public bool useWarAI;
		#endregion

		#region objects
		public GameObject motherObj;
		public CsCharacterController chaCon;
		public CsSpine spiCon;
		public ExData exData;
		/// <summary>
		/// -1 until SetSlotNumber runs.
		/// </summary>
		public int slotNumber = -1;
		public bool hasSettedToSlot { get; private set; }
		/// <summary>
		/// Set by MarkToEnd; once true IsInPrepare answers false.
		/// </summary>
		public bool hasDestroy { get; private set; }
		/// <summary>
		/// RemoveBuffCC uses this stored AC; InitGameObject always stores its argument, while
		/// InitByAD_AGENT and InitSpec store it only when it is not null.
		/// </summary>
		private AC _ac;
		#endregion

		#region factors
		/// <summary>
		/// Util_RunChrFactors visits passives before buffs, in list order.
		/// </summary>
		public List<GAOBuff> buff = new List<GAOBuff>();
		public List<GAOPassive> passive = new List<GAOPassive>();
		/// <summary>
		/// Flipped by TogglePassiveSkillsOnStartBuff rather than set.
		/// </summary>
		public bool HasProcPassiveSkillsOnStartBuff { get; private set; }
		#endregion

		private string _tid_group;
		/// <summary>
		/// Kept by InitForQuestStamp and applied by InitSpec after the action file's spec, so its
		/// values win.
		/// </summary>
		private Spec _spec_quest;

		#region create
		/// <summary>
		/// idx becomes both GID and stageId; stats come later from InitByAD_AGENT or InitSpec.
		/// </summary>
		public static ChrState CreateAsQuestAgent(int i_state, int idx)
		{
			ChrState cs = new ChrState();
			cs.state = i_state;
			cs.empty = false;
			cs.enemy = false;
			cs.GID = idx;
			cs.stageId = idx;
			cs.tid_type = TidType.AGENT;
			return cs;
		}

		/// <summary>
		/// A sleeping enemy template; Clone makes the copies that go into battle.
		/// </summary>
		public static ChrState CreateAsEnemyStamp()
		{
			ChrState cs = new ChrState();
			cs.state = STATE.Sleep;
			cs.empty = false;
			cs.enemy = true;
			cs.tid_type = TidType.MOB;
			return cs;
		}

		/// <summary>
		/// 소환수. 능력치는 소환 데이터의 식을 소환자에 대해 계산한 값.
		/// </summary>
		public static ChrState CreateAsSummon(GADSummon sm, ChrState cs_owner, bool bPlayer, GAOFactor f)
		{
			// Returns null for missing summon data or an empty tid, so callers must check the
			// result.
			if (sm == null || string.IsNullOrEmpty(sm.tid))
			{
				return null;
			}
			// The time formula is evaluated against the owner; without one the summon gets
			// SUMMON_ALIVE_FRAME_DEFAULT.
			int i_frame_alive = sm.time != null ? sm.time.Caculate(cs_owner, f, true) : SUMMON_ALIVE_FRAME_DEFAULT;
			// HP comes from the formula, else the owner's hpMax, else 1 when there is no owner.
			int i_hp = sm.hp != null ? sm.hp.Caculate(cs_owner, f, true) : (cs_owner != null ? cs_owner.hpMax : 1);
			// Math.Max keeps the HP handed to GAOSummon at least 1, so a formula result of 0 or
			// less gives a 1 HP summon.
			GAOSummon so = new GAOSummon(i_frame_alive, Math.Max(i_hp, 1), sm, cs_owner, f);

			ChrState cs = new ChrState();
			cs.empty = false;
			cs.enemy = !bPlayer;
			cs.state = STATE.Hide;
			cs.tid = sm.tid;
			cs.tid_type = TidType.SUMMON;
			cs._is_summoned = true;
			cs.cs_summoner = cs_owner;
			cs.name_summon = sm.limit_name;
			// Lifetime and all stats below are read back from the GAOSummon object rather than
			// from the local values.
			cs.frame_summon_alive = so.frame_alive;
			// Every summon gets the same stageId, and a GID shared with its owner, or 0 without
			// one.
			cs.stageId = 9999;
			cs.GID = cs_owner != null ? cs_owner.GID : 0;
			cs.tier = so.tier;
			cs.level = so.lv;
			cs.dps = so.dps;
			cs.tech = so.tech;
			cs.def = so.def;
			// Raw stats are set equal to the live ones, since a summon has no separate base
			// values.
			cs.RawDps = so.dps;
			cs.RawTech = so.tech;
			cs.RawDef = so.def;
			cs.RawHp = so.hp;
			cs.hpMax = so.hp;
			cs.criticalAtk = so.cri_atk;
			cs.criticalSk = so.cri_sk;
			cs.criticalDefAtk = so.cri_def_atk;
			cs.criticalDefSk = so.cri_def_sk;
			cs.criticalRate = so.cri_rate;
			cs.elementAttackType = cs_owner != null ? cs_owner.elementAttackType : 0;
			// Passives are added before HP is set, at quality 0.
			cs.AddPassives(so.passive, 0);
			// Set last so the setter clamps to the final hpMax; since _hpNow starts at 0 this
			// counts as a heal, so hpChangeFrame becomes 0 and redNow rises to hpMax.
			cs.hpNow = cs.hpMax;
			return cs;
		}

		/// <summary>
		/// 같은 스탬프에서 적을 여러 번 만들 때 쓰는 복사본. 목록과 배열은 따로 갖는다.
		/// </summary>
		public ChrState Clone()
		{
			// A shallow copy: chaCon, exData, SkillDic, immune, agentServerData and other
			// references stay shared with the source unless replaced below.
			ChrState cs = (ChrState)this.MemberwiseClone();
			// The inherited invoker reference is cleared so the clone does not share it with the
			// source.
			cs.invoker = null;
			cs.elementResistance = (int[])elementResistance.Clone();
			cs.injury = injury != null ? (int[])injury.Clone() : null;
			cs.ultiGaugeMax = (int[])ultiGaugeMax.Clone();
			cs.ultiGaugeNow = (int[])ultiGaugeNow.Clone();
			cs.skill_CoolTime = (int[])skill_CoolTime.Clone();
			cs.skill_CoolTimeNow = (int[])skill_CoolTimeNow.Clone();
			cs.skill_CoolTimeComp = (bool[])skill_CoolTimeComp.Clone();
			cs.sk_blocked = (bool[])sk_blocked.Clone();
			// Pulling, hit counts, damage ids and any reserved action start fresh in the copy.
			cs.pullingX = null;
			cs._hit_count = new Dic<FRAME_EVENT, int>();
			cs._damage_id = new Dic<FRAME_EVENT, int>();
			cs._reserve = null;
			cs.buff = new List<GAOBuff>();
			cs.passive = new List<GAOPassive>();
			// Passives are rebuilt from the source's tids, each at quality 0, so uniqueness checks
			// run again and no passive object is shared.
			cs.AddPassives(GetPassiveTids(), 0);
			// The AI pattern is cloned so cooldown countdowns in one copy do not affect another.
			cs.pattern = pattern != null ? pattern.Clone() : null;
			cs.LogIdDamaged = new List<int>();
			// factor_value starts at zero until the next RefreshFactorValues, since the buff list
			// is empty and passives were just rebuilt.
			cs.factor_value = new FactorValue();
			return cs;
		}
		#endregion

		#region init
		/// <summary>
		/// 캐릭터 오브젝트를 만들고 이 상태에 잇는다.
		/// </summary>
		public void InitGameObject(GameObject prefab, int id, string s_name, ExQuestData.SpecList mob, AC ac)
		{
			// Stored even when null, unlike InitByAD_AGENT and InitSpec, which keep the previous
			// AC in that case.
			_ac = ac;
			GameObject go = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			if (ac != null)
			{
				AC.ObjSetParent(go, ac.Trans_Controls);
			}
			GMonoBehaviour.ChangePos(go.transform, new Vector3(-3456f, -100f, 0f));
			// Without a name, an enemy with id 3 is named "CsChr_EN_3" and a player one
			// "CsChr_PL_3".
			go.name = string.IsNullOrEmpty(s_name) ? string.Format("CsChr_{0}_{1}", enemy ? "EN" : "PL", id) : s_name;
			motherObj = go;

			chaCon = go.GetComponent<CsCharacterController>();
			// The controller is linked to this state before its Init runs.
			chaCon.SetChr(this);
			chaCon.Init(ac);

			// A mob entry overrides the tid with the quest's tid.
			if (mob != null)
			{
				tid = mob.tid;
			}
		}

		/// <summary>
		/// 서버에서 받은 요원 데이터로 능력치를 정한다.
		/// </summary>
		public void InitByAD_AGENT(AD_AGENT ad, AC ac)
		{
			if (ac != null)
			{
				_ac = ac;
			}
			agentServerData = ad;
			tid = ad.Tid;
			name = ad.Name ?? string.Empty;
			imgName = ad.ImgName ?? string.Empty;
			level = ad.Level;
			tier = ad.Tier;
			elementAttackType = ad.AttackType;
			SkillDic = ad.Skill;
			moveSpeed = ad.MoveSpeed;
			weight = ad.Weight;
			attackRange = ad.AttackRange;
			dps = ad.Dps;
			def = ad.Def;
			hpMax = ad.Hp;
			tech = ad.Tech;
			// Zero raw values fall back to the plain stat, e.g. RawDps 0 with Dps 1200 gives
			// RawDps 1200.
			RawDps = ad.RawDps != 0 ? ad.RawDps : ad.Dps;
			RawTech = ad.RawTech != 0 ? ad.RawTech : ad.Tech;
			RawHp = ad.RawHp != 0 ? ad.RawHp : ad.Hp;
			RawDef = ad.RawDef != 0 ? ad.RawDef : ad.Def;
			// A null injury array becomes a fresh four-entry array of zeros.
			injury = ad.Injury ?? new int[4];
			if (ad.AttrDef != null)
			{
				// Copies as many entries as both arrays hold; extra server entries are ignored and
				// missing ones keep their old values.
				for (int i = 0; i < elementResistance.Length && i < ad.AttrDef.Length; i++)
				{
					elementResistance[i] = ad.AttrDef[i];
				}
			}
			isTroop = ad.isTroop;
			isBuild = ad.isBuild;
			// Build takes priority over troop when both flags are set.
			tid_type = ad.isBuild ? TidType.BUILD : (ad.isTroop ? TidType.TROOP : TidType.AGENT);

			// 강인함 : [0] 슈퍼아머, [1] 가드
			int i_tough_armor = ad.StatusTough != null && ad.StatusTough.Length > 0 ? ad.StatusTough[0] : 0;
			// Example: hpMax 5000 with StatusTough [300, 800] gives superArmorMax 300 and guardMax
			// 5800; a short or null array counts missing parts as 0.
			int i_tough_guard = ad.StatusTough != null && ad.StatusTough.Length > 1 ? ad.StatusTough[1] : 0;
			superArmorMax = i_tough_armor;
			guardMax = hpMax + i_tough_guard;

			// 장비의 특수 효과는 패시브
			if (ad.specialFxItem != null)
			{
				// Each special effect item becomes a passive at the item's quality; AddPassive
				// skips empty tids and duplicate unique passives.
				for (int i = 0; i < ad.specialFxItem.Count; i++)
				{
					AD_ITEM it = ad.specialFxItem[i];
					AddPassive(it.EffectTid, it.Quality);
				}
			}

			// Refills HP, red gauge, guard and super armor to the new maxima.
			ResetGauges();
		}

		/// <summary>
		/// 퀘스트 데이터의 적(스탬프) 능력치
		/// </summary>
		public void InitForQuestStamp(ExQuestData.SpecList mob)
		{
			// Only stores values; stats from mob.spec take effect when InitSpec runs, and mob must
			// not be null.
			tid = mob.tid;
			cognition = mob.cognition;
			summonSpecId = mob.summonSpecId;
			summonSpecId2 = mob.summonSpecId2;
			summonSpecId3 = mob.summonSpecId3;
			summonAiId = mob.summonAiId;
			summonRandomX = mob.summonRandomX;
			summonPositionX = mob.summonPositionX;
			scaleInStage = mob.scale;
			fixedSuperArmor = mob.fixedSuperArmor;
			_spec_quest = mob.spec;
		}

		public void SetExData(ExData ex)
		{
			exData = ex;
		}

		/// <summary>
		/// 동작 파일(exData)의 spec 을 적용한다. -1 은 지정 없음.
		/// </summary>
		public void InitSpec(AC ac)
		{
			// Call after SetExData; without exData nothing below runs, including PVP scaling and
			// the gauge reset.
			if (ac != null)
			{
				_ac = ac;
			}
			if (exData == null)
			{
				return;
			}
			// 동작 파일의 spec 은 기본값. 서버의 요원 능력치가 있으면 능력치는 그대로 두고, 퀘스트의 spec 은 그 위에 덮는다.
			if (exData.spec != null)
			{
				// With server agent data the action file spec may change looks, immunities and
				// passives but not stats.
				ApplySpec(exData.spec, agentServerData == null);
			}
			if (_spec_quest != null)
			{
				ApplySpec(_spec_quest, true);
			}
			if (ACSetting.isPVP)
			{
				// The rate is chosen for summons first, then troops and builds, else agents.
				float f_rate = AC.PVP_HP_RATE_AGENT;
				if (isSummoned)
				{
					f_rate = AC.PVP_HP_RATE_SUMMON;
				}
				else if (is_tid_type_war_npc)
				{
					f_rate = AC.PVP_HP_RATE_OBJECT;
				}
				// The cast truncates, e.g. 999 at a rate of 1.5 gives 1498; RawHp keeps the
				// unscaled value, and a guardMax already set by InitByAD_AGENT is not rescaled.
				hpMax = (int)(hpMax * f_rate);
			}
			if (fixedSuperArmor != -1)
			{
				superArmorMax = fixedSuperArmor;
			}
			// A character with no guard set from server data guards with exactly its HP.
			if (guardMax <= 0)
			{
				guardMax = hpMax;
			}
			// Gauges are refilled only after every maximum is final, then factor values are
			// computed; with a null AC owner status checks are skipped.
			ResetGauges();
			RefreshFactorValues(ac);
		}

		/// <summary>
		/// -1, null or empty fields keep the current value; looks, immunities and passives always
		/// apply, stats only when b_stats is true, and passives are appended each call.
		/// </summary>
		private void ApplySpec(Spec sp, bool b_stats)
		{
			if (!string.IsNullOrEmpty(sp.spineFileName))
			{
				spineFileName = sp.spineFileName;
			}
			if (!string.IsNullOrEmpty(sp.name))
			{
				name = sp.name;
			}
			if (!string.IsNullOrEmpty(sp.tribe))
			{
				tribe = sp.tribe;
			}
			if (sp.size != -1) { size = sp.size; }
			if (sp.immune != null) { immune = sp.immune; }
			AddPassives(sp.passive, 0);
			if (!b_stats)
			{
				return;
			}
			if (sp.tier != -1) { tier = sp.tier; }
			if (sp.level != -1) { level = sp.level; }
			if (sp.dps != -1) { dps = sp.dps; RawDps = sp.dps; }
			if (sp.def != -1) { def = sp.def; RawDef = sp.def; }
			if (sp.tech != -1) { tech = sp.tech; RawTech = sp.tech; }
			if (sp.hp != -1) { hpMax = sp.hp; RawHp = sp.hp; }
			if (sp.weight != -1) { weight = sp.weight; }
			if (sp.moveSpeed != -1) { moveSpeed = sp.moveSpeed; }
			if (sp.attackRange != -1) { attackRange = sp.attackRange; }
			if (sp.elementAttackType != -1) { elementAttackType = sp.elementAttackType; }
			if (sp.criticalAtk != -1) { criticalAtk = sp.criticalAtk; }
			if (sp.criticalSk != -1) { criticalSk = sp.criticalSk; }
			if (sp.criticalDefAtk != -1) { criticalDefAtk = sp.criticalDefAtk; }
			if (sp.criticalDefSk != -1) { criticalDefSk = sp.criticalDefSk; }
			if (sp.criticalRate != -1) { criticalRate = sp.criticalRate; }
			// The skill dictionary is replaced as a whole, not merged.
			if (sp.skill != null) { SkillDic = sp.skill; }
			// An array holding just -1 means no override; otherwise entries are copied up to the
			// shorter length.
			if (sp.elementResistance != null && !(sp.elementResistance.Length == 1 && sp.elementResistance[0] == -1))
			{
				for (int i = 0; i < elementResistance.Length && i < sp.elementResistance.Length; i++)
				{
					elementResistance[i] = sp.elementResistance[i];
				}
			}
		}

		/// <summary>
		/// Writes _hpNow directly, so the HP change and red stop timers are left untouched.
		/// </summary>
		private void ResetGauges()
		{
			_hpNow = hpMax;
			redNow = hpMax;
			guardNow = guardMax;
			superArmorNow = superArmorMax;
		}

		/// <summary>
		/// Clones the pattern so countdowns do not change the one held by exData.
		/// </summary>
		public void InitPatternFromExData()
		{
			if (exData == null || exData.aiPattern == null || exData.aiPattern.pattern == null)
			{
				return;
			}
			SetPattern(exData.aiPattern.Clone());
		}

		/// <summary>
		/// 서버의 스킬 쿨타임(초)으로 스킬 쿨을 정한다.
		/// </summary>
		public void InitSkillCoolByADSkill(string s_key, int idx)
		{
			if (SkillDic == null || idx < 0 || idx >= MAX_SKILL)
			{
				return;
			}
			AD_Skill sk;
			// A missing skill or CoolTimeSec of -1 leaves the current cooldown as it is.
			if (!SkillDic.TryGetValue(s_key, out sk) || sk == null || sk.CoolTimeSec == -1)
			{
				return;
			}
			// Seconds times 60 gives frames: 12 s becomes 720; with sk_cool_add_per 25 that
			// becomes 900, with -20 it becomes 576, so factor values must be current first.
			skill_CoolTime[idx] = sk.CoolTimeSec * 60;
			if (skillCoolAddPercent != 0)
			{
				skill_CoolTime[idx] = (int)(skill_CoolTime[idx] * (1.0d + (skillCoolAddPercent / 100.0d)));
			}
		}

		public void SetElementAttackType(int i_el)
		{
			elementAttackType = i_el;
		}

		public void SetSlotNumber(int idx, bool b_setted)
		{
			slotNumber = idx;
			hasSettedToSlot = b_setted;
		}

		/// <summary>
		/// Enemies face left and players right, with air reset to 0.
		/// </summary>
		public void SetEnemy(float f_x, float f_y)
		{
			enemy = true;
			SetLeftView(true);
			SetPos(f_x, f_y, 0f);
		}

		public void SetPlayer(float f_x, float f_y)
		{
			enemy = false;
			SetLeftView(false);
			SetPos(f_x, f_y, 0f);
		}

		public void SetPos(float f_x, float f_y, float f_air)
		{
			x = f_x;
			y = f_y;
			air = f_air;
		}

		/// <summary>
		/// Drops only the root object reference; chaCon and spiCon stay set.
		/// </summary>
		public void MarkToEnd()
		{
			hasDestroy = true;
			motherObj = null;
		}
		#endregion

		#region properties
		/// <summary>
		/// Clamps to 0 and to hpMax when hpMax is above 0; with hpMax 1000 and HP 600, setting -50
		/// stores 0, zeroes hpChangeFrame and starts redStopFrame at 30 while redNow stays 600;
		/// setting 1200 stores 1000 and raises redNow to 1000; an equal value changes no timer.
		/// </summary>
		public int hpNow
		{
			get
			{
				return _hpNow;
			}
			set
			{
				int v = value;
				if (v < 0)
				{
					v = 0;
				}
				if (hpMax > 0 && v > hpMax)
				{
					v = hpMax;
				}
				if (v < _hpNow)
				{
					hpChangeFrame = 0;
					redStopFrame = RED_STOP_FRAME;
				}
				else if (v > _hpNow)
				{
					hpChangeFrame = 0;
					if (redNow < v)
					{
						redNow = v;
					}
				}
				_hpNow = v;
			}
		}

		public bool isPlayer
		{
			get { return !enemy; }
		}

		public bool isSummoned
		{
			get { return _is_summoned; }
		}

		public bool IsAgent
		{
			get { return tid_type == TidType.AGENT; }
		}

		public bool is_tid_type_war_npc
		{
			get { return tid_type == TidType.TROOP || tid_type == TidType.BUILD; }
		}

		public bool isAlive
		{
			get { return !empty && _hpNow > 0 && state != STATE.Die && state != STATE.Hide; }
		}

		/// <summary>
		/// 아직 전장에 나가지 않고 대기 중인 아군.
		/// </summary>
		public bool IsInPrepare
		{
			// A friendly character not yet on the field: not empty, still Hidden, not marked to
			// end and with HP left.
			get { return !empty && !enemy && state == STATE.Hide && !hasDestroy && _hpNow > 0; }
		}

		public bool IsChaConNotNull
		{
			get { return chaCon != null; }
		}

		public bool isFixedObject
		{
			get { return exData != null && exData.fixedObject; }
		}

		public bool isAttackRangeMelee
		{
			get { return attackRange == AD_AGENT.RANGE_1_TANKER || attackRange == AD_AGENT.RANGE_2_DEALER; }
		}

		/// <summary>
		/// Same test as isAlive.
		/// </summary>
		public bool isEnableHeal
		{
			get { return !empty && _hpNow > 0 && state != STATE.Die && state != STATE.Hide; }
		}

		public bool isDisableControl
		{
			get { return frameDisableControl > 0 || cc_1_stop || cc_1_stun; }
		}

		/// <summary>
		/// Non-skill actions can always be cancelled; a skill asks its action data with the
		/// controller's current frame, and missing data or controller counts as cancellable.
		/// </summary>
		public bool isEnableCancelAction
		{
			get
			{
				if (!nowActionIsSk)
				{
					return true;
				}
				ExData.ActionData ad = nowActionData;
				return ad == null || chaCon == null || ad.CheckCancel(chaCon.frame);
			}
		}

		/// <summary>
		/// Requires NormalAlive, no stop, stun or move block, not a fixed object, no back dash
		/// running, not above air 1 and not in a hit, drop, wake or death action, then defers to
		/// isEnableCancelAction.
		/// </summary>
		public bool isEnableBackDash
		{
			get
			{
				if (!isAlive || state != STATE.NormalAlive)
				{
					return false;
				}
				if (cc_1_stop || cc_1_stun || cc_3_move || isFixedObject)
				{
					return false;
				}
				if (backDashFrame != 0 || air > 1f)
				{
					return false;
				}
				int act = nowAction;
				if (act == ACTION.BDASH || nowActionIsUnderAtk || nowActionIsDrop || act == ACTION.WAKE || act == ACTION.DEATH || act == ACTION.DEATH_SPECIAL)
				{
					return false;
				}
				return isEnableCancelAction;
			}
		}

		public bool autoAtk
		{
			get { return pattern == null || pattern.autoAtk; }
		}

		public bool autoMove
		{
			get { return pattern == null || pattern.autoMove; }
		}

		/// <summary>
		/// 0 when hpMax is 0; HP 250 of 1000 gives 0.25.
		/// </summary>
		public float hp_remain
		{
			get { return hpMax > 0 ? (float)_hpNow / hpMax : 0f; }
		}

		public float hp_reduce
		{
			get { return hpMax - _hpNow; }
		}

		public float guardNowPer
		{
			get { return guardMax > 0 ? (float)guardNow / guardMax : 0f; }
		}

		public int Approach
		{
			// Falls back to 20 without exData.
			get { return exData != null ? exData.approach : 20; }
		}

		public float rate_push_guard_or_superarmor
		{
			get { return exData != null ? exData.rate_push_guard_or_superarmor : ACConst.RATE_PUSH_GUARD_OR_SUPERARMOR; }
		}

		public int backDashFrameMax
		{
			get { return BACK_DASH_FRAME_MAX; }
		}

		public int downKeepTimeMax
		{
			get { return DOWN_KEEP_TIME_MAX; }
		}

		public int guardOnFrameSet
		{
			get { return GUARD_ON_FRAME_SET; }
		}

		public int skillCoolAddPercent
		{
			get { return factor_value.sk_cool_add_per; }
		}

		/// <summary>
		/// Looked up once from tid on first read and cached, empty when there is no group, so it
		/// must be read only after tid is final.
		/// </summary>
		public string tid_group
		{
			get
			{
				if (_tid_group == null)
				{
					_tid_group = CACFG_AgentGroup.GetGroupTid(tid) ?? string.Empty;
				}
				return _tid_group;
			}
		}

		public Vector2 pos
		{
			get { return new Vector2(x, y); }
		}

		/// <summary>
		/// With x 500 and damageRange.x 25, x_left is 475 and x_right 525.
		/// </summary>
		public float x_left
		{
			get { return x - damageRange.x; }
		}

		public float x_right
		{
			get { return x + damageRange.x; }
		}

		public float y_head
		{
			get { return exData != null ? exData.agentHeight * exData.characterSize : damageRange.y * 2f; }
		}

		/// <summary>
		/// With scale 1, scaleAdd 0.2, one buff adding 0.1 and scaleInStage 1.5, the result is 1.3
		/// × 1.5 = 1.95.
		/// </summary>
		public float scaleLast
		{
			get
			{
				float f = scale + scaleAdd;
				for (int i = 0; i < buff.Count; i++)
				{
					f += buff[i].data.add_scale;
				}
				return f * scaleInStage;
			}
		}

		/// <summary>
		/// 좌우 반전 버프가 있으면 스파인을 뒤집는다.
		/// </summary>
		public bool is_reverse_view
		{
			// Any one buff with look_reverse_x set is enough.
			get
			{
				for (int i = 0; i < buff.Count; i++)
				{
					if (buff[i].data.look_reverse_x != 0)
					{
						return true;
					}
				}
				return false;
			}
		}

		public Spine.Skeleton skeleton
		{
			get { return spiCon != null && spiCon.skelAni != null ? spiCon.skelAni.skeleton : null; }
		}

		/// <summary>
		/// 버프의 색 (깜박임, 알파, 색)
		/// </summary>
		public Color color
		{
			// Later buffs override channels set by earlier ones; a blinking buff is skipped during
			// odd periods, e.g. blink_frame 10 at frame_elapse 15 gives period 1 and is skipped;
			// RGB is stored as 0 to 255 and divided down, alpha is used as is.
			get
			{
				Color c = Color.white;
				for (int i = 0; i < buff.Count; i++)
				{
					GADBuff.GADBuffColor bc = buff[i].data.color;
					if (bc == null)
					{
						continue;
					}
					if (bc.has_blink && (buff[i].frame_elapse / bc.blink_frame) % 2 == 1)
					{
						continue;
					}
					if (bc.has_alpha) { c.a = bc.a; }
					if (bc.has_r) { c.r = bc.r / 255f; }
					if (bc.has_g) { c.g = bc.g / 255f; }
					if (bc.has_b) { c.b = bc.b / 255f; }
				}
				return c;
			}
		}

		public int shildNow
		{
			get
			{
				// Sum of the shields of every buff.
				int i_shield = 0;
				for (int i = 0; i < buff.Count; i++)
				{
					i_shield += buff[i].shield;
				}
				return i_shield;
			}
		}
		#endregion

		#region crowd control (버프)
		/// <summary>
		/// Each crowd control flag is true when any current buff's data has it.
		/// </summary>
		public bool cc_1_stop
		{
			get { return HasBuffOption(bf => bf.cc_1_stop); }
		}

		public bool cc_1_stun
		{
			get { return HasBuffOption(bf => bf.cc_1_stun); }
		}

		public bool cc_2_fear
		{
			get { return HasBuffOption(bf => bf.cc_2_fear); }
		}

		public bool cc_3_guard
		{
			get { return HasBuffOption(bf => bf.cc_3_guard); }
		}

		public bool cc_3_move
		{
			get { return HasBuffOption(bf => bf.cc_3_move); }
		}

		public bool cc_3_sk
		{
			get { return HasBuffOption(bf => bf.cc_3_sk); }
		}

		public bool cc_block_atk
		{
			// Attacks are also blocked by stop and stun, not only by the attack block flag.
			get { return HasBuffOption(bf => bf.cc_3_atk) || cc_1_stop || cc_1_stun; }
		}

		public bool cc_block_skill
		{
			get { return cc_3_sk || cc_1_stop || cc_1_stun; }
		}

		private bool HasBuffOption(Predicate<GADBuff> pred)
		{
			for (int i = 0; i < buff.Count; i++)
			{
				if (pred(buff[i].data))
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region action
		/// <summary>
		/// Without a controller every action query sees IDLE.
		/// </summary>
		public int nowAction
		{
			get { return chaCon != null ? chaCon.nowAction : ACTION.IDLE; }
		}

		public ExData.ActionData nowActionData
		{
			get { return GetActionData(nowAction); }
		}

		public bool nowActionIsAtk
		{
			get
			{
				int a = nowAction;
				// These range tests depend on the ACTION constants being numbered in order between
				// their bounds.
				return a >= ACTION.ATK1 && a <= ACTION.ATK6_SPECIAL;
			}
		}

		public bool nowActionIsSk
		{
			get
			{
				int a = nowAction;
				return a >= ACTION.SK1 && a <= ACTION.SK8_SPE;
			}
		}

		/// <summary>
		/// 돌진/차지 동작(스킬과 평타의 SPECIAL)
		/// </summary>
		public bool nowActionIsSkSP
		{
			get
			{
				int a = nowAction;
				return (a >= ACTION.SK1_SPE && a <= ACTION.SK8_SPE) || (a >= ACTION.ATK1_SPECIAL && a <= ACTION.ATK6_SPECIAL);
			}
		}

		public bool nowActionIsGuard
		{
			get
			{
				int a = nowAction;
				return a == ACTION.GUARD || a == ACTION.GUARD_HIT;
			}
		}

		public bool nowActionIsDrop
		{
			get
			{
				int a = nowAction;
				return a == ACTION.DROP1 || a == ACTION.DROP2;
			}
		}

		public bool nowActionIsUnderAtk
		{
			get
			{
				switch (nowAction)
				{
				case ACTION.DOWN:
				case ACTION.DMG1:
				case ACTION.DMG2:
				case ACTION.KBACK:
				case ACTION.AERIAL_UP:
				case ACTION.AERIAL_DOWN:
				case ACTION.FINISH:
				case ACTION.KO:
				case ACTION.FINISH_DOWN:
					return true;
				}
				return false;
			}
		}

		public bool nowActionIsCannotRunAI
		{
			get
			{
				if (nowActionIsUnderAtk || nowActionIsDrop)
				{
					return true;
				}
				switch (nowAction)
				{
				case ACTION.BDASH:
				case ACTION.DEATH:
				case ACTION.WAKE:
				case ACTION.DEATH_SPECIAL:
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// 새 행동을 고를 수 있는 동작(대기, 이동, 가드) 중인가.
		/// </summary>
		public bool nowActionIsActive
		{
			get
			{
				// Lists the calm actions, and even these count only in the NormalAlive state.
				switch (nowAction)
				{
				case ACTION.IDLE:
				case ACTION.RUN:
				case ACTION.NORMAL:
				case ACTION.GUARD:
				case ACTION.GUARD_HIT:
					return state == STATE.NormalAlive;
				}
				return false;
			}
		}

		public void SetAction(int act, int subAction = 0)
		{
			if (chaCon == null)
			{
				return;
			}
			chaCon.SetAction(act, subAction);
		}

		public void SetActionToGuard()
		{
			// Skips the call while already guarding so the guard animation is not restarted.
			if (nowAction == ACTION.GUARD || nowAction == ACTION.GUARD_HIT)
			{
				return;
			}
			SetAction(ACTION.GUARD, 0);
		}

		/// <summary>
		/// Does not check isEnableBackDash; callers are expected to check it first.
		/// </summary>
		public void DoBackDash()
		{
			state = STATE.BackDash;
			SetAction(ACTION.BDASH, 0);
			backDashFrame = backDashFrameMax;
		}

		public bool HasAction(int act)
		{
			return exData != null && exData.HasAction(act);
		}

		public ExData.ActionData GetActionData(int act)
		{
			return exData != null ? exData.GetAction(act) : null;
		}

		public void SetLeftView(bool b)
		{
			leftView = b;
		}

		/// <summary>
		/// 보는 방향으로 이동
		/// </summary>
		public void AddX(float f_dx)
		{
			// Moves along the facing: facing left with f_dx 3 lowers x by 3.
			x += leftView ? -f_dx : f_dx;
		}

		public void SetReserveAction(int act)
		{
			_reserve = new ActionReserve(act);
		}

		public ActionReserve GetReserveAction()
		{
			return _reserve;
		}

		public void ClearReserveAction()
		{
			_reserve = null;
		}

		public void SetPauseTime(int i_frame)
		{
			// Zero or negative lengths are ignored; a valid call restarts the pause in full and
			// marks it as just started.
			if (i_frame <= 0)
			{
				return;
			}
			pauseTimeFrame = i_frame;
			pauseTimeFrameMax = i_frame;
			pauseTimeFirst = true;
		}

		/// <summary>
		/// Clears counts and damage ids for every frame event of the given action so replaying it
		/// can hit again.
		/// </summary>
		public void ResetHitCount(ExData.ActionData ad)
		{
			if (ad == null || ad.frame_event == null)
			{
				return;
			}
			for (int i = 0; i < ad.frame_event.Length; i++)
			{
				_hit_count.Remove(ad.frame_event[i]);
				_damage_id.Remove(ad.frame_event[i]);
			}
		}

		public int GetHitCount(FRAME_EVENT fe)
		{
			int i = 0;
			if (fe != null)
			{
				_hit_count.TryGetValue(fe, out i);
			}
			return i;
		}

		public void AddHitCount(FRAME_EVENT fe)
		{
			if (fe == null)
			{
				return;
			}
			int i = 0;
			_hit_count.TryGetValue(fe, out i);
			_hit_count[fe] = i + 1;
		}

		public int GetDamageID(FRAME_EVENT fe)
		{
			int i = 0;
			if (fe != null)
			{
				_damage_id.TryGetValue(fe, out i);
			}
			return i;
		}

		public void SetDamageID(FRAME_EVENT fe, int i_id)
		{
			if (fe == null)
			{
				return;
			}
			_damage_id[fe] = i_id;
		}

		/// <summary>
		/// 장판(FOE) 대미지를 받고 있는 동안(틱 간격) true.
		/// </summary>
		public bool OnDamageFOE()
		{
			// True while the floor damage tick countdown set by SetDamageFOE is still running.
			return _frame_damage_foe > 0;
		}

		public void SetDamageFOE(int i_frame)
		{
			_frame_damage_foe = i_frame;
		}
		#endregion

		#region push, gravity
		/// <summary>
		/// 피격으로 밀리거나 뜬다.
		/// </summary>
		/// <param name="pushToRight">오른쪽으로 밀리는가</param>
		/// <param name="posAttack">공격 위치 (끌어당길 때 그쪽으로)</param>
		/// <param name="impactType">Normal : 경직, Fly : 날아감, Upper : 띄움</param>
		/// <param name="pushPower">x : 프레임당 밀림, y : 뜨는 힘</param>
		/// <param name="headAche">굳는 프레임</param>
		/// <param name="isDie">죽는 타격</param>
		/// <param name="pull">끌어당김</param>
		/// <param name="absoluteStiffLv">경직 레벨</param>
		public void SetPush(bool pushToRight, Vector2 posAttack, IMPACT_TYPE impactType, Vector2 pushPower, int headAche, bool isDie, bool pull, int absoluteStiffLv)
		{
			// Fixed objects are moved only by a killing hit.
			if (isFixedObject && !isDie)
			{
				return;
			}
			float dir = pushToRight ? 1f : -1f;
			if (pull)
			{
				// When pulling, the direction points toward the attacker's x instead of
				// pushToRight.
				dir = posAttack.x > x ? 1f : -1f;
			}

			// The stiffness only extends a pause; a headAche of 1 or a shorter value than the
			// running pause is ignored.
			if (headAche > 1 && pauseTimeFrame < headAche)
			{
				SetPauseTime(headAche);
			}

			// Any non-normal impact, any lift, already being above 1 or a killing hit sends the
			// character into the aerial branch.
			bool b_air = impactType != IMPACT_TYPE.Normal || pushPower.y != 0f || air > 1f || isDie;
			if (b_air)
			{
				count_aerial_pulsed++;
				push = 0f;
				// Upper hits keep only 20 percent of the horizontal power, so 10 becomes 2, signed
				// by direction.
				push_aerial_x = (impactType == IMPACT_TYPE.Upper ? pushPower.x * 0.2f : pushPower.x) * dir;
				push_aerial_y = pushPower.y;
				// Lifting to at least 1 makes ProcGravity and the airborne checks treat the
				// character as in the air.
				if (air < 1f)
				{
					air = 1f;
				}
				bound_air = 0;
				// A normal hit with lift under 5 that does not kill plays knockback; every other
				// aerial case plays AERIAL_UP.
				if (impactType == IMPACT_TYPE.Normal && pushPower.y < 5f && !isDie)
				{
					SetAction(ACTION.KBACK, 0);
				}
				else
				{
					SetAction(ACTION.AERIAL_UP, 0);
				}
			}
			else
			{
				// Ground hits replace the push rather than add to it, and a stiffness level of 2
				// or more plays DMG2.
				push = pushPower.x * dir;
				SetAction(absoluteStiffLv >= 2 ? ACTION.DMG2 : ACTION.DMG1, 0);
				// The stiffness time is only set when none is running, using the length of the hit
				// animation just chosen.
				if (stiffTime <= 0)
				{
					stiffTime = chaCon != null ? chaCon.GetAniMaxFrame(nowAction) : 0;
				}
			}
		}

		public void AddPush(float f_power, bool b_to_right)
		{
			if (isFixedObject)
			{
				return;
			}
			// Adds to any push already running; fixed objects ignore it even on a killing hit.
			push += b_to_right ? f_power : -f_power;
		}

		/// <summary>
		/// 공격자의 반대 방향으로 민다.
		/// </summary>
		public void AddPush(float f_power, ChrState cs_attacker)
		{
			// Pushes along the attacker's facing, or along this character's own facing when there
			// is no attacker.
			bool b_to_right = cs_attacker != null ? !cs_attacker.leftView : leftView;
			AddPush(f_power, b_to_right);
		}

		/// <summary>
		/// 가드/슈퍼아머로 버틸 때 : 밀리는 거리에 비율을 곱해 민다.
		/// </summary>
		public void AddPushAsDistanceSum(ChrState cs_attacker, float f_push_x, float f_push_y, float f_rate)
		{
			// The horizontal distance is scaled by the rate, converted into per-frame power using
			// this character's weight, and only its x part is applied.
			Vector2 v = SetDamageInfo.DistanceToPushPower(f_push_x * f_rate, 0f, weight);
			AddPush(v.x, cs_attacker);
		}

		public void ClearPush()
		{
			push = 0f;
			push_aerial_x = 0f;
			push_aerial_y = 0f;
		}

		public void ResetPushAerial(bool b_x, bool b_y)
		{
			if (b_x)
			{
				push_aerial_x = 0f;
			}
			if (b_y)
			{
				push_aerial_y = 0f;
			}
		}

		/// <summary>
		/// 땅에서 밀리는 힘으로 이동. 한 프레임마다 마찰로 줄어든다.
		/// </summary>
		public void MoveXByStrongPush()
		{
			// Starting at 10 the push moves 10, 7, 4.9 and so on, and is zeroed after 13 frames
			// when it drops below 0.1, about 33 units in all.
			if (push == 0f)
			{
				return;
			}
			x += push;
			push *= PUSH_FRICTION;
			if (Math.Abs(push) < 0.1f)
			{
				push = 0f;
			}
		}

		/// <summary>
		/// 중력. 뜨는 힘은 매 프레임 max(|힘|, 4) * 0.2 씩 줄어든다 (SetDamageInfo.GetAirTime 과 같은 식).
		/// </summary>
		public void ProcGravity()
		{
			// On the ground with no upward force, only a negative height is corrected.
			if (air <= 0f && push_aerial_y <= 0f)
			{
				if (air < 0f)
				{
					air = 0f;
				}
				return;
			}
			// The decrement is at least the minimum times gravity, and once the force turns
			// negative it grows with its own size, so falls speed up.
			push_aerial_y -= Math.Abs(Math.Max(Math.Abs(push_aerial_y), AC.GRAVITY_REVERSE_MINIMUM) * AC.GRAVITY);
			air += push_aerial_y;
			// Heights of 0.5 or less snap to the ground.
			if (air <= 0.5f)
			{
				air = 0f;
			}
		}

		/// <summary>
		/// 공중에서 떨어져 땅에 닿았을 때 : 떠 있던 시간만큼 튕긴다.
		/// </summary>
		public void OnAerialDownEnd()
		{
			// Bounce comes from bound_air capped at 25, so 40 gives 12.5, and half the horizontal
			// aerial push, so 6 gives 3; both are read before the reset below clears the push.
			bound_upper = Math.Min(bound_air, 25) * 0.5f;
			bound_push = push_aerial_x * 0.5f;
			ResetPushAerial(true, true);
			air = 0f;
			nowDownFrame = 0;
			downKeepTime = 0;
		}

		public void SetPullingStun(ChrState cs_attacker, int i_rest, int i_max)
		{
			pullingAttacker = cs_attacker;
			pullingRestFrame = i_rest;
			pullingMaxFrame = i_max;
			pullingNowFrame = 0;
			pullingX = null;
		}

		/// <summary>
		/// 맵 밖으로 나가지 않게 한다. 범위는 CsEnvironmentManager 가 스테이지마다 정한다(연출 중에는 풀린다).
		/// </summary>
		public void KeepTheMapLimit()
		{
			// Objects flagged to ignore map limits skip the clamp; with map edges -1000 and 1000
			// and a half width of 25, x stays within -975 to 975.
			if (exData != null && exData.isIgnoreMapLimit)
			{
				return;
			}
			float f_min = CsEnvironmentManager.mapMaxLeftX + damageRange.x;
			float f_max = CsEnvironmentManager.mapMaxRightX - damageRange.x;
			if (x < f_min)
			{
				x = f_min;
			}
			if (x > f_max)
			{
				x = f_max;
			}
			if (y > ACConst.KEEP_THE_LIMIT_TOP)
			{
				y = ACConst.KEEP_THE_LIMIT_TOP;
			}
			if (y < ACConst.KEEP_THE_LIMIT_BOTTOM)
			{
				y = ACConst.KEEP_THE_LIMIT_BOTTOM;
			}
		}
		#endregion

		#region skill
		/// <summary>
		/// 0~2번 스킬은 궁극기 게이지를 쓸 수 있다.
		/// </summary>
		public bool GetSKIsUlti(int idx)
		{
			// Slot 0 uses ultimateGaugeMax_1, slot 1 ultimateGaugeMax_2 and slot 2
			// ultimateGaugeMax; a non-zero maximum marks the slot as gauge driven.
			if (exData == null)
			{
				return false;
			}
			switch (idx)
			{
			case 0:
				return exData.ultimateGaugeMax_1 != 0;
			case 1:
				return exData.ultimateGaugeMax_2 != 0;
			case 2:
				return exData.ultimateGaugeMax != 0;
			}
			return false;
		}

		public bool GetSKUseable(int idx)
		{
			// Checks in order: valid index and exData, no skill block, an action for skill idx +
			// 1, enough MP (missing cost entries count as 0), then the gauge for ultimate slots or
			// the cooldown for others.
			if (idx < 0 || idx >= MAX_SKILL || exData == null)
			{
				return false;
			}
			if (cc_block_skill || sk_blocked[idx])
			{
				return false;
			}
			if (!HasAction(ACTION.GetActionEnumSkill(idx + 1)))
			{
				return false;
			}
			int mpCost = idx < exData.mpCost.Length ? exData.mpCost[idx] : 0;
			if (mpCost > 0 && mpNow < mpCost)
			{
				return false;
			}
			if (GetSKIsUlti(idx))
			{
				return ultiGaugeNow[idx] >= ultiGaugeMax[idx];
			}
			return skill_CoolTimeNow[idx] <= 0;
		}

		public void SetSkillCool(int idx, int i_frame)
		{
			if (idx < 0 || idx >= MAX_SKILL)
			{
				return;
			}
			// A positive value starts the cooldown without clearing skill_CoolTimeComp; zero or
			// less marks it complete.
			skill_CoolTimeNow[idx] = i_frame;
			if (i_frame <= 0)
			{
				skill_CoolTimeComp[idx] = true;
			}
		}

		public void AddUltiGauge(int v)
		{
			// Slots with no maximum are skipped; with maximum 100 at 95, adding 10 gives 100 and
			// adding -200 gives 0.
			for (int i = 0; i < COUNT_ULTI; i++)
			{
				if (ultiGaugeMax[i] <= 0)
				{
					continue;
				}
				ultiGaugeNow[i] = Mathf.Clamp(ultiGaugeNow[i] + v, 0, ultiGaugeMax[i]);
			}
		}
		#endregion

		#region AI pattern
		public void SetPattern(AiPattern p)
		{
			// The pattern's cooldowns overwrite skill_CoolTime for as many slots as it lists, up
			// to MAX_SKILL.
			pattern = p;
			if (p != null && p.skillCoolTime != null)
			{
				for (int i = 0; i < p.skillCoolTime.Length && i < MAX_SKILL; i++)
				{
					skill_CoolTime[i] = p.skillCoolTime[i];
				}
			}
		}

		/// <summary>
		/// Resets the pattern mode and zeroes every sub-pattern's delay, cooldown and duration.
		/// </summary>
		public void ClearPattern()
		{
			nowPattern = AI_PATTERN.NORMAL;
			if (pattern == null || pattern.pattern == null)
			{
				return;
			}
			for (int i = 0; i < pattern.pattern.Length; i++)
			{
				AiPattern.InPattern ip = pattern.pattern[i];
				if (ip == null)
				{
					continue;
				}
				ip.checkDelayRemain = 0;
				ip.coolTimeRemain = 0;
				ip.doTimeRemain = 0;
			}
		}

		/// <summary>
		/// Counts each sub-pattern timer down by one; any duration reaching 0 returns the mode to
		/// NORMAL.
		/// </summary>
		public void UpdateAIPatternCoolDecrease()
		{
			if (pattern == null || pattern.pattern == null)
			{
				return;
			}
			for (int i = 0; i < pattern.pattern.Length; i++)
			{
				AiPattern.InPattern ip = pattern.pattern[i];
				if (ip == null)
				{
					continue;
				}
				if (ip.checkDelayRemain > 0)
				{
					ip.checkDelayRemain--;
				}
				if (ip.coolTimeRemain > 0)
				{
					ip.coolTimeRemain--;
				}
				if (ip.doTimeRemain > 0)
				{
					ip.doTimeRemain--;
					if (ip.doTimeRemain == 0)
					{
						nowPattern = AI_PATTERN.NORMAL;
					}
				}
			}
		}
		#endregion

		#region per frame
		/// <summary>
		/// 매 프레임 : 스킬 쿨, 붉은 게이지, 장판, 도발, MP.
		/// </summary>
		public void UpdateGameProcess()
		{
			// Counts every running cooldown down by one and marks it complete on the frame it
			// reaches 0.
			for (int i = 0; i < MAX_SKILL; i++)
			{
				if (skill_CoolTimeNow[i] > 0)
				{
					skill_CoolTimeNow[i]--;
					if (skill_CoolTimeNow[i] == 0)
					{
						skill_CoolTimeComp[i] = true;
					}
				}
			}
			if (redStopFrame > 0)
			{
				redStopFrame--;
			}
			// Only raises the red gauge to current HP here; it is never lowered in this method.
			if (redNow < _hpNow)
			{
				redNow = _hpNow;
			}
			if (_frame_damage_foe > 0)
			{
				_frame_damage_foe--;
			}
			if (provokeRestFrame > 0)
			{
				provokeRestFrame--;
				if (provokeRestFrame == 0)
				{
					provoker = null;
				}
			}
			// A provoker that is no longer alive is dropped at once along with its remaining
			// frames.
			if (provoker != null && !provoker.isAlive)
			{
				provoker = null;
				provokeRestFrame = 0;
			}
		}

		/// <summary>
		/// 슈퍼아머 : 깨졌으면 회복 시간이 지나 다시 차고, 아니면 초당 회복.
		/// </summary>
		public void Update_SuperArmorState()
		{
			// Skips dead or hidden characters; while broken it plays the recovery animation each
			// frame and refills fully when the count ends.
			if (!isAlive)
			{
				return;
			}
			if (stiffStateFrame > 0)
			{
				stiffStateFrame--;
				if (chaCon != null)
				{
					chaCon.SuperArmorRecoveryAnimation();
				}
				if (stiffStateFrame == 0)
				{
					superArmorNow = superArmorMax;
				}
				return;
			}
			if (superArmorNow < superArmorMax)
			{
				// Regeneration is per second divided by 60, so 30 per second adds 0.5 per frame,
				// capped at the maximum; without exData the rate is 1 per second.
				float f_per_frame = (exData != null ? exData.superArmorRecoveryPerSec : 1) / 60f;
				superArmorNow = Math.Min(superArmorNow + f_per_frame, superArmorMax);
			}
		}
		#endregion

		#region buff, passive
		public int buffCount
		{
			get { return buff.Count; }
		}

		public GAOBuff GetBuffAt(int idx)
		{
			return idx >= 0 && idx < buff.Count ? buff[idx] : null;
		}

		public GAOBuff GetBuff(int cd_buff)
		{
			// Returns the first buff with that code, or null.
			return buff.Find(bf => bf.cd_buff == cd_buff);
		}

		public List<GAOBuff> GetBuffAll(int cd_buff)
		{
			return buff.FindAll(bf => bf.cd_buff == cd_buff);
		}

		public int GetBuffCount(int cd_buff)
		{
			int c = 0;
			for (int i = 0; i < buff.Count; i++)
			{
				if (buff[i].cd_buff == cd_buff)
				{
					c++;
				}
			}
			return c;
		}

		/// <summary>
		/// An empty code list matches every code; is_bad keeps only bad buffs and is_good only the
		/// others.
		/// </summary>
		public int GetBuffCount(GADChrStatus.HasBuff hb)
		{
			int c = 0;
			for (int i = 0; i < buff.Count; i++)
			{
				GAOBuff bf = buff[i];
				if (hb.cd_buffs != null && hb.cd_buffs.Length > 0 && Array.IndexOf(hb.cd_buffs, bf.cd_buff) < 0)
				{
					continue;
				}
				if (hb.is_bad && !bf.is_bad)
				{
					continue;
				}
				if (hb.is_good && bf.is_bad)
				{
					continue;
				}
				c++;
			}
			return c;
		}

		public bool HasBuff(int cd_buff)
		{
			return GetBuff(cd_buff) != null;
		}

		public bool HasImmune(string s_type)
		{
			return immune != null && Array.IndexOf(immune, s_type) >= 0;
		}

		/// <summary>
		/// Immune by the buff's type, or by "cc" when the buff carries any crowd control flag.
		/// </summary>
		public bool HasImmune(GADBuff bf)
		{
			if (bf == null || immune == null)
			{
				return false;
			}
			if (HasImmune(bf.type))
			{
				return true;
			}
			bool b_cc = bf.cc_1_stop || bf.cc_1_stun || bf.cc_2_fear || bf.cc_3_atk || bf.cc_3_guard || bf.cc_3_move || bf.cc_3_sk;
			return b_cc && HasImmune("cc");
		}

		/// <summary>
		/// Adds without checking for an existing buff of the same code, so stacks are separate
		/// entries.
		/// </summary>
		public void AddBuff(GAOBuff bf, AC ac)
		{
			if (bf == null)
			{
				return;
			}
			buff.Add(bf);
			RefreshFactorValues(ac);
			dispatchEvent(EVENT_CHANGE_BUFF);
		}

		/// <summary>
		/// Returns quietly when the buff is not in the list; the linked effect is destroyed, and
		/// the end effect plays only with an AC and while alive.
		/// </summary>
		public void RemoveBuff(GAOBuff bf, AC ac)
		{
			if (bf == null || !buff.Remove(bf))
			{
				return;
			}
			if (bf.effect_linked != null)
			{
				bf.effect_linked.SetDestroy();
				bf.effect_linked = null;
			}
			if (ac != null && bf.data.look_eff_end != null && isAlive)
			{
				ac.Util_Effect(bf.data.look_eff_end, this);
			}
			RefreshFactorValues(ac);
			dispatchEvent(EVENT_CHANGE_BUFF);
		}

		/// <summary>
		/// 상태이상(cc) 버프를 지운다. i_max_count 가 0 이면 모두.
		/// </summary>
		public void RemoveBuffCC(int i_max_count)
		{
			// Walks backwards because RemoveBuff shrinks the list; the index check guards against
			// the list having shrunk further, and the stored _ac is used.
			int removed = 0;
			for (int i = buff.Count - 1; i >= 0; i--)
			{
				if (i >= buff.Count || !buff[i].is_cc)
				{
					continue;
				}
				RemoveBuff(buff[i], _ac);
				removed++;
				if (i_max_count > 0 && removed >= i_max_count)
				{
					break;
				}
			}
		}

		public void ClearBuff(AC ac)
		{
			// Removes from the end with the same index guard, so each removal refreshes factors
			// and dispatches the event.
			for (int i = buff.Count - 1; i >= 0; i--)
			{
				if (i < buff.Count)
				{
					RemoveBuff(buff[i], ac);
				}
			}
		}

		/// <summary>
		/// 매 프레임 : 버프 시간과 발동 쿨을 줄이고, 끝난 버프를 지운다.
		/// </summary>
		public void UpdateBuffStatus(AC ac)
		{
			// Passive cooldowns tick first, then each buff loses one frame; a buff with 1 frame
			// left is removed this frame.
			for (int i = 0; i < passive.Count; i++)
			{
				passive[i].UpdateCool();
			}
			for (int i = buff.Count - 1; i >= 0; i--)
			{
				if (i >= buff.Count)
				{
					continue;
				}
				GAOBuff bf = buff[i];
				bf.UpdateCool();
				bf.frame_remain--;
				if (bf.frame_remain <= 0)
				{
					RemoveBuff(bf, ac);
				}
			}
		}

		/// <summary>
		/// 버프/패시브의 fx_always 에서 더해지는 값을 다시 계산한다.
		/// </summary>
		public void RefreshFactorValues(AC ac)
		{
			// Factors whose owner status check fails add nothing; with a null AC every factor
			// counts.
			factor_value.Clear();
			Util_RunChrFactors(delegate (GAOFactor f)
			{
				GADF_FxAlways fa = f.factor.fx_always;
				if (fa == null)
				{
					return;
				}
				if (ac != null && !ac.Util_CheckStatus(this, f.factor.status_owner))
				{
					return;
				}
				if (fa.dps != null)
				{
					factor_value.dps += fa.dps.Caculate(this, f, false);
				}
				if (fa.tech != null)
				{
					factor_value.tech += fa.tech.Caculate(this, f, false);
				}
				if (fa.sk_cool_add_per != null)
				{
					factor_value.sk_cool_add_per += fa.sk_cool_add_per.Caculate(this, f, false);
				}
			});
		}

		/// <summary>
		/// Passives are visited before buffs, each list in order.
		/// </summary>
		public void Util_RunChrFactors(ChrFactorFunction func)
		{
			for (int i = 0; i < passive.Count; i++)
			{
				func(passive[i]);
			}
			for (int i = 0; i < buff.Count; i++)
			{
				func(buff[i]);
			}
		}

		/// <summary>
		/// Counts passives matching the tid directly or through their sub tids.
		/// </summary>
		public int GetPassiveCount(string s_tid)
		{
			int c = 0;
			for (int i = 0; i < passive.Count; i++)
			{
				GADPassive ps = passive[i].data;
				if (ps.tid == s_tid || (ps.sub_tids != null && Array.IndexOf(ps.sub_tids, s_tid) >= 0))
				{
					c++;
				}
			}
			return c;
		}

		public void TogglePassiveSkillsOnStartBuff()
		{
			HasProcPassiveSkillsOnStartBuff = !HasProcPassiveSkillsOnStartBuff;
		}

		private void AddPassives(string[] tids, int i_quality)
		{
			if (tids == null)
			{
				return;
			}
			for (int i = 0; i < tids.Length; i++)
			{
				AddPassive(tids[i], i_quality);
			}
		}

		/// <summary>
		/// Empty tids and tids GAOPassive.Create returns null for are skipped, and a unique passive
		/// is added only once per tid.
		/// </summary>
		private void AddPassive(string s_tid, int i_quality)
		{
			if (string.IsNullOrEmpty(s_tid))
			{
				return;
			}
			GAOPassive ps = GAOPassive.Create(this, s_tid, i_quality);
			if (ps == null)
			{
				return;
			}
			if (ps.data.is_unique && passive.Exists(p => p.tid == s_tid))
			{
				return;
			}
			passive.Add(ps);
		}

		private string[] GetPassiveTids()
		{
			string[] arr = new string[passive.Count];
			for (int i = 0; i < passive.Count; i++)
			{
				arr[i] = passive[i].tid;
			}
			return arr;
		}

		/// <summary>
		/// 속성 저항(%). el 은 1~7.
		/// </summary>
		public int GetElRegist(int el)
		{
			// Element 3 reads index 2; elements outside 1 to 7 give 0.
			int idx = el - 1;
			if (idx < 0 || idx >= elementResistance.Length)
			{
				return 0;
			}
			return elementResistance[idx];
		}
		#endregion
	}
}
