/*
 * Popup that restores a ship's fatigue either by spending spheres or by using an item picked from
 * its list. Init must be called right after creation: it closes the popup if the ship or its haven
 * can't be found, and otherwise stores the haven and ship ids that both click handlers read. The
 * handlers close the popup after acting, without waiting for any server reply.
 */
using UnityEngine;
using Zenbenia.Unity;
using CA.ServerData;

namespace CA.UI
{
	public class PopShipFatigue : Zenbenia.Unity.GMonoBehaviour
	{
		public const string	PREFAB			= "UICommon/Popup/PopShipFatigue";

		public int			countSphereNeed	{ get; private set; }
		public long			Id_Haven	{ get; private set; }
		public long			Id_Ship		{ get; private set; }

		public UILabel		lb_title;
		public UILabel		lb_text;
		public UILabel		lb_sphere_need;
		public UILabel		lb_sphere_have;

		public CAButton		btn_use_sphere;
		public CAButton		btn_close;
		public CAButton		btn_close_top;

		public ViewListItem	list_items;

		public override void Awake ()
		{
			base.Awake();

			eventManager.AddEventListener( btn_close, EVENT_CLICK, delegate(GEvent ev) { Dispose(); } );
			eventManager.AddEventListener( btn_close_top, EVENT_CLICK, delegate(GEvent ev) { Dispose(); } );

			// list.
			list_items.isSelectWithDoubleClick	= true;
			list_items.isUseSubButtonContext	= false;
			eventManager.AddEventListener( list_items, "OnSelectItem", OnSelectItem );

			// 구 스피어 강제 소모.
			eventManager.AddEventListener( btn_use_sphere, EVENT_CLICK, OnClickUseSphere );
		}

		private void OnClickUseSphere( GEvent evt )
		{
			// When CAUIUtil.CheckCash returns true for the needed count, the popup closes without
			// restoring anything.
			if( CAUIUtil.CheckCash( countSphereNeed ) )
			{
				Dispose();
				return;
			}

			CAHaven hv = CAPlay.GetHaven( Id_Haven );

			if( hv != null )
			{
				long[] t_IdAgents = hv.GetAgentIdsInShip( Id_Ship );

				// A ship with no agents leaves the popup open and restores nothing.
				if( t_IdAgents == null || t_IdAgents.Length <= 0 )
					return;
				
				CAUIUtil.ProcAgentsRestore( t_IdAgents );
			}

			Dispose();
		}

		private void OnSelectItem( GEvent evt )
		{
			CAUO_Item item = evt.GetValue<CAUO_Item>();

			// Items that can't restore ship fatigue are ignored and the popup stays open.
			if( item == null || !item.isUseShipFatigue )
				return;

			CAPlay.net.Req_Ship_ItemUse( item.Id, Id_Ship ).Add( delegate(CAWebResult wrlt) {

				if( wrlt.CheckError() )
					return;

				CAToast.New( CAText.Get( "MSG_FATIGUE_RESTORE_RESULT_ITEM" ), 240 );
			} );

			// The popup closes right after the request is sent; the toast appears later, and only
			// if the reply has no error.
			Dispose();
		}

		public void Init( string s_title, string s_text, int i_sphere_need, CAUO_Ship sh )
		{
			// This local Id_Haven shadows the property until it is copied to this.Id_Haven below.
			long Id_Haven	= sh != null ? sh.Id_Haven : 0;
			CAHaven hv		= CAPlay.GetHaven( Id_Haven );

			if( sh == null || hv == null )
			{
				Dispose();
				return;
			}

			countSphereNeed			= i_sphere_need;

			this.Id_Haven			= Id_Haven;
			this.Id_Ship			= sh.Id;

			lb_title.SetText( s_title );
			lb_text.SetText( s_text );
			lb_sphere_need.SetText( countSphereNeed );
			lb_sphere_have.SetText( "/" + CAPlay.user.Sphere );

			list_items.Id_Haven		= Id_Haven;
			list_items.mode			= ViewListItem.LIST_MODE.ship_fatigue;
			list_items.RefreshList( true );
		}
	}
}
