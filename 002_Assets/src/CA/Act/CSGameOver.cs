/*
 * Swaps the centre sprite to the English failure image on Awake when the app language is English.
 */
using UnityEngine;

namespace CA.Act
{
    /// <summary>
    /// ゲームオーバー
    /// </summary>
    public class CSGameOver : MonoBehaviour
    {
        public UISprite sp_center;

        private void Awake()
        {
            if (CAApp.lang == CAApp.Lang.EN)
            {
                this.sp_center.spriteName = "QuestFailed_EN";
            }
        }
    }
}
