/*
 * Links a Spine skeleton to its ChrState. Start takes the SkeletonAnimation on the same object,
 * and Update mirrors the state's rotation. The other methods tint the skeleton, convert an
 * animation's length to frames, and set depth from the character's y.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

namespace CA.Act
{
    /// <summary>
    /// Spine
    /// </summary>
    public class CsSpine : MonoBehaviour
    {
        //	自分が管理しているSpine型のアニメーション
        public Spine.Unity.SkeletonAnimation skelAni ;
        //	自分のキャラ状態
        public ChrState cs;

        void Start()
        {
            // Overwrites any value assigned in the inspector with the component on this object.
            this.skelAni = this.transform.GetComponent<Spine.Unity.SkeletonAnimation>();
            // Spine自体は自動更新をしない。
            // ここで逆に自動になることは無いが、念のため
            this.skelAni.isNotAutoUpdate = true ; 
        }

        void Update()
        {
            if (this.cs == null)
            {
                return;
            }
            // 回転
            if (this.cs.spriteRotateBefore != this.cs.spriteRotate)
            {
                this.transform.localRotation = Quaternion.Euler(0f, 0f, -cs.spriteRotate);
                this.cs.spriteRotateBefore = this.cs.spriteRotate;
            }
        }

        /// <summary>
        /// フィルを変更
        /// </summary>
        /// <param name="col"></param>
        public void SetColor(Color col)
        {
            // Unlike SetColorReset, this does not check skelAni or skeleton for null.
            this.skelAni.skeleton.SetColor(col);
        }

        /// <summary>
        /// カラーを元に戻す
        /// </summary>
        public void SetColorReset()
        {
            if (this.skelAni == null)
            {
                return;
            }
            if (this.skelAni.skeleton == null)
            {
                return;
            }
            this.skelAni.skeleton.SetColor(Color.white);
        }

        /// <summary>
        /// アニメーション時間
        /// </summary>
        /// <param name="aniName"></param>
        /// <returns></returns>
        public int GetAnimationFrame(string aniName)
        {
            if (this.skelAni == null)
            {
                Debug.LogWarning("[DEV] skelAni is NULL");
                return 0;
            }
            float sec = 0f;
            try
            {
                // An unknown animation name makes FindAnimation return null, the exception is
                // caught, and 0 is returned.
                sec = this.skelAni.skeleton.data.FindAnimation(aniName).duration;
            }
            catch
            {
                return 0;
            }
            // Seconds become frames at 60 per second and are truncated, so 0.5 s gives 30 and 0.51
            // s also gives 30.
            return (int)(sec * 60f);
        }

        /// <summary>
        /// キャラのY位置から奥行きを決める。
        /// </summary>
        public void SetSpineDepth()
        {
            // Depth is (y + 100) / 100: y = 0 gives 1, y = 100 gives 2 and y = -100 gives 0. It is
            // stored on the state and applied as z with x and y set to 0.
            this.cs.spineZ = (this.cs.y + 100) * 0.01f   ;
            Zenbenia.Unity.GUnity.ChangePos(this.transform, new Vector3(0f, 0f, this.cs.spineZ));
        }
    }
}
