/*
 * Row for an invitation the user sent; its delete button dispatches OnCancel from the row, with no
 * payload.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using CA.App;
using CA.ServerData;

namespace CA.UI
{
	public class FriendLineInvite : FriendLine
	{
		public const string PREFAB = "Scenes/Sim/Pop/sub/FriendLineInvite";
		public const string EVENT_CANCEL = "OnCancel";

		public CAButton btn_delete;

		public override void Awake()
		{
			base.Awake ();

			this.eventManager.AddEventListener (btn_delete, EVENT_CLICK, delegate(Zenbenia.Unity.GEvent ev) {
				dispatchEvent(EVENT_CANCEL);
			});
		}
	}
	
}
