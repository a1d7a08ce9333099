/*
 * Dropdown that lists tiers from the user's highest down to 1, optionally with an "all" entry as
 * tier 0, in columns beside the main button. ShowList builds the buttons, their backgrounds and a
 * full-screen touch area. A tier click sets the label, clears the list and dispatches OnChagenTier
 * with that tier. After a 10-frame grace period, a touch-up anywhere flags the list, and the next
 * Update clears it. tier and tier_last keep the current and previous choice.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using CA.App;

namespace CA.UI{
public class CASelectorTier : GMonoBehaviour{
	public const string PREFAB	= "UICommon/Component/CASelectorTier";
	public const string EVENT_CHANGE_TIER	= "OnChagenTier";

	public const string EVENT_ON_SHOW		= "OnShow";
	public const string EVENT_ON_CLEAR		= "OnClear";

	public UILabel lb_selected_tier;
	public CAButtonWithCount button_this;
	public GameObject Slot_odd;
	public GameObject Slot_even;
	public GameObject group_list;
	public UITexture sp_list_bg;

	//------------------------------------------------
	// Variable
	//------------------------------------------------
	private int _max_tier				= 0;
	public bool isCreateToLeft			= true;		// 左方向か右方向か
	/// <summary>
	/// When true, rows start at y 55 and climb by 60. Otherwise they start at -55 and go down by
	/// 60.
	/// </summary>
	public bool isCreateToTop			= true;
	public bool isDisplayTierAll		= false;
	public int max_tier{
		get{
			return _max_tier;
		}
	}

	public int tier_last{get;private set;}
	public int tier{get;private set;}

	public bool isSameToLast{
		get{
			return tier == tier_last;
		}
	}
	
	bool 						_is_prepare_close	= false;
	/// <summary>
	/// Set to 10 in ShowList and counted down in Update. While it is above 0, OnGTouchUp is
	/// ignored.
	/// </summary>
	int 						_delay_click_to_close = 0;
	bool 						_isViewList			= false;
	List<CAButtonWithCount>		_buttons			= null;
	List<UITexture>				_bgs				= null;

	//------------------------------------------------
	// init
	//------------------------------------------------

	public override void Start(){
		base.Start();
		_max_tier				= CAPlay.user.tier;

		// add
		eventManager.AddEventListener(button_this,EVENT_CLICK,delegate(GEvent ev) {
			// The main button toggles the list. Closing it here also drops any pending close
			// request from OnGTouchUp.
			if(_isViewList){
				_is_prepare_close = false;
				ClearList();
			}
			else{
				ShowList();
			}
		});

	}

	#region button list 
	//------------------------------------------------
	// button list
	//------------------------------------------------	
	public void ClearList(){
		// Returns at once when no list is shown, so OnClear is sent only when a list existed.
		if(!_isViewList){
			return;
		}
		_isViewList			= false;

		if(_buttons != null){
			foreach(CAButton button in _buttons){
				eventManager.RemoveEventListener(button);
				button.Dispose();
				GameObject.Destroy(button.gameObject);
			}
			_buttons.Clear();
		}
		_buttons		= null;

		if(_bgs != null){
			foreach(UITexture bg in _bgs){
				GameObject.Destroy(bg.gameObject);
			}
			_bgs.Clear();
		}
		_bgs			= null;

		// select off
		if(group_list != null){
			group_list.SetActive(false);
		}

		// touch area
		areaGTouch		= null;

		dispatchEvent(EVENT_ON_CLEAR);
	}

	// 背景作る
	UITexture CreateListBG(int i_row_count){
		UITexture bg	= Instantiate(sp_list_bg).GetComponent<UITexture>();
		bg.gameObject.AddChildTo(group_list);

		bg.height		= 1; 	// 一回1にして計算しないと高さが変になる

		// Background x for column n (counted from 1) with isCreateToLeft is 50 - (n-1)*99: column
		// 1 sits at 50 and column 2 at -49. Otherwise it is 50 + (n-1)*99.
		float f			= isCreateToLeft ? 50 - (i_row_count-1) * 99 : 50 + (i_row_count-1) * 99;
		float f_y		= isCreateToTop ? 26 : -26;
		bg.SetXY(f,f_y);

		_bgs.Add(bg);
		return bg;
	}

	public CAButtonWithCount GetButton(int iTier){
		if(_buttons == null){
			return null;
		}
		// Returns null when the list is closed or no button has that tier. Tier 0 is the "all"
		// entry.
		return _buttons.Find(delegate(CAButtonWithCount btn) {
			return btn.button_id_int == iTier;
		});
	}

	// 一覧作る
	public void ShowList(){
		ClearList();

		_isViewList			= true;
		const int MAX_LINE_PER_ROW	= 8;
		group_list.SetActive(true);
		_buttons			= new List<CAButtonWithCount>();
		_bgs				= new List<UITexture>();

		int i_row_count		= 1;	
		int i_per_row		= 0;
		int i_next			= isCreateToTop ? 55 : -55;
		int x_row_next		= 0;
		UITexture bg		= CreateListBG(i_row_count);		

		List<int>	list	= new List<int>();
		// For example, max tier 10 with isDisplayTierAll yields 0, 10, 9, ... 1, which is 11
		// buttons.
		if(isDisplayTierAll){
			list.Add(0);
		}
		// 左へ並べるので maxTier から減らす
		for(int i = _max_tier; i >= 1; i--){
			list.Add(i);
		}

		int count	= 0;
		// The slot prefab alternates as a checkerboard: ((column-1)%2 + i%2) == 1 picks Slot_odd.
		// Column 1 starts with Slot_even, and column 2 (i = 8) starts with Slot_odd.
		for(int i= 0,l = list.Count; i < l; i++){
			// new
			CAButtonWithCount btn_tier = Instantiate( ((( i_row_count - 1 ) % 2) + i % 2) == 1 ? Slot_odd : Slot_even ).GetComponent<CAButtonWithCount>();

			btn_tier.gameObject.AddChildTo(group_list);
			_buttons.Add(btn_tier);
			btn_tier.SetXY(x_row_next,i_next);

			// set tier info
			int tier			= list[i];
			btn_tier.button_id_int	= tier;
			UILabel label		= btn_tier.GetComponentInChildren<UILabel>();
			label.SetText(tier == 0 ? CAText.Get("TIER_ALL") : ("Tier " + tier));


			// touch call back
			eventManager.AddEventListener(btn_tier,EVENT_CLICK,delegate(GEvent ev) {
				// The tier is read from the clicked button at click time, not captured from the
				// loop.
				int tier_at		= ((CAButton)ev.currentTarget).button_id_int;
				// label change
				this.SetSelectedTier(tier_at);

				// close
				this.ClearList();

				this.dispatchEvent(EVENT_CHANGE_TIER,tier_at);
			});

			// The column background grows by 60 per button. When building downward, it also moves
			// down 60 each time to follow the new row.
			i_per_row ++;
			// bg
			bg.height	= i_per_row * 60;

			if(!isCreateToTop){
				bg.SetY(bg.y()- 60);
			}

			// new
			count ++;
			// A new column starts after every 8th button only while more remain. So 11 buttons
			// give columns of 8 and 3, with no empty trailing background.
			if((count) % MAX_LINE_PER_ROW == 0 && (count) < l){
				i_per_row			= 0;
				x_row_next			-= isCreateToLeft ? 99 : -99;
				i_next				= isCreateToTop ? 55 : -55;
				i_row_count ++;
				bg					= CreateListBG(i_row_count);		
			}
			else{
				i_next				+= isCreateToTop ? 60 : -60;
			}
		}

		// touch area
		areaGTouch		= new GScreenArea(2048,1152,-1024,576);

		// The full-screen area set just before this catches touches anywhere, but they are ignored
		// for the next 10 frames.
		_delay_click_to_close	= 10;
		dispatchEvent(EVENT_ON_SHOW);
	}
	#endregion
	//------------------------------------------------
	// update
	//------------------------------------------------
	public override void Update(){
		base.Update();

		if(_delay_click_to_close > 0){
			_delay_click_to_close --;
		}

		// close after tween
		if(_is_prepare_close){
			// The clear happens here, one frame after OnGTouchUp set the flag.
			_is_prepare_close = false;
			ClearList();
		}
	}

	//------------------------------------------------
	// touch event
	//------------------------------------------------
	public override void OnGTouchUp(Vector2 pos){
		base.OnGTouchUp(pos);

		if(_delay_click_to_close > 0){
			return;
		}

		_is_prepare_close = true;
	}


	//----------------------
	// label
	//----------------------
	public void SetSelectedTier(int iTier){
		lb_selected_tier.SetText( iTier == 0 ? CAText.Get("TIER_ALL") : ("Tier " + iTier));

		// tier_last takes the previous tier, so isSameToLast is true when the same tier was picked
		// again.
		tier_last = tier;
		tier = iTier;
	}

	public void SetCount(int i){
		if(button_this != null){			
			button_this.SetCount(i,CAIndicatorNewCount.Color.orange);
		}
	}

}

}
