/*
 * Maps screen touches and UI button clicks to actions on the active characters through the AC
 * core. Awake runs CoordinateSetting, which fixes the offset and scale that turn raw touch
 * positions into game coordinates; Init must then supply the character set and AC before any click
 * handler or DebugButton is used. UpdateTouch is passed an AC each call. It hit-tests four bottom
 * face strips and the guard-on corner, and it drags the camera. The _guard_solo flags, the
 * LastClick timestamps and the shared pastTouch point carry state between frames. Guard state
 * itself lives in the static AC.guardOn.
 */
using UnityEngine;

namespace CA.Act
{
	public class CsManualActionController : Zenbenia.Unity.GMonoBehaviour
	{
        private CsChrSet _chr_set_linked;
		private AC		_ac;
        
		// Stun Solo
		private bool		forPcGuardOn		= false;
		/// <summary>
		/// One flag per bottom face slot (indices 0 to 3), set while a touch is on that slot. Touch
		/// index 0 ending clears all four flags. GetGuardSolo returns false for any index outside 0
		/// to 3.
		/// </summary>
		private bool[]		_guard_solo	= new bool[4];
		
		public bool GetGuardSolo(int idx) { if (idx < 0 || idx >= 4) { return false; } return _guard_solo[idx]; }
		public void SetGuardSolo(int idx, bool b) { _guard_solo[idx] = b; }
		
		// global value backup
		protected int		screenOriginX		= 0;
		protected int		screenOriginY		= 0;
		
		/// <summary>
		/// Offsets in screen pixels of the letterbox (minusX) or pillarbox (minusY) bars. Each
		/// touch has them subtracted before it is scaled by originByGameSizeRatio.
		/// </summary>
		protected int		minusX				= 0;
		protected int		minusY				= 0;
		
		// Touch
		protected float[]	firstTouch			= new float[2];
		/// <summary>
		/// Last position used for camera drag deltas. Every touch shares it, so a Began on any
		/// finger resets it.
		/// </summary>
		protected float[]	pastTouch			= new float[2];
		/// <summary>
		/// UtcNow tick value recorded when a touch began on each bottom face slot, read back on
		/// release to time the tap.
		/// </summary>
		private	long[]		LastClick			= new long[4];
		
		//iPhone
		protected double	originByGameSizeRatio	= 1;
		
		public override void Awake () {	
			CoordinateSetting();
		}
		
        public void Init(CsChrSet chr_set, AC actCore) {
            _chr_set_linked = chr_set;
			_ac = actCore;
        }

        public void Click_Cannon() {
			_ac.Util_UseCannon();
        }
        
        public void Click_BackDash() {
        	_ac.Func_BackDashAll(true);
        }

		/// <summary>
		/// Runs one manual command on the character found by pe and x. conType selects the command:
		/// 1 to 3 move or jump, 4 to 9 ground and air attacks, 12, 13 and 16 dash action, defence
		/// and avoid, and 21 to 28 skill slots 0 to 7. Any other code does nothing. The call is
		/// ignored during a blackout, after the quest is cleared, or when no character is found.
		/// </summary>
		public void DebugButton(int conType, int pe, int x) {

			if (ACStatus.nowBlackOut) {
				return;
			}
			
			if (CsStageManager.nowStagePro.questClear) {
				return;
			}

			ChrState	cs = _chr_set_linked.Get(pe, x);
			if (cs == null) {
				return;
			}

			switch (conType) {
				// The move commands turn the character, request a move of -100 or 100 along x, and
				// set coolTimeAI to 20. Jump sets it to 10.
				case 1: cs.SetLeftView(true); cs.chaCon.MoveRequest(-100, 0); cs.coolTimeAI = 20; break;		//backward
				case 2: cs.SetLeftView(false); cs.chaCon.MoveRequest(100, 0); cs.coolTimeAI = 20; break;		//forward
				case 3: cs.SetAction((int)ACTYPE.ACT_G_JUMP, 0); cs.coolTimeAI = 10; break;				//jump

				// Ground attacks are set only if the character has that action. The air attacks
				// below are set without that check.
				case 4: if (cs.HasAction((int)ACTYPE.ACT_G_WEAK))		{		cs.SetAction((int)ACTYPE.ACT_G_WEAK,0);	} break;	//weak
				case 5: if (cs.HasAction((int)ACTYPE.ACT_G_HI))			{		cs.SetAction((int)ACTYPE.ACT_G_HI,0);		} break;	//hi
				case 6: if (cs.HasAction((int)ACTYPE.ACT_G_STRONG))		{		cs.SetAction((int)ACTYPE.ACT_G_STRONG,0);	} break;	//strong

				case 7: cs.SetAction((int)ACTYPE.ACT_A_WEAK,0);		break;	//a-weak
				case 8: cs.SetAction((int)ACTYPE.ACT_A_HI,0);		break;	//a-hi
				case 9: cs.SetAction((int)ACTYPE.ACT_A_STRONG,0);	break;	//a-strong
				
				case 12: cs.SetAction((int)ACTYPE.ACT_DASH_ACTION,0);	break;	//dash action
				case 13: cs.SetAction((int)ACTYPE.ACT_DFENCE,0);	break;	//defence

				case 16: cs.SetAction((int)ACTYPE.ACT_AVOID,0);		break;	//avoid

				// AC decides whether each skill slot fires now or is queued.
				case 21: _ac.Func_SkillUseOrReserve(cs, 0); break; //skill0
				case 22: _ac.Func_SkillUseOrReserve(cs, 1); break;	//skill1
				case 23: _ac.Func_SkillUseOrReserve(cs, 2); break;	//skill2
				case 24: _ac.Func_SkillUseOrReserve(cs, 3); break;	//skill3
				case 25: _ac.Func_SkillUseOrReserve(cs, 4); break;	//skill4
				case 26: _ac.Func_SkillUseOrReserve(cs, 5); break;	//skill5
				case 27: _ac.Func_SkillUseOrReserve(cs, 6); break;	//skill6
				case 28: _ac.Func_SkillUseOrReserve(cs, 7); break;	//skill7
			}
		}
		
		public void Click_UseItem_1() {
			_ac.UI_UseMyItem(0);
		}

		public void Click_UseItem_2() {
			_ac.UI_UseMyItem(1);
		}

		public void Click_UseItem_3() {
			_ac.UI_UseMyItem(2);
		}

		public void Click_UseItem_4() {
			_ac.UI_UseMyItem(3);
		}

#region PC Guard

		/// <summary>
		/// UI_DisableGuardException is called only when the requested state differs from the
		/// current one. Guard can be turned on only while ACStatus.isEnableAction holds; otherwise
		/// a request to turn it on turns it off.
		/// </summary>
		public void Click_GuardOn (bool on) {
			
			if (on != AC.guardOn) {
				_ac.UI_DisableGuardException();
			}

			if (on) {
				if (ACStatus.isEnableAction) {
					AC.guardOn = true;
				}
				else {
					AC.guardOn = false;
				}
			}
			else {
				AC.guardOn = false;
			}
		}
		
		public void Click_GuardPc () {
			// Flips the guard state and always calls UI_DisableGuardException, even when it was
			// already off.
			AC.guardOn = AC.guardOn ? false : true;
			_ac.UI_DisableGuardException();
		}
		
#endregion
		
		public void UpdateTouch(AC ac)
		{
			if(UnityEngine.Input.touchCount >= 1)
			{
				for(int i = 0; i < UnityEngine.Input.touchCount; i++)
				{
					// Converts the touch to game coordinates: subtract the bar offset, then scale.
					// Unity measures touch positions from the bottom-left, so y between 0 and 70
					// is the bottom strip where the face slots sit.
					float x = (UnityEngine.Input.GetTouch(i).position.x - minusX)*(float)originByGameSizeRatio;
					float y = (UnityEngine.Input.GetTouch(i).position.y - minusY)*(float)originByGameSizeRatio;
					
					if (UnityEngine.Input.GetTouch(i).phase == TouchPhase.Began)
					{
						firstTouch[0] = x;
						firstTouch[1] = y;
						pastTouch[0] = x;
						pastTouch[1] = y;
						
						// Touch hit areas are tested only outside bout mode. A new touch in the
						// corner area turns guard on. Once guard is on, the face slots below are
						// skipped for that same touch.
						if (!ACSetting.isBout) {
							if (x >= 900.0f && x <= 1024.0f && y >= 0.0f && y <= 123.0f) {		//가드온
								Click_GuardOn(true);
							}
							
							if (!AC.guardOn) {
								// Each face slot is hit independently: it starts a tap timer and
								// sets the matching guard-solo flag.
								if (x >= 130.0f && x <= 130.0f + 90.0f && y >= 0.0f && y <= 0.0f + 70.0f)		//공격올리기
								{
									ClickBottomFace(ac, 3);
									SetGuardSolo(3, true);
								}
								if (x >= 306.0f && x <= 306.0f + 84.0f && y >= 0.0f && y <= 0.0f + 70.0f)		//방어올리기
								{
									ClickBottomFace(ac, 2);
									SetGuardSolo(2, true);
								}
								if (x >= 550.0f && x <= 550.0f + 80.0f && y >= 0.0f && y <= 0.0f + 70.0f)		//에너지내리기
								{
									ClickBottomFace(ac, 1);
									SetGuardSolo(1, true);
								}
								if (x >= 724.0f && x <= 724.0f + 80.0f && y >= 0.0f && y <= 0.0f + 70.0f)		//얼굴 누른거
								{
									ClickBottomFace(ac, 0);
									SetGuardSolo(0, true);
								}
							}
						}
					}
					
					if (UnityEngine.Input.GetTouch(i).phase == TouchPhase.Moved)
					{
						if (!ACSetting.isBout && !AC.guardOn) {
							// Here only touches after the first drag the environment; touch 0 is
							// dragged in the block after the loop. pastTouch is not updated in
							// this branch.
							if (i != 0) {
								ac.mng_env.TouchDrag(x-pastTouch[0],y-pastTouch[1]);
							}
							
							if (x >= 130.0f && x <= 130.0f + 90.0f && y >= 0.0f && y <= 0.0f + 70.0f) {		//공격올리기
								SetGuardSolo(3, true);
							}
							else if (x >= 306.0f && x <= 306.0f + 84.0f && y >= 0.0f && y <= 0.0f + 70.0f){		//방어올리기
								SetGuardSolo(2, true);
							}
							else if (x >= 550.0f && x <= 550.0f + 80.0f && y >= 0.0f && y <= 0.0f + 70.0f){		//에너지내리기
								SetGuardSolo(1, true);
							}
							else if (x >= 724.0f && x <= 724.0f + 80.0f && y >= 0.0f && y <= 0.0f + 70.0f){		//출격타올리기
								SetGuardSolo(0, true);
							}
						}
					}
					else if (UnityEngine.Input.GetTouch(i).phase == TouchPhase.Ended)
					{
						// Releasing over a face slot is checked even when guard is on. A short tap
						// fires a solo back dash through ClickBottomFace, and the slot's
						// CharAreaTouch is always called.
						if (!ACSetting.isBout) {
							if (x >= 130.0f && x <= 130.0f + 90.0f && y >= 0.0f && y <= 0.0f + 70.0f)		//공격올리기
							{
								ClickBottomFace(ac, 3, false);
								ac.con_ui.bottomSlot[3].CharAreaTouch();
							}
							if (x >= 306.0f && x <= 306.0f + 84.0f && y >= 0.0f && y <= 0.0f + 70.0f)		//방어올리기
							{
								ClickBottomFace(ac, 2, false);
								ac.con_ui.bottomSlot[2].CharAreaTouch();
							}
							if (x >= 550.0f && x <= 550.0f + 80.0f && y >= 0.0f && y <= 0.0f + 70.0f)		//에너지내리기
							{
								ClickBottomFace(ac, 1, false);
								ac.con_ui.bottomSlot[1].CharAreaTouch();
							}
							if (x >= 724.0f && x <= 724.0f + 80.0f && y >= 0.0f && y <= 0.0f + 70.0f)		//얼굴 누른거
							{
								ClickBottomFace(ac, 0, false);
								ac.con_ui.bottomSlot[0].CharAreaTouch();
							}
						}
					}
				}
				
				// The first touch is handled again after the loop. It drives camera dragging and
				// turns guard off when it ends.
				float Ex = (UnityEngine.Input.GetTouch(0).position.x - minusX)*(float)originByGameSizeRatio;
				float Ey = (UnityEngine.Input.GetTouch(0).position.y - minusY)*(float)originByGameSizeRatio;
				
				if (!ACSetting.isBout)
				{
					if (UnityEngine.Input.GetTouch(0).phase == TouchPhase.Moved)		// 시점이동 -빔배틀/가드모드에선 잠금
					{
						ac.mng_env.TouchDrag(Ex-pastTouch[0],Ey-pastTouch[1]);
						
						// Dragging touch 0 into this corner turns guard on. The area is larger
						// than the one tested on Began.
						if (Ex >= 874.0f && Ex <= 874.0f+150.0f && Ey >= 0.0f && Ey <= 0.0f+143.0f) {		// 가드모드 온
							Click_GuardOn(true);
						}
						
						// While the last stored point is within the bottom 140 units, pastTouch is
						// left unchanged. Later moves therefore measure their delta from that low
						// point, not from the previous frame.
						if (pastTouch[1] < 140.0f) {
							return;
						}
					
						pastTouch[0] = Ex;
						pastTouch[1] = Ey;
					}
					else if (UnityEngine.Input.GetTouch(0).phase == TouchPhase.Ended)
					{
						Click_GuardOn(false);
						
						for (int i = 0; i < 4; ++i) {
							SetGuardSolo(i, false);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// On press (began true), records the time for slot a. On release, the elapsed ticks are
		/// divided by 1,000,000, which gives tenths of a second because a tick is 100 ns. A result
		/// of 3 or less, that is under 0.4 s, counts as a tap. For example, 0.35 s is 3,500,000
		/// ticks, which gives 3 and fires UI_UserBackDashSolo(a), unless the slot reports a
		/// guard-exception timing.
		/// </summary>
		private void ClickBottomFace(AC ac, int a, bool began=true) {
			if (began) {
				LastClick[a] = System.DateTime.UtcNow.Ticks;
			} else {
				long	ticksTick = (System.DateTime.UtcNow.Ticks - LastClick[a])/1000000;
				
				if (ticksTick <= 3 && !ac.con_ui.bottomSlot[a].NowGuardExceptionTimming())		// 단타
				{
					_ac.UI_UserBackDashSolo(a);
				}
			}
		}
		
		/// <summary>
		/// Fits the CAScreen game area inside the real screen, keeping its aspect ratio and
		/// centring it. Ratios within 0.01 of each other are treated as equal. Example: a 1000x500
		/// game on a 2400x1000 screen is wider; the height scale is 2, the drawn width is 2000,
		/// minusX is 200 and the ratio is 0.5. A touch at x 1200 then maps to (1200-200)*0.5 = 500.
		/// </summary>
		protected void CoordinateSetting() {
			
			screenOriginX = UnityEngine.Screen.width;
			screenOriginY = UnityEngine.Screen.height;
			
			int gameX		= CAScreen.W;
			int gameY		= CAScreen.H;
			
			double screenSizeRatio		= (double)gameX / (double)gameY;
			
			if ((double)screenOriginX/(double)screenOriginY > screenSizeRatio + 0.01) {
				
				double screenToScreenRatioY = screenOriginY / (double)gameY;
				double recalculatedX = gameX * screenToScreenRatioY;
				minusX = (int)((screenOriginX - recalculatedX)/2);
				
				originByGameSizeRatio	= gameY / (double)screenOriginY;
			}
			else if ((double)screenOriginX/(double)screenOriginY < screenSizeRatio - 0.01) {
				
				// Screen taller than the game: width fills the screen, and half the unused height
				// becomes minusY.
				int recalculatedY = (int)System.Math.Round(screenOriginX / screenSizeRatio);
				minusY = (screenOriginY - recalculatedY) / 2;
				
				originByGameSizeRatio	= gameX / (double)screenOriginX;
			}
			else {
				
				// Aspect ratios match: no offsets are applied, only the width scale.
				originByGameSizeRatio	= gameX / (double)screenOriginX;
			}
		}
	}
}
