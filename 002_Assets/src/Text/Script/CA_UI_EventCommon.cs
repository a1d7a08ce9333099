/*
 * Five dropdown boxes built on CAButtonWithList, for agent sort order, attack type, position,
 * equipment sort order and item category. Each box sets its own touch-out area after base.Awake.
 * On a list click, each box maps the clicked button's button_id_int to an enum value, stores it
 * through type_selected, closes the list and dispatches OnChange with the stored value. The
 * attack-type and position boxes also swap their button texture in the setter, and the
 * item-category box rewrites its button text there.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using Zenbenia.Util;
using ATTACK_TYPE = CaGameLib.CONSTANT.ATTACK_TYPE;
using ATTACK_RANGE = CaGameLib.CONSTANT.ATTACK_RANGE;

namespace CA.UI{
public class CASelectboxAgentSort : CAButtonWithList {
	public const string PREFAB		= "UICommon/Component/CASelectboxAgentSort";
	public const string EVENT_CHANGE	= "OnChange";

	/// <summary>
	/// Plain storage. Unlike the attack-type and position boxes, setting this value changes nothing
	/// on screen.
	/// </summary>
	public AgentSort type_selected{
		get{ return _type_selected; }
		set{ 
			_type_selected = value;	
		}
	}
	AgentSort _type_selected;

	//------------------------------------------------
	// Method
	//------------------------------------------------
	public override void Awake(){
		base.Awake();
		area_touch_out	= new GScreenArea(185f,375f,-26f,401f);
	}

	// touch call back
	protected override void OnClickSub(GEvent evt){
		// A click whose target is not a CAButton returns early, so the list stays open and no
		// event is sent.
		CAButton button		= evt.GetTarget<CAButton>();
		if(button == null){
			return;
		}

		// Ids 0 to 5 follow the list order of the prefab buttons. Any other id leaves
		// type_selected unchanged, yet the list still closes and OnChange carries the current
		// value.
		switch(button.button_id_int){
		case 0:
			type_selected		= AgentSort.NONE;
			break;
		case 1:
			type_selected		= AgentSort.POWER;
			break;
		case 2:
			type_selected		= AgentSort.LV;
			break;
		case 3:
			type_selected		= AgentSort.DPS;
			break;
		case 4:
			type_selected		= AgentSort.DEF;
			break;
		case 5:
			type_selected		= AgentSort.HP;
			break;
		}
		isViewList				= false;

		// Listeners get the AgentSort value as the event payload, not the button.
		dispatchEvent<AgentSort>(EVENT_CHANGE,type_selected);
	}

}
public class CASelectboxAgentType : CAButtonWithList {
	public const string PREFAB		= "UICommon/Component/CASelectboxAgentType";
	public const string EVENT_CHANGE	= "OnChange";

	/// <summary>
	/// Assigning the value, in code or from a click, also refreshes the button picture through
	/// CAAtkTypeSet, but only when _texture exists.
	/// </summary>
	public ATTACK_TYPE type_selected{
		get{ return _type_selected; }
		set{ 
			_type_selected = value;	

			if(_texture != null){
				_texture.SetTexture(CAAtkTypeSet.GetTexture(_type_selected));
			}
		}
	}
	ATTACK_TYPE _type_selected;

	//------------------------------------------------
	// Method
	//------------------------------------------------
	public override void Awake(){
		base.Awake();
		area_touch_out	= new GScreenArea(185f,500f,-26f,526f);
	}

	// touch call back
	protected override void OnClickSub(GEvent evt){
		CAButton button		= evt.GetTarget<CAButton>();
		if(button == null){
			return;
		}

		// Ids 0 to 7 give the four attack kinds and then the four TEC elements. Ids outside that
		// range keep the previous value.
		switch(button.button_id_int){
		case 0:
			type_selected		= ATTACK_TYPE.PHYSICAL;
			break;
		case 1:
			type_selected		= ATTACK_TYPE.MAGIC;
			break;
		case 2:
			type_selected		= ATTACK_TYPE.SPIRIT;
			break;
		case 3:
			type_selected		= ATTACK_TYPE.UNIQUE;
			break;
		case 4:
			type_selected		= ATTACK_TYPE.TEC_FIRE;
			break;
		case 5:
			type_selected		= ATTACK_TYPE.TEC_WATER;
			break;
		case 6:
			type_selected		= ATTACK_TYPE.TEC_LEAF;
			break;
		case 7:
			type_selected		= ATTACK_TYPE.TEC_LIGHT;
			break;
		}
		isViewList				= false;

		dispatchEvent<ATTACK_TYPE>(EVENT_CHANGE,type_selected);
	}

}
public class CASelectboxAgentPos : CAButtonWithList {
	public const string PREFAB		= "UICommon/Component/CASelectboxAgentPos";
	public const string EVENT_CHANGE	= "OnChange";

	/// <summary>
	/// Works like the attack-type box, but the picture comes from CAPositionSet.GetTexture, which
	/// also has an image for E0_NONE.
	/// </summary>
	public ATTACK_RANGE type_selected{
		get{ return _type_selected; }
		set{ 
			_type_selected = value;	

			if(_texture != null){
				_texture.SetTexture(CAPositionSet.GetTexture(_type_selected));
			}
		}
	}
	ATTACK_RANGE _type_selected;

	//------------------------------------------------
	// Method
	//------------------------------------------------
	public override void Awake(){
		base.Awake();
		area_touch_out	= new GScreenArea(185f,315f,-26f,341f);
	}

	// touch call back
	protected override void OnClickSub(GEvent evt){
		CAButton button		= evt.GetTarget<CAButton>();
		if(button == null){
			return;
		}

		// Five ids are handled. An id of 5 or more keeps the prior value but still closes the list
		// and dispatches it.
		switch(button.button_id_int){
		case 0:
			type_selected		= ATTACK_RANGE.E0_NONE;
			break;
		case 1:
			type_selected		= ATTACK_RANGE.TANK;
			break;
		case 2:
			type_selected		= ATTACK_RANGE.E1_SHORT;
			break;
		case 3:
			type_selected		= ATTACK_RANGE.E3_LONG;
			break;
		case 4:
			type_selected		= ATTACK_RANGE.SUPPORT;
			break;
		}
		isViewList				= false;

		dispatchEvent<ATTACK_RANGE>(EVENT_CHANGE,type_selected);
	}

}

public class CASelectboxEquipSort : CAButtonWithList {
	public const string PREFAB		= "UICommon/Component/CASelectboxEquipSort";
	public const string EVENT_CHANGE	= "OnChange";

	public EquipSort type_selected{
		get{ return _type_selected; }
		set{ 
			_type_selected = value;	
		}
	}
	EquipSort _type_selected;

	//------------------------------------------------
	// Method
	//------------------------------------------------
	public override void Awake(){
		base.Awake();
		area_touch_out	= new GScreenArea(185f,375f,-26f,401f);
	}

	// touch call back
	protected override void OnClickSub(GEvent evt){
		CAButton button		= evt.GetTarget<CAButton>();
		if(button == null){
			return;
		}

		// Id 0 is SCORE here, while in the agent sort box id 0 is NONE. The prefab's button order
		// and these cases must change together.
		switch(button.button_id_int){
		case 0:
			type_selected		= EquipSort.SCORE;
			break;
		case 1:
			type_selected		= EquipSort.ID;
			break;
		case 2:
			type_selected		= EquipSort.DPS;
			break;
		case 3:	
			type_selected		= EquipSort.TECH;
			break;
		case 4:
			type_selected		= EquipSort.DEF;
			break;
		case 5:
			type_selected		= EquipSort.HP;
			break;
		}
		isViewList				= false;

		dispatchEvent<EquipSort>(EVENT_CHANGE,type_selected);
	}

}


public class CASelectboxItemCategory : CAButtonWithList {
	public const string PREFAB		= "UICommon/Component/CASelectboxItemCategory";
	public const string EVENT_CHANGE	= "OnChange";

	/// <summary>
	/// Setting the value also rewrites the button label with a localized text for each of the six
	/// categories. Any other value leaves the old label in place.
	/// </summary>
	public CAItemType type_selected{
		get{ return _type_selected; }
		set{ 
			_type_selected = value;	

			switch(_type_selected){
			case CAItemType.none:		SetButtonText(CAText.Get("ITEMTYPE_SELECT_ALL"));		break;
			case CAItemType.item_material:
				SetButtonText(CAText.Get("ITEMTYPE_SELECT_MATERIAL"));						break;
			case CAItemType.item_use:
				SetButtonText(CAText.Get("ITEMTYPE_SELECT_USE"));							break;
			case CAItemType.item_equip:
				SetButtonText(CAText.Get("ITEMTYPE_SELECT_EQUIP"));							break;
			case CAItemType.item_canon:
				SetButtonText(CAText.Get("ITEMTYPE_SELECT_CANON"));							break;
			case CAItemType.gladia:
				SetButtonText(CAText.Get("NAME_GLADIA"));									break;
			}
		}
	}
	CAItemType _type_selected;

	//------------------------------------------------
	// Method
	//------------------------------------------------
	public override void Awake(){
		base.Awake();
		area_touch_out	= new GScreenArea(185f,314f,-26f,340f);
	}

	// touch call back
	protected override void OnClickSub(GEvent evt){
		CAButton button		= evt.GetTarget<CAButton>();
		if(button == null){
			return;
		}
		// The ids match the label cases in the setter one for one, so each click both stores the
		// category and relabels the button.
		switch(button.button_id_int){
		case 0:
			type_selected		= CAItemType.none;				break;
		case 1:
			type_selected		= CAItemType.item_material;		break;
		case 2:
			type_selected		= CAItemType.item_use;			break;
		case 3:
			type_selected		= CAItemType.item_equip;		break;
		case 4:
			type_selected		= CAItemType.item_canon;		break;
		case 5:
			type_selected		= CAItemType.gladia;		break;
		}
		
		isViewList				= false;

		dispatchEvent<CAItemType>(EVENT_CHANGE,type_selected);
	}

}



}//end of namespace
