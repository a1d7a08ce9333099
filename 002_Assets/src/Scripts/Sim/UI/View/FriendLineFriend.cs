/*
 * Row for an existing friend. After the base Awake, its message and delete buttons dispatch
 * OnMessage and OnDelete from the row, with no payload attached.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using CA.App;
using CA.ServerData;

namespace CA.UI
{
	public class FriendLineFriend : FriendLine
	{
		public const string PREFAB = "Scenes/Sim/Pop/sub/FriendLineFriend";
		public const string EVENT_DELETE = "OnDelete";
		public const string EVENT_MESSAGE = "OnMessage";

		public CAButton btn_msg;
		public CAButton btn_delete;

		public override void Awake()
		{
			base.Awake ();

			this.eventManager.AddEventListener (btn_msg, EVENT_CLICK, delegate(Zenbenia.Unity.GEvent ev) {
				dispatchEvent(EVENT_MESSAGE);
			});
			this.eventManager.AddEventListener (btn_delete, EVENT_CLICK, delegate(Zenbenia.Unity.GEvent ev) {
				dispatchEvent(EVENT_DELETE);
			});
		}
	}
	
}
