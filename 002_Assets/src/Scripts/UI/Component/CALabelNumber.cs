namespace CA.UI
{
    using UnityEngine;
    using Zenbenia.Unity;
    using Zenbenia.Util;

    /// <summary> number에 value를 지정하면 value_display가 value에 도달할 때 까지 증가했다가 그 이후로 고정됨.</summary>
    public class CALabelNumber : GMonoBehaviour
    {
        public enum FORMAT_TYPE
        {
            /// <summary> 출력을 숫자로만 하는상태 </summary>        
            none,

            /// <summary> 숫자를 콤마로 구분한 상태</summary>        
            comma,

            /// <summary> 2333,333,333같은 형태로 표시하는것 </summary>
            ca
        }

        public UILabel label;

        /// <summary>
        /// number의 값을 여기에 반영해서 표시하도록 한다.
        /// </summary>
        public AnimateLong number = new AnimateLong(0.05d);

        public FORMAT_TYPE format = FORMAT_TYPE.ca;


        /// <summary>
        /// Returns null without a label. The component is added to the label's own GameObject. The
        /// display starts at num_init and moves toward num.
        /// </summary>
        public static CALabelNumber New(UILabel lb, long num = 0, long num_init = 0)
        {
            if (lb == null || lb.gameObject == null) return null;
            CALabelNumber n = lb.gameObject.AddComponent<CALabelNumber>();
            n.label = lb;
            n.number.value = num;
            n.number.value_display = num_init;
            return n;
        }

        public override void Update()
        {
            base.Update();

            // The label is rewritten only on frames where number.Update() returns true.
            if (number != null && number.Update())
            {
                switch (this.format)
                {
                    case FORMAT_TYPE.ca: GNGUI.SetText(this.label, number.value_display.FormatNum()); break;
                    // "n0" adds culture group separators and no decimals: 1234567 becomes
                    // 1,234,567 in an English culture.
                    case FORMAT_TYPE.comma: GNGUI.SetText(this.label, string.Format("{0:n0}", number.value_display)); break;
                    case FORMAT_TYPE.none: GNGUI.SetText(this.label, number.value_display); break;
                }
            }
        }
    }
}
