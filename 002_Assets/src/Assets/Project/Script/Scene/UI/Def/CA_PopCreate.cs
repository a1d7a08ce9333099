using Zenbenia;
using Zenbenia.Unity;
using Newtonsoft.Json;
using UnityEngine;
using CA.Sim;
#if UNITY_5_1
using Stores;
#endif

namespace CA.UI {
	public class PopCreate : GMonoBehaviour {
		private const string PREFAB = "Scenes/Sim/Pop/PopCreate";
		public SelectorCreate.MODE mode {
			get { return this._selector != null ? this._selector.mode : SelectorCreate.MODE.none; }
		}
		public long Id_Haven {
			get { return this._selector != null ? this._selector.Id_Haven : 0; }
			set {
				if(this._selector != null) this._selector.Id_Haven = value;
			}
		}
		public bool isAutoSelectUpgradeTarget {
			get { return this._selector != null ? this._selector.isAutoSelectUpgradeTarget : false; }
			set {
				if(this._selector != null) this._selector.isAutoSelectUpgradeTarget = value;
			}
		}
		public string tID_upgrade_target_for_list {
			get { return this._selector != null ? this._selector.tID_upgrade_target_for_list : null; }
			set {
				if(this._selector != null) this._selector.tID_upgrade_target_for_list = value;
			}
		}


		public UILabel lb_title;
		public CAButton btn_close;

		public GameObject go_upgrade_target;
		public UILabel lb_tier_upgrade_target, lb_name_upgrade_target;
		public GameObject go_upgrade_target_thumb;
		public UITexture tx_bg;

		private GameObject _upgrade_target_thumb;
		private bool _isSetUpgradeTarget = false;
		private SelectorCreate _selector = null;


		public static PopCreate DisplayNewBuild(long l_id_haven, BUILD_TGROUP tgroup_build_new) {
			if(tgroup_build_new == BUILD_TGROUP.STORAGE && !CAPlayConst.isEnableBuildStorage) {
				CAUIUtil.DisplayPopNeedTech("MSG_NEED_HELP", "HELP_ITEM_MAX_BUILD_NEED_TECH", CAPlayConst.TidResearchStorage);
				return null;
			}
			if(tgroup_build_new == BUILD_TGROUP.HOUSE && !CAPlayConst.isEnableBuildHouse) {
				CAUIUtil.DisplayPopNeedTech("MSG_NEED_HELP", "HELP_AGENT_MAX_BUILD_NEED_TECH", CAPlayConst.TidResearchHouse);
				return null;
			}
			if(tgroup_build_new == BUILD_TGROUP.BANK && !CAPlayConst.isEnableBuildBank) {
				CAUIUtil.DisplayPopNeedTech("MSG_NEED_HELP", "HELP_NYANG_MAX_BUILD_NEED_TECH", CAPlayConst.TidResearchStorage);
				return null;
			}
			if(tgroup_build_new == BUILD_TGROUP.HANGAR && !CAPlayConst.isEnableBuildHangar) {
				CAUIUtil.DisplayPopNeedTech("MSG_NEED_HELP", "HELP_SHIP_MAX_BUILD_NEED_TECH", CAPlayConst.TidResearchHangar);
				return null;
			}

			return NewBuild(l_id_haven, tgroup_build_new);
		}

		public static PopCreate NewForUpgrade(long l_Id_Haven, SelectorCreate.MODE mode, CAUO_InHaven upgrade_target, Transform parent = null) {
			var pop = PopCreate.Create(l_Id_Haven, mode, upgrade_target, false, parent);
			pop.tID_upgrade_target_for_list = upgrade_target != null ? upgrade_target.Tid : null;
			pop.Refresh();

			return pop;
		}

		public static PopCreate New(long l_Id_Haven, SelectorCreate.MODE mode, Transform parent = null) {
			var pop = PopCreate.Create(l_Id_Haven, mode, null, true, parent);
			pop.Refresh();

			return pop;
		}

		public static PopCreate NewBuild(long l_Id_Haven, BUILD_TGROUP build_tgroup, Transform parent = null) {
			var pop = PopCreate.Create(l_Id_Haven, SelectorCreate.MODE.build, null, true, parent);
			pop.SetBuildTgroup(build_tgroup);
			pop.Refresh();

			return pop;
		}

		public static PopCreate Create(long l_Id_Haven, SelectorCreate.MODE mode, CAUO_InHaven upgrade_target, bool isAutoSelectUpgradeTarget, Transform parent = null) {
			if(parent == null) parent = CAPlay.trans;

			var pop = GMonoBehaviour.New<PopCreate>(PREFAB, parent);
			pop.Id_Haven = l_Id_Haven;
			pop.SetMode(mode);
			pop.SetUpgradeTarget(upgrade_target);
			pop.isAutoSelectUpgradeTarget = isAutoSelectUpgradeTarget;

			return pop;
		}

		public void SetBuildTgroup(BUILD_TGROUP build_tgroup) {
			if(this._selector != null) this._selector.build_tgroup = build_tgroup;
		}

		public override void Dispose(EventManager evtm = null) {
			if(this._selector != null) this._selector.Dispose(eventManager);
			this._selector = null;

			base.Dispose(evtm);
		}

		public override void Awake() {
			base.Awake();

			//이벤트 등록
			this.eventManager.AddEventListener(this.btn_close, EVENT_CLICK, delegate(GEvent evt) {
				this.Dispose();
			});

			GUnity.SetActive(this.go_upgrade_target, false);

			this._selector = GMonoBehaviour.New<SelectorCreate>("Scenes/Sim/Selector/SelectorCreate", this.transform);
			this._selector.StartAppear(false);
			this.eventManager.AddEventListener(this._selector, "OnCreateSelect", this.OnCreateSelect);
			this.eventManager.AddEventListener(this._selector, "OnReqClose", delegate(GEvent evt) { this.Dispose(); });		//닫기 요청
		}

		public void SetMode(SelectorCreate.MODE emode) {
			if(this._selector != null) this._selector.mode = emode;

			string sPathTexture = null;
			switch(this.mode) {
				case SelectorCreate.MODE.build:
					sPathTexture = "Etc/bg_construct_blured.jpg";
					break;
				case SelectorCreate.MODE.item_cannon:
				case SelectorCreate.MODE.shipyard_ship_only:
				case SelectorCreate.MODE.shipyard_all:
					sPathTexture = "Etc/bg_shipyard_blured.jpg";
					break;
				case SelectorCreate.MODE.item_equip:
					sPathTexture = "Etc/bg_forge_blured.jpg";
					break;
				case SelectorCreate.MODE.item_use:
					sPathTexture = "Etc/bg_workshop_blured.jpg";
					break;
			}
			if(!string.IsNullOrEmpty(sPathTexture)) CAPlay.rsc.SetTexture(this.tx_bg, sPathTexture);
			this.SetTitleText();
		}

		private void SetTitleText() {
			string sTitle = string.Empty;
			switch(this.mode) {
				case SelectorCreate.MODE.build:				sTitle = this._isSetUpgradeTarget ? CAText.Get("SelectorCreate.MODE.build_upgrade") : CAText.Get("SelectorCreate.MODE.build_new"); break;
				case SelectorCreate.MODE.item_use:			sTitle = CAText.Get("SelectorCreate.MODE.item_use_new"); break;
				case SelectorCreate.MODE.item_equip:		sTitle = this._isSetUpgradeTarget ? CAText.Get("SelectorCreate.MODE.item_equip_upgrade") : CAText.Get("SelectorCreate.MODE.item_equip_new"); break;
				case SelectorCreate.MODE.item_cannon:		sTitle = this._isSetUpgradeTarget ? CAText.Get("SelectorCreate.MODE.item_cannon_upgrade") : CAText.Get("SelectorCreate.MODE.item_cannon_new"); break;
				case SelectorCreate.MODE.shipyard_ship_only:sTitle = this._isSetUpgradeTarget ? CAText.Get("SelectorCreate.MODE.ship_upgrade") : CAText.Get("SelectorCreate.MODE.ship_new"); break;
				case SelectorCreate.MODE.shipyard_all:		sTitle = CAText.Get("SelectorCreate.MODE.shipyard_new"); break;
				case SelectorCreate.MODE.agent_upgrade:		sTitle = CAText.Get("SelectorCreate.MODE.agent_upgrade"); break;
				case SelectorCreate.MODE.gladia_upgrade:	sTitle = CAText.Get("SelectorCreate.MODE.gladia_upgrade"); break;
			}
			GNGUI.SetText(this.lb_title, sTitle);
		}

		public void SetUpgradeTarget(CAUO_InHaven uo) {
			this._isSetUpgradeTarget = (uo != null);

			GUnity.SetActive(this.go_upgrade_target, (uo != null));
			if(uo != null) {
				GNGUI.SetText(this.lb_tier_upgrade_target, uo.Tier);
				string sName = uo.Name;
				switch(uo.type) {
					case CAUO.TYPE.AGENT:	sName = ((CAUO_Agent)uo).NameAgent; break;
					case CAUO.TYPE.BUILD:	sName = ((CAUO_Building)uo).Name_Build; break;
					case CAUO.TYPE.SHIP:	sName = ((CAUO_Ship)uo).NameShip; break;
				}
				GNGUI.SetText(this.lb_name_upgrade_target, sName);

				if(this.go_upgrade_target_thumb != null) {
					var atlases = this.go_upgrade_target_thumb.GetComponents<UITexture>();
					for(int i = 0; i < atlases.Length; i++) {
						MonoBehaviour.Destroy(atlases[i]);
					}

					if(this._upgrade_target_thumb != null) {
						GameObject.Destroy(this._upgrade_target_thumb.gameObject);
					}
					this._upgrade_target_thumb = null;

					if(uo is CAUO_Agent) {
						//요원이면
						var item = CAThumbAgent.New(this.go_upgrade_target_thumb.transform);
						item.SetAgent((CAUO_Agent)uo);
						item.isSelector = false;
						item.OnViewArea();
						this._upgrade_target_thumb = item.gameObject;
					} else {
						//요원 아니면
						var item = CAItemSlot.New(this.go_upgrade_target_thumb.transform);
						item.SetByUserObject(uo);
						item.OnViewArea();
						this._upgrade_target_thumb = item.gameObject;
					}
				}
			}

			if(this._selector != null) this._selector.SetUpgradeTarget(uo);
			this.SetTitleText();
		}

		private void OnCreateSelect(GEvent evt) {
			var config = evt.GetValue<CACFG_Create>();
			if(config == null || this._selector == null) return;

			var haven = CAPlay.GetHaven(this.Id_Haven);
			if(haven == null) return;

			if(this._selector.isModeNew) {
				if(config is CACFG_Create_Forge) {
					//Forge는.. 뭔가 좀 특이한것 같아요.
					this.SetUpgradeTarget(null);
				} else {
					var uo_target = haven.GetCreateUpgradeTarget(config);
					this.SetUpgradeTarget(uo_target);
				}
			}
		}

		public void Refresh() {
			if(this._selector == null) return;
			this._selector.Refresh(true);
		}
	}
}
