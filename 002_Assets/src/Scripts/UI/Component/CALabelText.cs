/*
 * On Awake, replaces the sibling UILabel's text with the text set in the Inspector, then removes
 * itself so it runs only once. A text starting with "#" is treated as a CAText key when that key
 * exists.
 */
namespace CA.UI
{
    using UnityEngine;
    using Zenbenia.Unity;

    /// <summary>
    /// 텍스트 라벨객체에 Inspector에서 미리 텍스트를 지정하고 이컴포넌트를 추가해놓으면
    /// 대상객체의 Text를 미리 입력해놓은 텍스트로 변경시킵니다
    /// </summary>
    public class CALabelText : MonoBehaviour
    {
        public string text;

        private void Awake()
        {
            UILabel lb = GetComponent<UILabel>();
            if (lb != null)
            {
                string s_text = this.text;
                if (s_text.StartsWith("#"))
                {
                    // Every "#" in the trimmed text is removed to form the key; if CAText has no
                    // such key, the raw text including "#" is shown.
                    string s_key = s_text.Trim().Replace("#", string.Empty);
                    if (CAText.Has(s_key))
                    {
                        s_text = CAText.Get(s_key);
                    }
                }
                    
                GNGUI.SetText(lb, s_text);
            }
                
            // The component is destroyed even when no UILabel was found.
            Destroy(this);
        }
    }
}
