/*
 * Adds edit and start buttons to the party view for the user's own party and re-sends their clicks
 * as edit and start events. Set(CASD_PvpBoutUserParty) clears the view, dims the start button when
 * the party is missing or has no agents, and turns the party's agent ids into agents for the base
 * view.
 */
using CA.UI;
using Zenbenia.Unity;
using UnityEngine;
using CA.ServerData;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;

namespace CA.PvpBout
{
	public class BoutPartyViewUser:BoutPartyView
	{
		public const string EVENT_EDIT = "OnClickEdit";
		public const string EVENT_START = "OnClickStart";

		public CAButton	btn_edit;
		public CAButton btn_start;
		
		public int PartySeq {
			get;
			private set;
		}

		public override void Start ()
		{
			base.Start ();

			eventManager.AddEventListener(btn_edit, GMonoBehaviour.EVENT_CLICK, (GEvent evt)=>{
				dispatchEvent(EVENT_EDIT);
			});

			eventManager.AddEventListener(btn_start, GMonoBehaviour.EVENT_CLICK, (GEvent evt)=>{
				dispatchEvent(EVENT_START);
			});
		}

		public void SetPartySeq (int i)
		{
			PartySeq = i;
		}

		public void Set(CASD_PvpBoutUserParty bpup) {
			Clear();

			if(btn_start != null) {
				if(bpup == null || bpup.hasAgent == false) {
					btn_start.DisableButtonTween();
					btn_start.alpha = 0.8f;
				}else {
					btn_start.alpha = 1.0f;
				}
			}

			if(bpup != null) {
				CAUO_Agent[] arr_ag = new CAUO_Agent[8];
				if(bpup.Ids_Agent != null) {
					for(int i = 0; i < bpup.Ids_Agent.Length; i++) {
						long ag_seq = bpup.Ids_Agent[i];
						// An id of 0 marks an empty position; skipping it keeps index i mapped to
						// slot i.
						if(ag_seq == 0) {
							continue;
						}
						arr_ag[i] = CAPlay.GetAgent(ag_seq);
					}
				}
				Set(
					bpup.Name,
					arr_ag,
					bpup.WinCount,
					bpup.LoseCount,
					bpup.elo
				);
			}
		}
	}
}
