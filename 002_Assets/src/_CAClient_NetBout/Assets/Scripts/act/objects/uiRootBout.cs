/*
 * Shows the bout HUD: thumbnails for up to 8 player and 8 enemy characters, two user panels, and a
 * die mark on each defeated character's slot. Init fills the slot arrays and records the
 * characters in order, and Die uses that order to find the slot.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CA.Act
{
	public class CsUIRootBout : MonoBehaviour {

		public UnityEngine.GameObject	mode2ToggleOn;			//x2 모드 온
		
		public UITexture[]				ceoTexture	= new UITexture[2];
		public UILabel[]				ceoLabel	= new UILabel[2];

		/// <summary>
		/// Indices 0 to 7 are player slots and 8 to 15 are enemy slots, for both textures and die
		/// marks.
		/// </summary>
		public UITexture[]				slotTexture = new UITexture[8 + 8];
		public UnityEngine.GameObject[]	dieMark		= new UnityEngine.GameObject[8 + 8];

		private List<ChrState>	_chrs_u = new List<ChrState>(); 
		private List<ChrState>	_chrs_e = new List<ChrState>(); 
		
		void Start () {
			if (!ACOption.MODEx2) {
				mode2ToggleOn.SetActive(false);
			}
		}

		// Update is called once per frame
		void Update () {
		}
		
		public void Init(CsChrSet crt, BOUT_USER[] user) {
			
			_chrs_u.Clear();
			_chrs_e.Clear();
			
			for (int i = 0; i < 8; ++i) {
				if (i < crt.CountPlayer) {
					ChrState	cs = crt.GetPlayer(i);
					CAPlay.rsc.SetTextureThumbNail(slotTexture[i], cs.imgName);
					_chrs_u.Add(cs);
				}
			}
			
			for (int i = 0; i < 8; ++i) {
				if (i < crt.CountEnemy) {
					ChrState	cs = crt.GetEnemy(i);
					CAPlay.rsc.SetTextureThumbNail(slotTexture[8 + i], cs.imgName);
					_chrs_e.Add(cs);
				}
			}
			
			
			// The user panels are filled only when exactly two users are given.
			if (user != null && user.Length == 2) {
				for (int i = 0; i < 2; ++i) {
			        ceoLabel[i].text	= string.Format("{0} [ffcc00]{1}[-]", user[i].Name, user[i].PartyName);
            		CAPlay.rsc.SetTextureThumbNail(ceoTexture[i], CACFG.GetImgName(user[i].AgentTid));
				}
			}
		}
		
		/// <summary>
		/// Finds the character's slot by its position in the list Init built. Enemies are shifted
		/// by 8. Characters not recorded by Init are ignored.
		/// </summary>
		public void Die(ChrState cs) {
			
			int idx = -1;
			
			if (cs.isPlayer) {
				idx = _chrs_u.IndexOf(cs);
			} else {
				idx = _chrs_e.IndexOf(cs);
				if (idx >= 0) {
					idx += 8;
				}
			}
			
			if (idx < 0) {
				return;
			}
			
			if (idx > 16) {
				return;
			}
			
			dieMark[idx].SetActive(true);
		}
	}
}
