/*
 * A shop line button for one agent entry. It shows the currency icons, a discount label and an
 * item slot, centred over a background plate. It owns the spine and shadow that PopAgentShop
 * creates for it and disposes them with itself. Init loads the character in a coroutine and fades
 * it in. Update keeps the shadow under the character and switches it between idle, normal and
 * flipped at random, using frame countdowns.
 */
using UnityEngine;
using System.Collections.Generic;

using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity.SpineUtil;

using CaGameLib;
using CA.ServerData;

namespace CA.UI
{
	public class PopAgentShopLine : CAButton
	{
		public const string PREFAB = "Scenes/Sim/Pop/PopAgentShopLine"; //!< prefab 패스

		public CASD_AgentShop data { get; private set; } //!< 에이전트 상점 데이터

		public GSpine spine { get; private set; } //!< 해당 에이전트 캐릭 스파인. 약간씩 알아서 움직인다.
		public GTextureObject spine_shadow { get; private set; } //!< 에이전트 발아래 그림자

		public UITexture tx_nyang; //!< 냥구매아이콘
		public UITexture tx_sphere; //!< 구슬구매아이콘
        public UITexture tx_fame; //!< 명성구매아이콘

		public UITexture tx_bg; //!< 아이콘 뒷쪽 배경판
		public UILabel lb_discount; //!< 할인 레이블. 이름 앞에(왼쪽에) 붙인다.
		public GameObject go_ui; //!< 아이템이 보이려면 풀사이즈의 UI 필요

		const float SIZE_ICON = 24; //!< 구매 아이콘 사이즈
		const float TERM_ICON = 3; //!< 구매 아이콘 간격

		/// <summary>
		/// Counted in frames; Update decrements it only after _count_prevent_change reaches 0.
		/// </summary>
		private int _count_display_idle = 0; //!< 이 값이 0 초과면 _spine_main 의 동작을 idle 이 되게 한다.
		/// <summary>
		/// Counted in frames; while it is above 0, no other animation logic runs.
		/// </summary>
		private int _count_prevent_change = 0; //!< 이 값이 0 초과면 _spine_main 의 동작이 바뀌지 않게한다.
		private System.Random _rand = new System.Random(); //!< 캐릭터 동작용 랜덤

		/// <summary>
		/// Disposes the spine and shadow handed over in Init before the button itself.
		/// </summary>
		public override void Dispose (EventManager evtm = null)
		{
			if (spine != null) {
				spine.Dispose ();
			}
			spine = null;

			if (spine_shadow != null) {
				spine_shadow.Dispose ();
			}
			spine_shadow = null;

			base.Dispose (evtm);
		}

		public override void Awake ()
		{
			base.Awake ();

			tx_nyang.ActiveOff ();
			tx_sphere.ActiveOff ();
			tx_fame.ActiveOff();

			lb_discount.ActiveOff ();
		}

		/// <summary>
		/// Icons are added in the order nyang, sphere, fame, item, and that order sets their x
		/// positions.
		/// </summary>
		public void Init (CASD_AgentShop cfag, GSpine sp, GTextureObject shadow)
		{
			data = cfag;
			spine = sp;
			spine_shadow = shadow;

			List<GameObject> buysLst = new List<GameObject>();

			// 재화 표시
			if(cfag.isBuyableNyang)
            {
				tx_nyang.ActiveOn ();
				buysLst.Add(tx_nyang.gameObject);
			}

			if(cfag.isBuyableSphere)
            {
				tx_sphere.ActiveOn ();
				buysLst.Add(tx_sphere.gameObject);
			}

            if (cfag.isBuyableFame)
            {
                tx_fame.ActiveOn();
				buysLst.Add(tx_fame.gameObject);
            }

			if(cfag.Discount > 0)
			{
				lb_discount.ActiveOn();
				GNGUI.SetText(lb_discount, string.Format("-{0}%", cfag.Discount));
			}

			if (cfag.isBuyableItem) 
			{
				CAItemSlot slot = CAItemSlot.New (go_ui.transform, null);
				slot.isEnableUI = false;
				slot.SetByTidCount (cfag.material);
				slot.SetScales (1.2F / 6.7F);
				slot.OnViewArea ();
				buysLst.Add(slot.gameObject);
			}

			// 12 is half of SIZE_ICON. With 3 icons, halfX = -30 and the icons sit at -30, -3 and
			// 24, with a plate 108 wide. With 1 icon the plate is 48 wide, and with 0 icons it is
			// hidden.
			float halfX = (buysLst.Count-1) * (12+TERM_ICON) * -1;
			for(int i = 0, imax = buysLst.Count; i < imax; i++) 
			{
				buysLst[i].SetX(halfX + (SIZE_ICON+TERM_ICON) * i);
			}

			tx_bg.width = (int)(halfX * -2 + 48);
			tx_bg.SetActive(buysLst.Count > 0);

            if (sp != null)
            {
                StartCoroutine(LoadAgentSpine(sp, data.config.ImgName));
            }
        }

		private System.Collections.IEnumerator LoadAgentSpine(GSpine sp, string s_tID)
		{
			// Polls each frame until the texture is loaded.
			GSpineDataSet sp_dt = CAPlay.rsc.LoadSpineData(string.Format("ChaSprite/{0}/", s_tID), "spine.atlas", "spine.json", false);
            while (sp_dt.isLoadedTexture == false)
                yield return null;

			if (sp != null)
            {
                sp.InitFromData(sp_dt, "z_normal");
            }

            // Starts transparent, then animates the spine toward alpha 1 and the shadow toward
            // 0.75.
            sp.alpha = 0;
            GMotion.New(sp, 30, false).SetMotionAlpha(1f, 0f);
            GMotion.New(spine_shadow, 30, false).SetMotionAlpha(0.75f, 0f);
        }
        
		/// <summary>
		/// Each free frame draws 0 to 9999. Below 30 it plays idle; 31 to 49 flips the character;
		/// 30 and anything above do nothing. Idle locks changes for 180 frames, then counts down
		/// another 180 before going back to "z_normal" with a new 180-frame lock.
		/// </summary>
		public override void Update ()
		{
			base.Update ();

			if (spine_shadow != null && spine != null) {
				spine_shadow.SetXY (spine.x, spine.y);
			}

			if (spine != null ) 
			{
				if (_count_prevent_change > 0) {
					_count_prevent_change--;
				}
				else if (_count_display_idle > 0) {
					_count_display_idle--;
					if (_count_display_idle <= 0) {
						spine.SetAni ("z_normal", true);
						_count_prevent_change = 3 * 60;
					}
				} 
				else 
				{
					int rand = _rand.Next (10000);
					if (rand > 30 && rand < 50) {
						spine.SetScale (spine.xScale > 0 ? -1 : 1, 1);
						_count_prevent_change = 3 * 60;
					} else if (rand < 30) {
						_count_display_idle = 3 * 60;
						spine.SetAni ("z_idle", true);
						_count_prevent_change = 3 * 60;
					}
				}
			}
		}
	}
}
