/*
 * Static label helpers. They give a colour per resource type, both as a Color and as a hex string,
 * and hex colours per rarity. They also load a label prefab, and add a wrapped, auto-height label
 * as one line of a GScrollView.
 */
namespace CA.UI
{
    using UnityEngine;
    using Zenbenia.Unity;

    public class CALabel
    {
        public const string LABEL_NORMAL = "UICommon/Label/text_normal";

        public enum TextColor
        {
            rsc,

            nyang,

            food,

            sphere,

            power,

            fatigue,

            wonder,
        }

        /// <summary>
        /// Any value outside the seven enum cases falls through to opaque white.
        /// </summary>
        public static Color GetColor(TextColor tc)
        {
            switch (tc)
            {
                case TextColor.rsc: return new Color32(221, 249, 255, 255);
                case TextColor.nyang: return new Color32(255, 247, 113, 255);
                case TextColor.food: return new Color32(255, 156, 125, 255);
                case TextColor.sphere: return new Color32(178, 133, 255, 255);
                case TextColor.power: return new Color32(255, 229, 52, 255);
                case TextColor.fatigue: return new Color32(255, 106, 156, 255);
                case TextColor.wonder: return new Color32(255, 237, 0, 255);
            }
            return new Color(1f, 1f, 1f);
        }

        /// <summary>
        /// Each hex string is the same colour as the Color32 in GetColor, e.g. 221, 249, 255 is
        /// DDF9FF; a value outside the enum returns an empty string.
        /// </summary>
        public static string GetColorText(TextColor tc)
        {
            switch (tc)
            {
                case TextColor.rsc: return "DDF9FF";
                case TextColor.nyang: return "FFF771";
                case TextColor.food: return "FF9C7D";
                case TextColor.sphere: return "B285FF";
                case TextColor.power: return "FFE534";
                case TextColor.fatigue: return "FF6A9C";
                case TextColor.wonder: return "FFED00";
                default: return string.Empty;
            }
        }


        /// <summary>
        /// Rarity 0 and below share one colour, 1 to 4 each have their own, and 5 and above all
        /// share the last one.
        /// </summary>
        public static string GetRarityColor(int iRarity)
        {
            if (iRarity <= 0)
            {
                return "999999";
            }
            else if (iRarity == 1)
            {
                return "FFFFFF";
            }
            else if (iRarity == 2)
            {
                return "33FF33";
            }
            else if (iRarity == 3)
            {
                return "3388FF";
            }
            else if (iRarity == 4)
            {
                return "DD33CC";
            }
            else
            {
                return "FFCC33";
            }
        }

        /// <summary>
        /// UILabel객체를 하나 받아서 (지정프리팹) 리턴해준다.
        /// </summary>
        public static UILabel GetLabel(string name_prefab, Transform parent)
        {
            // The result is used without a null check, so the named prefab must load; position and
            // scale are then reset to the parent's origin and unit scale.
            UILabel lb = GMonoBehaviour.LoadResource<UILabel>(name_prefab, parent);
            lb.transform.localPosition = new Vector3(0, 0);
            lb.transform.localScale = new Vector3(1, 1, 1);
            return lb;
        }

        /// <summary>
        /// Optionally clears the view, then builds a top-left-pivoted label of fixed width whose
        /// height grows with the text, and adds it as one line.
        /// </summary>
        public static UILabel SetScrollLabel(GScrollView view_desc, string s, int i_fontSize, int i_width, bool bClear = true)
        {
            if (bClear) view_desc.ClearLines();

            // An empty GameObject serves as the line container that the scroll view takes, with
            // the label as its child.
            GameObject go_line_content = new GameObject();
            UILabel label = GetLabel(LABEL_NORMAL, go_line_content.transform);
            label.pivot = UIWidget.Pivot.TopLeft;
            label.fontSize = i_fontSize;
            label.width = i_width;
            // ResizeHeight makes printedSize.y reflect the wrapped text, which the line height
            // below depends on.
            label.overflowMethod = UILabel.Overflow.ResizeHeight;
            GNGUI.SetText(label, s);
            label.SetX(0);

            // The line height is the printed height plus half the font size, using integer
            // division: font 21 with a printed height of 60 gives 60 + 10 = 70.
            view_desc.AddLineFreeSize(go_line_content, label.printedSize.y + label.fontSize / 2);
            return label;
        }
    }
}
