using UnityEngine;
using Zenbenia.Unity;

namespace CA.UI { 
	public abstract class CAButtonWithIcon : CAButton {
		public CAIconPrice icon_price; //아이콘 경우가없을 수 있고, 또 있어도 없는 경우 불필요하고, 또 비활성화되어있더라도 되자동으로 검색못해서 수동으로 지정토록처리한다.
		public float label_x_with_icon = 18f;
		public bool isViewIcon{get{return icon_price.GetActive();}set{
			icon_price.SetActive(value);
			label.SetX(value ? label_x_with_icon : 0);
		}}
		protected CAButtonWithIcon() {
		}
		public override void Awake ()
		{
			base.Awake ();
			//원래는 자동으로 되는데, 아주 간혹 자동으로 할당되지 않는 경우가 있어서 매니얼로 지정토록 했다.
			isViewIcon = isViewIcon;
		}
	}
}
