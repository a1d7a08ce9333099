/*
 * Icon button variant whose only addition is the prefab path of a special button.
 */
using UnityEngine;

namespace CA.UI{
	public class CAButtonSpecial : CAButtonWithIcon {
		public const string PREFAB = "UICommon/Button/btn_special_fx_191x79";
		public CAButtonSpecial()
		{
		}
	}
}
