/*
 * Collects a message text and, optionally, resource points to attach when sending to a friend. The
 * flag passed to New decides whether the attach area appears. The attach button opens a point
 * selector and then a count selector, and the chosen amount becomes one slot per point type in
 * list_view, which the player can remove by clicking it. Click_Confirm only checks that text was
 * typed and dispatches EVENT_OK; the listener reads text_input and GetAttach and closes the popup
 * itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenbenia.Unity;
using CA.UI;
using static Zenbenia.Unity.GEvent;
using CA.ServerData;
using CA;

public class PopMessageInput : GMonoBehaviour
{
	public const 	string 			PREFAB 			= "UICommon/Popup/PopMessageInput";
	/// <summary>
	/// Mirrors the flag given to New; OnClickAttach ignores clicks when it is false.
	/// </summary>
	private 		bool 			_isAllowAttachRsc;

	public 	const 	string			EVENT_OK		= "OnOk";
	
	public			UILabel			label_top;
	public			UIInput			input;
	public			UILabel			input_label;
	public			CAButton		btn_ok;
	public			CAButton		btn_attach;
	public			CAButton		btn_close;
	public			ViewListItem	list_view;
	public			UILabel 		lb_no_list;

	// ===================================================================================
	public static PopMessageInput New(bool bAllowAttachRsc)
	{
		PopMessageInput pop = GMonoBehaviour.New<PopMessageInput>(PREFAB, CAPlay.trans);
		pop.SetEnableAttach(bAllowAttachRsc);
		return pop;
	}
	
	// ===================================================================================
	public 	string			text_top
	{
		set { label_top	.SetText(value); }
	}
	
	public 	string			text_input
	{
		set
		{
			if(input != null)										input.value = value;
			input_label	.SetText(value);

			// Turns on IME composition so that languages which compose characters can be typed
			// into the field.
			Input.imeCompositionMode = IMECompositionMode.On;
		}
		
		get{ return input != null ? input.value : string.Empty; }
	}
	
	// ===================================================================================
	public override void Awake()
	{
		base.Awake();
		
		eventManager.AddEventListener(btn_ok,		EVENT_CLICK, delegate(GEvent ev) { Click_Confirm();		} );
		eventManager.AddEventListener(btn_close,	EVENT_CLICK, delegate(GEvent ev) { Click_Close();		} );
		eventManager.AddEventListener(btn_attach, EVENT_CLICK, OnClickAttach);
	}

	private void SetEnableAttach(bool bAllowAttachRsc)
	{
		_isAllowAttachRsc = bAllowAttachRsc;
		GUnity.SetActive(btn_attach, bAllowAttachRsc);		
		GUnity.SetActive(list_view, bAllowAttachRsc);
		GUnity.SetActive (lb_no_list,bAllowAttachRsc);

		// The input moves to y 70 when the attach list is shown and to y 20 otherwise.
		GUnity.SetY(input, bAllowAttachRsc ? 70 : 20);

		// Without the friend-send research, the button stays visible but dimmed. Clicking it then
		// shows a toast naming the required tech tier and name.
		if (!CAPlayConst.isEnableFriendSend)
		{
			btn_attach	.DisableButtonTween();
			btn_attach	.SetAlpha(0.5f, true);
		}
	}
	
	public void SetTexts( string top, string input_default)
	{
		this.text_top		= top;	
		
		if(input_default != null)							this.text_input = input_default;
	}
	
	// ===================================================================================
	public void TextInput_OnChange()
	{
	}
	
	public void TextInput_Submit()
	{
	}
	
	public void Click_Close()
	{
		Dispose();
	}
	
	public void Click_Confirm()
	{
		// An empty field shows an alert. Otherwise EVENT_OK is sent and the popup stays open.
		if(input.value.Length == 0)
		{
			PopBasic.Alert(string.Empty, CAText.Get("TEXT_INPUT_NO_TEXT"));
			return;
		}
		
		dispatchEvent(EVENT_OK);
	}

	private void OnClickAttach(GEvent evt)
	{
		if (!_isAllowAttachRsc)
			return;

		//첨부 금지 상황.
		if( CAPlayConst.isEnableFriendSend == false )
		{
			CAToast.New( CAText.Get("MSG_CANNOT_USE_FUNC_NEED_TECH" , CACFG.GetTier(CAPlayConst.TidResearchFriendSend) , CACFG.GetName(CAPlayConst.TidResearchFriendSend))  , 240 );
				
			return;
		}

		PopSelectorItem p = PopSelectorItem.NewHaven(ViewListItem.LIST_MODE.send_friend, CAText.Get("TITLE_FRIEND_MESSAGE_ATTACH"), CAPlay.view_haven_Id);
		// Drops this popup's listeners on the selector once the selector is disposed, so none are
		// left pointing at it.
		eventManager.AddEventListener(p, EVENT_DISPOSE,		delegate	(GEvent e) 					
			{
				if(eventManager != null)	eventManager.RemoveEventListener(e.currentTarget);
			} );
		
		eventManager.AddEventListener(p, "OnSelectPoint",		delegate	(GEvent e) 					
			{
				// The selector is closed before the count step starts.
				CAItemType it = e.GetValue<CAItemType>();
				e.currentTarget.Dispose();
				ProcAttachPoint(it);			
			} 
		);

		GNGUI.BringForward(p);
	}

	private void ProcAttachPoint( CAItemType it)
	{
		CAHaven haven				= CAPlay.GetHaven(CAPlay.view_haven_Id);
		if(haven == null)											return;


		//첨부 금지 상황.
		if( CAPlayConst.isEnableFriendSend == false )
		{
			CAToast.New( CAText.Get("MSG_CANNOT_USE_FUNC_NEED_TECH" , CACFG.GetTier(CAPlayConst.TidResearchFriendSend) , CACFG.GetName(CAPlayConst.TidResearchFriendSend))  , 240 );
			
			return;
		}
		
		
		//텍스트.
		string s_title							= CAG.GetItemTypeText(it, null);
	
		//선물할 것이 없다면 패스.
		long l_max			= haven.GetPoint(it);
		
		// If the haven holds none of this point type, there is nothing to attach and no count
		// popup opens.
		if( l_max <= 0 )											return;

		//갯수선택.
		PopCountSelect pop = PopCountSelect.New (
				CAText.Get("TITLE_COUNTSELECT_POINT_ATTACH"), 
				CAText.Get("MSG_COUNTSELECT_POINT_ATTACH"), 
				null
		);
		
		// The count is capped by both the haven's stock and the MaxFriendSend setting; with 500
		// owned and a cap of 100, the maximum is 100.
		pop.SetCountMax	( Math.Min(l_max ,(long)CAPlayConst.GetInt("MaxFriendSend") ) );
		pop.SetResultAs	( it ,1 );

		eventManager.AddEventListener(pop, "OnNo",	delegate(GEvent ev_no)
		{
			if(eventManager != null)	eventManager.RemoveEventListener(ev_no.currentTarget);
			ev_no.currentTarget.Dispose();
		});
		
		eventManager.AddEventListener(pop, "OnYes",	delegate(GEvent ev_yes)
		{
			if(pop == null)											return;
			int count = (int)pop.selected_count;
			// A zero count leaves the count popup open for another try.
			if(count <= 0)											return;
			
			
			 eventManager.RemoveEventListener(pop);
			pop.Dispose();
			
			
			//기존에 추가가 있을 시 초기화.
			GScrollView lv			= list_view.list_view;

			if(lv == null)											return;

			
			// Walks backward so that removing a line does not shift the lines still to be visited.
			// Any earlier slot of the same type is replaced, keeping one line per point type.
			for( int i=lv.CountLine-1 ; i>=0 ; i-- )
			{
				IGScrollItem lc	= lv.GetLineAt(i);
				
				if(!(lc is CAItemSlot))								continue;
				CAItemSlot bagSlot	= (lc as CAItemSlot);

				if( bagSlot.type == it )
				{
					list_view.RemoveLine(bagSlot);
					bagSlot.Dispose();
				}
			}
			
			
			CAItemSlot ct = list_view.AddLine(it , count );	
			eventManager.AddEventListener(ct,	EVENT_CLICK, 	OnClickRemoveAttach); 

			
			// The empty-list label shows only while no slots remain.
			GUnity.SetActive(lb_no_list,  list_view.CountLine <= 0);
		});
	}

	private void OnClickRemoveAttach(GEvent evt)
	{
		if (list_view == null)									return;

		CAItemSlot e = (evt.GetTarget<CAItemSlot>());
		
		if (e == null)											return;
		
		list_view.RemoveLine (e);
		e.Dispose ();
		
		GUnity.SetActive (lb_no_list, list_view.CountLine <= 0);
	}

	public List<CAItemSlot> GetAttach()
	{
		List<CAItemSlot> list		= new List<CAItemSlot> () ;

		//첨부 금지 상황.
		if( CAPlayConst.isEnableFriendSend == false )
		{
			// With friend sending disabled, no attachments are returned even if slots are listed.
			return list;
		}


		if (list_view == null)									return list;
		
		GScrollView lv			= list_view.list_view;
		
		if(lv == null)											return list;

		
		// Lines are collected from last to first, so the returned order is the reverse of the
		// list.
		for( int i=lv.CountLine-1 ; i>=0 ; i-- )
		{
			IGScrollItem lc	= lv.GetLineAt(i);
			
			if(!(lc is CAItemSlot))								continue;
			CAItemSlot bagSlot	= (lc as CAItemSlot);
			
			list.Add(bagSlot);
		}
		
		return list;
	}
}
