/*
 * Concrete building work display built from a prefab. New returns null for no building; otherwise
 * it instantiates under the parent and calls Init. SetWork adds a "no work" label and hides the
 * completion image when the work is cleared. SetIcon loads the target's thumbnail only when the
 * tid changes. UpdateTimeRemain, called periodically by the base class, redraws the gauge,
 * remaining time, stop tint and completion image.
 */
using UnityEngine;
using CaGameLib;
using CA.UI;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using GEvent = Zenbenia.Unity.GEvent;

namespace CA.UI
{
	/// <summary>
	/// [노동수 표시 Class]
	/// </summary>
	public class CAWorkDisplayer : CAWorkDisplayable
	{
		const string PREFAB = "UICommon/Component/CAWorkDisplayer";

		public UITexture tx_arrow              ; //주노동 강조 화살표
		public UILabel   lb_work_remain_time   ; //이번 일 종료까지 남은 시간
		public UITexture tx_work_gauge         ; //작업 게이지
		public UITexture tx_icon               ; //작업 대상 아이콘
		public UITexture tx_complete           ; //완료되었을 때 보일 이미지
		public UITexture tx_bg                 ; //BG 이미지

		public static CAWorkDisplayer New(CAUO_Building bd, Transform parent)
		{
			if (bd == null)
				return null;
			var to = GMonoBehaviour.New<CAWorkDisplayer>(PREFAB, parent);
			to.Init(bd);
			return to;
		}
		public bool isViewArrow
		{
			set 
			{ 
				GUnity.SetActive(tx_arrow, value);
			}
		}

		public override void Start()
		{
			base.Start();
		}
		public override void SetWork(CAOP_Work wk)
		{
			base.SetWork(wk);
			var cb = wk != null;
			if (!cb)
			{ GNGUI.SetText(lb_work_remain_time, CAText.Get("BUILD_NO_WORK")); }
			if (wk == null)
			{
				GUnity.SetActive(tx_complete, false);
			}
		}
		protected override void SetIcon(string s_tid) 
		{ 
			if (tx_icon == null) 
				return; 
			GUnity.SetActive(tx_icon, (!string.IsNullOrEmpty(s_tid))); 
			// workTargetTid still holds the previous tid here because the base calls SetIcon
			// before updating it. Setting the same target again therefore skips reloading the
			// texture.
			if (!string.IsNullOrEmpty(s_tid) && !s_tid.Equals(workTargetTid)) 
			{ 
				CACFG_Row row = CACFG.GetConfig(s_tid); 
				if (row != null) 
				{ 
					GLoaderTexture loader = CAPlay.rsc.SetTextureFullPath(tx_icon, row.ImgPathThumb); 
					if (loader != null) 
					{ loader.isNonReadable = false; } 
				} 
			} 
		}
		protected override void UpdateTimeRemain()
		{
			if (work == null)
				return;
			if (tx_work_gauge != null)
			{
				// The gauge shrinks as work advances. For example, rate_progress 0.25 gives
				// progress 0.75 and height (int)(69*0.75) = 51. At full progress the gauge is
				// hidden.
				float progress = 1 - work.rate_progress;
				tx_work_gauge.height = (int)(69 * progress);
				GUnity.SetActive(tx_work_gauge, (progress > 0));
			}
			GNGUI.SetText(lb_work_remain_time, (work.isComplete) ? CAText.Get("COMPLETE_JOB") : CAG.FormatTime(work.remain_sec, "-"));
			// Unfinished but stopped work tints the background and arrow red (255,50,50); anything
			// else is drawn white.
			GNGUI.SetColor(tx_bg, ((work.isComplete == false && work.isStop == true) ? new Color32(255, 50, 50, 255) : new Color32(255, 255, 255, 255)));
			GNGUI.SetColor(tx_arrow, ((work.isComplete == false && work.isStop == true) ? new Color32(255, 50, 50, 255) : new Color32(255, 255, 255, 255)));
			GUnity.SetActive(tx_complete, work.isComplete);
		}
	}
}
