/*
 * Creates an empty scroll row component on a new GameObject named by GetNextName, used as a
 * one-cell slot for children.
 */
using UnityEngine;

namespace Zenbenia.Unity
{
    /// <summary>
    /// 中身を持たない行。子に好きな物を入れて、1 セル分の場所として使う。
    /// </summary>
    public class GScrollItemEmpty : GScrollItem
    {
        public static GScrollItemEmpty New()
        {
            GameObject go = new GameObject(GetNextName("GScrollItemEmpty"));
            return go.AddComponent<GScrollItemEmpty>();
        }
    }
}
