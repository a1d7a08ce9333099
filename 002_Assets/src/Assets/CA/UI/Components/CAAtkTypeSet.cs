/*
 * Scroll item showing an attack-type icon that shows a tooltip naming that type when clicked. The
 * icon follows selected_type. Awake adds the CAButton that raises the click, and DisableTooltip
 * turns that button's mode off again.
 */
using Zenbenia.Unity;
using UnityEngine;
using CaGameLib;

namespace CA.UI {
	public class CAAtkTypeSet : GScrollItem{
		public const string PREFAB = "UICommon/Component/CAAtkTypeSet";
		public UITexture txt;
		public CaGameLib.CONSTANT.ATTACK_TYPE type_at_init = CONSTANT.ATTACK_TYPE.E2_CHOP;
		private CaGameLib.CONSTANT.ATTACK_TYPE _selected_type = CONSTANT.ATTACK_TYPE.E2_CHOP;
		public CAAtkTypeSet()
		{
		}
		/// <summary>
		/// Maps each attack type to an icon path; a type without a case leaves the path empty and
		/// returns null.
		/// </summary>
		public static Texture GetTexture(CONSTANT.ATTACK_TYPE type)
		{
			string path = string.Empty;
			switch(type) {
			case CONSTANT.ATTACK_TYPE.E0_NONE:
				path = "Image/Button/btn_alltype_press_51x51";
			break;
			case CONSTANT.ATTACK_TYPE.E2_CHOP:
				path = "Image/UI_Icon/ChaAtkType_2";
				break;
			case CONSTANT.ATTACK_TYPE.E1_BEAT:
				path = "Image/UI_Icon/ChaAtkType_1";
				break;
			case CONSTANT.ATTACK_TYPE.E3_FIRE:
				path = "Image/UI_Icon/ChaAtkType_3";
				break;
			case CONSTANT.ATTACK_TYPE.E4_ICE:
				path = "Image/UI_Icon/ChaAtkType_4";
				break;
			case CONSTANT.ATTACK_TYPE.E5_LIGHTNING:
				path = "Image/UI_Icon/ChaAtkType_5";
				break;
			case CONSTANT.ATTACK_TYPE.E6_HOLY:
				path = "Image/UI_Icon/ChaAtkType_6";
				break;
			case CONSTANT.ATTACK_TYPE.E7_DARK:
				path = "Image/UI_Icon/ChaAtkType_7";
				break;
			}
			return string.IsNullOrEmpty(path) ? null : GUnity.LoadTexture(path);
		}
		public CONSTANT.ATTACK_TYPE selected_type{get{return _selected_type;} set{
				_selected_type = value;
				if(txt != null) {
					txt.SetTexture(GetTexture(_selected_type));
				}
			}}
		public void DisableTooltip()
		{
			var b = gameObject.GetComponent<CAButton>();
			if(b != null) {
				b.DisableButtonMode();
			}
		}
		public override void Awake ()
		{
			base.Awake ();
			// Goes through the setter so the icon shows the inspector's starting type.
			selected_type = type_at_init;
			var b = gameObject.AddComponent<CAButton>();
			b.EnableButtonMode(64,64);
			// Reads _selected_type at click time, so the tooltip names whatever type is selected
			// then; with no text, no tooltip is shown.
			eventManager.AddEventListener(b, EVENT_CLICK, evt=>{
				string strTooltip = CAG.GetAttackTypeText(_selected_type);
				if(strTooltip != null) {
					CAContextToolTip.New(transform, strTooltip);
				}
			});
		}
		public override void SetContents(){}

		public void SetApprochAni(int delay = 0)
		{
			// Remembers the current scale, collapses to zero, then grows back to the remembered x
			// scale after the given delay.
			var v2 = (Vector2)transform.localScale;
			transform.localScale = new Vector3(0, 0, 1);
			var gm2 = Zenbenia.Unity.Motion.GMotion.New(this, 8);
			gm2.SetMotionScales(v2.x, 0.2f);
			gm2.SetDelay(delay);
		}

	}
}
