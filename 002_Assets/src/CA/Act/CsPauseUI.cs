/*
 * Pause menu. Continue and give-up clicks are forwarded to AC on "ActCore", looked up on every
 * click, and SetText fills the three labels.
 */
using UnityEngine;

namespace CA.Act
{
    public class CsPauseUI : MonoBehaviour
    {
        public UILabel PauseLabel_1;
        public UILabel PauseLabel_2;
        public UILabel PauseLabel_3;
        
        /// <summary>
        /// つづける
        /// </summary>
        public void Click_Continue()
        {
            UnityEngine.GameObject.Find("ActCore").GetComponent<AC>().UI_Click_Pause_Continue();
        }

        /// <summary>
        /// あきらめます
        /// </summary>
        public void Click_GiveUp()
        {
            UnityEngine.GameObject.Find("ActCore").GetComponent<AC>().UI_Click_Pause_GiveUp();
        }

        public void SetText(string s_act_type ,string s_act_name , int v1 , int v2 )
        {
            PauseLabel_1.text = s_act_type ;
            PauseLabel_2.text = s_act_name;
            // Example: v1 = 2 and v2 = 5 give "( 2 / 5 )".
            PauseLabel_3.text = string.Format("( {0} / {1} )", v1, v2);
        }
    }
}
