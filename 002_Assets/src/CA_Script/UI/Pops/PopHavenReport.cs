/*
 * Shows a one-time report for the haven the user is viewing. It takes the haven's pending report,
 * removes it from the haven, and animates in the HOI image, a talk box and a right panel with
 * turn, food and four resource rows. Init does all the work; with no report it closes at once
 * through Click_OKButton, which dispatches EVENT_CLOSE before disposing. Resource rows beyond the
 * enabled resource type count are greyed out. The job list and the manager-activity log are then
 * filled, and the activity list is cleared so each entry shows only once.
 */
namespace CA.UI
{
	using UnityEngine;

	using Zenbenia.Unity;
	using Zenbenia.Unity.IO;
	using Zenbenia.Unity.Motion;

	using CA.App;
	using CA.ServerData;

	public class PopHavenReport : GMonoBehaviour
	{
		public const string PREFAB = "Scenes/Sim/Pop/PopHavenReport";

		private const int BG_H_PER_LINE = 34;

		public GameObject go_left;
		public UITexture tx_hoi;
		public UILabel lb_talk_box;

		public GameObject go_right;
		public UILabel lb_turn_prev;
		public UILabel lb_turn_now;
		public UILabel lb_turn_diff;

		public UILabel lb_food;
		public UILabel lb_food_diff;

		/// <summary>
		/// One resource row: the refined amount and its change, the raw amount and its change, and
		/// an arrow shown only when that resource type is enabled.
		/// </summary>
		[System.Serializable]
		public class ReportRscSet
		{
			public GameObject go;
			public GameObject go_arrow;
			public UILabel lb_rsc;
			public UILabel lb_rsc_diff;
			public UILabel lb_rsc_raw;
			public UILabel lb_rsc_raw_diff;
		}

		public ReportRscSet set_a;
		public ReportRscSet set_b;
		public ReportRscSet set_c;
		public ReportRscSet set_d;

		public ViewListJob list_job;
		public UILabel lb_no_list_job;

		public GScrollView list_log;
		public UILabel lb_no_list_log;

		public CAButton btn_close;

		public static PopHavenReport New(Transform parent, string name_of_object = null)
		{
			return LoadResource<PopHavenReport>(PREFAB, parent, name_of_object: name_of_object);
		}

		public void Init()
		{
			CAHaven last_haven = CAPlay.user.view_haven;
			if (last_haven == null || last_haven.report == null)
			{
				Click_OKButton();
				return;
			}

			CAHavenReport report = last_haven.report;
			// Because the report is removed here, a second Init on the same haven finds none and
			// closes immediately.
			last_haven.RemoveReport();

			// HOI
			GUnity.ActiveOff(tx_hoi);
			if (last_haven.HOI != null)
			{
				CAPlay.rsc.SetTextureBigImage(tx_hoi, last_haven.HOI.Tid, 
					gtx => 
					{
						if (gtx.hasTexture)
						{
							GUnity.ActiveOn(tx_hoi);
							// The image starts at -315 and SetMotionY moves it toward -300 while
							// it fades in.
							GUnity.SetY(tx_hoi, -350 + 35);
							GNGUI.SetAlpha(tx_hoi, 0);
							GMotion.New(tx_hoi, 30)
								.SetMotionY(-300, 0.75f, 1, 30)
								.SetMotionAlpha(1, 0, 1, 15)
								.SetMotionColorRGB(0.85f, 1, 1, 0, 1, 1)
								.SetMotionColorRGB(1, 1, 1, 0, 16, 14)
								;
						}
						
					});
			}

			// Talk box
			GNGUI.SetText(lb_talk_box, CAText.Get("MSG_HAVEN_REPORT_DEFAULT"));
			GNGUI.SetAlpha(lb_talk_box, 0);
			GMotion.New(lb_talk_box, 30)
				.SetMotionAlpha(1, 0)
				.SetDelay(30);

			// Turn / Food
			GUnity.SetX(go_right, 1024);
			GMotion.New(go_right, 10)
				.SetMotionX(0, 0.2f)
				.SetDelay(30);

			GNGUI.SetText(lb_turn_prev, "Turn " + report.turn_before);
			GNGUI.SetText(lb_turn_now, report.turn_current);
			// Example: turn_before 10 and turn_current 13 give "Turn 10", "13" and "(+3)".
			GNGUI.SetText(lb_turn_diff, "(+" + (report.turn_current - report.turn_before) + ")");

			// Passes the current food and the food before this report's gain: food 500 with
			// report.Food 120 pairs 500 with 380.
			CALabelNumber.New(lb_food, last_haven.Food, last_haven.Food - report.Food);
			CALabelNumber.New(lb_food_diff, report.Food);

			// Resources
			int rsc_count = CAPlay.user.GetResourceTypeEnable();
			SetRscSet(set_a, true,          last_haven.rsc_A, report.rsc_Refined.A, last_haven.rsc_Raw.A);
			SetRscSet(set_b, rsc_count >= 2, last_haven.rsc_B, report.rsc_Refined.B, last_haven.rsc_Raw.B);
			SetRscSet(set_c, rsc_count >= 3, last_haven.rsc_C, report.rsc_Refined.C, last_haven.rsc_Raw.C);
			SetRscSet(set_d, rsc_count >= 4, last_haven.rsc_D, report.rsc_Refined.D, last_haven.rsc_Raw.D);

			// Tasks
			list_job.Init(last_haven.Id, ViewListJob.LIST_MODE.all, false);
			list_job.RefreshList(true);

			GUnity.SetActive(lb_no_list_job, list_job.CountLine <= 0);

			// Log
			for (int i = 0, count = last_haven.manager_activity.Count; i < count; ++i)
			{
				CASD_ManagerActivity activity = last_haven.manager_activity[i];
				if (activity == null)
					continue;

				// 에이전트를 지웠으면 말을 할 필요가 없다
				CAUO_Agent hoi = CAPlay.GetAgent(activity.AgentId);
				if (hoi == null)
					continue;

				PopHavenReportLogLine line = New<PopHavenReportLogLine>(PopHavenReportLogLine.PREFAB);
				line.SetData(activity);
				list_log.AddLine(line, isRefresh: false);
			}

			GUnity.SetActive(lb_no_list_log, list_log.CountLine <= 0);

			// Cleared after display so these activities are not logged again on a later report.
			last_haven.manager_activity.Clear();
		}

		private void SetRscSet(ReportRscSet rrs, bool bEnable, long rsc, long rsc_refine, long rsc_raw)
		{
			if (rrs == null || rrs.go == null)
				return;

			// A disabled row gets the "Grayscale" shader on every texture and hides all its
			// labels; the CALabelNumber calls below still fill those labels.
			UITexture[] txs = rrs.go.GetComponentsInChildren<UITexture>();
			for (int i = 0; i < txs.Length; ++i)
				txs[i].shader = Shader.Find(bEnable ? "Unlit/Transparent Colored" : "Grayscale"); 
			GUnity.SetActive(rrs.go_arrow, bEnable);

			UILabel[] lbs = rrs.go.GetComponentsInChildren<UILabel>();
			for (int i = 0; i < lbs.Length; ++i)
				GUnity.SetActive(lbs[i], bEnable);
			
			// Refined pairs rsc with its value before refining, and raw pairs rsc_raw with raw
			// plus the refined amount. Example: rsc 200, raw 60, refine 40 gives 200/160 with +40,
			// and 60/100 with -40.
			CALabelNumber.New(rrs.lb_rsc, rsc, rsc - rsc_refine);
			CALabelNumber.New(rrs.lb_rsc_diff, rsc_refine);

			CALabelNumber.New(rrs.lb_rsc_raw, rsc_raw, rsc_raw + rsc_refine);
			CALabelNumber.New(rrs.lb_rsc_raw_diff, rsc_refine * -1);
		}

		public void Click_OKButton()
		{
			dispatchEvent(EVENT_CLOSE);
			Dispose();
		}
	}
}
