/*
 * Extends the money display with animated food and four resource counters (A to D), plus gauges
 * for the rsc and rsc_Raw totals. OnHavenUpdate runs the base nyang handling, then lays out the
 * resource slots for the number of resource types the user has enabled, and sets new animation
 * targets. Update lets the base animate sphere and nyang, then refreshes changed labels and
 * redraws every gauge.
 */
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI
{
    //*----------------------------------------------------------------------------*/
    public class CAUISimPoints : CAUISimMoney
    {
        //*----------------------------------------------------------------------------*/
        const float RSCS_START_X = 312.3f;
        const float RSCS_TERM = 104.1f;

        Zenbenia.Util.AnimateLong _food      = new Zenbenia.Util.AnimateLong(0.05, 1);
        Zenbenia.Util.AnimateLong _rsc_A     = new Zenbenia.Util.AnimateLong(0.05, 1);
        Zenbenia.Util.AnimateLong _rsc_B     = new Zenbenia.Util.AnimateLong(0.05, 1);
        Zenbenia.Util.AnimateLong _rsc_C     = new Zenbenia.Util.AnimateLong(0.05, 1);
        Zenbenia.Util.AnimateLong _rsc_D     = new Zenbenia.Util.AnimateLong(0.05, 1);
        Zenbenia.Util.AnimateLong _rsc_raw_A = new Zenbenia.Util.AnimateLong(0.05, 1);
        Zenbenia.Util.AnimateLong _rsc_raw_B = new Zenbenia.Util.AnimateLong(0.05, 1);
        Zenbenia.Util.AnimateLong _rsc_raw_C = new Zenbenia.Util.AnimateLong(0.05, 1);
        Zenbenia.Util.AnimateLong _rsc_raw_D = new Zenbenia.Util.AnimateLong(0.05, 1);

        public UILabel lb_rsc_A, lb_rsc_B, lb_rsc_C, lb_rsc_D;
        public UILabel lb_food, lb_food_use;
        public UITexture tx_gauge_rsc_A, tx_gauge_rsc_raw_A;
        public UITexture tx_gauge_rsc_B, tx_gauge_rsc_raw_B;
        public UITexture tx_gauge_rsc_C, tx_gauge_rsc_raw_C;
        public UITexture tx_gauge_rsc_D, tx_gauge_rsc_raw_D;
        public UITexture tx_gauge_food;
        /// <summary>
        /// OnHavenUpdate reads indices 0 to 3, so this array needs at least four entries; null
        /// entries are skipped.
        /// </summary>
        public GameObject[] go_rscs = new GameObject[4];

        public CAUISimPoints() { }
        public override void Init()
        {
            base.Init();
        }

        public override void OnHavenUpdate(CAHaven hv)
		{
            base.OnHavenUpdate(hv);

            // The base method's early return only leaves the base method, so the same viewed-haven
            // filter is repeated here.
            if (hv == null || hv.Id != CAPlay.view_haven_Id) return;

            int resourcetype_enable = CAPlay.user.GetResourceTypeEnable();
            for (int i = 0; i < 4; i++)
            {
                GameObject go = go_rscs[i];
                if (go == null) continue;
                GUnity.SetActive(go, i < resourcetype_enable);
                // With two types enabled, slot 0 goes to 312.3 - 104.1 = 208.2 and slot 1 to
                // 312.3. Slots 2 and 3 are hidden and placed to the right, at 416.4 and 520.5.
                GUnity.SetX(go, RSCS_START_X - RSCS_TERM * (resourcetype_enable - 1 - i));
            }

            _food.value = hv.Food;
            _rsc_A.value = hv.rsc.A;
            _rsc_B.value = hv.rsc.B;
            _rsc_C.value = hv.rsc.C;
            _rsc_D.value = hv.rsc.D;
            _rsc_raw_A.value = hv.rsc_Raw.A;
            _rsc_raw_B.value = hv.rsc_Raw.B;
            _rsc_raw_C.value = hv.rsc_Raw.C;
            _rsc_raw_D.value = hv.rsc_Raw.D;

            // Food use is written straight to its label on each haven update, without animation.
            GNGUI.SetText(lb_food_use, CAText.Get("CREATE_BUILD_FOOD_USE_PER_TURN", CAG.FormatNum(hv.Food_using_per_10_turn)));
		}

		public override void Update()
		{
			base.Update();

			CAHaven hv = CAPlay.view_haven;
            if (_food.Update())
            {
                GNGUI.SetText(lb_food, CAG.FormatNum(_food));
                if (hv != null) SetGaugeWidth(tx_gauge_food, _food, hv.limit_food, W_GAUGE);
			}

            if (_rsc_A.Update()) GNGUI.SetText(lb_rsc_A, CAG.FormatNum(_rsc_A));
            if (_rsc_B.Update()) GNGUI.SetText(lb_rsc_B, CAG.FormatNum(_rsc_B));
            if (_rsc_C.Update()) GNGUI.SetText(lb_rsc_C, CAG.FormatNum(_rsc_C));
            if (_rsc_D.Update()) GNGUI.SetText(lb_rsc_D, CAG.FormatNum(_rsc_D));

            if (hv != null)
            {
                // The resource gauges are redrawn on every frame while a haven is viewed, not only
                // when a counter changes. All four A to D gauges get the same fill, from the
                // combined sum against limit_rsc. The raw gauges work the same way with
                // rsc_Raw.sum and limit_rscRaw, at the narrower width of 80.
                SetGaugeWidth(tx_gauge_rsc_A, hv.rsc.sum, hv.limit_rsc, W_GAUGE);
                SetGaugeWidth(tx_gauge_rsc_B, hv.rsc.sum, hv.limit_rsc, W_GAUGE);
                SetGaugeWidth(tx_gauge_rsc_C, hv.rsc.sum, hv.limit_rsc, W_GAUGE);
                SetGaugeWidth(tx_gauge_rsc_D, hv.rsc.sum, hv.limit_rsc, W_GAUGE);
				SetGaugeWidth(tx_gauge_rsc_raw_A, hv.rsc_Raw.sum, hv.limit_rscRaw, W_GAUGE_RAW);
				SetGaugeWidth(tx_gauge_rsc_raw_B, hv.rsc_Raw.sum, hv.limit_rscRaw, W_GAUGE_RAW);
				SetGaugeWidth(tx_gauge_rsc_raw_C, hv.rsc_Raw.sum, hv.limit_rscRaw, W_GAUGE_RAW);
				SetGaugeWidth(tx_gauge_rsc_raw_D, hv.rsc_Raw.sum, hv.limit_rscRaw, W_GAUGE_RAW);
            }
		}
	}
}
