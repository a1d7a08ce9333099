/*
 * A general text-entry popup with a top and a middle caption, editable button captions and an
 * optional item slot. Click_Confirm refuses an empty field with an alert and otherwise dispatches
 * EVENT_OK. The listener is left to read text_input and close the popup.
 */
using UnityEngine;
using Zenbenia.Unity;
using static Zenbenia.Unity.GEvent;
using Zenbenia.Unity.Motion;
using CA.UI;
using CA;
using CA.ServerData;

public class PopTextInput : GMonoBehaviour
{
	public const 	string 			PREFAB 			= "UICommon/Popup/PopTextInput";

	public 	const 	string			EVENT_OK		= "OnOk";
	
	public			UILabel			label_top;
	public			UILabel			label_mid;
	public			UIInput			input;
	public			UILabel			input_label;
	public 			GameObject 		go_item_slot;
	public			CAButton		btn_ok;
	public			CAButton		btn_close;
	
	private 		CAItemSlot		_item_slot;

	// ===================================================================================
	public static PopTextInput New()
	{
	 	return GMonoBehaviour.New<PopTextInput>(PREFAB, CAPlay.trans);
	}

	public CAItemSlot		item_slot
	{
		get
		{
			// The slot is created only on first access, and never after disposal or without a host
			// object. Creating it shifts the input to x 35 to make room.
			if(_item_slot == null && !isDisposed && go_item_slot != null)
			{
				_item_slot	= CAItemSlot.New(go_item_slot.transform);
				GUnity.SetX(input, 35);
			}
			
			return _item_slot;
		}
	}
	
	
	// ===================================================================================
	public 	string			text_top
	{
		set { label_top	.SetText(value); }
	}
	
	public 	string			text_mid
	{
		set { label_mid	.SetText(value); }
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
	}
	
	public void SetTexts( string top, string mid, string input_default)
	{
		this.text_top		= top;	
		this.text_mid		= mid;
		
		// A null default leaves the field and the IME setting untouched, while an empty string
		// still clears the field.
		if(input_default != null)							this.text_input = input_default;
	}
	
	public void SetButtonTexts(string s_ok, string s_cancel)
	{
		if(btn_ok != null)									btn_ok.SetButtonText(s_ok);
		if(btn_close != null)								btn_close.SetButtonText(s_cancel);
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
		if(input.value.Length == 0)
		{
			PopBasic.Alert(string.Empty, CAText.Get("TEXT_INPUT_NO_TEXT"));
			return;
		}
		
		dispatchEvent(EVENT_OK);
	}
}
