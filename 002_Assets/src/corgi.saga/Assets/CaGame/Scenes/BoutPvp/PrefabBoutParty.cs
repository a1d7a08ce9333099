/*
 * Shows a bout party with eight thumbnail positions, plus the party name, win and loss count,
 * score and grade display. Set fills the labels and places one agent slot for each array entry.
 * Each placed thumbnail is remembered, so the next SetAgent or Clear on that index disposes and
 * destroys it first.
 */
using CA.UI;
using CA.UI.Haviour;
using Zenbenia.Unity;
using UnityEngine;

namespace CA.PvpBout
{
	public class BoutPartyView : GMonoBehaviour
	{
		public UILabel		lb_name;
		public UILabel 		lb_result_count;
		public UILabel		lb_score;
		public CAEloDisplay	dp_elo;

		public GameObject[]	go_thumbs_pos = new GameObject[8];

		private GameObject[] _go_thumbs = new GameObject[8];

		public void Clear() {
			GNGUI.SetText(lb_name,			string.Empty);
			GNGUI.SetText(lb_result_count, 	string.Empty);
			GNGUI.SetText(lb_score,			string.Empty);

			for(int i = 0; i < 8; i++) {
				SetAgent(null, i);
			}

			GUnity.ActiveOff(dp_elo);
		}

		public void Set(string s_name_party, CAUO_Agent[] arr_ag, int i_count_win, int i_count_lose, CAElo elo) {
			GNGUI.SetText(lb_name, s_name_party);
			GNGUI.SetText(lb_result_count,	CAText.Get("TXT_WIN_LOSE", i_count_win, i_count_lose));
			
			// With no grade data the score shows as 0, and the grade display keeps its current
			// active state.
			long score = elo != null ? elo.point : 0;
			GNGUI.SetText(lb_score,	CAText.Get("TXT_BOUT_SCORE", score));

			if(dp_elo != null && elo != null) {
				GUnity.ActiveOn(dp_elo);
				dp_elo.Init(elo);
			}

			if(arr_ag != null) {
				// Only as many slots as the array has entries are touched; later slots keep what
				// they showed, and SetAgent ignores entries past index 7.
				for(int i = 0, iC = arr_ag.Length; i < iC; i++) {
					SetAgent(arr_ag[i], i);
				}
			} else {
				for(int i = 0; i < 8; i++) {
					SetAgent(null, i);
				}

			}
		}

		public void SetAgent(CAUO_Agent ag, int idx) {
			if(idx < 0 || idx >= 8) {
				return;
			}
			ClearAgent(idx);

			if(ag != null) {
				CAItemSlot agTh = CAItemSlot.New(go_thumbs_pos[idx].transform);
				agTh.SetByUserObject(ag);
				agTh.OnViewArea();

				_go_thumbs[idx] = agTh.gameObject;
			}
		}

		private void ClearAgent(int idx) {
			if(idx < 0 || idx >= 8) {
				return;
			}
			GameObject go = _go_thumbs[idx];
			if(go == null) {
				return;
			}

			GMonoBehaviour gm = go.GetComponent<GMonoBehaviour>();
			if(gm != null) {
				gm.Dispose();
			}

			if(go != null) {
				GameObject.Destroy(go);
			}
			_go_thumbs[idx] = null;
		}
	}
}
