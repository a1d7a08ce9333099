/*
 * Shows the user's sphere count and the viewed haven's nyang as animated labels, with a nyang
 * gauge scaled against the haven's limit. Init subscribes to user events and seeds both values.
 * The handlers only set animation targets, and Update pushes the animated values to the labels and
 * gauge. Init runs from Awake only when isAutoInit is set; otherwise a caller must invoke it.
 */
using System;
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI
{
    public class CAUISimMoney : Zenbenia.Unity.GMonoBehaviour
    {
		protected const double W_GAUGE = 93;
		protected const double W_GAUGE_RAW = 80;

		public UILabel lb_nyang;
		public UITexture tx_gauge_nyang;
		public UILabel lb_sphere;
		public CAButton btn_add_sphere;
        public bool isAutoInit = false;

        Zenbenia.Util.AnimateLong _sphere = new Zenbenia.Util.AnimateLong(0.05, 1);
		Zenbenia.Util.AnimateLong _nyang = new Zenbenia.Util.AnimateLong(0.05, 1);

		public CAUISimMoney()
		{}
        public override void Awake()
        {
            base.Awake();
            if(isAutoInit)
                Init();
        }

		public virtual void Init()
		{
			eventManager.AddEventListener(CAPlay.user, "OnUserChange"			, OnUpdateUser);
			eventManager.AddEventListener(CAPlay.user, "OnHavenUpdateStorage"	, ev=>OnHavenUpdate(ev.GetValue<CAHaven>()));
			eventManager.AddEventListener(CAPlay.user, "OnBuildChangeList"		, ev=>OnHavenUpdate(ev.GetValue<CAHaven>()));
			eventManager.AddEventListener(btn_add_sphere, EVENT_CLICK, OnClickAddSphere);
			if(CAPlay.view_haven!=null)OnHavenUpdate(CAPlay.user.view_haven);
			OnUpdateUser();
		}

		public virtual void OnUpdateUser(Zenbenia.Unity.GEvent ev = null)
		{
			if(CAPlay.user == null) return;
			_sphere.value = CAPlay.user.Sphere;
		}

		public virtual void OnHavenUpdate(CAHaven hv)
		{
			// Events for any haven other than the viewed one are ignored, so the nyang target only
			// follows the viewed haven.
			if( hv == null || hv.Id != CAPlay.view_haven_Id ) return;

			_nyang.value = hv.Nyang;
		}

		public override void Update()
		{
			base.Update();

			CAHaven hv = CAPlay.view_haven;
			// Labels are rewritten only on frames where the animator's Update returns true.
			if( _sphere.Update() ) GNGUI.SetText( lb_sphere	, (long)_sphere );
			if( _nyang.Update() )
			{
				GNGUI.SetText( lb_nyang	, CAG.FormatNum(_nyang) );
				if( hv != null ) SetGaugeWidth( tx_gauge_nyang, _nyang, hv.limit_nyang, W_GAUGE);
			}
		}

		protected void SetGaugeWidth(UITexture tx, long v, long v_max, double i_max_width)
		{
			if( tx != null )
			{
				// Width is the value's share of the maximum width, truncated and then clamped.
				// With a maximum of 93, v 50 and v_max 200, it is 23. With v 300 it would be 139,
				// capped to 93. The gauge is hidden when v is zero or below.
				tx.width = Math.Min((int)(i_max_width*((double)v/(double)v_max)),(int)i_max_width);
				GUnity.SetActive(tx, v>0);
			}
		}

        public void OnClickAddSphere(Zenbenia.Unity.GEvent ev)
        {
            CA.UI.Shop.PopGameShop.New(CA.UI.Shop.PopGameShop.TAB.SPHERE);
        }
    }
}
