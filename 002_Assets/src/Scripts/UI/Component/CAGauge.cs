/*
 * Horizontal gauge: the foreground texture's width is max_width times a rate. The background and
 * max_width are set together, and the last rate is kept so that a new maximum width re-applies it.
 */
namespace CA.UI.Haviour
{
    using UnityEngine;
    using Zenbenia.Unity;
    /// <summary>
    /// 범용 게이지 컴포넌트
    /// </summary>
    public class CAGauge : GMonoBehaviour
    {
        public UITexture tx_gauge;

        public UITexture tx_gauge_bg;

        public UILabel lb_name;

        public UILabel lb_text;

        /// <summary>
        /// Stored only when tx_gauge exists; SetGaugeMax reuses it to redraw at the new width.
        /// </summary>
        private float _last_rate = 0f;

        public int max_width { get; private set; }

        /// <summary>
        /// The widget references are cleared after the base dispose, so any later call to SetGauge
        /// returns early.
        /// </summary>
        public override void Dispose(EventManager evtm = null)
        {
            base.Dispose(evtm);
            this.tx_gauge = null;
            this.tx_gauge_bg = null;
            this.lb_name = null;
            this.lb_text = null;
        }

        public void SetGaugeMax(int i)
        {
            if (tx_gauge_bg != null)
            {
                tx_gauge_bg.width = i;
            }
            max_width = i;
            // Example: last rate 0.5 and SetGaugeMax(300) sets the bar width to 150.
            SetGauge(_last_rate);
        }

        public void SetTextName(string s)
        {
            GNGUI.SetText(lb_name, s);
        }

        public void SetText(string s)
        {
            GNGUI.SetText(lb_text, s);
        }

        public void SetGauge(int i_value, int i_max)
        {
            if (tx_gauge == null)
            {
                return;
            }
            float r;
            // A zero maximum gives rate 0 instead of dividing by zero; 30 of 120 gives 0.25.
            r = i_max == 0 ? 0f : (float)i_value / (float)i_max;
            this.SetGauge(r);
        }

        public void SetGauge(float rate)
        {
            if (tx_gauge == null)
            {
                return;
            }
            _last_rate = rate;
            // The result is truncated and the rate is not clamped, so a rate above 1 draws past
            // the background, e.g. 0.25 of 200 gives 50 and 1.5 gives 300.
            tx_gauge.width = (int)(max_width * rate);
        }
    }
}
