/*
 * Shows one attack-range icon that opens a tooltip when tapped. GetTexture maps each range to a
 * resource path and loads it, and the selected_type setter pushes that texture into txt. The same
 * static method supplies the images for the position dropdown. Awake applies type_at_init through
 * the setter and attaches a 64 by 64 button whose click reads the current selection.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using CA.App;
using ATTACK_RANGE = CaGameLib.CONSTANT.ATTACK_RANGE;

namespace CA.UI{
public class CAPositionSet : GScrollItem{
	public const string PREFAB		= "UICommon/Component/CAPositionSet";

	public UITexture txt;
	public ATTACK_RANGE type_at_init = ATTACK_RANGE.TANK;

	public static Texture GetTexture(ATTACK_RANGE type){
		string s_path	= string.Empty;

		switch(type){
		case ATTACK_RANGE.E0_NONE:		s_path = "Image/Button/btn_allpos_press_51x51";	break;
		case ATTACK_RANGE.TANK:		s_path = "Image/UI_Icon/ChaPosition_Tank";		break;
		case ATTACK_RANGE.E1_SHORT:	s_path = "Image/UI_Icon/ChaPosition_Short";		break;
		case ATTACK_RANGE.E3_LONG:		s_path = "Image/UI_Icon/ChaPosition_Long";		break;
		case ATTACK_RANGE.SUPPORT:	s_path = "Image/UI_Icon/ChaPosition_support";	break;
		}

		// A range without a case returns null instead of attempting a load.
		if(string.IsNullOrEmpty(s_path)){
			return null;
		}
		return GUnity.LoadTexture(s_path);
	}

	public ATTACK_RANGE selected_type{
		get{ 
			return _selected_type; 
		}
		set{ 
			_selected_type = value;	
			if(txt != null){
				txt.SetTexture(GetTexture(_selected_type));
			}
		}
	}
	ATTACK_RANGE _selected_type;

	//------------------------------------------------
	// Method
	//------------------------------------------------
	public override void Awake(){
		base.Awake();

		selected_type	= type_at_init;

		CAButton button	= gameObject.AddComponent<CAButton>();
		button.EnableButtonMode(64,64);
		eventManager.AddEventListener(button,EVENT_CLICK,delegate(GEvent evt) {
			// The text is looked up at click time, so later changes to selected_type are
			// reflected. When the text is null, no tooltip appears.
			string tolltip_text	= CAG.GetRangeText(_selected_type);
			if(tolltip_text != null){
				CAContextToolTip.New(transform,tolltip_text,0,0,true);
			}
		});
	}

	public override void SetContents(){
		
	}

	public void SetApprochAni(int delay = 0)
	{
		// Starts at scale 0 on x and y (z stays 1) and grows to 1 over 8 after the given delay.
		this.transform.localScale	= new Vector3(0,0,1);
		GMotion m		= GMotion.New(this,8);
		m.SetMotionScales(1f,0.2f);
		m.SetDelay(delay);
	}


}

}//end of namespace
