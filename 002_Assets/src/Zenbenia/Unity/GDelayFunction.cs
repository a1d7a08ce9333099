using UnityEngine;

namespace Zenbenia.Unity
{
    /// <summary>
    /// 指定フレーム後に関数を一度だけ呼ぶ。
    /// 対象の GameObject にコンポーネントとして付き、対象が消えれば一緒に消える。
    /// </summary>
    public class GDelayFunction : MonoBehaviour
    {
        // 残りフレーム数
        private int _frame_remain;

        // 呼ぶ関数
        private EmptyFunction _func;

        /// <summary>
        /// 作成
        /// </summary>
        /// <param name="obj">この MonoBehaviour の GameObject で時間を計る</param>
        /// <param name="i_frame">待つフレーム数</param>
        /// <param name="func">呼ぶ関数</param>
        public static GDelayFunction New(MonoBehaviour obj, int i_frame, EmptyFunction func)
        {
            // Added to obj's GameObject, so destroying that object also cancels the call.
            GDelayFunction df = obj.gameObject.AddComponent<GDelayFunction>();
            df._frame_remain = i_frame;
            df._func = func;
            return df;
        }

        void Update()
        {
            // The count drops before the test. An i_frame of 60 fires on the 60th Update, while 1,
            // 0 or a negative value fires on the first.
            _frame_remain--;
            if (_frame_remain > 0)
            {
                return;
            }

            // The function is taken and the component disposed before the call, so the call
            // happens at most once even if f throws or starts a new delay.
            EmptyFunction f = _func;
            Dispose();

            if (f != null)
            {
                f();
            }
        }

        /// <summary>
        /// 取り消し (まだ呼んでいなければ、もう呼ばない)
        /// </summary>
        public void Dispose()
        {
            // Clearing _func first means a cancelled delay can no longer fire.
            _func = null;
            Destroy(this);
        }
    }
}
