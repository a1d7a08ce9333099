/*
 * Drives one bottom HUD slot for a single character. It shows the portrait, HP bar, three skill
 * buttons with cooldown or ultimate-gauge progress, mana costs, up to four buff icons and a
 * guard-exception prompt. Awake builds the buff icons, Init places the slot by index, and SetChr
 * binds a ChrState, unbinding any previous one, before RefreshUI lays out the display. Update then
 * polls the bound character every frame unless the game is paused or out of process. Buff icons
 * are rebuilt on an OnChangeBuff event and also every 60 frames.
 */
using CaGameLib;
using UnityEngine;
using System.Collections.Generic;

namespace CA.Act
{
	public class CsBottomCharacterSlot : Zenbenia.Unity.GMonoBehaviour
	{
		public const string PREFAB = "Prefab/BottomCharacterSlot";

		public int index_slot
		{
			get;
			private set;
		}

		private ChrState _cs;
		public ChrState cs
		{
			get { return _cs; }
		}

		private AC _ac;
		/// <summary>
		/// Remembers whether the character was alive on the previous frame, so SetDie runs once on
		/// the change to state 2 and not every frame.
		/// </summary>
		private bool _is_alive_last;

		public UITexture CharacterTexture;
		public GameObject DropButtonPannel;
		public GameObject PersonalBackDash;
		public GameObject PersonalGuardException;
		public GameObject ReadyState;
		public GameObject DieX;
		public UISprite HpGauge_spr;
		public GameObject NotSelected;
		/// <summary>
		/// True where a skill slot charges from an ultimate gauge instead of a cooldown. Slot 2
		/// follows ultimateGaugeMax, slot 0 follows ultimateGaugeMax_1, and slot 1 follows
		/// ultimateGaugeMax_2.
		/// </summary>
		public bool[] isUlti = new bool[3];
		public GameObject[] Sk_4_BaseObj = new GameObject[3];
		public GameObject[] Sk_4_UltiObj = new GameObject[3];
		public UISprite[] Sk_4_UltiFrameSpr = new UISprite[3];
		public GameObject[] SkillPannel = new GameObject[3];
		public UITexture[] Skill_Texture = new UITexture[3];
		public UIButton[] Skill_Button = new UIButton[3];
		public UISprite[] Skill_CoolRadial = new UISprite[3];
		public GameObject[] UltiReady = new GameObject[3];
		public UILabel[] UltiPerText = new UILabel[3];
		public GameObject[] Skill_RestoreFx = new GameObject[3];
		public GameObject[] SkCool_base = new GameObject[3];
		public UILabel[] SkCool_font = new UILabel[3];
		public GameObject go_buffs;
		public const int MAX_SKILL = 3;
		public const int MAX_DISPLAY_BUFF = 4;

		public GameObject injuryIcon;
		/// <summary>
		/// Index 0 holds the current mana readout and indexes 1 to 3 hold the costs of skills 0 to
		/// 2, which is why skill code uses i + 1.
		/// </summary>
		public GameObject[] mpObj = new GameObject[MAX_DISPLAY_BUFF];
		public UILabel[] mpLab = new UILabel[MAX_DISPLAY_BUFF];
		
		/// <summary>
		/// The four buff widgets are created once in Awake and reused; SetBuff swaps their content.
		/// </summary>
		private CsBottomCharacterSlotBuff[] _buffs = new CsBottomCharacterSlotBuff[MAX_DISPLAY_BUFF];

		private const int SKILL_RESTORE_FRAME = 30;
		
		/// <summary>
		/// Arms the restore effect for each skill. It is set while a skill is cooling or charging
		/// and cleared when the effect fires, so each completion plays it once.
		/// </summary>
		private bool[] Skill_CoolResFxOnPossi = { true, true, true };
		/// <summary>
		/// Per-skill countdown for the restore effect. StartSkillRestoreFX sets it to 30, and
		/// Update counts it down to 0.
		/// </summary>
		private int[] Skill_RestoreFrame = new int[3];

		private bool guardOn;
		private bool guardOnBeforeFrame;
		/// <summary>
		/// True while a guard prompt is open and not yet used by a touch.
		/// </summary>
		private bool nowGuardExceptionPossible;

		public override void Awake()
		{
			base.Awake();

			for (int i = 0; i < MAX_DISPLAY_BUFF; ++i)
			{
				// Buff widgets stack 25 units apart, at y 0, 25, 50 and 75.
				CsBottomCharacterSlotBuff buff = Zenbenia.Unity.GMonoBehaviour.New<CsBottomCharacterSlotBuff>("Prefab/BottomCharacterSlotBuff", go_buffs.transform);
				buff.SetXY(0, 25 * i);
				_buffs[i] = buff;
			}
		}

		public override void Start()
		{
			base.Start();

			ClearSlot();
		}

		public void Init(AC ac, int idx)
		{
			// A null ac keeps any AC set by an earlier Init; the skill and drop buttons call _ac.
			if(ac != null)
			{
				_ac = ac;
			}

			this.index_slot = idx;

			// Slots 0 to 3 run right to left; any other index keeps its current x but still gets y
			// -250.
			switch(index_slot)
			{
				case 0:
					x = 285;
					break;
				case 1:
					x = 111;
					break;
				case 2:
					x = -114;
					break;
				case 3:
					x = -286;
					break;
			}
			y = -250;
		}

		public void SetChr(ChrState cs)
		{
			// Resets the visuals first, then unbinds the old character (listener removed, slot
			// number -1) before binding the new one, so the old character's buff events stop
			// reaching this slot.
			ClearSlot();

			for(int i = 0; i < 3; ++i)
			{
				UltiReady[i].SetActive(false);
				UltiPerText[i].text = string.Empty;
				SkCool_font[i].text = string.Empty;
			}

			if(this._cs != null)
			{
				eventManager.RemoveEventListener(this._cs);
				this._cs.SetSlotNumber(-1, false);
			}

			this._cs = cs;

			if(cs != null)
			{
                cs.SetSlotNumber(this.index_slot, true);
				cs.ClearPattern();
			}

            RefreshUI();
        }

		public void RefreshUI()
		{
			// With no character, or an empty one, the slot keeps the cleared look from ClearSlot.
			if ((cs == null) || (cs.empty))
				return;
			eventManager.AddEventListener(cs, "OnChangeBuff", OnChangeBuff);
            for (int i = 0; i < this.isUlti.Length; i++)    isUlti[i] = false;
            // A nonzero maximum gauge marks the slot as an ultimate. Its ultimate frame starts
            // gray and the base object is hidden until the gauge fills.
            if (cs.exData.ultimateGaugeMax != 0)    isUlti[2] = true;
            if (cs.exData.ultimateGaugeMax_1 != 0)    isUlti[0] = true;
            if (cs.exData.ultimateGaugeMax_2 != 0)    isUlti[1] = true;

            for (int i = 0; i < MAX_SKILL; i++)
            {
                if (isUlti[i])
                {
                    Sk_4_UltiObj[i].SetActive(true);
                    Sk_4_BaseObj[i].SetActive(false);
                    Sk_4_UltiFrameSpr[i].color = Color.gray;
                }
                else
                {
                    Sk_4_UltiObj[i].SetActive(false);
                    Sk_4_BaseObj[i].SetActive(true);
                    Sk_4_UltiFrameSpr[i].color = Color.white;
                }
            }

            // In PVP the slot is also reset to the living look.
            if (ACSetting.isPVP)
			    SetAlive ();

			if(cs.exData.GetAction(0) != null)
			{
				if(cs.exData.ultimateGaugeMax_1 == 0)
					SetCoolTimeRadial(0, 0.0f);
				else
					SetCoolTimeRadial(0, 1.0f);
			}

			if(cs.exData.GetAction(1) != null)
			{
				if(cs.exData.ultimateGaugeMax_2 == 0)
					SetCoolTimeRadial(1, 0.0f);
				else
					SetCoolTimeRadial(1, 1.0f);
			}

			if(cs.exData.GetAction(2) != null)
			{
				if(cs.exData.ultimateGaugeMax == 0)
					SetCoolTimeRadial(2, 0.0f);
				else
					SetCoolTimeRadial(2, 1.0f);
			}

            // State 0 shows the three skill panels, plus mana if the character has any. State 1
            // shows the ready and drop panels with skills hidden. Any other state keeps the
            // cleared layout.
            switch (cs.state)
			{
				case 0:
					DropButtonPannel.SetActive(false);
					ReadyState.SetActive(false);
					NotSelected.SetActive(false);
					SkillPannel[0].SetActive(true);
					SkillPannel[1].SetActive(true);
					SkillPannel[2].SetActive(true);

					if(cs.mpMax > 0)
						mpObj[0].SetActive(true);

					break;
				case 1:
					DropButtonPannel.SetActive(true);
					ReadyState.SetActive(true);
					NotSelected.SetActive(false);

					for (int i = 0; i < 3; i++)
						SkillPannel[i].SetActive(false);
					break;
			}

			SetTextureLoading();
			// Skill keys 3, 4 and 5 fill skill slots 0, 1 and 2.
			SetSkillTextureLoading(cs.SkillDic, "3", cs.level, 0);
			SetSkillTextureLoading(cs.SkillDic, "4", cs.level, 1);
			SetSkillTextureLoading(cs.SkillDic, "5", cs.level, 2);

			// The injury icon turns on if any of the four injury entries is nonzero; ClearSlot is
			// what turns it off.
			if (cs.injury[0] != 0 || cs.injury[1] != 0 ||
				cs.injury[2] != 0 || cs.injury[3] != 0)
			{
				this.injuryIcon.SetActive(true);
			}
		}
		
		private void ClearSlot()
		{
			this.DropButtonPannel.SetActive(false);
			this.ReadyState.SetActive(false);

			for (int i = 0; i < 3; i++)
				this.SkillPannel[i].SetActive(false);

			this.NotSelected.SetActive(true);
			
			for (int i = 0; i < MAX_DISPLAY_BUFF; ++i)
				SetBuffIcon(i, null);

			this.SkCool_base[0].SetActive(false);
			this.SkCool_base[1].SetActive(false);
			this.SkCool_base[2].SetActive(false);

			this.PersonalBackDash.SetActive(false);
			this.PersonalGuardException.SetActive(false);
			this.DieX.SetActive(false);

			Color co = Color.white;
			co.a = 0.0f;

			for (int i = 0, max = this.SkillPannel.Length; i < max; i++)
				this.SkCool_base[i].SetActive(false);

			this.injuryIcon.SetActive(false);

			// 버프 배너 사라지게 하기
			Zenbenia.Unity.GUnity.SetActive(this.buffBaseSpr, false);

			// 사용 마나 가리기
			for (int i = 0; i < mpObj.Length; ++i)
				mpObj[i].SetActive(false);
		}

		public override void Update()
		{
			base.Update();

			// Only a bound character is tracked; a pause or an out-of-game process freezes the
			// whole slot.
			if (this._cs == null)
				return;

			if (ACStatus.nowPause || ACStatus.nowOutOfGameProcess)
				return;

			// Cooldowns run before the mana check below, so for a skill short of mana the radial
			// ends the frame at alpha 0.5, not the 0.75 set in SetCoolTime.
			CoolTime();

            SetHp(((float)_cs.hpNow / (float)_cs.hpMax));

            // State 2 is treated as dead. The flag goes back to true only once a non-empty
            // character leaves that state.
            if (this._is_alive_last && this._cs.state == 2)
			{
				SetDie();
				this._is_alive_last = false;
			}
			else if(this._cs.empty == false && this._cs.state != 2)
			{
				this._is_alive_last = true;
			}


			// The countdown hides the effect at 30 and shows it at 29, which restarts it even if
			// it was still on. At 29 it also shows the ready mark and clears the percent text,
			// then counts down to 0 and stops.
			for (int i = 0; i < MAX_SKILL; i++) 
			{
				if (Skill_RestoreFrame [i] != 0)
				{
					if (Skill_RestoreFrame [i] == SKILL_RESTORE_FRAME)
					{
						if (Skill_RestoreFx [i].activeSelf)
							Skill_RestoreFx [i].SetActive (false);
					}
					else if (Skill_RestoreFrame [i] == SKILL_RESTORE_FRAME - 1)
					{
						if (!Skill_RestoreFx [i].activeSelf)
							Skill_RestoreFx [i].SetActive (true);

						if (!UltiReady [i].activeSelf) 
							UltiReady [i].SetActive (true);

						UltiPerText [i].text = string.Empty;
					}

                    Skill_RestoreFrame[i]--;
				}
			}

			GuardExceptionCheck();	
		
			// A skill whose cost is above the current mana gets a half-transparent radial, no
			// cooldown number and a red cost label.
			if (this._cs.mpMax > 0) 
			{
				for (int i = 0; i < MAX_SKILL; ++i) 
				{
					if (this._cs.mpNow < this._cs.exData.mpCost [i]) 
					{
						Color co = Color.white;
						co.a = 0.5f;
						this.Skill_CoolRadial [i].color = co;
						this.SkCool_font [i].text = string.Empty;
						this.mpLab [i + 1].color = Color.red;
					}
				}
			}

			// 매 60프레임 마다 버프 정보 갱신하기
			if(AC.frameTotalCount % 60 == 0)
				UpdateDisplayBuff();

			// Stack counts are refreshed every frame, even on frames that do not rebuild the icon
			// list.
			for(int i = 0; i < MAX_DISPLAY_BUFF; ++i)
				_buffs[i].RefreshStackText();
		}

		/// <summary>
		/// A rising edge of the global guard flag opens the prompt, but only for a non-empty
		/// character not in state 1. The prompt closes once guard has been off for two frames in a
		/// row. Between those, the prompt stays hidden if the window was used or never opened.
		/// </summary>
		private void GuardExceptionCheck()
		{
			this.guardOn = AC.guardOn;
			if (this.guardOn && !this.guardOnBeforeFrame && this._cs.empty == false && this._cs.state != 1)
			{
				this.PersonalGuardException.SetActive (true);
				this.nowGuardExceptionPossible = true;
			}

			if (!this.guardOn && !this.guardOnBeforeFrame) 
			{
				this.PersonalGuardException.SetActive (false);
				this.nowGuardExceptionPossible = false;
			}
			else if (!this.nowGuardExceptionPossible) 
				this.PersonalGuardException.SetActive (false);

			this.guardOnBeforeFrame = this.guardOn;
		}

		void OnChangeBuff(Zenbenia.Unity.GEvent evt)
		{
			UpdateDisplayBuff();
		}

		private void UpdateDisplayBuff()
		{
			ClearBuffIcon();

			// With no character, or HP at zero or below, all icons stay cleared and the banner is
			// hidden.
			if (this._cs == null || cs.hpNow <= 0)
			{
                Zenbenia.Unity.GUnity.SetActive(this.buffBaseSpr, false);
				return;
			}

			int displayBuffCount = 0;
			for (int i = 0, max = _cs.buffCount; i < max; ++i)
			{
				if (displayBuffCount >= MAX_DISPLAY_BUFF)
					break;

				CA.GActObject.GAOBuff bf = this._cs.GetBuffAt(i);

				// A null buff ends the scan at once, without the banner update below.
				if (bf == null)
					return;

				string icon = bf.data.icon;
				// Buffs without an icon are skipped, so only the first four buffs that have icons
				// are shown.
				if (!string.IsNullOrEmpty(icon))
				{
					// 버프를 디스플레이 한다.
					SetBuffIcon(displayBuffCount, bf);

                    displayBuffCount++;
				}
			}

			if(displayBuffCount == 0)
			{
                Zenbenia.Unity.GUnity.SetActive(this.buffBaseSpr, false);
			}
			else
			{
				Zenbenia.Unity.GUnity.SetActive(this.buffBaseSpr, true);
				// The banner height grows 26 per extra icon, e.g. 3 buffs give 37 + 2 * 26 = 89.
				this.buffBaseSpr.height = 37 + (displayBuffCount - 1) * 26;
			}
		}

        public UISprite buffBaseSpr;

		private void ClearBuffIcon()
		{
			for(int i = 0; i < MAX_DISPLAY_BUFF; ++i)
				Zenbenia.Unity.GUnity.ActiveOff(this._buffs[i]);
		}

		/// <summary>
		/// 지정한 슬롯에 버프 아이콘을 출력한다.
		/// </summary>
		private void SetBuffIcon(int i_idx_slot, CA.GActObject.GAOBuff bf)
		{
			// Out-of-range slots are ignored. ClearSlot passes null to reset each widget.
			if(i_idx_slot < 0 || i_idx_slot >= MAX_DISPLAY_BUFF)
				return;

			CsBottomCharacterSlotBuff buff = _buffs[i_idx_slot];
			buff.SetBuff(bf);
		}

		/////////////////////////////////////////////
		// HELPER
		/////////////////////////////////////////////
		private void SetHp(float a)
		{
			// A full HP ratio fills 122 units, e.g. 0.5 gives a width of 61.
			this.HpGauge_spr.width = (int)(a * 122);

			if (this._cs.mpMax > 0) 
			{
			    this.mpLab [0].text = this._cs.mpNow.ToString ();
			}
		}

		/// <summary>
		/// Index a must be 0 to 2; Update then plays the effect over the next 30 frames.
		/// </summary>
		public void StartSkillRestoreFX(int a)
		{
			this.Skill_RestoreFrame[a] = SKILL_RESTORE_FRAME;
		}

        private void SetDie()
		{
			this.DieX.SetActive(true);
			// Also sets the character's own hpNow to 0, not just the display.
			this._cs.hpNow = 0;
			this.HpGauge_spr.color = Color.black;
			this.Skill_Texture[0].color = Color.gray;
			this.Skill_Texture[1].color = Color.gray;
			this.Skill_Texture[2].color = Color.gray;
			this.CharacterTexture.color = Color.gray;
			this.Skill_Button[0].defaultColor = Color.gray;
			this.Skill_Button[1].defaultColor = Color.gray;
			this.Skill_Button[2].defaultColor = Color.gray;
		}

		private void SetAlive()
		{
			this.DieX.SetActive(false);
			this.HpGauge_spr.color = Color.white;
			this.CharacterTexture.color = Color.white;
			
			ClearBuffIcon();

			SetCoolTimeRadial(0, 0.0f);
			SetCoolTimeRadial(1, 0.0f);
			SetCoolTimeRadial(2, 0.0f);

			for (int i = 0; i < 3; i++) 
			{
				this.Skill_RestoreFrame [i] = 0;
				this.SkCool_font [i].text = string.Empty;
				this.SkCool_base [i].SetActive (false);
				this.Skill_Button [i].defaultColor = Color.white;
				this.Skill_Texture [i].color = Color.white;
			}
		}

		private void SetTextureLoading() 
		{ 
			CAPlay.rsc.SetTextureThumbNailAct(this.CharacterTexture, this._cs.imgName, null, 0 ,0); 
		}

		/// <summary>
		/// Loads a skill's icon, converts its cooldown from seconds to frames (60 per second), then
		/// applies the character's cooldown percent. For example, 10 s gives 600 frames, and +20%
		/// gives 720. It blocks skills above the character's level and shows mana costs. A missing
		/// key hides the panel; any exception is swallowed.
		/// </summary>
		private void SetSkillTextureLoading(Dictionary<string, AD_Skill> Skill, string key, int agentLevel, int idx)
		{
			try
			{
				bool cool = false;

				if (Skill.ContainsKey(key))
				{
					AD_Skill skill = Skill[key];
                    // A null entry returns before the panel-hiding step, so that panel keeps its
                    // current state.
                    if (skill == null)
                        return;
                    CACFG_Row config = CACFG.GetConfig(skill.Tid);
					string path = config != null ? config.ImgPathThumb : null;
					if(config != null) 
                        CAPlay.rsc.SetTextureFullPath(this.Skill_Texture[idx], path, null, 0, 0);

					// -1 leaves the cooldown already stored on the character.
					if (skill.CoolTimeSec != -1) 
                        this._cs.skill_CoolTime[idx] = skill.CoolTimeSec * 60;

					// 스킬 관련 버프 옵션 적용 
					int skillCoolAdd = this._cs.skillCoolAddPercent;
					if(skillCoolAdd != 0)
						this._cs.skill_CoolTime[idx] = (int)(this._cs.skill_CoolTime[idx] * (1.0d + (skillCoolAdd / 100.0d)));

					cool = true;

					// The debug skip flag bypasses the level check, so high-level skills stay
					// usable.
					if (!ACDebug.skillCoolTimeSkip && skill.RequireLevel > agentLevel)
					{
						this._cs.sk_blocked[idx] = true;
						cool = false;
					}
					else if (this._cs.exData.mpCost [idx] != 0) 
					{
						this.mpObj [idx + 1].SetActive (true);
						Color mpLabColor = Color.white;
						mpLabColor.g = 0.513f;
						mpLabColor.b = 0.945f;
						this.mpLab [idx + 1].color = mpLabColor;
						this.mpLab [idx + 1].text = this._cs.exData.mpCost [idx].ToString ();
					}
				}

				if (!cool) 
					this.SkillPannel [idx].SetActive (false);
			}
			catch {}
		}

		/// <summary>
		/// The three skill buttons pass indexes 0 to 2 and need Init to have supplied an AC.
		/// </summary>
		public void Button_Skill_1()
		{
			if (this._cs == null)
				return;

			this._ac.Func_SkillUseOrReserve(_cs, 0, false);
		}
		public void Button_Skill_2()
		{
			if (this._cs == null)
				return;

			this._ac.Func_SkillUseOrReserve (_cs, 1, false);
		}
		public void Button_Skill_3()
		{
			if (this._cs == null)
				return;

			this._ac.Func_SkillUseOrReserve (_cs, 2, false);
		}

		public void Button_Drop()
		{
            // A drop is ignored unless actions are enabled. After a drop the slot is laid out
            // again.
            if (ACStatus.isEnableAction)
            {
				this._ac.UI_CharacterDrop (this._cs);
				this.RefreshUI ();
			}
		}

		/// <summary>
		/// Using the open window marks the character for the guard exception and closes the prompt
		/// until guard next turns on.
		/// </summary>
		public void CharAreaTouch()
		{
			if (this.nowGuardExceptionPossible) 
			{
				this._cs.nowGuardException = true;
				this.PersonalGuardException.SetActive (false);
				this.nowGuardExceptionPossible = false;
			}
		}

		/// <summary>
		/// True only while the prompt is open and the character has not yet been marked.
		/// </summary>
		public bool NowGuardExceptionTimming()
		{
			if (this.nowGuardExceptionPossible && !this._cs.nowGuardException)
				return true;
			return false;
		}

        private void SetCoolTimeRadial(int idx, float f)
		{

		}

		private void CoolTime()
		{
			for (int i = 0; i < 3; ++i)
				SetCoolTime(i);
		}

		/// <summary>
		/// Chooses one of three displays for a skill: short of mana, frame cooldown, or ultimate
		/// gauge. It skips out-of-range indexes, a missing character or data, and pause,
		/// out-of-process or blackout frames.
		/// </summary>
		private void SetCoolTime(int idx)
		{
			if (idx < 0 || idx >= CsBottomCharacterSlot.MAX_SKILL)
				return;
			if (_cs == null || _cs.exData == null)
				return;

			if (ACStatus.nowPause || ACStatus.nowOutOfGameProcess || ACStatus.nowBlackOut)
				return;

			if (idx == 0 || idx == 1 || idx == 2)
			{	
				// Mana shortage takes priority: a cost above the current mana shows the cooldown
				// base with the radial at alpha 0.75, whatever the cooldown or gauge state.
				if (_cs.mpMax > 0 && _cs.exData.mpCost[idx] != 0 && _cs.exData.mpCost[idx] > _cs.mpNow)
				{
					if (!SkCool_base[idx].activeSelf)
						SkCool_base[idx].SetActive(true);

					Color co = Color.white;
					co.a = 0.75f;
					Skill_CoolRadial[idx].color = co;
				}
				else if (!isUlti[idx])
				{
					int nowCoolFrame = _cs.skill_CoolTimeNow[idx];
					
					if (nowCoolFrame > 0)
					{
						if (nowCoolFrame > 1)
							Skill_CoolResFxOnPossi[idx] = true;

						if (!SkCool_base[idx].activeSelf)
							SkCool_base[idx].SetActive(true);

						// Remaining frames are shown as whole seconds plus one, e.g. 90 frames
						// show 2 and 59 frames show 1.
						var displaySecond = (nowCoolFrame / 60) + 1;
						this.SkCool_font[idx].text = string.Format("{0}", displaySecond);
						// The remaining fraction is the frames left over the full cooldown, e.g.
						// 300 of 600 gives 0.5.
						float percent = (float)nowCoolFrame / (float)_cs.skill_CoolTime[idx];
						SetCoolTimeRadial(idx, percent);
					}

					// The completion flag is set on the character and used up here. It starts the
					// restore effect, then clears the number and is reset to false.
					if (_cs.skill_CoolTimeComp[idx])
					{
						Skill_CoolResFxOnPossi[idx] = false;
						StartSkillRestoreFX(idx);
						if (SkCool_base[idx].activeSelf)
							SkCool_base[idx].SetActive(false);

						this.SkCool_font[idx].text = string.Empty;
						_cs.skill_CoolTimeComp[idx] = false;
					}
				}
				else
				{
					int NowUltiGauge = _cs.ultiGaugeNow[idx];
					int MaxUltiGauge = _cs.ultiGaugeMax[idx];

					if (NowUltiGauge < MaxUltiGauge)
					    this.Skill_CoolResFxOnPossi[idx] = true;

					if(Skill_CoolRadial[idx] != null)
					{ 
						SetCoolTimeRadial(idx, (float)(MaxUltiGauge - NowUltiGauge) / (float)MaxUltiGauge);

						// play is the charged percent, e.g. gauge 30 of 120 leaves 90 / 120 = 0.75
						// uncharged, so play is 100 - 75 = 25 and shows 25%.
						int play = 100 - (int)(((float)(MaxUltiGauge - NowUltiGauge) / (float)MaxUltiGauge) * 100);
						if (play < -1)
							play = 0;

						string tx = string.Empty;

                        // In state 1 the ready mark is hidden and the percent text is cleared.
                        if (_cs.state == 1)
                        {
							if (UltiReady[idx].activeSelf)
								UltiReady[idx].SetActive(false);
                        }
						else if (play >= 100)
						{
							if (!UltiReady[idx].activeSelf)
								UltiReady[idx].SetActive(true);

							if (!Sk_4_BaseObj[idx].activeSelf)
								Sk_4_BaseObj[idx].SetActive(true);
						}
						else
						{
							tx = string.Format("{0}%", play);
							if (UltiReady[idx].activeSelf)
								UltiReady[idx].SetActive(false);

							if (Sk_4_BaseObj[idx].activeSelf)
								Sk_4_BaseObj[idx].SetActive(false);
						}
                        this.UltiPerText[idx].text = tx;
					}

					// The effect fires once when the gauge reaches its maximum, and can fire again
					// only after the gauge drops below it.
					if (NowUltiGauge >= MaxUltiGauge && this.Skill_CoolResFxOnPossi[idx])
					{
						this.Skill_CoolResFxOnPossi[idx] = false;
						StartSkillRestoreFX(idx);
					}
				}
			}
		}
	}
}
