/*
 * Shows a text tooltip at a target transform. It uses the mirrored prefab when the target is on
 * the right half of the screen. A static field tracks the latest tooltip, and by default a new one
 * disposes the previous one. Each tooltip disposes itself in Update once its target is destroyed
 * or a touch ends.
 */
namespace CA.UI
{
    using UnityEngine;
    using Zenbenia.Unity;
    /// <summary>
    /// 툴팁컴포넌트. ObjectPlay안에 프리팹으로 들어가있다.
    /// 따라서 리소스를 로드했다가 지워지며 UI하위컨텍스트로 들어간다.
    /// </summary>
    public class CAContextToolTip : Zenbenia.Unity.GMonoBehaviour
    {
        private const string PREFAB = "UICommon/Component/CAContextToolTip";

        private const string PREFAB_REVERSE = "UICommon/Component/CAContextToolTipReverse";

        /// <summary>
        /// Only the most recent tooltip is kept here, so with bRemoveLast false, earlier tooltips
        /// are no longer tracked and rely on their own Update to dispose.
        /// </summary>
        private static CAContextToolTip __last_tool_tip = null;

        public UILabel lb_text;

        public Transform linked_transform = null;


        //---------------------------------------------------------------------
        /// <summary>
        /// 말풍선을 타겟 위에 띄운다. 객체를 파괴하려면 GMonobehaviour.Dispose()를 호출하라! 
        /// </summary>
        public static CAContextToolTip New(Transform target, string text, float offsetX = 0f, float offsetY = 0f, bool bRemoveLast = true)
        {
            string s_prefab_name = PREFAB;
            Camera cam = GetFirstCamera(target);
            if (cam != null)
            {
                float screen_x = cam.WorldToScreenPoint(target.position).x;
                // Screen.width / 2 is integer division; on a 1280-pixel-wide screen a target at
                // screen x 900 is past 640 and gets PREFAB_REVERSE.
                if (screen_x > Screen.width / 2)
                {
                    s_prefab_name = PREFAB_REVERSE;
                }
            }
            // The tooltip is parented to CAPlay.trans, not to the target, so its position is set
            // once here and does not follow later target movement.
            CAContextToolTip tool_tip = LoadResource<CAContextToolTip>(s_prefab_name, CAPlay.trans);
            if (tool_tip != null)
            {
                if (bRemoveLast && __last_tool_tip != null)
                {
                    __last_tool_tip.Dispose();
                }

                __last_tool_tip = tool_tip;

                // Offsets are scaled by the target's world scale, e.g. offsetX 0.2 with
                // lossyScale.x 0.5 moves it 0.1 world units right; z is always fixed at 1.
                tool_tip.transform.position = new Vector3(target.position.x + offsetX * target.transform.lossyScale.x,
                    target.position.y + offsetY * target.transform.lossyScale.y, 1f);
                GNGUI.SetText(tool_tip.lb_text, text);
                tool_tip.linked_transform = target;
                GNGUI.BringForward(tool_tip);
            }
            return tool_tip;
        }

        //---------------------------------------------------------------------

        public override void Update()
        {
            base.Update();
            if (linked_transform == null || GUnity.isTouchUp)
            {
                Dispose();

                // Clearing the static field keeps a later New from disposing this already disposed
                // instance again.
                if (__last_tool_tip == this) __last_tool_tip = null;
            }
        }
    }
}
