/*
 * Holds the data for one event in an action and, in MISSILE, the settings for a projectile it
 * fires. The `type` field is matched against the TYPE_ constants, and most other fields are plain
 * settings. Parsed values are built lazily and cached: `damageCalc` parses `damageFormula` once
 * until ResetDamageCalc is called, and `add_buff_parsed` and `summon_parsed` turn their raw JSON
 * tokens into arrays on first read. MISSILE works the other way for its range: `maxRangeAttack`
 * recomputes it from `flyType`, speed and lifetime on every read.
 */
using Newtonsoft.Json.Linq;
using System;
using CA;
using CA.GActData;

namespace CA.Act
{
    /// <summary>
    /// 動作中のイベント
    /// </summary>
    public class FRAME_EVENT : DamageOption
    {
        /// <summary>
        /// データベース上の文字列
        /// 攻撃判定
        /// </summary>
        public const string TYPE_ATTACK = "attack";

        /// <summary>
        /// データベース上の文字列
        /// エフェクト
        /// </summary>
        public const string TYPE_VISUAL = "visual";

        /// <summary>
        /// データベース上の文字列
        /// 回復
        /// </summary>
        public const string TYPE_HEAL = "heal";

        /// <summary>
        /// イベントの種類
        /// </summary>
        public string type = string.Empty;

        /// <summary>
        /// イベントの副種類
        /// </summary>
        public string subType = string.Empty;

        /// <summary>
        /// 最大ヒット数
        /// </summary>
        public int hitMaxCount = 1;

        /// <summary>
        /// 動作上の順番
        /// </summary>
        public int no;

        /// <summary>
        /// colorR
        /// default = -1;
        /// </summary>
        public float colorR = -1;

        /// <summary>
        /// colorG
        /// default = -1;
        /// </summary>
        public float colorG = -1;

        /// <summary>
        /// colorB
        /// default = -1;
        /// </summary>
        public float colorB = -1;

        /// <summary>
        /// colorA
        /// default = -1;
        /// </summary>
        public float colorA = -1;

        /// <summary>
        /// <para>ガードクラッシュ値</para>
        /// <para>ガードになった時の、ロックさせる時間。</para>
        /// </summary>
        public int guardCrashLv;

        /// <summary>
        /// プレイヤーがまだ使用していないフレームイベント欄を参照できるようにする
        /// typeフィールドに記載された条件に合致し、まだ動作していないもの
        /// </summary>
        public bool isPulling;

        /// <summary>
        /// 攻撃度数
        /// </summary>
        public int value;

        /// <summary>
        /// 特殊炎上ゲージの追加量
        /// </summary>
        public int specialSkAdd;

        /// <summary>
        /// 吸い込み処理とするか
        /// </summary>
        public bool isAttract;

        /// <summary>
        /// <para>SE発生基数</para>
        /// <para>0=ここでは発生しない</para>
        /// </summary>
        public int pulse;
        /// <summary>
        /// Gives the SE count for this event, adjusted by the character's level. A zero `pulse`
        /// returns 0 whatever the character is. A null ChrState returns `pulse` unchanged.
        /// </summary>
        public int GetPulse(ChrState cs)
        {
            if (pulse == 0) return 0;
            if (cs == null) return pulse;
            // Adds level/5 and truncates toward zero. For example, pulse 3 at level 12 gives 3 +
            // 2.4 = 5.4, which becomes 5.
            return (int)(pulse + cs.level / 5.0);
        }

        /// <summary>
        /// <para>ダメージ</para>
        /// <para>ゲーム進行側から変動したい時にこの値を参照する</para>
        /// <para>damageFormulaを利用するとき、priorityに指定することでdamageをそこに参照できる。</para>
        /// </summary>
        public double damage;

        /// <summary>
        /// <para>ダメージ定型文</para>
        /// <para>レベルやアーマーで変動する場合、入る</para>
        /// <para>攻撃力計算への参照を入れる</para>
        /// </summary>
        public string damageFormula;

        /// <summary>
        /// ダメージ定型文が設定されているかどうか
        /// </summary>
        public bool hasDamageFormula
        {
            // A null or empty formula counts as no formula, and so does the literal string "0". In
            // those cases `damageCalc` never parses anything.
            get { return !string.IsNullOrEmpty(damageFormula) && !damageFormula.Equals("0"); }
        }

        /// <summary>
        /// Clears only the flag, so the next read of `damageCalc` runs the parse step again. Call
        /// this after changing `damageFormula`, or the earlier cached result keeps being returned.
        /// </summary>
        public void ResetDamageCalc()
        {
            _hasSetDamageCalc = false;
        }

        /// <summary>
        /// ダメージ計算用
        /// </summary>
        public ACCalculator damageCalc
        {
            get
            {
                // Parsing happens at most once between resets. Later reads return the cached
                // calculator without looking at `damageFormula` again.
                if (!_hasSetDamageCalc)
                {
                    // The flag is set before Parse runs, so if Parse throws, later reads do not
                    // retry. They return whatever `_damageCalc` already held.
                    _hasSetDamageCalc = true;
                    if (hasDamageFormula)
                    {
                        _damageCalc = ACCalculator.Parse(damageFormula);
                    }
                }
                // Stays null when no formula has been parsed since the object was created.
                return _damageCalc;
            }
        }
        private bool _hasSetDamageCalc;
        private ACCalculator _damageCalc;

        public bool thisFrameDisable = false;

        /// <summary>
        /// 動作ファイルからセットして使われるサウンド
        /// </summary>
        public SOUND_EVENT sound;

        /// <summary>
        /// 開始時のエフェクト位置
        /// </summary>
        public int pointX;

        /// <summary>
        /// 開始時のエフェクト位置
        /// </summary>
        public int pointY;

        /// <summary>
        /// 判定の幅
        /// </summary>
        public int rangeX;

        /// <summary>
        /// 判定の高さ
        /// </summary>
        public int rangeY;

        /// <summary>
        /// 判定の回転
        /// </summary>
        public int hitRotate;

        /// <summary>
        /// 判定の回転によるランダム具合
        /// </summary>
        public int hitRotateRandom;

        /// <summary>
        /// 判定の座標によるランダム具合
        /// </summary>
        public int hitPositionRandom;

        /// <summary>
        /// ヒットエフェクトのナンバー
        /// </summary>
        public int fxNumber = -1;

        /// <summary>
        /// ヒットエフェクトの名前
        /// </summary>
        public string fxString = string.Empty;

        /// <summary>
        /// ヒット時ポーズ
        /// </summary>
        public int pauseTime;

        /// <summary>
        /// ヒットの属性
        /// </summary>
        public int elementType;

        /// <summary>
        /// 壁当て判定時間
        /// </summary>
        public int judgementTime;

        /// <summary>
        /// ヒット時に相手への押し出しの強さ
        /// </summary>
        public int provokeX;

        /// <summary>
        /// 壁当て時に相手へノックバック寸止めするフレーム
        /// </summary>
        public int provokeFrame;

        public bool hitNoMoveX;

        /// <summary>
        /// スーパーアーマー判定時、何パーセントで解除か
        /// </summary>
        public int superArmorBreak;

        public int hitAllPauseButMyFx;

        public float impTank = 1.0f;
        public float impDeal = 1.0f;
        public float impLong = 1.0f;
        public float impSurp = 1.0f;

        public PullingStun pullingStun;

        /// <summary>
        /// ミサイルの処理
        /// </summary>
        public MISSILE missile;

        /// <summary>
        /// ミサイルの起動数。１が単発
        /// </summary>
        public int missile_count;

        public AddBuff addBuff;

        /// <summary>
        /// Raw buff JSON from the action data. It is converted into GADBuffAdd entries only when
        /// `add_buff_parsed` is first read.
        /// </summary>
        public JToken add_buff;
        private GADBuffAdd[] _add_buff_parsed;
        public GADBuffAdd[] add_buff_parsed
        {
            get
            {
                // Caches the first non-null result from Create. Replacing `add_buff` afterwards
                // does not refresh the cache. If Create returns null, the parse is attempted again
                // on the next read.
                if (add_buff != null && _add_buff_parsed == null)
                {
                    // Returns null while `add_buff` is null.
                    _add_buff_parsed = GADBuffAdd.Create(add_buff);
                }
                return _add_buff_parsed;
            }
        }

        /// <summary>
        /// Raw summon JSON. It is converted by `summon_parsed` with the same caching rules as
        /// `add_buff`.
        /// </summary>
        public JToken summon;
        private GADSummon[] _summon_parsed;
        public GADSummon[] summon_parsed
        {
            get
            {
                // Once `_summon_parsed` is set, later changes to `summon` are not seen by this
                // getter.
                if (summon != null && _summon_parsed == null)
                {
                    _summon_parsed = GADSummon.Create(summon);
                }
                return _summon_parsed;
            }
        }

        public int earthquakePower;

        public int earthquakeFrame;

        public EffFOE jangpan;

        public EffWall isWall;

        public int pgEffectNum;

        public int blackTime;

        public int watchTime;

        public WavEffect wavEffect;

        public Forward forward;

        public SizeSpecial[] sizeSpecial;

        public float dmFontSize = 1;

        public int headAche = 1;

        public float pgEffectSize = 1;

        public float scaleAdd = -1;

        /// <summary>
        /// アクション番号
        /// </summary>
        public int action
        {
            get { return _action; }
        }
        /// <summary>
        /// Stays -1 until SetAction assigns an action number.
        /// </summary>
        private int _action = -1;

        /// <summary>
        /// Does nothing when no SOUND_EVENT was set from the action file.
        /// </summary>
        public void PlaySound()
        {
            if (sound != null)
            {
                sound.Play();
            }
        }

        public void SetAction(int i) { _action = i; }

        /// <summary>
        /// True only when a wall effect object is attached.
        /// </summary>
        public bool has_isWall { get { return isWall != null; } }

        /// <summary>
        /// True only when a `jangpan` effect object is attached.
        /// </summary>
        public bool has_FOE { get { return jangpan != null; } }
    }

    /// <summary>
    /// 飛び道具データ
    /// </summary>
    public class MISSILE
    {
        /// <summary>
        /// 軌道タイプ
        /// </summary>
        public const string FLYTYPE_NORMAL = "NORMAL";

        /// <summary>
        /// 軌道タイプ
        /// </summary>
        public const string FLYTYPE_PARABOLA = "PARABOLA";

        /// <summary>
        /// 軌道タイプ
        /// </summary>
        public const string FLYTYPE_GRAVITY = "GRAVITY";

        /// <summary>
        /// 召喚モンスター識別子
        /// </summary>
        public int spineInt;

        /// <summary>
        /// 出発地点
        /// </summary>
        public float positionX;

        /// <summary>
        /// Jitters the spawn X around `positionX` by up to half of `positionXRandom` on either
        /// side. For example, positionX 100 with random 20 gives 100 + [0, 20] − 10, a value in
        /// [90, 110]. A zero or negative random value returns `positionX` unchanged.
        /// </summary>
        public float GetPosXCreate()
        {
            float posX = positionX;
            if (0 < positionXRandom)
            {
                // The int 0 and the float bound select Unity's float Random.Range, whose result
                // includes both ends.
                posX = posX + UnityEngine.Random.Range(0,positionXRandom) - positionXRandom * 0.5f;
            }
            return posX;
        }

        /// <summary>
        /// 飛び道具のX座標位置、発生地点のランダム具合
        /// </summary>
        public float positionXRandom;

        /// <summary>
        /// 出発地点
        /// </summary>
        public float positionY;

        /// <summary>
        /// Same jitter as GetPosXCreate, applied to Y. For example, positionY 50 with random 10
        /// gives a value in [45, 55].
        /// </summary>
        public float GetPosYCreate()
        {
            float posY = positionY;
            if (0 < positionYRandom)
            {
                posY = posY + UnityEngine.Random.Range(0,positionYRandom) - positionYRandom * 0.5f;
            }
            return posY;
        }

        /// <summary>
        /// 飛び道具のY座標位置、発生地点のランダム具合
        /// </summary>
        public float positionYRandom;

        public float speedX;

        public float speedY;

        /// <summary>
        /// 飛行の起点から、どこまで飛ぶか
        /// </summary>
        public float rangeX;

        /// <summary>
        /// 飛行の起点から、どこまで飛ぶか
        /// </summary>
        public float rangeY;

        /// <summary>
        /// 生存時間
        /// </summary>
        public int liveTime = 999;

        /// <summary>
        /// 発生角度
        /// </summary>
        public float rotate;

        /// <summary>
        /// 発射軌道のパターン
        /// NORMAL:真っ直ぐ
        /// PARABOLA:放物線
        /// GRAVITY:重力
        /// </summary>
        public string flyType = FLYTYPE_NORMAL;

        /// <summary>
        /// 発生時に画面追随するか
        /// </summary>
        public bool keepView;

        /// <summary>
        /// 味方に当たった時、味方にダメージを与えるか
        /// </summary>
        public bool opposite;

        /// <summary>
        /// 味方に当たった時、回復を行うか。
        /// </summary>
        public float allyHeal;

        public int allyHealLimit;

        /// <summary>
        /// 爆弾系
        /// 到達時に爆発し、被害とエフェクトを付与する
        /// </summary>
        public bool contactBomb;

        /// <summary>
        /// 爆弾系
        /// X幅の続きの爆弾
        /// </summary>
        public int contactBombX;

        /// <summary>
        /// 爆弾系
        /// Ｙ幅の続きの爆弾
        /// </summary>
        public int contactBombY;

        public float scaleX = 1.0f;

        public float scaleY = 1.0f;

        public bool antiRotate;

        public bool bottomJudgement;

        public int maxY;

        /// <summary>
        /// ヒットを検知する範囲
        /// </summary>
        public int hitX;

        /// <summary>
        /// ヒットを検知する範囲のランダム振り幅
        /// </summary>
        public int hitXRandom;

        public int time;

        public int bottomEffectNumber;

        /// <summary>
        /// 軌道計算　追尾タイプ
        /// </summary>
        public string guideType = FLYTYPE_NORMAL;

        /// <summary>
        /// 軌道計算　ルート判定
        /// </summary>
        public bool routeJudgement = true;

        public int hitAllPause;

        public SOUND_EVENT sound;

        /// <summary>
        /// エフェクト名、リソースファイル名直叩き
        /// </summary>
        public string fxString = string.Empty;

        /// <summary>
        /// 加算表現 default=true 
        /// </summary>
        public bool additive = true;

        public string bottomEffectString = string.Empty;

        /// <summary>
        /// 行動を設定した時に呼び出す
        /// </summary>
        private void SetActionAttrib()
        {
            // Derives `_maxRangeAttack` from the trajectory type. GRAVITY and any unmatched string
            // leave the field as it was: 0 unless an earlier read under another flyType set it.
            // The switch compares exact, case-sensitive strings.
            switch (flyType)
            {
                case FLYTYPE_NORMAL:
                    // The float product is truncated. For example, speedX 7.5 with liveTime 999
                    // gives aliveTimeMax 1200 / 7 = 171, so the range is (int)(7.5 × 171) = 1282.
                    _maxRangeAttack = (int)(speedX * aliveTimeMax);
                    break;
                case FLYTYPE_PARABOLA:
                    // Parabolic shots take their reach from the hit detection width, not from
                    // speed and time.
                    _maxRangeAttack = hitX;
                    break;
            }
        }

        /// <summary>
        /// Lifetime in frames. The value 999 acts as a default: a NORMAL missile with that lifetime
        /// gets one derived from its speed instead.
        /// </summary>
        public int aliveTimeMax
        {
            get
            {
                int ans = liveTime;
                // All three conditions must hold. Any other flyType, an explicit lifetime, or a
                // speedX between −1 and 1 (which truncates to 0) keeps `liveTime` as is.
                if (liveTime == 999
                    && flyType.Equals(FLYTYPE_NORMAL)
                    && (int)speedX != 0)
                {
                    // Integer division makes the flight cover about 1200 units. For example,
                    // speedX 8 gives 150 frames and 8 × 150 = 1200. The sign of the result follows
                    // speedX.
                    ans = 1200 / (int)speedX;
                }
                return ans;
            }
        }

        /// <summary>
        /// 飛び道具自身の到達可能なレンジ
        /// </summary>
        public int maxRangeAttack
        {
            // Recomputed on every read, so changes to speedX, liveTime, hitX or flyType are
            // reflected without any reset call.
            get
            {
                SetActionAttrib();
                return _maxRangeAttack;
            }
        }
        private int _maxRangeAttack;
    }
}
