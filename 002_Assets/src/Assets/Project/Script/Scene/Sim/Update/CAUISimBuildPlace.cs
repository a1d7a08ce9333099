using Newtonsoft.Json;
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using CA.UI;
using UnityEngine.UI;
using Ionic.Zip;
#if UNITY_5_1
using Stores;
#endif

namespace CA.Sim {
	public class CAUISimBuildPlace : GMonoBehaviour {
		public const string PREFAB = "Scenes/Sim/menu/CAUISimBuildPlace";
		public const string EVENT_OK = "OnOK";
		public const string EVENT_CANCEL = "OnCancel";
		public bool isBuildMode { get { return _isBuildMode; } }
		public int buildSize { get { return _buildSize; } }
		public bool isCommanded { get; private set; } = false;
		public CAUO_Building build_move { get; private set; } = null;
		public CACFG_Building config { get { return _config; } }
		public CACFG_Create_Building config_create { get { return _config_create; } }

		public CAUO_Item  item_build { get; protected set; } = null;

		public UILabel lb_text;
		public CAButton btn_ok, btn_cancel;

		private bool _isBuildMode = false;
		private CAUO_Building _build_worker = null;
		private CACFG_Building _config = null;
		private CACFG_Create_Building _config_create = null;
		private int _buildSize = 1;

		public override void Awake() {
			base.Awake();
			eventManager.AddEventListener(btn_ok, EVENT_CLICK, OnClickOK);
			eventManager.AddEventListener(btn_cancel, EVENT_CLICK, OnClickCancel);
		}

		private void OnClickOK(GEvent evt) {
			this.dispatchEvent(EVENT_OK);
		}

		public void RunCommand(int iPosX, int iPosY, bool bCannotExcute) {
			if(bCannotExcute) return;

			this.isCommanded = true;

			if(this.isBuildMode) {
				//건설 요청
				if(this.item_build != null) {
					if(this._config == null) return;
					string s_build_name = this._config.Name;

					CAPlay.net.Req_Work_Build_NewItem(this.item_build.Id, iPosX, iPosY).Add(new CAWebResultCallBack(delegate(CAWebResult wrlt) {
						if(wrlt.CheckError(true, false)) return;
						CAToast.New(CAText.Get("MSG_BUILD_STARTED_ITEM", s_build_name), 240);
						CAPlay.user.dispatchEvent("OnUIBuildLocate");
						Dispose();
					}));
				} else {
					if(this._config == null) return;
					if(this._config_create == null) return;
					if(this._build_worker == null) return;
					string s_build_name = this._config.Name;

					CAPlay.net.Req_Work_Build_New(this._build_worker.Id, this._config_create.Tid, iPosX, iPosY).Add(new CAWebResultCallBack(delegate(CAWebResult wrlt) {
						if(wrlt.CheckError(true, false)) return;
						CAToast.New(CAText.Get("MSG_BUILD_STARTED", s_build_name, CAG.FormatTime((int)(this._config_create.CreateTimeMin * 60), "99FF00")), 240);
						CAPlay.user.dispatchEvent("OnUIBuildLocate");
						Dispose();
					}));
				}
			} else {
				//기존 건설 요청 - 이동
				if(this.build_move == null) return;
				string s_build_name = this.build_move.Name_Build;

				CAPlay.net.Req_Build_Move(this.build_move.Id, iPosX, iPosY).Add(new CAWebResultCallBack(delegate(CAWebResult wrlt) {
					if(wrlt.CheckError(true, false)) return;

					CAToast.New(CAText.Get("MSG_BUILD_MOVED", s_build_name), 240);
					CAPlay.user.dispatchEvent("OnUIBuildLocate");
					Dispose();
				}));
			}
		}

		private void OnClickCancel(GEvent evt) {
			this.dispatchEvent(EVENT_CANCEL);
			CAPlay.user.dispatchEvent("OnUIBuildLocate");
			this.Dispose();
		}

		public void SetText(string s) {
			GNGUI.SetText(this.lb_text, s);
		}

		public void SetItem(CAUO_Item it) {
			this._isBuildMode = true;
			this.item_build = it;
			this._config = it == null ? null : it.config_item.BuildWhenUse;
			this._buildSize = this._config == null ? 1 : this._config.Size;
		}

		public void SetCreate(CACFG_Create_Building ccb) {
			this._isBuildMode = true;
			this._config_create = ccb;
			this._config = ccb == null ? null : CACFG_Building.Get(ccb.ResultTid);
			this._buildSize = this._config == null ? 1 : this._config.Size;
		}

		public void SetMove(CAUO_Building bd) {
			this._isBuildMode = false;
			this.build_move = bd;
			this._config_create = null;
			this._config = bd == null ? null : bd.config;
			this._buildSize = this._config == null ? 1 : this._config.Size;
		}

		public void SetWorker(CAUO_Building bd_worker) {
			this._build_worker = bd_worker;
		}

		public void SetOKButtonDisable(bool bDisable) {
			if(this.btn_ok == null) return;

			this.btn_ok.DisableButtonTween();
			this.btn_ok.color = bDisable ? new Color(1.0f, 0.5f, 0.5f) : new Color(1f, 1f, 1f);
		}
	}
}
