/*
 * Base class for haven info pages. It stores the haven Id that subclasses compare against in
 * OnChangeHaven. It also offers one helper that fills a value/limit/percent triple of labels and
 * another that runs a staggered appear animation over every child widget. The nested InfoTextSet
 * collects a titled group of name/value rows and lays any number of groups out as labels in a
 * two-column grid, returning the objects it created.
 */
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
//--------------------------------------------------------------------------------
namespace CA.UI.HavenInfo
{
    public abstract class PopHavenInfoPage : GMonoBehaviour
    {
        /// <summary>
        /// One titled block of rows; WriteToScreen places the blocks two per row.
        /// </summary>
        protected class InfoTextSet
        {
            /// <summary>
            /// The column width is 320, and odd-indexed blocks start this far right of the left
            /// column. WIDTH_TITLE (160) is the width of each row's name label, and POS_X_SUB (220)
            /// is the x offset of its value label.
            /// </summary>
            public const int WIDTH = 640 / 2;
            const int WIDTH_TITLE = 320 / 2;
            const int POS_X_SUB = 220;

            public class LineSet
            {
                public string name;
                public string text;
                public string prefab_icon;
                public bool isAlignRight;

                public LineSet(string s_name, string s_text, string s_path_prefab_icon, bool bAlignTextToRight)
                {
                    name = s_name;
                    text = s_text;
                    prefab_icon = s_path_prefab_icon;
                    isAlignRight = bAlignTextToRight;
                }
            }
            public string title = string.Empty;
            public List<LineSet> lines = new List<LineSet>();

            public int height
            {
                get
                {
                    // Estimated block height: 80 for the title and first row, plus 30 for each
                    // further row. Three rows give 80 + 2*30 = 140, and an empty block still
                    // counts as 80.
                    return 80 + (lines.Count > 0 ? (lines.Count - 1) * 30 : 0);
                }
            }
            public void AddLine(string s_name, object s_text, string s_path_prefab_icon = null, bool bAlignTextToRight = false)
            {
                // Any object is accepted as the text and stored through ToString; null becomes an
                // empty string.
                lines.Add(new LineSet(s_name, s_text != null ? s_text.ToString() : string.Empty, s_path_prefab_icon, bAlignTextToRight));
            }
            public static List<GameObject> WriteToScreen(Transform trans, List<InfoTextSet> arr_set, float f_default_x, float f_default_y)
            {
                List<GameObject> objects = new List<GameObject>();
                UILabel lb;
                int height_max = 0;
                for (int i = 0, c = arr_set.Count; i < c; i++)
                {
                    // 2개씩 clustering.
                    if (i % 2 == 0 && i > 0)
                    {
                        // At each even index after the first, a new row starts: y drops by the
                        // tallest block of the previous pair, then the maximum resets. Blocks of 3
                        // rows and 1 row have heights 140 and 80, so the next row starts 140
                        // lower.
                        f_default_y -= height_max;
                        height_max = 0;
                    }
                    InfoTextSet set = arr_set[i];
                    // Title.
                    float start_x = i % 2 == 0 ? f_default_x : f_default_x + WIDTH;
                    // Even indices use f_default_x and odd ones f_default_x + 320. The title is
                    // centered 111 to the right of the column start, at the row's y.
                    float xpos = start_x;
                    float ypos = f_default_y;
                    lb = CALabel.GetLabel("UICommon/Label/text_normal", trans);
                    lb.pivot = UIWidget.Pivot.Center;
                    lb.fontSize = 22;
                    lb.depth = 40;
                    lb.SetText(set.title);
                    lb.SetXY(xpos + 111, ypos);
                    objects.Add(lb.gameObject);

                    // Rows begin 40 below the title and each one steps down a further 30.
                    ypos -= 40;
                    // Lines.
                    for (int j = 0, d = set.lines.Count; j < d; j++)
                    {
                        InfoTextSet.LineSet line = set.lines[j];
                        lb = CALabel.GetLabel("UICommon/Label/text_normal", trans);
                        // Name labels are left-pivoted at the column start, 160 wide and 30 high,
                        // and text that does not fit is shrunk.
                        lb.pivot = UIWidget.Pivot.Left; lb.overflowMethod = UILabel.Overflow.ShrinkContent;
                        lb.width = WIDTH_TITLE; lb.height = 30;
                        lb.fontSize = 20;
                        lb.depth = 40;
                        lb.SetText(line.name);
                        lb.SetXY(xpos, ypos);
                        objects.Add(lb.gameObject);

                        lb = CALabel.GetLabel("UICommon/Label/text_normal", trans);
                        lb.pivot = line.isAlignRight ? UIWidget.Pivot.Right : UIWidget.Pivot.Center;
                        lb.fontSize = 20;
                        lb.depth = 40;
                        lb.SetText(line.text);
                        // Value labels sit 220 right of the column start and are centered.
                        // Right-aligned ones pivot on their right edge at 220 + 85 = 305.
                        lb.SetXY(xpos + POS_X_SUB + (line.isAlignRight ? 85 : 0), ypos);
                        objects.Add(lb.gameObject);

                        // An icon is added only when a path is given and its texture loads. It is
                        // 25 by 25 and placed 20 left of the name label.
                        if (!string.IsNullOrEmpty(line.prefab_icon))
                        {
                            Texture texture = GUnity.LoadTexture(line.prefab_icon);
                            if (texture != null)
                            {
                                GameObject go_icon = new GameObject();
                                UITexture tex = go_icon.AddComponent<UITexture>();
                                go_icon.AddChildTo(trans.gameObject, true, true);
                                tex.mainTexture = texture;
                                tex.width = 25; tex.height = 25;
                                tex.depth = 40;
                                tex.SetXY(xpos - 20, ypos);
                                objects.Add(go_icon);
                            }
                        }
                        ypos -= 30;
                    }
                    // Tracks the tallest block in the current pair, which sets the offset of the
                    // next row.
                    height_max = Mathf.Max(set.height, height_max);
                }
                // All created labels and icons are returned so the caller can keep or remove them.
                return objects;
            }
        }
        //--------------------------------------------------------------------------------
        public long Id_Haven { get; set; }

        public void Init(long l_Id_Haven)
        {
            Id_Haven = l_Id_Haven;
        }
        /// <summary>
        /// Subclasses refresh their labels here.
        /// </summary>
        public abstract void OnChangeHaven(GEvent ev = null);

        protected void SetTextHavenStatus(UILabel lb_cnt, UILabel lb_limit, UILabel lb_rate, long l_value, long l_limit, double d_rate_warning, Color c_normal)
        {
            lb_cnt.SetText(CAG.FormatNum(l_value));
            lb_limit.SetText("/" + CAG.FormatNum(l_limit));
            // This is the ratio of value to limit, with a zero limit treated as 1. The int cast
            // truncates, so 755 of 1000 shows 75%, and 5 with a limit of 0 shows 500%.
            double d = (double)l_value / (l_limit == 0 ? 1 : l_limit);
            lb_rate.SetText((int)(d * 100) + "%");
            if (lb_rate != null)
            {
                // The percent label's color comes from CAUIUtil.GetColorForWarning, using the raw
                // value, the limit and the warning ratio.
                lb_rate.color = CAUIUtil.GetColorForWarning(l_value, l_limit, d_rate_warning, new Color(1, 1, 1));
            }
        }
        protected void ProcAppearAnimate(bool bOrderByX = true)
        {
            // All UIWidgets under this page are ordered left to right by world x, or, when
            // bOrderByX is false, top to bottom by world y (the comparison is negated).
            var arr = GetComponentsInChildren<UIWidget>().ToList();
            if (bOrderByX)
            {
                arr.Sort((UIWidget s1, UIWidget s2) => { return s1.transform.position.x.CompareTo(s2.transform.position.x); });
            }
            else
            {
                arr.Sort((UIWidget s1, UIWidget s2) => { return s1.transform.position.y.CompareTo(s2.transform.position.y) * -1; });
            }
            for (int i = 0, c = arr.Count; i < c; i++)
            {
                UIWidget widget = arr[i];
                if (widget == null)
                    continue;
                // Widgets that already carry a GMotion component are skipped, so they are not
                // reset to invisible.
                if (widget.gameObject.GetComponent<Zenbenia.Unity.Motion.GMotion>() != null)
                    continue;
                // The current scale is saved before the widget is shrunk to 0.01 at alpha 0, and
                // it is used as the motion target so each widget returns to its original size.
                float scaleX, scaleY;
                scaleX = widget.scaleX();
                scaleY = widget.scaleY();
                widget.SetAlpha(0);
                widget.SetScales(0.01f);
                // SetDelay gets i / 2 with integer division: widgets 0 and 1 get delay 0, widgets
                // 2 and 3 get 1, and so on, so widgets appear in pairs in sort order.
                GMotion.New(widget, MOTION_TYPE.POP, false)
                    .SetMotionAlpha(1, 0)
                    .SetMotionScaleX(scaleX, 0)
                    .SetMotionScaleY(scaleY, 0)
                    .SetDelay(i / 2)
                    ;
            }
        }
    }
}
