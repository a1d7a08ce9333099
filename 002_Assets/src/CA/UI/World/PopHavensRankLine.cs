/*
 * One row in the haven ranking list. It holds the target haven given to Set in the haven property
 * inherited from the war command base. The row draws its content only when OnViewArea is first
 * called, and later calls only show or hide it. Clicking the row raises EVENT_SELECTED, which
 * PopHavensNoShield uses to move the highlight.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using static Zenbenia.Unity.GEvent;
using CA.ServerData;
using CA.UI.Haviour;

namespace CA.UI.World
{
	public class PopHavensRankLine : CAUIWarCmd, IGScrollItem
	{
		public const string PREFAB = "Scenes/World/ui/PopHavensRankLine";

		public const string EVENT_SELECTED	= "OnSelected";

		//! 네임드 객체	***********************************************************************************************
		public GameObject			go_revenge;			//! 보복 표시
		public UITexture			tx_agent;			//! 선장 표정
		public UILabel				lb_name_user;		//! User Name
		public UITexture			tx_haven;			//! 헤이븐 표시
		public GameObject			go_shield;			//! 실드 표시
		public UILabel				lb_tier_haven;		//! 헤이븐 등급
		public UILabel				lb_name_haven;		//! 헤이븐 이름
		public UILabel				lb_xyz;				//! 좌표
		public CAEloDisplay			dp_elo;				//! 엘로 표시
		public CAButton				btn_this;
		public GameObject			go_selected;		//! 현재 내 차례의 항목 표시

		public bool isSelected {
			set { GUnity.SetActive(go_selected, value); }
		}

		private bool _hasView;


		public override void Awake()
		{
			base.Awake();

			// Starts with the selection marker hidden; the list turns it on for the chosen row.
			isSelected = false;
		}

		public override void Start()
		{
			base.Start();
		}

		public void SetPos(float x, float y)
		{
			this.SetXY(x, y);
		}

		public void Set(CAHavenSimple hv)
		{
			haven = hv;
		}

		public void OnViewArea()
		{
			// After the first call, this only reactivates the row when a haven is set, so
			// textures, labels and the click listener are built once.
			if(_hasView) {
				if(haven != null && !this.GetActive())
					this.ActiveOn();
				return;
			}

			// This flag is set before the null check, so a row first viewed with no haven is never
			// built, even if Set is called afterwards.
			_hasView = true;

			if(haven == null)
				return;

			if(!this.GetActive())
				this.ActiveOn();

			string tid_ua = haven.UserAgentTid;
			// The blank icon is used when there is no agent template id, and also when the
			// thumbnail load returns no texture.
			if(string.IsNullOrEmpty(tid_ua)) {
				tx_agent.SetTexture(GUnity.LoadTexture("UICommon/Blank/Blank_icon"));
			}
			else {
				CAPlay.rsc.SetTextureThumbNail(tx_agent, CACFG.GetImgName(tid_ua), (GLoaderTexture gtx)=>{
					if(!gtx.hasTexture)
						tx_agent.SetTexture(GUnity.LoadTexture("UICommon/Blank/Blank_icon"));
				});
			}

			lb_name_user.SetText(CAUserSimple.GetName(haven.UserName));

			CACFG_Haven tbl_haven = CACFG_Haven.Get(haven.HavenTid);

			// An unknown haven template falls back to the HV0001 entry for the orbit image.
			if(tbl_haven == null)
				tbl_haven = CACFG_Haven.Get("HV0001");

			CAPlay.rsc.SetTextureFullPath(tx_haven, tbl_haven.PathImgOrbit);

			bool shield = haven.Shield;
			bool is_revenge = CAPlay.user.GetHasRevengeTicket(haven.UserId);

			// A revenge ticket hides the shield icon, because CheckWarEnable and the no-shield
			// list both let a revenge ticket get past the shield.
			if(is_revenge) shield = false;

			GUnity.SetActive(go_revenge, is_revenge);
			GUnity.SetActive(go_shield, shield);
			lb_tier_haven.SetText(haven.tier);
			lb_name_haven.SetText(CAHavenSimple.GetName(haven.Name));
			lb_xyz.SetText(haven.orbitXYZ);

			// The Elo widget is hidden when either the widget or the haven's Elo data is missing.
			if(dp_elo != null && haven.elo != null) {
				dp_elo.Init(haven.elo);
			}
			else
				GUnity.ActiveOff(dp_elo);

			// The listener is added here rather than in Awake, so clicks register only once the
			// row has been built.
			eventManager.AddEventListener(btn_this, EVENT_CLICK, OnClickThis);
		}

		public void OnViewAreaOut()
		{
			// Leaving the visible area only deactivates the row, and its built content is kept for
			// the next OnViewArea.
			if(this.GetActive())
				this.ActiveOff();
		}

		private void OnClickThis(GEvent evt)
		{
			dispatchEvent(EVENT_SELECTED);
		}
	}
}
