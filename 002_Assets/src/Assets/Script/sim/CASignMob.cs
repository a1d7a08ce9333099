/*
 * Shows an invasion's icon and countdown. Init stores the invasion and loads the thumbnail, and
 * the icon stays hidden until a texture arrives. Update then rechecks the server-side remaining
 * time every 31 frames and writes it to the label; once it reaches zero, it raises OnExpire
 * instead.
 */
using UnityEngine;
using Zenbenia.Unity;
using CA.App;
using CA.ServerData;

namespace CA.Sim
{
	public class CASignMob : CAHavenDisplayUI
	{
		public const string PREFAB = "Scenes/Sim/HavenDisplay/CASignMob";
		
		public const string EVENT_EXPIRE = "OnExpire";
		
		public UITexture tx_icon;
		
		public UILabel lb_remain_time;
		
		private CASD_Invasion _invasion;
		
		private int _frame_refresh_remain;
		
		public long Id_Invasion {
			get; private set;
		}
		
		public override void Awake() {
			base.Awake();
			
			tx_icon.ActiveOff();
		}
		
		public void Init(CASD_Invasion iv) {
			if (iv == null) return;
			
			_invasion = iv;
			Id_Invasion = iv.Id;
			
			CAPlay.rsc.SetTextureThumbNail(tx_icon, iv.ImgName, (gtx)=>{
				if (gtx.hasTexture) tx_icon.ActiveOn();
			});
		}
		
		public override void Update() {
			base.Update();
			
			OnUpdateRemainTime();
		}
		
		private void OnUpdateRemainTime() {
			if (_invasion == null) return;
			
			if (_frame_refresh_remain > 0) _frame_refresh_remain--;
			else {
				// After expiry the label keeps its last value, and OnExpire is raised again on
				// each later check for as long as the sign keeps updating.
				_frame_refresh_remain = 30;
				
				int n_remain_sec = CAPlay.GetRemainSecServerTime(_invasion.ExpireDt);
				
				if (n_remain_sec <= 0) {
					dispatchEvent(EVENT_EXPIRE);
					return;
				}
				
				lb_remain_time.SetText(CAG.FormatTimeSimple(n_remain_sec));
			}
		}
	}
}
