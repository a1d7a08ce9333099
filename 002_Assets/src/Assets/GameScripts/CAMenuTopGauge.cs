/*
 * Shows a count/max label and a gauge bar whose width follows an animated fraction toward the
 * value set by SetCount or SetGauge.
 */
using System;
using Zenbenia.Unity;
using Zenbenia.Util;

namespace CA.UI
{
	public class CAMenuTopGauge:CAButton
	{
		//프리팹 경로
		public const string PREFAB="UICommon/Component/CAMenuTopGauge";
		//설정된 이미지의 사이즈
		public int gauge_width=82;
		
		//---------------------------
		//인스펙터상 설정 변수
		//---------------------------
		public UILabel lb_count;
		public UITexture tx_gauge;
		
		//---------------------------
		//프로퍼티
		//---------------------------
		public AnimateFloat _v_gauge=new AnimateFloat(0.05,1.0f);
	
		//---------------------------
		//함수
		//---------------------------
		//개수를 지정한다.
		public void SetCount(int i_v,int i_max,string s_font_color="[-]")
		{
			// Example: SetCount(3,4) shows 3/4 and sets the gauge target to 0.75; a max of 0 sets
			// the gauge to 0 instead of dividing.
			lb_count.SetText(s_font_color+i_v+"/"+i_max+"[-]");
			this.SetGauge(i_max==0?0:i_v/(float)i_max);
		}
		//게이지를 설정한다.
		public void SetGauge(float f)
		{
			this._v_gauge.value=f;
		}
		//매프레임마다
		public override void Update()
		{
			base.Update ();
			if(this._v_gauge.Update())
			{
				if(tx_gauge!=null){
					float f=(float)this._v_gauge;
					// When the animated value's Update returns true, the width becomes gauge_width
					// times the fraction, capped at gauge_width. For example, 0.75 of 82 gives 61,
					// and the bar is hidden at 0.
					tx_gauge.width=Math.Min(gauge_width,(int)(gauge_width*f));
					tx_gauge.SetActive(f>0f);
				}
			}
		}
	}
}
