/*
 * Row for a user search result; its invite button dispatches OnInvite from the row, with no
 * payload attached.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using CA.App;
using CA.ServerData;

namespace CA.UI
{
	public class FriendLineSearch : FriendLine
	{
		public const string PREFAB = "Scenes/Sim/Pop/sub/FriendLineSearch";
		public const string EVENT_INVITE = "OnInvite";

		public CAButton btn_invite;

		public override void Awake()
		{
			base.Awake ();

			this.eventManager.AddEventListener (btn_invite, EVENT_CLICK, delegate(Zenbenia.Unity.GEvent ev) {
				dispatchEvent(EVENT_INVITE);
			});
		}
	}
	
}
