using UnityEngine;

namespace CA
{
    namespace Act
    {
        

        /// <summary>
        /// 予備動作時間短縮効果
        /// </summary>
        public class CHARGE_TYPE
        {
            /// <summary>
            /// Defaults to 0 when absent from the data.
            /// </summary>
            public int time;
        }

        /// <summary>
        /// ダメージ系に対する付与情報オプション
        /// </summary>
        public abstract class DamageOption
        {
            /// <summary>
            /// X方向の力
            /// </summary>
            public int pushX;
            /// <summary>
            /// Y方向の力
            /// </summary>
            public int pushY;
            /// <summary>
            /// 吹き飛ばし状態かどうか
            /// </summary>
            public int impactType;
            /// <summary>
            /// パルス状態でないと与えるダメージを無視するように
            /// </summary>
            public int absolutePulseLv;
            /// <summary>
            /// Pushの絶対値を指定する
            /// </summary>
            public int absolutePushLv;
            /// <summary>
            /// 硬直の絶対値を指定する
            /// </summary>
            public int absoluteStiffLv;
            /// <summary>
            /// 当たった人数分だけアクションが停止する
            /// </summary>
            public int hitAllPause;
            /// <summary>
            /// 気絶フレーム
            /// </summary>
            public int stunFrame;
            /// <summary>
            /// 硬直フレーム
            /// </summary>
            public int stiffTime = 30;

           
        }
        
        /// <summary>
        /// サイズによって変化するスペシャル効果
        /// </summary>
        public class SizeSpecial : DamageOption
        {
            /// <summary>
            /// 指定サイズ
            /// </summary>
            public int[] targetSize;
            /// <summary>
            /// バフ群
            /// </summary>
            public AddBuff addBuff;
        }
        /// <summary>
        /// 存在しないスタン値の吸い込み
        /// </summary>
        public class PullingStun
        {
            /// <summary>
            /// 引き寄せ範囲
            /// </summary>
            public int reach;
            /// <summary>
            /// 引き寄せ可能な勢力の数
            /// </summary>
            public int targetMost;
            /// <summary>
            /// どれほど気絶させているか
            /// </summary>
            public int stunFrame;
            /// <summary>
            /// 何%引き寄せられるか
            /// </summary>
            public int pullingRest;
            /// <summary>
            /// それは何フレームかけて引き寄せられるのか
            /// </summary>
            public int pullingMax;
        }
        
        /// <summary>
        /// 接近前進
        /// </summary>
        public class Forward
        {
            /// <summary>
            /// どこまで接近させてくるのか
            /// </summary>
            public int nearApproach;
            /// <summary>
            /// 何速度で移動するのか
            /// </summary>
            public int speedX;
        }
        

        /// <summary>
        /// どこで発生した波かのデータ
        /// </summary>
        public class WavEffect
        {
            /// <summary>
            /// どこのxで発生したか
            /// </summary>
            public float x;
            /// <summary>
            /// どこのyで発生したか
            /// </summary>
            public float y;
            /// <summary>
            /// Defaults to 1, while x and y default to 0.
            /// </summary>
            public float size = 1;
        }
    }
}
