/*
 * Shows a speech bubble as a child of a target transform. Its display time grows with the text
 * length, and a scale motion pops it in and shrinks it out. The NewDialog overloads fetch the line
 * for a gladia or agent dialog type and return null when no text exists.
 */
namespace CA.UI
{
    using UnityEngine;
    using Zenbenia.Unity;
    using Zenbenia.Unity.Motion;
    using CA.Texts;

    /// <summary>
    /// 범용 대화창/캐릭터말풍선 컴포넌트
    /// </summary>
    public class CATextDialog : GMonoBehaviour
    {
        private const string PREFAB = "UICommon/Component/CATextDialog";

        /// <summary>
        /// Texts up to this length use the base frameView; the same value is also the length in
        /// frames of the pop-in and shrink-out steps.
        /// </summary>
        public const int ADD_FRAME_TEXT_LENGTH = 10;

        /// <summary>
        /// Extra frames added for each character beyond ADD_FRAME_TEXT_LENGTH.
        /// </summary>
        public const int ADD_FRAME_PER_TEXT = 4;
        
        public UILabel lb_text;

        public static CATextDialog NewDialog(Transform target, CAD_DialogGladia.TYPE t, CAUO_Gladia gd, float offsetX = 0f, float offsetY = 0f,
            int frameView = 180)
        {
            string s = CAD_DialogGladia.GetText(t, gd);
            if (string.IsNullOrEmpty(s)) return null;
            return CATextDialog.New(target, s, offsetX, offsetY, frameView);
        }

        public static CATextDialog NewDialog(Transform target, CAD_DialogAgent.TYPE t, CAUO_Agent ag, float offsetX = 0f, float offsetY = 0f,
            int frameView = 180)
        {
            string s = CAD_DialogAgent.GetText(t, ag);
            if (string.IsNullOrEmpty(s)) return null;
            if (t == CAD_DialogAgent.TYPE.ORDER_HURT || t == CAD_DialogAgent.TYPE.VIEW_HURT)
            {
                // The NGUI colour tag adds 11 characters, which New counts as text length, adding
                // 44 frames of display time.
                s = string.Format("[FF5555]{0}[-]", s);
            }
            return CATextDialog.New(target, s, offsetX, offsetY, frameView);
        }

        /// <summary>
        /// 말풍선/대화창
        /// 말풍선을 타겟 위에 띄운다. 
        /// </summary>
        /// <returns></returns>
        public static CATextDialog New(Transform target, string text, float offsetX = 0f, float offsetY = 0f, int frameView = 180)
        {
            // The bubble is parented to the target, so it follows it, and the offsets below are
            // local to the target.
            CATextDialog tool_tip = LoadResource<CATextDialog>(PREFAB, target);
            if (tool_tip != null)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    int length = text.Length;
                    if (length > ADD_FRAME_TEXT_LENGTH)
                    {
                        // Example: 25 characters with the default 180 frames gives 180 + (25 - 10)
                        // * 4 = 240 frames.
                        frameView += ((length - ADD_FRAME_TEXT_LENGTH) * ADD_FRAME_PER_TEXT);
                    }
                }

                GNGUI.SetText(tool_tip.lb_text, text);
                GNGUI.BringForward(tool_tip);

                GUnity.SetXY(tool_tip, offsetX, offsetY);

                // Starts at 0.1 scale; the motion grows it toward 1 over the first 10 frames and
                // shrinks it toward 0.05 over the last 10 frames of frameView.
                tool_tip.SetScales(0.1f);
                GMotion.New(tool_tip, frameView, true).SetMotionScales(1f, 0.8f, 0, ADD_FRAME_TEXT_LENGTH)
                    .SetMotionScales(0.05f, 0.8f, frameView - ADD_FRAME_TEXT_LENGTH, ADD_FRAME_TEXT_LENGTH);
            }
            return tool_tip;
        }
    }
}
