/*
 * Defines read-only game config rows built from JSON table entries: a shared base for equipable
 * items, then equipment, materials, use items, research and ships. It also defines a node type
 * that links research rows into a per-tier tree. Each concrete config keeps a static table that
 * InitClass creates and fills; until then Get returns null. The nested table class names the JSON
 * node and creates one row per entry. UpdateSubOptions links materials and use items to building
 * configs, so it must run after both the building table and its own table are initialized. Tech
 * nodes cache a status computed from the current user and haven.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenbenia;
using Zenbenia.Json;
using CaGameLib;
using Zenbenia.Util;
using Newtonsoft.Json.Linq;
using CA.Graphic;

namespace CA {
	/// <summary>
	/// 장착식별되는 아이템
	/// </summary>
	public abstract class CACFG_Item_Equipable : CACFG_Item {
		/// <summary>
		/// Also drives the NumRandom fallback in CACFG_Item_Equip.
		/// </summary>
		public readonly int Rare;
		public readonly int FixMP;
		/// <summary>
		/// Fixed stats, filled field by field from the Fix* columns.
		/// </summary>
		public readonly CAEquipStat stat_fix = new CAEquipStat();
		public readonly string CriAtk;
		/// <summary>
		/// Cached flag, so GetCriAtk returns 0 without parsing a formula when CriAtk is null or
		/// empty.
		/// </summary>
		public readonly bool hasCriAtk;
		public readonly string CriSkill;
		public readonly bool hasCriSkill;
		public readonly CARequireForAgent require;
		public readonly string Desc2;

		public CACFG_Item_Equipable(JToken tx):base(tx) {

			//Rare
			GJSConvert.To(ref Rare, tx, "Rare");

			//FixMP
			GJSConvert.To(ref FixMP, tx, "FixMP");

			//FixDps
			GJSConvert.To(ref stat_fix.Dps, tx, "FixDps");
			GJSConvert.To(ref stat_fix.Def, tx, "FixDef");
			GJSConvert.To(ref stat_fix.Hp, tx, "FixHp");
			GJSConvert.To(ref stat_fix.Tech, tx, "FixTech");
			// The value is split on '&' into ints and parsed into the tough attributes.
			var arr_fix_tough = tx.ToString("FixTough1&2").ToInt32Array('&');
			stat_fix.tough.Parse(arr_fix_tough);
			GJSConvert.To(ref stat_fix.Movespeed, tx, "FixMovespeed");
			GJSConvert.To(ref stat_fix.Weight, tx, "FixWeight");
			

			//FixDefType1&2&3&4&5&6&7
			var arr_fix_def = tx.ToString("FixDefType1&2&3&4&5&6&7").ToInt32Array('&');
			stat_fix.DefAttr.Parse(arr_fix_def);

			//CriAtk
			GJSConvert.To(ref CriAtk, tx, "CriAtk");
			hasCriAtk = !String.IsNullOrEmpty(CriAtk);

			//CriSkill
			GJSConvert.To(ref CriSkill, tx, "CriSkill");
			hasCriSkill = !String.IsNullOrEmpty(CriSkill);

			//Require
			require = new CARequireForAgent();
			// Each agent requirement column is a '&'-separated list converted to enum or string
			// arrays.
			require.range = tx.ToEnumArray<CaGameLib.CONSTANT.ATTACK_RANGE>("AgentRange&");
			require.attack_type = tx.ToEnumArray<CaGameLib.CONSTANT.ATTACK_TYPE>("AgentAttackType&");
			require.gender = tx.ToEnumArray<CaGameLib.CONSTANT.GENDER>("AgentGender&");
			require.tribe_tid = tx.ToStringArray("AgentTribeTid&");
			require.group_tid = tx.ToStringArray("AgentGroupTid&");
			require.tid = tx.ToStringArray("AgentTid&");
			GJSConvert.To(ref require.LimitLv, tx, "LimitLv");

			//Desc2
			GJSConvert.To(ref Desc2, tx, "Desc2");
		}

		/// <summary>
		/// Tries the equipment table first and then the gladia table. Returns 0 when neither lookup
		/// finds the tid.
		/// </summary>
		public static int GetMP(string s_tid) {
			var equip = CACFG_Item_Equip.Get(s_tid);
			if (equip != null) return equip.FixMP;

			var gladia = CACFG_Gladia.Get(s_tid);
			if (gladia != null) return gladia.FixMP;

			return 0;
		}

		/// <summary>
		/// Evaluates the CriAtk formula at the given quality and truncates the result to int.
		/// </summary>
		public int GetCriAtk(int quality) {
			if (!hasCriAtk) return 0;
			return (int)new CAFomulaDesc(CriAtk).CaculateEquip(quality);
		}

		public int GetCriSK(int quality) {
			if (!hasCriSkill) return 0;
			return (int)new CAFomulaDesc(CriSkill).CaculateEquip(quality);
		}

		/// <summary>
		/// Each formula embedded in Desc2 is replaced with its value range from quality 0 to
		/// quality 10, wrapped in color tags. For example, a formula giving 5 and 15 becomes
		/// "[55FF55]5[-]~[55FF55]15[-]". Formulas that mention Quality also get a grey note from
		/// the EQUIP_STAT_BY_QUALITY text.
		/// </summary>
		public string GetDesc2Parsed(string s_color ="55FF55") {
			var s = Desc2;
			s = CAFomulaDesc.Convert(s, (s_fomula) => {
				var s_t = string.Empty;
				var fomula = new CAFomulaDesc(s_fomula);
				var bRan = s_fomula.IndexOf("Quality") >= 0;

				s_t = string.Format("[{2}]{0}[-]~[{2}]{1}[-]", (int)fomula.CaculateEquip(0), (int)fomula.CaculateEquip(10), s_color);
				if (bRan) {
					s_t = string.Format("{0} [999999]({1})[-]", s_t, CAText.Get("EQUIP_STAT_BY_QUALITY"));
				}
				return s_t;
			});

			return s;
		}
	}

	/// <summary>
	/// 장비
		/// </summary>
	public class CACFG_Item_Equip : CACFG_Item_Equipable {
		/// <summary>
		/// Class ID
		/// </summary>
		public const string TID_HEAD = "EQ";

		/// <summary>
		/// 랜덤옵션수
		/// </summary>
		public readonly int NumRandom;

		/// <summary>
		/// Lower and upper bounds for random stats, filled from the *R columns by ReadMinMax.
		/// </summary>
		public readonly CAEquipStat stat_random_min = new CAEquipStat();
		public readonly CAEquipStat stat_random_max = new CAEquipStat();
		/// <summary>
		/// Alternative defense-attribute sets; this stays null unless the DefType...S column is
		/// present and has entries.
		/// </summary>
		public readonly List<CAEquipStat> stat_random_selects;

		/// <summary>
		/// 귀속여부
		/// </summary>
		public readonly bool IsBind;
		

		/// <summary>
		/// 유니크여부, 및 아이디 2세대
		/// </summary>
		public readonly bool IsUnique;
		public readonly string UniqueTid;

		/// <summary>
		/// 강화
		/// </summary>
		public readonly string[] EnhanceTids;

		/// <summary>
		/// 테이블
		/// </summary>
		public static CACFG_Table_Item_Equip table = null;

		public CACFG_Item_Equip(JToken tx):base(tx) {
			config_type = CACFG.Type.item_equip;

			//NumRandom
			GJSConvert.To(ref NumRandom, tx, "NumRandom");
			// Fallback when no NumRandom is given: Rare 3 gives 2 and Rare 2 gives 1. Rare of 1 or
			// less keeps 0.
			if (NumRandom == 0 && Rare > 1) { //임시코드#1
				NumRandom = System.Math.Max(1, Rare - 1);
			}


			//DpsR
			ReadMinMax(ref stat_random_min.Dps, ref stat_random_max.Dps, tx, "DpsR");

			//DefR
			ReadMinMax(ref stat_random_min.Def, ref stat_random_max.Def, tx, "DefR");

			//HpR
			ReadMinMax(ref stat_random_min.Hp, ref stat_random_max.Hp, tx, "HpR");

			//TechR
			ReadMinMax(ref stat_random_min.Tech, ref stat_random_max.Tech, tx, "TechR");

			//Tough1&2R
			if (GJSConvert.Has(tx, "Tough1&2R")) {
				// Each entry is "min~max" or a single value, which sets both bounds. "3~7" gives
				// min 3 and max 7. Entries past ACTOR_ATTR_TOUGH_COUNT are ignored, and empty
				// entries leave that slot untouched.
				var sp = GJSConvert.ToStringArray(tx, "Tough1&2R");
				for (int i = 0; i < CONSTANT.ACTOR_ATTR_TOUGH_COUNT; i++) {
					if (i >= sp.Length) break;
					var arr = sp[i].ToInt32Array('~');
					if (arr == null || arr.Length <= 0) continue;
					stat_random_min.tough.SetAt(i, arr[0]);
					stat_random_max.tough.SetAt(i, arr.Length > 1 ? arr[1] : arr[0]);
                }
			}

			//MoveSpeedR
			ReadMinMax(ref stat_random_min.Movespeed, ref stat_random_max.Movespeed, tx, "MoveSpeedR");

			//WeightR
			ReadMinMax(ref stat_random_min.Weight, ref stat_random_max.Weight, tx, "WeightR");

			//DefType1&2&3&4&5&6&7S
			if (GJSConvert.Has(tx, "DefType1&2&3&4&5&6&7S")) {
				// '|' separates alternative sets and '&' separates the per-type values within a
				// set. For example, "1&2|3" gives two sets. Empty sets are skipped, and values
				// past ACTOR_ATTR_DEF_COUNT are dropped.
				var sp = tx.ToStringArray("DefType1&2&3&4&5&6&7S", '|');
				if (sp.Length > 0) {
					stat_random_selects = new List<CAEquipStat>();
				}
				for (int i = 0; i < sp.Length; i++) {
					var s = sp[i];
					if (String.IsNullOrEmpty(s)) continue;
					var stats = new CAEquipStat();
					var arr = s.ToInt32Array('&');
					for (int j = 0; j < CONSTANT.ACTOR_ATTR_DEF_COUNT; j++) {
						//배열개수 부족시
						if (j >= arr.Length) break;
						stats.DefAttr.SetAt(j, arr[j]);
					}
					stat_random_selects.Add(stats);
				}
			}

			//IsBind
			GJSConvert.To(ref IsBind, tx, "IsBind");

			//IsUnique
			GJSConvert.To(ref IsUnique, tx, "IsUnique");
			GJSConvert.To(ref UniqueTid, tx, "UniqueTid");
			// A unique item without its own UniqueTid uses its Tid as the unique key.
			if (IsUnique && String.IsNullOrEmpty(UniqueTid)) {
				UniqueTid = Tid;
			}

			//Enhance
			EnhanceTids = tx.ToStringArray("EnhanceTids&");
		}

		/// <summary>
		/// 테이블 초기화
		/// </summary>
		public static void InitClass(JToken root) {
			table = new CACFG_Table_Item_Equip();
			table.Init(root);
		}

		/// <summary>
		/// 테이블에서 얻기 (일반적 접근방법)
		/// </summary>
		public static CACFG_Item_Equip Get(string tID) {
			return table == null ? null : table.GetRow(tID);
		}

		/// <summary>
		/// Splits the column on the delimiter, '~' by default, and forwards the ints.
		/// </summary>
		void ReadMinMax(ref int min, ref int max, JToken tx, string attrib, char cDelimiter = '~') {
			ReadMinMax(ref min, ref max, GJSConvert.ToIntArray(tx, attrib, cDelimiter));
		}

		/// <summary>
		/// "10~20" gives min 10 and max 20; "15" gives 15 for both. A null or empty array leaves
		/// both values unchanged.
		/// </summary>
		void ReadMinMax(ref int min, ref int max, int[] arr) {
			if (arr == null) return;
			if (arr.Length > 0) {
				min = arr[0];
				max = arr.Length > 1 ? arr[1] : arr[0];
			}
		}

		/// <summary>
		/// Pairs each random stat's min and max into ranges keyed by stat type.
		/// </summary>
		public Dic<CAEquipStat.EquipStatType, GRangeInt> GetStatRanges() {
			return CAEquipStat.GetStatRanges(this.stat_random_min, this.stat_random_max);
		}

		/// <summary>
		/// Rows come from the "item_equip" node and are keyed by string tid.
		/// </summary>
		public class CACFG_Table_Item_Equip : GJSTable<CACFG_Item_Equip, string> {
			public CACFG_Table_Item_Equip() { }

			public override string DEFINE_NODE_NAME() { return "item_equip"; }

			public override CACFG_Item_Equip CreateRow(JToken tx) {
				return new CACFG_Item_Equip(tx);
			}
		}
	}

	/// <summary>
	/// 아이템 - 재료
		/// </summary>
	public class CACFG_Item_Material : CACFG_Item {
		/// <summary>
		/// Class ID
		/// </summary>
		public const string TID_HEAD = "MA";

		/// <summary>
		/// 테이블
		/// </summary>
		public static CACFG_Table_Item_Material table = null;

		public CACFG_Item_Material(JToken tx):base(tx) {
			config_type = CACFG.Type.item_material;
		}

		/// <summary>
		/// 테이블 초기화
		/// </summary>
		public static void InitClass(JToken root) {
			table = new CACFG_Table_Item_Material();
			table.Init(root);
		}

		/// <summary>
		/// 테이블에서 얻기 (일반적 접근방법)
		/// </summary>
		public static CACFG_Item_Material Get(string tID) {
			return table == null ? null : table.GetRow(tID);
		}

		/// <summary>
		/// 서브옵션 갱신
		/// </summary>
		public static void UpdateSubOptions() {
			// Returns early if either list is null. Only configs with a non-empty BuildTid are
			// linked, and BuildWhenUse takes whatever the building lookup returns.
			var arr_build = CACFG_Building.table.GetList();
			if (arr_build == null) return;
			var arr = table.GetList();
			if (arr == null) return;

			for (int i = 0, imax = arr.Count; i < imax; i++) {
				var config = arr[i];
				if (!String.IsNullOrEmpty(config.BuildTid)) {
					config.BuildWhenUse = CACFG_Building.Get(config.BuildTid);
				}
			}
		}

		


		public class CACFG_Table_Item_Material : GJSTable<CACFG_Item_Material, string> {
			public CACFG_Table_Item_Material() { }

			public override string DEFINE_NODE_NAME() { return "item_material"; }

			public override CACFG_Item_Material CreateRow(JToken tx) {
				return new CACFG_Item_Material(tx);
			}
		}
	}

	/// <summary>
	/// 아이템 - 사용
		/// </summary>
	public class CACFG_Item_Use : CACFG_Item {
		/// <summary>
		/// Class ID
		/// </summary>
		public const string TID_HEAD = "US";

		/// <summary>
		/// 우주선 스택제한
		/// 0이나 1이면 1로 간주
		/// </summary>
		public readonly int ShipStackCount;

		/// <summary>
		/// 테이블
		/// </summary>
		public static CACFG_Table_Item_Use table = null;

		public CACFG_Item_Use(JToken tx):base(tx) {
			config_type = CACFG.Type.item_use;

			//ShipStackCount
			GJSConvert.To(ref ShipStackCount, tx, "ShipStackCount");
		}

		/// <summary>
		/// 테이블 초기화
		/// </summary>
		public static void InitClass(JToken root) {
			table = new CACFG_Table_Item_Use();
			table.Init(root);
		}

		/// <summary>
		/// 테이블에서 얻기 (일반적 접근방법)
		/// </summary>
		public static CACFG_Item_Use Get(string tID) {
			return table == null ? null : table.GetRow(tID);
		}

		/// <summary>
		/// 서브옵션 갱신
		/// </summary>
		public static void UpdateSubOptions() {
			// Same linking as for materials, applied to use items.
			var arr_build = CACFG_Building.table.GetList();
			if (arr_build == null) return;
			var arr = table.GetList();
			if (arr == null) return;

			for (int i = 0, imax = arr.Count; i < imax; i++) {
				var config = arr[i];
				if (!String.IsNullOrEmpty(config.BuildTid)) {
					config.BuildWhenUse = CACFG_Building.Get(config.BuildTid);
				}
			}
		}

		


		public class CACFG_Table_Item_Use : GJSTable<CACFG_Item_Use, string> {
			public CACFG_Table_Item_Use() { }

			public override string DEFINE_NODE_NAME() { return "item_use"; }

			public override CACFG_Item_Use CreateRow(JToken tx) {
				return new CACFG_Item_Use(tx);
			}
		}
	}

	/// <summary>
	/// 연구
		/// </summary>
	public class CACFG_Research : CACFG_Object {
		/// <summary>
		/// Class ID
		/// </summary>
		public const string TID_HEAD = "RS";

		/// <summary>
		/// def_Tgroup; build_tgroup
		/// </summary>
		public readonly string Tgroup;

		/// <summary>
		/// def_Tsubgroup; technic_group
		/// </summary>
		public readonly string Tsubgroup;

		/// <summary>
		/// 기술력
		/// </summary>
		public readonly int Tech;

		/// <summary>
		/// 연구 기본시간 (분)
		/// </summary>
		public readonly double TimeMin;

		/// <summary>
		/// 전제조건
		/// </summary>
		public readonly CARequire require;

		/// <summary>
		/// 연구후 얻는 옵션
		/// </summary>
		public enum OptionType {
			MaxBuildConstruct,
			MaxBuildMedical,
			HavenSize,
		}

		/// <summary>
		/// When no recognized effect is read, these keep their defaults: the first enum value,
		/// MaxBuildConstruct, and 0.
		/// </summary>
		public readonly OptionType option_type;
		public readonly int option_value;

		/// <summary>
		/// 상세설명2, 획득옵션
		/// </summary>
		public readonly string Desc2;

		/// <summary>
		/// 요구조건상 2개 이상이면, "이 연구가 선행연구 조건이면 다음 연구" ... 
		/// </summary>
		public readonly bool IsSkipLink;

		/// <summary>
		/// 트리후
		/// </summary>
		public readonly int TreePlace;

		/// <summary>
		/// 실행 불가능 여부
		/// </summary>
		public readonly bool CannotRun;

		/// <summary>
		/// 연구후 획득 TID
		/// </summary>
		public readonly CATIDCount[] GetTid;

		/// <summary>
		/// 테이블
		/// </summary>
		public static CACFG_Table_Research table = null;

		public CACFG_Research(JToken tx):base(tx) {
			config_type = CACFG.Type.research;

			//Tgroup, TYPE_GROUP
			GJSConvert.To(ref Tgroup, tx, "Tgroup");

			//Tsubgroup, def_BuildTgroup
			GJSConvert.To(ref Tsubgroup, tx, "Tsubgroup");

			//Tech
			GJSConvert.To(ref Tech, tx, "Tech");

			//_IsSkipLink
			GJSConvert.To(ref IsSkipLink, tx, "_IsSkipLink");

			//_Place
			GJSConvert.To(ref TreePlace, tx, "_Place");

			//_CannotRun
			GJSConvert.To(ref CannotRun, tx, "_CannotRun");		
				

			//TimeMin
			GJSConvert.To(ref TimeMin, tx, "TimeMin");

			//Desc2
			GJSConvert.To(ref Desc2, tx, "Desc2");

			//GetTid
			GetTid = CATIDCount.Parse(GJSConvert.ToString(tx, "GetTid&"), '&', '#');

			//require
			require = new CARequire(tx);

			//EffectType
			//buildingLimit : BUILD_TGROUP
			//0 builder
			//1 hospital
			//havenSize

			var arr_effect_type = GJSConvert.ToStringArray(tx, "EffectType&", ' ');
			// Effect types and values are parallel space-separated lists, and a type with no
			// matching value gets 0. Each recognized entry overwrites the previous one, so only
			// the last one is kept. For example, "buildingLimit havenSize" with "2 5" ends as
			// HavenSize 5. buildingLimit applies only when Tsubgroup maps to the builder or
			// hospital group.
			var arr_effect_value = GJSConvert.ToIntArray(tx, "EffectValue&", ' ');
			if (arr_effect_type != null && arr_effect_type.Length > 0
			&& arr_effect_value != null && arr_effect_value.Length > 0) {
				for (int i = 0; i < arr_effect_type.Length; i++) {
					var s_type = arr_effect_type[i];
					var i_val = i < arr_effect_value.Length ? arr_effect_value[i] : 0;

					if (s_type == "buildingLimit") {
						switch (CAG.GetBuildTgroup(Tsubgroup)) {
							case BUILD_TGROUP.BUILDER:
								option_type = OptionType.MaxBuildConstruct;
								option_value = i_val;
								break;
							case BUILD_TGROUP.HOSPITAL:
								option_type = OptionType.MaxBuildMedical;
								option_value = i_val;
								break;
						}
					} else if (s_type == "havenSize") {
						option_type = OptionType.HavenSize;
						option_value = i_val;
					}
				}
			}
		}

		/// <summary>
		/// 테이블 초기화
		/// </summary>
		public static void InitClass(JToken root) {
			table = new CACFG_Table_Research();
			table.Init(root);
		}

		/// <summary>
		/// 테이블에서 얻기 (일반적 접근방법)
		/// </summary>
		public static CACFG_Research Get(string tID) {
			return table == null ? null : table.GetRow(tID);
		}

		/// <summary>
		/// Checks in order: a null argument gives no_view, then CannotRun, completion by the
		/// current user, the user's in-progress research, and finally the haven's own check. Haven
		/// results other than the three listed map to no_view.
		/// </summary>
		public static ResearchStatus GetStatus(CACFG_Research rs, CAHaven hv) {
			var status = ResearchStatus.s0_no_view;
			if (hv == null || rs == null) return status;

			var _status = ResearchStatus.s0_no_view;
			if (rs.CannotRun) { //실행불가
				_status = ResearchStatus.s1_cannot_do;
			} else {
				var user = CAPlay.user;
				if (user.HasResearch(rs.Tid)) { //완료
					_status = ResearchStatus.s5_complete;
				} else if (user.research_progress != null && user.research_progress.Tid == rs.Tid) { //진행중
					_status = ResearchStatus.s4_progress;
				} else {
					switch (hv.CheckResearch(rs)) {
						case CAHaven.ExcuteStatus.S6_EXCUTEABLE: //가능 => 시험관 유닛수, 꽉찬 상태 체크해서,
							_status = ResearchStatus.s3_excuteable;
							break;
						case CAHaven.ExcuteStatus.S4_DO_BUT_NO_HAVE_PRICE: //실행했지만, 비용족력으로 불가능, 붉은색 계열 체크
							_status = ResearchStatus.s2_no_have_price;
							break;
						case CAHaven.ExcuteStatus.S3_VIEW_BUT_CANNOT_DO:
							_status = ResearchStatus.s1_cannot_do;
							break;
						default: //로우, => 안보임
							_status = ResearchStatus.s0_no_view;
							break;
					}
				}
			}

			status = _status;
			return status;
		}

		

		public class CACFG_Table_Research : GJSTable<CACFG_Research, string> {
			public CACFG_Table_Research() { }

			public override string DEFINE_NODE_NAME() { return "research"; }

			public override CACFG_Research CreateRow(JToken tx) {
				return new CACFG_Research(tx);
			}
		}
	}

	public class CATechNode {
		public readonly CACFG_Research config;

		public List<CATechNode> prev;
		public List<CATechNode> next;

		bool _isInited = false;
		public bool _isSolo = false;

		public CATechNode(CACFG_Research rs) {
			this.config = rs;
		}

		public static implicit operator CACFG_Research(CATechNode enc_i) { return enc_i.config; }

		/// <summary>
		/// Keeps only rows of the requested tier and wraps each one. It then initializes every node
		/// against the same list, so prev and next links never cross tiers.
		/// </summary>
		public static List<CATechNode> GetNodeList(CAHaven hv, int iTier) {
			var nodeList = new List<CATechNode>();
			var arr_rs = CACFG_Research.table.GetList();
			arr_rs.RemoveAll((cfg) => { return cfg.Tier != iTier; });
			for (int i = 0, imax = arr_rs.Count; i < imax; i++) {
				nodeList.Add(new CATechNode(arr_rs[i]));
			}

			for (int i = 0, imax = nodeList.Count; i < imax; i++) {
				nodeList[i].Init(hv, nodeList);
			}

			return nodeList;
		}

		/// <summary>
		/// 접근자
		/// </summary>
		public string Tid { get { return config.Tid; } }
		public int TreePlace { get { return config.TreePlace; } }
		public ResearchStatus status { get; private set; }
		public long Id_Haven;
		public bool isSolo { get { return _isSolo; } }

		/// <summary>
		/// With a null haven this returns before prev and next are assigned. After the first
		/// successful run, later calls do nothing.
		/// </summary>
		public void Init(CAHaven hv, List<CATechNode> arr) {
			if (hv == null) return; //솔로워커에서 돌릴때를 대비한 코드
			if (_isInited) return;
			_isInited = true;

			this.Id_Haven = hv.Id;
			// Prerequisites that are not in this tier's list are dropped.
			var arrReq = config.require != null ? config.require.DoRequireTid : null;
			this.prev = new List<CATechNode>();
			if (arrReq != null) {
				for (int i = 0, imax = arrReq.Length; i < imax; i++) {
					var tc = arrReq[i];

					//트리 포지션이 동일한 것 선정 => 이미 tier에서 filt되었음
					var ptr = arr.Find((tn) => { return tn.Tid == tc.tid; });
					if (ptr == null) continue;
					this.prev.Add(ptr);
				}
			}


			// Dependents are the nodes in the list whose requirements name this node's Tid.
			this.next = arr.FindAll((nd) => {
				return nd.config.require.RequireForDo(Tid);
			});

			// A node with no links in either direction is marked solo.
			this._isSolo = (this.prev.Count < 1 && this.next.Count < 1);
			RefreshStatus();
		}

		/// <summary>
		/// Looks the haven up again by id on each call, so the status follows the current user and
		/// haven state.
		/// </summary>
		public void RefreshStatus() {
			var hv = CAPlay.GetHaven(Id_Haven);
			this.status = CACFG_Research.GetStatus(config, hv);
		}
	}

	public class CACFG_Ship : CACFG_Object {
		/// <summary>
		/// Class ID
		/// </summary>
		public const string TID_HEAD = "VS";

		/// <summary>
		/// 통합군 종류
		/// </summary>
		public readonly CaGameLib.CONSTANT.SHIP_GROUP Tgroup;

		/// <summary>
		/// 우주선 타입
		/// </summary>
		public readonly CaGameLib.CONSTANT.SHIP_TYPE type;

		/// <summary>
		/// 크기등급
		/// </summary>
		public readonly int Size;

		/// <summary>
		/// 최종 적재 한계 (forSciptOnly)
		/// </summary>
		public readonly int Capacity;

		/// <summary>
		/// 아이템 이동 최대수
		/// </summary>
		public readonly int CapacityItem;

		/// <summary>
		/// 유예시간 (초)
		/// </summary>
		public readonly int TimeLimitSec;

		/// <summary>
		/// 내장 슬롯수
		/// </summary>
		public readonly int SlotCount;

		/// <summary>
		/// 출동 투입인원
		/// </summary>
		public readonly int SlotCountAgent;

		/// <summary>
		/// 우주선 캐논발사여부
		/// </summary>
		public readonly bool EnableCannon;

		/// <summary>
		/// 지구그룹 Body3D
		/// </summary>
		public readonly CACFG_Grp_Ship_Body grp_body;

		/// <summary>
		/// 지구그룹 Bridge3D
		/// </summary>
		public readonly CACFG_Grp_Ship_Bridge grp_bridge;

		/// <summary>
		/// 캐논공격력
		/// </summary>
		public readonly int Atk;

		/// <summary>
		/// 캐논방어력
		/// </summary>
		public readonly int Def;

		/// <summary>
		/// 캐논체력
		/// </summary>
		public readonly int Hp;

		public CACFG_Ship(JToken tx):base(tx) {
			config_type = CACFG.Type.ship;

			//Tgroup
			Tgroup = GJSConvert.ToEnum<CaGameLib.CONSTANT.SHIP_GROUP>(tx, "Tgroup");

			//Type
			type = (CaGameLib.CONSTANT.SHIP_TYPE)(byte)GJSConvert.To<int>(tx, "Type");

			//Size
			GJSConvert.To(ref Size, tx, "Size");

			//Capacity
			GJSConvert.To(ref Capacity, tx, "Capacity");

			//MoveCount
			GJSConvert.To(ref CapacityItem, tx, "MoveCount");

			//TimeLimitSec
			GJSConvert.To(ref TimeLimitSec, tx, "TimeLimitSec");

			//SlotCount
			GJSConvert.To(ref SlotCount, tx, "SlotCount");

			//SlotCountAgent
			GJSConvert.To(ref SlotCountAgent, tx, "SlotCountAgent");
			// Out-of-range agent slot counts become 4. For example, 0 or 6 both give 4, while 3
			// stays 3.
			if (SlotCountAgent <= 0 || SlotCountAgent > 4) SlotCountAgent = 4;

			//_CdGrpBody
			long cd_body = GJSConvert.ToInt64(tx, "_CdGrpBody");
			// Graphic groups are resolved when the row is built, so their tables need to be loaded
			// before ship rows are created.
			grp_body = CACFG_Grp_Ship_Body.Get(cd_body);

			//_CdGrpBridge
			long cd_bridge = GJSConvert.ToInt64(tx, "_CdGrpBridge");
			grp_bridge = CACFG_Grp_Ship_Bridge.Get(cd_bridge);

			//Atk
			GJSConvert.To(ref Atk, tx, "Atk");

			//Def
			GJSConvert.To(ref Def, tx, "Def");

			//Hp
			GJSConvert.To(ref Hp, tx, "Hp");

			// The column stores the disabling flag, so it is inverted into EnableCannon.
			bool isDisableCannon = false;
			GJSConvert.To(ref isDisableCannon, tx, "DisableCannon");
			EnableCannon = !isDisableCannon;
		}

		/// <summary>
		/// 테이블
		/// </summary>
		public static CACFG_Table_Ship table = null;

		/// <summary>
		/// 테이블 초기화
		/// </summary>
		public static void InitClass(JToken root) {
			table = new CACFG_Table_Ship();
			table.Init(root);
		}

		/// <summary>
		/// 테이블에서 얻기 (일반적 접근방법)
		/// </summary>
		public static CACFG_Ship Get(string tID) {
			return table == null ? null : table.GetRow(tID);
		}

		public class CACFG_Table_Ship : GJSTable<CACFG_Ship, string> {
			public CACFG_Table_Ship() { }

			public override string DEFINE_NODE_NAME() { return "ship"; }

			public override CACFG_Ship CreateRow(JToken tx) {
				return new CACFG_Ship(tx);
			}
		}
	}
}
