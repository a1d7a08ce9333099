/*
 * A popup that shows a ViewListItem list for picking an item, gladia, cocoon or point type, and
 * re-raises the list's selection events from itself so callers can subscribe to the popup. The
 * static factories create the prefab under a parent, set the title, then call one of the Init
 * variants. Each Init variant writes the filter fields and mode into list_dp, refreshes it, and
 * then runs OnInit. Listeners are registered only in OnInit, so a popup built with New alone
 * raises no events until an Init method runs. The property wrappers forward to list_dp and fall
 * back to defaults when it is unset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CA.UI {
	public class PopSelectorItem : Zenbenia.Unity.GMonoBehaviour {
		/// <summary>
		/// Resource path handed to New&lt;T&gt; along with the parent transform.
		/// </summary>
		private const string PREFAB			= "Scenes/Sim/Pop/PopSelectorItem";

		public UILabel		lb_title;
		public CAButton		btn_close;
		public ViewListItem	list_dp;
		public CAButton		btn_back;

		/// <summary>
		/// Linked to list_dp in Awake and disposed together with the popup.
		/// </summary>
		public CASelectboxEquipSort sort_equip;
		
		// ---------------------------------------------------------
		public static PopSelectorItem New( string s_title, Transform parent = null ){
			// With no parent given, the popup is placed under CAPlay.trans.
			if (parent == null) parent = CAPlay.trans;

			var ret		= New<PopSelectorItem>( PREFAB, parent );

			ret.SetTitle( s_title );

			return ret;
		}

		public static PopSelectorItem NewCocoonRelease( long Id_Haven, Transform parent = null ){
			// Shortcut for a haven list in cocoon mode with a localized title.
			return NewHaven( ViewListItem.LIST_MODE.cocoon, CAText.Get("TITLE_POP_SELECT_COCOON_RELEASE"), Id_Haven, parent );
		}
		public static PopSelectorItem NewHaven( ViewListItem.LIST_MODE mode, string s_title, long Id_Haven, Transform parent = null ){
			var ret		= New( s_title, parent );

			ret.InitForHaven( mode, Id_Haven );

			return ret;
		}

		public static PopSelectorItem NewAgent( ViewListItem.LIST_MODE mode, string s_title, long Id_Haven, long Id_agent, Transform parent = null ){
			var ret		= New( s_title, parent );

			ret.InitForAgent( Id_Haven, Id_agent, mode );

			return ret;
		}

		// ---------------------------------------------------------
		public ViewListItem.LIST_MODE mode {
			// When list_dp is unset, the getters return defaults (all, false) and the setters do
			// nothing.
			get { return list_dp!=null ? list_dp.mode : ViewListItem.LIST_MODE.all; }
			set { if(list_dp!=null) list_dp.mode = value; }
		}

		public bool isSelectWithDoubleClick {
			get { return list_dp!=null ? list_dp.isSelectWithDoubleClick : false; }
			set { if(list_dp!=null) list_dp.isSelectWithDoubleClick = value; }
		}

		public bool isUseSubButtonContext {
			get{ return list_dp != null ? list_dp.isUseSubButtonContext : false; }
			set{ if(list_dp!=null) list_dp.isUseSubButtonContext = value; }
		}

		public bool isExceptUpgrading {
			get { return list_dp != null ? list_dp.isExceptUpgrading : false; }
			set { if(list_dp!=null) list_dp.isExceptUpgrading = value; }
		}

		// ---------------------------------------------------------
		public override void Dispose( Zenbenia.Unity.EventManager evtm = null ){
			// The base class is disposed first; sort_equip is then disposed and nulled, so a
			// repeated Dispose skips it.
			base.Dispose( evtm );

			if( sort_equip != null ) sort_equip.Dispose();
			sort_equip	= null;
		}

		public override void Awake(){
			base.Awake();

			// The equip sort box is linked only when both references are assigned.
			if( list_dp != null && sort_equip != null ){
				list_dp.LinkEquipSort( sort_equip );
			}
		}

		// フル管理モード
		public void Init(){
			OnInit();
		}

		// フル管理モード
		public void InitForUser(){
			list_dp.mode = ViewListItem.LIST_MODE.all_user;

			list_dp.RefreshList( false );

			OnInit();
		}

		// フル管理モード
		public void InitForHaven( ViewListItem.LIST_MODE mode, long l_Id_Haven ){
			// The haven id and mode are assigned before RefreshList(false), so they are already in
			// place when the refresh runs.
			list_dp.Id_Haven	= l_Id_Haven;
			list_dp.mode		= mode;

			list_dp.RefreshList( false );

			OnInit();
		}

		// フル管理モード
		public void InitForAgent( long Id_Haven, long Id_agent, ViewListItem.LIST_MODE l_mode ){
			list_dp.Id_Haven	= Id_Haven;
			list_dp.Id_agent	= Id_agent;
			list_dp.mode		= l_mode;

			list_dp.RefreshList( false );

			OnInit();
		}

		// ---------------------------------------------------------
		protected virtual void OnInit(){
			// The close and back buttons both just dispose the popup.
			eventManager.AddEventListener( btn_close, EVENT_CLICK	, (e)=>{
				// 消すだけ
				Dispose();
			});

			eventManager.AddEventListener( btn_back, EVENT_CLICK	, (e)=>{
				// 消すだけ
				Dispose();
			});

			if( btn_back != null ) btn_back.EnableButtonMode( 100, 100 );
			// Each list selection is dispatched again from the popup under the same event name; a
			// null item, gladia or cocoon is dropped.
			eventManager.AddEventListener( list_dp, "OnSelectItem", (e)=>{
				var item	= e.GetValue<CAUO_Item>();
				if( item != null ) dispatchEvent<CAUO_Item>( "OnSelectItem", item );
			});

			eventManager.AddEventListener( list_dp, "OnSelectGladia", (e)=>{
				var gladia	= e.GetValue<CAUO_Gladia>();
				if( gladia != null ) dispatchEvent<CAUO_Gladia>( "OnSelectGladia", gladia );
			});

			eventManager.AddEventListener( list_dp, "OnSelectCocoon", (e)=>{
				var cocoon	= e.GetValue<CAUO_Cocoon>();
				if( cocoon != null ) dispatchEvent<CAUO_Cocoon>( "OnSelectCocoon", cocoon );
			});

			eventManager.AddEventListener( list_dp, "OnSelectPoint", (e)=>{
				// Point selections are forwarded without a null check.
				var pt_type	= e.GetValue<CAItemType>();
				dispatchEvent<CAItemType>( "OnSelectPoint", pt_type );
			});
		}
		
		// ---------------------------------------------------------
		public void StartAppear( UnityEngine.Transform target_transform ){
		}

		public void SetTitle( string s ){
			Zenbenia.Unity.GNGUI.SetText( lb_title, s );
		}

		public void SetTidOnly( string s_Tid ){
			if( list_dp != null ) list_dp.SetTidOnly( s_Tid );
		}

		public void AddExceptionItem( string s_Tid ){
			if( list_dp != null ) list_dp.AddExceptionItem( s_Tid );
		}

		public void AddExceptionItem( CAUO_Item it ){
			if( list_dp != null ) list_dp.AddExceptionItem( it );
		}

		/// <summary>
		/// s_Tid is not used; list_dp.ClearExceptionItem is called with no argument.
		/// </summary>
		public void ClearExceptionItem( string s_Tid ){
			if( list_dp != null ) list_dp.ClearExceptionItem();
		}

		/// <summary>
		/// Both overloads pass the caller's list to list_dp and do nothing when list_dp is unset.
		/// </summary>
		public void RefreshByList( List<CAUO_Item> arr ){	// 強制上書き
			if( list_dp != null ) list_dp.RefreshByList( arr );
		}

		public void RefreshByList( List<CAUO_Item_Equip> arr ){	// 強制上書き
			if( list_dp != null ) list_dp.RefreshByList( arr );
		}
	}
}
