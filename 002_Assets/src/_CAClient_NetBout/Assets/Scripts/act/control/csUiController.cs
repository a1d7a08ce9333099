/*
 * Drives the on-screen battle HUD: the normal and bout UI roots, four bottom character slots, four
 * item slots, the cannon cooldown, the boss HP gauge, and the 2x-speed and auto-skill toggles.
 * Awake hides everything optional. Init builds the bottom slots from a prefab, SetData picks the
 * root for bout or normal play and restores saved toggle preferences, and UpdateByAC refreshes
 * cooldowns and the gauge on each call. Toggle choices are written to ACOption statics and saved
 * in PlayerPrefs as 1 or 0.
 */
using UnityEngine;

namespace CA.Act
{
	public class CsUiController : Zenbenia.Unity.GMonoBehaviour
	{
		/// <summary>
		/// PlayerPrefs keys. A missing key reads as 0, so each mode starts off until it has been
		/// saved as 1.
		/// </summary>
		public const string		PLAYERPREFS_ACT_MODE2X_BOUT		= "PREFER_ACT_2X_BOUT";
		public const string		PLAYERPREFS_ACT_MODE2X_QUEST		= "PREFER_ACT_2X_QUEST";
		
		public const string		PLAYERPREFS_ACT_AUTOSKILL		= "PREFER_ACT_AUTO_SKILL";

		[HideInInspector]
		public CsLoadingManager		_loadingManager_listen;	//CsLoadingAC.cs의 Loading_Listen(int code, UIProgressBar prog)의 시퀀스중 code가 36 일때.

		public GameObject		cannonFrameObj;
		public UITexture		cannonTexture;
		public UISprite		    cannonCoolFill;
		public UILabel		    cannonCoolTimeLabel;

		public GameObject		go_act_option;
		public Camera			camera_ui;
		
		public CA.UI.CAButton	btn_toggle_auto	= null;
		public CA.UI.CAButton	btn_toggle_2x	= null;
		public GameObject 		UI_Normal;
		public CsUIRootBout		UI_Bout;
		
		private CsChrSet		_chr_set_linked;
		private AC				_ac;
		
		public GameObject				bossGaugeObj;
		public UISprite				bossGaugeSpr;
		public UISprite				bossGaugeRed;
		private bool					bossGaugeOn				= false;
		private float				bossRedNow;

		/// <summary>
		/// Current y of the boss gauge. It slides one unit per UpdateByAC call between the off
		/// (274) and on (246) positions.
		/// </summary>
		private int					bossGaugePosiNow		= 274;

		private int					bossGaugePosiOff		= 274;
		private int					bossGaugePosiOn			= 246;
		
		private int					bossHpMax		= 100;
		private int					bossHpNow		= 100;
		
		public CsItemSlot[]				itemSlot = new CsItemSlot[4];
		[HideInInspector]
		public CsBottomCharacterSlot[]	bottomSlot = new CsBottomCharacterSlot[4];

		/// <summary>
		/// UI_Bout is shown again by SetData in bout mode. The item and cannon frames stay hidden
		/// until item slot or RefreshCannonUI code enables them.
		/// </summary>
		public override void Awake () {
			
			if (UI_Normal != null) {
				UI_Normal.SetActive(true);
			}
			
			Zenbenia.Unity.GUnity.SetActive(UI_Bout, false);			

			for (int i = 0; i < 4; ++i) {
				itemSlot[i].itemFrameObj.SetActive(false);
			}
			
			cannonFrameObj.SetActive(false);

			Zenbenia.Unity.GUnity.SetX(go_act_option,	-475);
		}

		public override void Start () {
		}
		
		public void Init(CsChrSet character, AC ac) {
			
			_chr_set_linked = character;
			_ac = ac;
			
			for (int i = 0; i < 4; ++i) {
				// Creates one slot prefab per player index 0 to 3 under UI_Normal. It must run
				// before SetData, which fills these slots.
				CsBottomCharacterSlot b_slot 	= New<CsBottomCharacterSlot>("Prefab/BottomCharacterSlot", UI_Normal.transform);
				b_slot.Init(_ac, i);
				bottomSlot[i] = b_slot;
			}
		}
		
		/// <summary>
		/// Bout mode swaps the normal root for the bout root and restores the bout 2x setting.
		/// Outside PVP, player j is bound to bottom slot j. Each toggle button is either wired to
		/// its click handler and restored from prefs, or disposed and nulled, so later setters skip
		/// it.
		/// </summary>
		public void SetData() {
			
			if (ACSetting.isBout) {
				Zenbenia.Unity.GUnity.SetActive(UI_Bout, true);
				UI_Normal.SetActive(false);
				try {
					if (PlayerPrefs.GetInt(PLAYERPREFS_ACT_MODE2X_BOUT) > 0) {
						SetMode2xBout(true);
					}
				} catch {
				}		
			}
			
			if (!ACSetting.isPVP) {
				for (int j = 0; j < 4; ++j) {
					bottomSlot[j].SetChr(_chr_set_linked.GetPlayer(j));
				}
			}
			
			if (ACSetting.IsSupportMode2xQuest) {
				// Removes the listener before adding it, so a repeated SetData leaves a single
				// handler on the button.
				eventManager.RemoveEventListener(btn_toggle_2x);
				eventManager.AddEventListener(btn_toggle_2x, EVENT_CLICK, OnClickToggleMode2xQuest);
				
				try {
					if (PlayerPrefs.GetInt(PLAYERPREFS_ACT_MODE2X_QUEST) > 0) {
						SetMode2xQuest(true);
					}
				} catch {
				}		

			} else {
				if (btn_toggle_2x != null) {
					btn_toggle_2x.Dispose();
				}
				
				btn_toggle_2x	= null;
			}
			
			if (ACSetting.IsSupportModeAutoSkill) {
				eventManager.RemoveEventListener(btn_toggle_auto);
				eventManager.AddEventListener(btn_toggle_auto, EVENT_CLICK, OnClickToggleAuto);

				try {
					if (PlayerPrefs.GetInt(PLAYERPREFS_ACT_AUTOSKILL) > 0) {
						SetModeAutoSkill(true);
					}
				} catch {
				}		

			} else {
				if (btn_toggle_auto != null) {
					btn_toggle_auto.Dispose();
				}
				btn_toggle_auto	= null;
			}
		}

		/// <summary>
		/// Runs the item cooldown, cannon cooldown and boss gauge refreshes in that order.
		/// </summary>
		public void UpdateByAC() {
			UpdateViewItemCool();
			CannonCoolTime();
			BossGaugeUpdate();
		}
		
		private void BossGaugeUpdate() {		//보스게이지 update
			Zenbenia.Unity.GUnity.ChangePos(bossGaugeObj.transform, new Vector3(0, bossGaugePosiNow, 0));
			
			if (bossGaugeOn) {
				if (bossGaugePosiNow > bossGaugePosiOn) {
					bossGaugePosiNow--;
				}
			} else {
				if (bossGaugePosiNow < bossGaugePosiOff) {
					bossGaugePosiNow++;
				}
			}

			// Both bars scale to a full width of 485. For example, 50 of 200 HP gives 121, after
			// the int cast drops 121.25. The red bar uses the float red value on the same scale.
			bossGaugeSpr.width	= (int)(485.0f * ((float)bossHpNow / (float)bossHpMax));
			bossGaugeRed.width	= (int)(485.0f * (bossRedNow / (float)bossHpMax));
		}
		
		public void SetBossGauge(int now, int max, float red) {
			bossHpNow		= now;
			bossHpMax		= max;
			bossRedNow 		= red;
			bossGaugeOn		= true;
		}
		
		public void SetBossDie() {
			bossGaugeOn		= false;
		}

		public void RefreshCannonUI()
		{
			if(AC.exCannon != null)
			{
				cannonFrameObj.SetActive(true);
				// With a cannon present, the option panel moves from -475 to -387.
				Zenbenia.Unity.GUnity.SetX(go_act_option, -387);
				
				// The thumbnail is loaded only once, while the texture is still empty; that first
				// load also clears the cooldown fill.
				if (cannonTexture.mainTexture == null) {
					CAPlay.rsc.SetTextureThumbNail(cannonTexture, CACFG.GetImgName(AC.exCannon.tid));
					cannonCoolFill.width	= 0;
				}
			}
		}

		public void RefreshViewItem()
		{
			
			// Items map one-to-one onto the four itemSlot entries by index.
			for (int i = 0, num = AC.myItem.Count; i < num; ++i) {
				CsItemSlot		iv = itemSlot[i];
				AC.UseItem		ui = AC.myItem[i];
				
				iv.SetUseItem(ui);
			}
		}
		
        private void UpdateViewItemCool()
		{
			if(AC.myItem == null)									//룸아이템 초기화 하지 못한거같습니다...
				return;
			
			for(int i = 0, num = AC.myItem.Count; i < num; ++i)
			{					//이 함수는 매프래임 마다 호출해줘여함
				AC.UseItem		ui = AC.myItem[i];
				CsItemSlot		iv = itemSlot[i];

				iv.UpdateItem(ui);
			}
		}
		
        private void CannonCoolTime()
        {
			if(AC.exCannon == null)
				return;
			
			if(AC.exCannon.cannonCoolNow == 0) {
                cannonCoolFill.width = 0;
				cannonCoolTimeLabel.text = string.Empty;
			}
			else {
				// Fill width is 56 times the remaining share of the cooldown. The label shows
				// cannonCoolNow divided by 60 with integer division, so 150 shows 2 and 59 shows
				// 0. A value of exactly 0 clears the label instead.
				cannonCoolFill.width = (int)(56.0f * ((float)AC.exCannon.cannonCoolNow/(float)AC.exCannon.cannonCoolMax));
				cannonCoolTimeLabel.text = (AC.exCannon.cannonCoolNow/60).ToString();
			}
        }

		public void SetMode2xBout(bool b) {
			
			// The shared 2x flag is set before the null checks, so it takes effect even when the
			// bout UI has no toggle marker.
			ACOption.MODEx2 = b;
			
			if (UI_Bout == null) {
				return;
			}
			
			if (UI_Bout.mode2ToggleOn == null) {
				return;
			}
			
			UI_Bout.mode2ToggleOn.SetActive(b);
		}
		
		/// <summary>
		/// Flips the bout 2x mode and saves the new state under the bout key.
		/// </summary>
		public void ClickBattleModeX2Change () {
			
			if (ACOption.MODEx2) {
				SetMode2xBout(false);
				
				try {
					PlayerPrefs.SetInt(PLAYERPREFS_ACT_MODE2X_BOUT, 0);
				} catch {
				}		
			} else {
				SetMode2xBout(true);
				
				try {
					PlayerPrefs.SetInt(PLAYERPREFS_ACT_MODE2X_BOUT, 1);
				} catch {
				}		
			}
		}

		public void SetMode2xQuest(bool b) {
			
			// Quest and bout modes share ACOption.MODEx2 but save it under separate keys.
			ACOption.MODEx2 = b;
			
			if (btn_toggle_2x != null) {
				btn_toggle_2x.isChecked	= b;
			}
		}

		private void OnClickToggleMode2xQuest(Zenbenia.Unity.GEvent evt=null)
		{
			if (ACOption.MODEx2) {
				SetMode2xQuest(false);
				
				try {
					PlayerPrefs.SetInt(PLAYERPREFS_ACT_MODE2X_QUEST, 0);
				} catch {
				}		
			} else {
				SetMode2xQuest(true);
				
				try {
					PlayerPrefs.SetInt(PLAYERPREFS_ACT_MODE2X_QUEST, 1);
				} catch {
				}		
			}
		}

		public void SetModeAutoSkill(bool b) {
			
			ACOption.MODE_AUTOSKILL = b;
			
			if (btn_toggle_auto != null) {
				btn_toggle_auto.isChecked	= b;
			}
		}
		
		private void OnClickToggleAuto(Zenbenia.Unity.GEvent evt=null)
		{
			// Flips the auto-skill mode, updates the toggle, and saves the new state.
			if (ACOption.MODE_AUTOSKILL) {
				SetModeAutoSkill(false);
				try {
					PlayerPrefs.SetInt(PLAYERPREFS_ACT_AUTOSKILL, 0);
				} catch {
				}		
			} else {
				SetModeAutoSkill(true);
				try {
					PlayerPrefs.SetInt(PLAYERPREFS_ACT_AUTOSKILL, 1);
				} catch {
				}		
			}
		}

		public void OnACPause()
		{
			UI_Normal.SetActive(false);
		}

		public void OnACPauseBattle()
		{
			Zenbenia.Unity.GUnity.SetActive(UI_Bout, false);
		}
		
		/// <summary>
		/// Resuming shows whichever root matches the current mode. OnACPause hides only the normal
		/// root, and OnACPauseBattle hides only the bout root.
		/// </summary>
		public void OnACPauseContinue()
		{
			if (ACSetting.isBout) {
				Zenbenia.Unity.GUnity.SetActive(UI_Bout, true);
			} else {
				UI_Normal.SetActive(true);
			}
		}
	}
}
