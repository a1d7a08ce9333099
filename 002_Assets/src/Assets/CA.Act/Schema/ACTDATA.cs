using System.Collections.Generic;
using CA;
using CA.Models;
using Newtonsoft.Json;

namespace CA
{
    namespace Act
    {
        /// <summary>
        /// AC用の実行データ用スキーマ
        /// </summary>
        public class ACT_DATA
        {
            /// <summary>
            /// The response envelope. Fields map to JSON keys by name, and Result stays null when
            /// the payload has none.
            /// </summary>
            public int ErrCode = 0;
            public string Message = string.Empty;
            public string ErrCodeName = string.Empty;
            public ADR Result;

            /// <summary>
            /// An explicit parameterless constructor. If you add a constructor that takes
            /// parameters, keep this one so the type can still be created without arguments.
            /// </summary>
            public ACT_DATA()
            {

            }
        }

        /// <summary>
        /// The run payload. Array and dictionary fields stay null when the JSON omits them.
        /// </summary>
        public class ADR
        {
            /// <summary>
            /// 作戦集団
            /// </summary>
            public AD_ACT Act;

            /// <summary>
            /// 出撃母艦
            /// </summary>
            public AD_SHIP Ship;

            /// <summary>
            /// 出撃可能エージェント一覧
            /// </summary>
            public AD_AGENT[] Agent;

            /// <summary>
            /// 装備品一覧（AdAgentアイテム）
            /// </summary>
            public AD_ITEM[] AgentItem;

            /// <summary>
            /// 装備品一覧（AdAgentグラディア）
            /// </summary>
            public AD_ITEM[] AgentGladia;

            /// <summary>
            /// 出撃可能攻撃ユニット
            /// key：trypold + positon（鍵アイテムのTRYPOLD_=ポスト　0始まり＋pos）
            ///値：鍵アイテムを解放したときの攻撃ユニットの得数値の合計
            /// </summary>
            public Dictionary<string, int> ShipItem;

            /// <summary>
            /// 作戦ステージのデータ
            /// </summary>
            public int StageSeq;

            /// <summary>
            /// 作戦ステージの検出状態
            /// </summary>
            public bool StageIsDetected;

            /// <summary>
            /// 防衛陣営
            /// </summary>
            public string[] StageTroop;

            /// <summary>
            /// 防衛施設
            /// </summary>
            public string[] StageBuilding;

            /// <summary>
            /// 防衛部隊情報
            /// </summary>
            public AD_AGENT[] StageAgent;

            /// <summary>
            /// 防衛部隊装備品
            /// </summary>
            public AD_ITEM[] StageAgentItem;

            /// <summary>
            /// 防衛部隊スキル用グラディア
            /// </summary>
            public AD_ITEM[] StageAgentGladia;

            /// <summary>
            /// BuildingLevel and TroopLevel default to 1 when absent, while BuildingTech and
            /// TroopTech default to 0.
            /// </summary>
            public int BuildingLevel = 1;
            public int BuildingTech;
            public int TroopLevel = 1;
            public int TroopTech;
            /// <summary>
            /// Stays null when the JSON has no User entry.
            /// </summary>
            public BOUT_USER[] User;
        }

        public class BOUT_USER
        {
            public string Name;
            public string AgentTid;
            public string PartyName;

            /// <summary>
            /// Kept for the same reason as the ACT_DATA constructor: adding a constructor with
            /// parameters removes the implicit parameterless one.
            /// </summary>
            public BOUT_USER()
            {
            }
        }

        /// <summary>
        /// エージェント情報
        /// </summary>
        public class AD_ACT
        {
            /// <summary>
            /// 実行可能ID
            /// </summary>
            public long Id;

            /// <summary>
            /// 作戦集団TID
            /// </summary>
            public string ActTid;

            /// <summary>
            /// 開始時間
            /// </summary>
            public string StartDt;

            /// <summary>
            /// リプレイかどうか
            /// </summary>
            public bool IsReplay;
            public int AddMaxPlaySecond;
            public int StageCount;
        }

        /// <summary>
        /// 出撃母艦（戦艦）情報
        /// </summary>
        public class AD_SHIP
        {
            /// <summary>
            /// 母艦TID
            /// </summary>
            public string CanonTid;

            /// <summary>
            /// 出撃可能エージェント
            /// </summary>
            public long[] FirstAgentIds;

            public int QuestMaxPlaySecond;
        }

        /// <summary>
        /// 出擊可能エージェント情報
        /// </summary>
        public class AD_AGENT
        {
            /// <summary>
            /// Values for AttackType. CreateAsFixedPlayer fills AttackType from
            /// Spec.defaultElementAttack, whose default of 2 equals RANGE_2_DEALER.
            /// </summary>
            public const int RANGE_1_TANKER = 1;
            public const int RANGE_2_DEALER = 2;
            public const int RANGE_3_RANGED = 3;
            public const int RANGE_4_SUPPORT = 4;

            /// <summary>
            /// エージェントInstantiateID
            /// </summary>
            public long Id;

            /// <summary>
            /// エージェントTID
            /// </summary>
            public string Tid;

            /// <summary>
            /// レベル
            /// </summary>
            public int Level;

            /// <summary>
            /// 定位置
            /// </summary>
            public int AttackType;

            /// <summary>
            /// スキル情報
            /// </summary>
            public Dictionary<string, AD_Skill> Skill;

            /// <summary>
            /// 移動速度
            /// </summary>
            public int MoveSpeed;

            /// <summary>
            /// 体重
            /// </summary>
            public int Weight;

            /// <summary>
            /// 攻撃範囲
            /// </summary>
            public int AttackRange;

            /// <summary>
            /// DPS攻撃力
            /// </summary>
            public int Dps;

            /// <summary>
            /// 防御力
            /// </summary>
            public int Def;

            /// <summary>
            /// HP
            /// </summary>
            public int Hp;

            /// <summary>
            /// 技術力
            /// </summary>
            public int Tech;
            
            /// <summary>
            /// 名前
            /// </summary>
            public string Name;
            
            /// <summary>
            /// 状態耐証性(RAW : Status Already Ailment)
            /// </summary>
            public int[] StatusTough;
            
            /// <summary>
            /// 属性耐性(RAW : Status Already Ailment)
            /// </summary>
            public int[] Injury;
            
            /// <summary>
            /// 画像名
            /// </summary>
            public string ImgName;
            
            /// <summary>
            /// ティア
            /// </summary>
            public int Tier = 1;
            
            /// <summary>
            /// 属性係数
            /// </summary>
            public int[] AttrDef = new int[7];
            
            /// <summary>
            /// 装備品リスト
            /// </summary>
            public List<AD_ITEM> equipItem = new List<AD_ITEM>();
            
            /// <summary>
            /// 特別演出のアイテム
            /// </summary>
            public List<AD_ITEM> specialFxItem = new List<AD_ITEM>();
            
            /// <summary>
            /// 素DPS
            /// </summary>
            public int RawDps { get; set; }

            /// <summary>
            /// 素Tech力
            /// </summary>
            public int RawTech { get; set; }


            /// <summary>
            /// 素Hp
            /// </summary>
            public int RawHp { get; set; }

            /// <summary>
            /// 素Def
            /// </summary>
            public int RawDef { get; set; }

            /// <summary>
            /// 後方支援かどうか
            /// </summary>
            public bool isTroop { get; private set; }

            /// <summary>
            /// 建物かどうか
            /// </summary>
            public bool isBuild { get; private set; }

            /// <summary>
            /// 後方支援として設定
            /// </summary>
            public void SetAsTroop()
            {
                // This is one-way. The setter is private and nothing sets the flag back to false.
                isTroop = true;
            }

            /// <summary>
            /// 建物として設定
            /// </summary>
            public void SetAsBuild()
            {
                // This is one-way, like SetAsTroop.
                isBuild = true;
            }

            #region 特殊なキャラ用に作ったデータ作成
            /// <summary>
            /// Builds an agent from fixed quest data without any equipment. fixpl and fixpl.spec
            /// must not be null. Spec values that were unset arrive as -1.
            /// </summary>
            public static AD_AGENT CreateAsFixedPlayer(int num, ExQuestData.FixedPlayer fixpl)
            {
                AD_AGENT forPlayer = new AD_AGENT();

                //指定固定
                forPlayer.Id = -1 - num;
                // Ids are negative and distinct per num: num 0 gives -1, num 1 gives -2, num 2
                // gives -3.
                forPlayer.Tid = fixpl.tid;
                forPlayer.Level = fixpl.spec.level;
                forPlayer.AttackType = fixpl.spec.defaultElementAttack;
                // Injury is four zeros and StatusTough two zeros. Nothing is taken from
                // spec.elementResistance or spec.immune.
                forPlayer.Injury = new int[4];

                // The raw and current Dps and Tech start equal. RawHp and RawDef are not assigned
                // here.
                forPlayer.RawDps = fixpl.spec.dps;
                forPlayer.RawTech = fixpl.spec.tech;

                forPlayer.Dps = fixpl.spec.dps;
                forPlayer.Def = fixpl.spec.def;
                forPlayer.Hp = fixpl.spec.hp;
                forPlayer.Tech = fixpl.spec.tech;
                // The image name reuses the tid.
                forPlayer.ImgName = forPlayer.Tid;
                forPlayer.Tier = fixpl.spec.tier;
                forPlayer.StatusTough = new int[2] { 0, 0 };

                forPlayer.MoveSpeed = fixpl.spec.moveSpeed;
                forPlayer.Weight = fixpl.spec.weight;
                forPlayer.AttackRange = fixpl.spec.attackRange;
                // When the spec has no skill dictionary, Skill stays null, so consumers must
                // handle null.
                if (fixpl.spec.skill != null)
                {
                    forPlayer.Skill = fixpl.spec.skill;
                }

                return forPlayer;
            }
            #endregion
        }

        /// <summary>
        /// Skill情報
        /// </summary>
        public class AD_Skill
        {
            /// <summary>
            /// スキルTID
            /// </summary>
            public string Tid;

            /// <summary>
            /// 必要レベル
            /// </summary>
            public int RequireLevel;

            /// <summary>
            /// 建物群
            /// </summary>
            public string[] Buildings;

            /// <summary>
            /// スキルクールタイム秒
            /// </summary>
            public int CoolTimeSec = -1;
        }

        /// <summary>
        /// アイテム情報
        /// </summary>
        public class AD_ITEM
        {
            /// <summary>
            /// ItemId
            /// </summary>
            public long Id;


            /// <summary>
            ///アイテムTID
            /// </summary>
            public string Tid;

            /// <summary>
            /// DPS攻撃力
            /// </summary>
            public int Dps;

            /// <summary>
            /// 防御力
            /// </summary>
            public int Def;

            /// <summary>
            /// HP
            /// </summary>
            public int Hp;

            /// <summary>
            /// 技術力
            /// </summary>
            public int Tech;

            /// <summary>
            /// リアクトスキルの確率
            /// 1~100
            /// </summary>
            public int Pulse;

            /// <summary>
            /// 移動速度
            /// </summary>
            public int MoveSpeed;

            /// <summary>
            /// 体重
            /// </summary>
            public int Weight;

            /// <summary>
            /// アイテムキャラが保持している演出タグ
            /// </summary>
            public string EffectTid = null;

            /// <summary>
            /// 装備を付けているエージェントのId
            /// </summary>
            public long AgentId = 0;

            /// <summary>
            /// エージェントが装備をする際に利用するスロットの番号
            /// </summary>
            public int AgentSlotNo = 0;

            /// <summary>
            /// グラディア品質
            /// </summary>
            public int Quality;

            /// <summary>
            /// 状態耐証性
            /// </summary>
            public int[] StatusTough = new int[2] { 0, 0 };

            /// <summary>
            /// 属性耐性
            /// </summary>
            public int[] AttrDef = new int[7];
        }

        /// <summary>
        /// 砲撃用のデータ
        /// </summary>
        public class ExCannon
        {
            /// <summary>
            /// 砲撃砲台TID
            /// </summary>
            public string tid = string.Empty;

            /// <summary>
            /// 砲台の砲撃クールタイム
            /// </summary>
            public int cannonCoolNow;

            /// <summary>
            /// 砲台の砲撃総クールタイム
            /// </summary>
            public int cannonCoolMax;

            /// <summary>
            /// ミサイルエフェクトON
            /// </summary>
            public ExCannon_MISSILE missileType;

            /// <summary>
            /// 全画面エフェクトON
            /// </summary>
            public ExCannon_ALLSCREEN allScreenType;
        }
        /// <summary>
        /// ミサイル用のデータ
        /// </summary>
        public class ExCannon_MISSILE
        {
            /// <summary>
            /// 撃つ総数
            /// </summary>
            public int cannonCount;

            /// <summary>
            /// 撃つ間隔
            /// </summary>
            public int cannonTerm;

            /// <summary>
            /// X軸ランダムバラつき
            /// </summary>
            public int cannonXRandom;

            /// <summary>
            /// X軸左側のスタート地点
            /// </summary>
            public int cannonXStart;

            /// <summary>
            /// 演出の設定
            /// </summary>
            public FRAME_EVENT cannonMissile;
        }
        /// <summary>
        /// 全画面エフェクト用データ
        /// </summary>
        public class ExCannon_ALLSCREEN
        {
            public int maxFrame;
            /// <summary>
            /// Stays null when the JSON omits it.
            /// </summary>
            public FRAME_EVENT[] frameEvent;
        }
    }
}
