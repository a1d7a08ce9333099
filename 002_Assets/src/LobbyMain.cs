/*
 * Runs the lobby step between login and the game scenes. Awake sends users who are not logged in
 * back to the login scene; otherwise it initializes the user and listens for web responses. Start
 * then works through pending rewards one at a time: each reward plays a new-character
 * presentation, then a reward popup whose disposal triggers the next check. When no rewards remain
 * it requests user data. The USER_GET reply retries on error, forces an app restart when the
 * server asks for one, or moves on to a pending bout or straight to the sim scene.
 */
using CA;
using CA.Service;
using CA.ServerData;
using CA.PvpBout;
using CA.UI;
using CA.UI.GameMenu;
using CA.UI.Shop;
using CaGameLib;
using CaGameLib.UTIL;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Util;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class LobbyMain : GMonoBehaviour {
	/// <summary>
	/// Holds the bout created in OnRecvUserInfo so that Dispose and OnActStarted can tear it down;
	/// it is null when no bout is running.
	/// </summary>
	CABout _bout;

	/// <summary>
	/// Disposes the base first, then any live bout, and clears the reference so a second Dispose
	/// call skips the bout.
	/// </summary>
	public override void Dispose(EventManager evtm = null) {
		base.Dispose(evtm);
		if(_bout != null) {
			_bout.Dispose(null);
		}
		_bout = null;
	}

	public override void Awake() {
		// Without a login it returns before registering the listener, so OnRecvWebData never runs
		// for this instance.
		if (!CAAccount.isLogin) {
            if(LoadingScene.instance != null) { LoadingScene.instance.Hide(true); }
            CAScene.LoadScene("00_LogIn");
            return;
		}
		CAPlay.InitUser();

		// Registered in Awake, which Unity runs before Start, so the listener is in place before
		// Start can send Req_User_Get.
		eventManager.AddEventListener(CAPlay.net, "OnWebResponse", OnRecvWebData);
	}

	public override void Start() {
        // On a rooted device Start stops here, so neither the reward chain nor the user request
        // runs.
        if (CAUIUtil.CheckRootDevice()) { return; }

        CheckNextReward();
    }

    /// <summary>
    /// Takes a GEvent so it can serve directly as the EVENT_DISPOSE listener in ShowReward. It
    /// loops through rewards, dispose after dispose, until GetNextReward returns null.
    /// </summary>
    private void CheckNextReward(GEvent e = null) {
        ServerData.CASD_ActResult atrlt = CAPlay.GetNextReward();
        if(atrlt == null) {
            //지급 보상 없음
            string fmsTokken = null;
            // Only the first call passes the message token; every later call passes null.
            if (!_hasSendMessageToken) {
                _hasSendMessageToken = true;
                fmsTokken = CAPlay.fms.token;
            }
            CAPlay.net.Req_User_Get(fmsTokken);
            return;
        }

        CAUIUtil.CADisplayNew newer = new CAUIUtil.CADisplayNew();
        // The popup is shown only after the presentation of new agents and gladias raises OnEnd.
        newer.addEventListener("OnEnd", (evt_end) => {
            ShowReward(atrlt);
        });
        newer.Run(atrlt.GetNewAgents(), atrlt.GetNewGladias());
    }

    private void ShowReward(ServerData.CASD_ActResult atrlt) {
        PopReward wpop = null;
        try {
            wpop = PopReward.New(atrlt, true);
            // A null popup is treated as nothing to show, and the chain moves on to the next
            // reward.
            if (wpop == null) {
                CheckNextReward();
                return;
            }
            wpop.SetClearTime(atrlt.clearTimeSec);
            wpop.SetManualAgent(atrlt.ids_agents);
            wpop.frameForDispose = 15;
            wpop.FinalizePop();
            // This dispose listener is what continues the chain once the player closes the popup.
            wpop.addEventListener(EVENT_DISPOSE, CheckNextReward);
        }
        catch {
            if(wpop != null) {
                wpop.Dispose();
            }
            CheckNextReward();
            return;
        }
    }

	public void OnRecvWebData(GEvent evt) {
		CAWebResult wrlt = evt.GetValue<CAWebResult>();
		if (wrlt == null) {
			return;
		}

        CANet.REQ reqcode = wrlt.request_code;
        // Only USER_GET replies are handled here; every other request code is ignored.
        if(reqcode == (CANet.REQ.USER_GET)) {
            // A network error or a positive ErrCode shows an alert. Pressing OK removes this
            // popup's listeners and requests the user again, without a token.
            if ((wrlt.isNetworkError || wrlt.ErrCode > 0)) {
                PopBasic pop = PopBasic.Alert(null, CAText.Get("MSG_ERROR_NETWORK_RETRY", wrlt.Message));

                eventManager.AddEventListener(pop, "OnOK", (Zenbenia.Unity.GEvent ev) => {
                    if (eventManager != null) {
                        eventManager.RemoveEventListener(pop);
                    }
                    CAPlay.net.Req_User_Get();
                });
            }
            else {
                bool needRestart = false;
                // Any token named NEED_APP_RESTART anywhere in the result tree sets the restart
                // flag, unless its value is JSON null.
                Newtonsoft.Json.Linq.JToken tmp_token = wrlt.result.FirstTokenInTree("NEED_APP_RESTART");
                if (tmp_token != null && tmp_token.Type != Newtonsoft.Json.Linq.JTokenType.Null) {
                    needRestart = true;
                }

                if (needRestart) {
                    if(LoadingScene.instance != null) { LoadingScene.instance.Hide(true); }
                    PopBasic pop = PopBasic.Alert(string.Empty, CAText.Get("MSG_NEED_APP_RESTART"));
                    // After this alert the only way forward is restarting the app.
                    eventManager.AddEventListener(pop, "OnOK", (Zenbenia.Unity.GEvent ev) => {
                        CAScene.RestartApp();
                    });
                }
                else {

                    OnRecvUserInfo();
                }
            }
        }
	}

	private void OnRecvUserInfo() {
		// When the last act was a bout, the loading screen is hidden and the bout is built under
		// CAPlay.trans.
		if (CAPlay.lastActType == ServerData.CASD_ActEnter.ACT_TYPE.bout) {
            if (LoadingScene.instance != null) { LoadingScene.instance.Hide(true); }
            CABout bout = New<CABout>("Scenes/PVPBout/CABout", CAPlay.trans);
            // If the bout is disposed, a new loading screen is shown and the sim scene loads.
            eventManager.AddEventListener(bout, EVENT_DISPOSE, (Zenbenia.Unity.GEvent ev) => {
                LoadingScene.New(CAPlay.trans);
                ChangeSceneToSIM();
            });
            // If an act starts from the bout, OnActStarted leads to the act scene instead.
            eventManager.AddEventListener(CAPlay.instance, "OnActStart", OnActStarted);
            bout.Init();
            _bout = bout;
		}
		else {
			ChangeSceneToSIM();
		}

	}

	void ChangeSceneToSIM(GEvent evt = null) {
		// Clears all listeners before the scene load so no handler from this lobby fires
		// afterwards; the loading bar is set to 50.
		eventManager.RemoveAllEventListener();
        if (LoadingScene.instance != null) { LoadingScene.instance.SetPer(50); }
        CAScene.LoadScene("30_SimCore_");
	}

	private void OnActStarted(GEvent evt) {
		// Listeners are cleared before the bout is disposed, so the bout's dispose handler, which
		// would load the sim scene, does not compete with the act scene load below.
		eventManager.RemoveAllEventListener();
		if (_bout != null) {
			_bout.Dispose();
		}
		_bout = null;
		
        LoadingScene loading = LoadingScene.New(CAPlay.trans);
        // The act scene loads only after the new loading screen raises OnReadyToNext.
        eventManager.AddEventListener(loading, "OnReadyToNext", (Zenbenia.Unity.GEvent ev) => {
            if (eventManager != null) {
                eventManager.RemoveEventListener(ev.currentTarget);
            }
            CAScene.LoadScene("20_ActCore_");
        });
	}
    /// <summary>
    /// Static, so it stays true for later LobbyMain instances and the token is sent only once per
    /// run.
    /// </summary>
    static bool _hasSendMessageToken = false;
}
