/*
 * Shows one slot of a bout party being edited: an empty slot offers a select button, and a filled
 * slot shows the agent's power and a thumbnail. Setting the agent switches these widgets and
 * rebuilds the thumbnail. A click on the blank button or on the thumbnail is sent out as a
 * separate slot event for the owning screen to handle.
 */
using CA.UI;
using Zenbenia.Unity;
using UnityEngine;

namespace CA.PvpBout
{
	public class CABoutPartyEditSlot : GMonoBehaviour
	{
		public const string PREFAB			= "Scenes/PVPBout/CABoutPartyEditSlot";
		public const string EVENT_SELECT_AGENT = "OnSelectAgent";
		public const string EVENT_SELECT_BLANK = "OnSelectBlank";
		public CAButton 	btn_select;
		public UILabel		lb_power;
		public UILabel		lb_num;
		public GameObject	go_thumb_place;

		private CAUO_Agent _agent;
		private CAThumbAgent _thumb;

		public int SlotNo {
			get;
			private set;
		}
		public CAUO_Agent agent {
			get { return _agent;}
			set {
				// The comparison is made before assigning, so the thumbnail is rebuilt only when a
				// different agent arrives; setting the same agent again only refreshes which
				// widgets are visible.
				bool changedAgent = _agent != value;
				_agent = value;
				
				GUnity.SetActive(btn_select, !hasAgent);
				GUnity.SetActive(lb_power, hasAgent);
				GUnity.SetActive(go_thumb_place, hasAgent);
				
				if(changedAgent) {
					// The old thumbnail is disposed before a new one is made, so swapping agents
					// never leaves two thumbnails under go_thumb_place.
					if(_thumb != null) {
						_thumb.Dispose(null);
					}
					_thumb = null;

					if(hasAgent) {
						GNGUI.SetText(lb_power, agent.TotalScore);

						CAThumbAgent th = CAThumbAgent.New(
							go_thumb_place.transform,
							null
						);
						th.isView_healing = false;
						th.isView_lv_name = true;
						th.isView_injury = true;
						th.SetAgent(_agent);
						th.OnViewArea();
					
						th.SetScales(0.9765625f);
						
						eventManager.AddEventListener(th, GMonoBehaviour.EVENT_CLICK, (GEvent evt)=>{
							dispatchEvent(EVENT_SELECT_AGENT);
						});
						GNGUI.AddDepth(th, 30);
						_thumb = th;
					}

				}
			}
		}

		public bool hasAgent {
			get {
				return _agent != null;
			}
		}

		public override void Dispose (EventManager evtm = null)
		{
			base.Dispose (evtm);
			_thumb = null;
		}

		public override void Start ()
		{
			base.Start ();

			eventManager.AddEventListener(btn_select, GMonoBehaviour.EVENT_CLICK, (GEvent ev)=>{
				dispatchEvent(EVENT_SELECT_BLANK);
			} );
		}


		public void SetSlotNo(int i) {
			SlotNo = i;
			GNGUI.SetText(lb_num, Zenbenia.Util.GString.OrderString(SlotNo));
		}

		public void SetAgent(CAUO_Agent ag) {
			agent = ag;
		}
}
}
