/*
 * Row for an invitation the user received. The accept and reject buttons dispatch OnAccept and
 * OnReject from the row, with no payload attached.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using CA.App;
using CA.ServerData;

namespace CA.UI
{
	public class FriendLineInvited : FriendLine
	{
		public const string PREFAB = "Scenes/Sim/Pop/sub/FriendLineInvited";
		public const string EVENT_ACCEPT = "OnAccept";
		public const string EVENT_REJECT = "OnReject";

		public CAButton btn_accept;
		public CAButton btn_reject;

		public override void Awake()
		{
			base.Awake ();

			this.eventManager.AddEventListener (btn_accept, EVENT_CLICK, delegate(Zenbenia.Unity.GEvent ev) {
				dispatchEvent(EVENT_ACCEPT);
			});
			this.eventManager.AddEventListener (btn_reject, EVENT_CLICK, delegate(Zenbenia.Unity.GEvent ev) {
				dispatchEvent(EVENT_REJECT);
			});
		}
	}
	
}
