/*
 * Extension methods for NGUI widgets and panels: small setters, plus depth helpers that read,
 * shift, raise and compact draw depths. The depth methods share MinDepth, which finds the backmost
 * depth of a non-empty array, and IsInside, which tells whether a transform lies in the object's
 * own subtree. SetDepth and BringForward both move a whole subtree by one offset, so the order
 * within it is kept. Each GameObject overload has a Component overload that forwards to the
 * component's gameObject.
 */
using System;
using UnityEngine;

namespace Zenbenia.Unity
{
    /// <summary>
    /// NGUI のウィジェット・パネルをよく使う形で操作するためのパッケージ
    /// GNGUI.SetText(lb, s) とも lb.SetText(s) とも呼べるように拡張メソッドにしてある
    /// </summary>
    public static class GNGUI
    {
        #region Widget

        /// <summary> ラベルの文字 (数字などは文字列にする) </summary>
        public static void SetText(this UILabel lb, object v)
        {
            // A null label is ignored; Convert.ToString turns a null value into an empty string.
            if (lb == null) return;
            lb.text = Convert.ToString(v);
        }

        public static void SetColor(this UIWidget w, Color c)
        {
            w.color = c;
        }

        public static void SetAlpha(this UIWidget w, float a)
        {
            w.alpha = a;
        }

        /// <summary> GMonoBehaviour は配下のウィジェットすべての透明度 </summary>
        public static void SetAlpha(this GMonoBehaviour mb, float a)
        {
            mb.alpha = a;
        }

        public static void SetTexture(this UITexture tx, Texture t)
        {
            tx.mainTexture = t;
        }

        /// <summary> テクスチャと同じ大きさにする </summary>
        public static void SetTextureSize(this UITexture tx, Texture t)
        {
            // The widget takes the texture's pixel width and height.
            tx.width = t.width;
            tx.height = t.height;
        }

        public static void SetTextureSize(this UITexture tx, int w, int h)
        {
            tx.width = w;
            tx.height = h;
        }

        #endregion

        #region Depth

        /// <summary>
        /// 深さ: 自分の UIPanel, なければ自分の UIWidget, なければ自分を描く親の UIPanel
        /// </summary>
        public static int GetDepth(this GameObject go)
        {
            UIPanel panel = go.GetComponent<UIPanel>();
            if (panel != null)
            {
                return panel.depth;
            }

            UIWidget widget = go.GetComponent<UIWidget>();
            if (widget != null)
            {
                return widget.depth;
            }

            // With no panel or widget on the object itself, the nearest ancestor panel gives the
            // depth.
            for (Transform t = go.transform.parent; t != null; t = t.parent)
            {
                panel = t.GetComponent<UIPanel>();
                if (panel != null)
                {
                    return panel.depth;
                }
            }
            // 0 is returned when no panel or widget is found anywhere up the chain.
            return 0;
        }

        public static int GetDepth(this Component c)
        {
            return GetDepth(c.gameObject);
        }

        /// <summary> 配下のウィジェットすべての depth に足す </summary>
        public static void AddDepth(this GameObject go, int add)
        {
            // Inactive children are included, so hidden widgets move too and keep their order when
            // shown later.
            UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
            for (int i = 0; i < widgets.Length; i++)
            {
                widgets[i].depth += add;
            }
        }

        public static void AddDepth(this Component c, int add)
        {
            AddDepth(c.gameObject, add);
        }

        /// <summary> 配下のパネルすべての depth に足す </summary>
        public static void AddDepthPanel(this GameObject go, int add)
        {
            UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
            for (int i = 0; i < panels.Length; i++)
            {
                panels[i].depth += add;
            }
        }

        public static void AddDepthPanel(this Component c, int add)
        {
            AddDepthPanel(c.gameObject, add);
        }

        /// <summary> 配下のウィジェットの一番奥を depth にする (前後関係はそのまま) </summary>
        public static void SetDepth(this GameObject go, int depth)
        {
            UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
            // With no widgets there is nothing to shift, and MinDepth needs a non-empty array.
            if (widgets.Length <= 0)
            {
                return;
            }
            // For example, depths 3, 5 and 8 with SetDepth(10) give an offset of 7 and become 10,
            // 12 and 15.
            AddDepth(go, depth - MinDepth(widgets));
        }

        public static void SetDepth(this Component c, int depth)
        {
            SetDepth(c.gameObject, depth);
        }

        /// <summary> 配下のパネルの一番奥を depth にする (前後関係はそのまま) </summary>
        public static void SetDepthPanel(this GameObject go, int depth)
        {
            UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
            if (panels.Length <= 0)
            {
                return;
            }
            AddDepthPanel(go, depth - MinDepth(panels));
        }

        public static void SetDepthPanel(this Component c, int depth)
        {
            SetDepthPanel(c.gameObject, depth);
        }

        /// <summary>
        /// 手前に出す
        /// パネルを持っていれば root 配下の他のパネルより前に、
        /// なければ同じパネルの他のウィジェットより前に depth を上げる
        /// bIncludeInactive: 非表示の子も一緒に上げる
        /// </summary>
        public static void BringForward(this GameObject go, bool bIncludeInactive = false)
        {
            // The panel branch is used when the subtree has any panel; widgets are then left as
            // they are.
            UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(bIncludeInactive);
            if (panels.Length > 0)
            {
                int top = int.MinValue;
                // Every panel under the root is a candidate, inactive ones included, and panels
                // inside this object are excluded below.
                UIPanel[] all = go.transform.root.GetComponentsInChildren<UIPanel>(true);
                for (int i = 0; i < all.Length; i++)
                {
                    if (!IsInside(all[i].transform, go.transform) && all[i].depth > top)
                    {
                        top = all[i].depth;
                    }
                }
                // With no other panel in the hierarchy there is nothing to rise above, so nothing
                // changes.
                if (top == int.MinValue)
                {
                    return;
                }

                // For example, if the highest other panel is 6 and our panels are 2 and 4, the
                // offset is 5 and they become 7 and 9.
                int add = top + 1 - MinDepth(panels);
                for (int i = 0; i < panels.Length; i++)
                {
                    panels[i].depth += add;
                }
                return;
            }

            // This branch is reached only when the subtree has no panels, so only widget depths
            // change.
            UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(bIncludeInactive);
            if (widgets.Length <= 0)
            {
                return;
            }

            // 自分を描くパネル (なければ root) の中で比べる
            Transform area = go.transform.root;
            // The search starts at the parent and stops at the first ancestor panel, which limits
            // the comparison to widgets drawn by the same panel.
            for (Transform t = go.transform.parent; t != null; t = t.parent)
            {
                if (t.GetComponent<UIPanel>() != null)
                {
                    area = t;
                    break;
                }
            }

            int top_widget = int.MinValue;
            // All widgets in that area count, inactive included, except those in our own subtree.
            UIWidget[] others = area.GetComponentsInChildren<UIWidget>(true);
            for (int i = 0; i < others.Length; i++)
            {
                if (!IsInside(others[i].transform, go.transform) && others[i].depth > top_widget)
                {
                    top_widget = others[i].depth;
                }
            }
            if (top_widget == int.MinValue)
            {
                return;
            }

            // The subtree's backmost widget goes one above the highest other widget, and the rest
            // keep their relative gaps.
            int add_widget = top_widget + 1 - MinDepth(widgets);
            for (int i = 0; i < widgets.Length; i++)
            {
                widgets[i].depth += add_widget;
            }
        }

        public static void BringForward(this Component c, bool bIncludeInactive = false)
        {
            BringForward(c.gameObject, bIncludeInactive);
        }

        /// <summary>
        /// 配下のパネルの depth を詰める (一番奥の depth から 1 ずつ, 同じ depth は同じまま)
        /// </summary>
        public static void NormalizePanelDepths(this GameObject go)
        {
            UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
            if (panels.Length <= 0)
            {
                return;
            }

            // Sorting by depth lets one pass give each distinct depth the next number.
            Array.Sort(panels, (a, b) => a.depth.CompareTo(b.depth));

            int current = panels[0].depth;
            int next = current;
            for (int i = 0; i < panels.Length; i++)
            {
                UIPanel p = panels[i];
                if (p.depth != current)
                {
                    current = p.depth;
                    next++;
                }
                // For example, depths 5, 5, 9 and 20 become 5, 5, 6 and 7.
                p.depth = next;
            }
        }

        static int MinDepth(UIWidget[] widgets)
        {
            // Callers check that the array is non-empty before calling.
            int min = widgets[0].depth;
            for (int i = 1; i < widgets.Length; i++)
            {
                min = Math.Min(min, widgets[i].depth);
            }
            return min;
        }

        static int MinDepth(UIPanel[] panels)
        {
            int min = panels[0].depth;
            for (int i = 1; i < panels.Length; i++)
            {
                min = Math.Min(min, panels[i].depth);
            }
            return min;
        }

        // t が parent 自身かその子孫
        static bool IsInside(Transform t, Transform parent)
        {
            // The walk goes from t up to the root, so t itself counts as inside when it equals
            // parent.
            for (; t != null; t = t.parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
