/*
 * Runs the login scene. Start asks the server for version, maintenance, terms and notice data; if
 * the server's client number is higher, it offers an update; otherwise login is ready. The login
 * UI appears only once both that check and the logo display have finished. An ID/password login, a
 * new-account popup or Google Play Games sign-in each ends in an auth request; its response fills
 * CAAccount and calls StartGame. StartGame loads a gzipped game template, then downloads files.txt
 * and every listed file missing locally, and finally shows a loading screen that opens the lobby.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CA;
using CA.common.security;
using CA.LogInUI;
using CA.ServerData;
using CA.Service;
using CA.UI;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Ionic.Zlib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class LogIn : GMonoBehaviour
{
    /// <summary> 일반로그인 ID 가 저장됨. </summary>
    private const string PREPER_KEY_EMAIL = "emailId";

    /// <summary> 일반로그인 암호가 저장됨. </summary>
    private const string PREPER_KEY_PW = "passWord";

    public UILabel lb_info;                 // 화면하단 정보텍스트
    public GameObject group_login;          // 로그인 UI 의 묶음
    public GameObject group_bg;             // 배경UI 의 묶음
    public GameObject go_login_iustice;     // 정의남로그인으로 이동이 필요한 UI 오브젝트

    /// <summary> 정의API 단말로그인의 ID 입력창 </summary>
    public UIInput input_ID;

    /// <summary> 정의API 단말로그인의 PW 입력창 </summary>
    public UIInput input_PASS;

    /// <summary> 정의API 로그인 버튼 </summary>
    public CAButton btn_login;

    /// <summary>
    /// Start sets its label and logo by OS or market, or hides it and recentres the ID login group
    /// when neither iOS nor Google Play applies.
    /// </summary>
    public CAButton btn_login_platform;
    public CAButton btn_new_account;
    /// <summary>
    /// Shown only while a Google authentication call is pending; clicking it restores the login UI
    /// and signs out through CancelLoginPlayform.
    /// </summary>
    public CAButton btn_cancel_login_platform;
    public UITexture tx_google;
    public UITexture tx_ios;

    public UILabel lb_agree_txt;            // 약관동의 문구
    public CAButton button_check;           // 약관동의 체크버튼
    public UILabel lb_notice;               // 로긴창 하단 텍스트이며 클릭하면 외부링크가 열린다.
    public CAButton btn_notice;             // 위 'lb_notice' 에 걸리는 클릭어레아

    /// <summary>
    /// ClearPopsAlert disposes any entries here not already disposed, then empties the list, after
    /// a successful Google authentication.
    /// </summary>
    private List<PopBasic> _pop_alerts = new();
    /// <summary>
    /// Filled by GetGoogleIdToken; once it holds a token, later platform sign-in attempts skip
    /// authentication and send it straight to the server.
    /// </summary>
    private string _idTokenGoogle = string.Empty;

    /// <summary>
    /// Members are ordered so that the guards in Awake and Start can use &gt;= comparisons: NONE
    /// &lt; AWAKEN &lt; STARTED.
    /// </summary>
    private enum SCENE_PHASE
    {
        NONE,
        AWAKEN,
        STARTED,
    }

    /// <summary>
    /// Static, so it outlives this component; if the scene is loaded again, Awake and Start return
    /// early unless ResetPhase has put it back to NONE first.
    /// </summary>
    private static SCENE_PHASE __phase = SCENE_PHASE.NONE;

    public static void ResetPhase() => __phase = SCENE_PHASE.NONE;

    public override void Awake()
    {
        // Runs setup once per phase cycle: a second Awake, with the phase already AWAKEN or
        // STARTED, does nothing.
        if (__phase >= SCENE_PHASE.AWAKEN)
        {
            return;
        }
        __phase = SCENE_PHASE.AWAKEN;

        // These stay hidden until needed: Start decides the logo, and OnRecv_FirstConnection shows
        // the notice only when the server sends both its text and URL.
        tx_google.ActiveOff();
        btn_cancel_login_platform.ActiveOff();

        lb_notice.ActiveOff();
        btn_notice.ActiveOff();

        Application.targetFrameRate = 60;
        GScreen.InitClass(1024, 576);
        GUnityPlatform.InitClass();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        eventManager.AddEventListener(btn_cancel_login_platform, EVENT_CLICK, OnClickCancelLoginPlatform);

        GNGUI.SetText(lb_agree_txt, CAText.Get("MSG_AGREE_TERMS"));
        // Resizes the label's click collider to the printed text size, so the tap area matches
        // whatever length the localized agreement text has.
        BoxCollider _col_sizex = this.lb_agree_txt.GetComponent<BoxCollider>();
        if (_col_sizex != null)
        {
            _col_sizex.size = new Vector3(this.lb_agree_txt.printedSize.x, this.lb_agree_txt.printedSize.y, 1.0f);
        }

        if (button_check != null)
        {
            // Starts unchecked; Start checks it again when a previous login left a stored hasLogin
            // value.
            button_check.isChecked = false;
            button_check.isCheckerAuto = true;
        }

        // Goes through the url_terms setter, so the agreement label and checkbox are hidden until
        // the server response supplies a terms URL.
        url_terms = null;
    }

    private void OnClickCancelLoginPlatform(GEvent evt)
    {
        this.CancelLoginPlayform();
    }

    private void SetInfoText(string s)
    {
        GNGUI.SetText(lb_info, s);
    }

    /// <summary>
    /// Returns true on a rooted device after disposing all three login buttons, so StartGame stops
    /// and no further login can be started from this screen.
    /// </summary>
    private bool CheckRoot()
    {
        if (CAUIUtil.CheckRootDevice())
        {
            btn_login.Dispose(null);
            btn_login_platform.Dispose(null);
            btn_new_account.Dispose(null);
            return true;
        }

        return false;
    }

    public override void Start()
    {
        // Same once-only guard as Awake; a repeated Start would otherwise add the click listeners
        // a second time and send another version check.
        if (__phase >= SCENE_PHASE.STARTED)
        {
            return;
        }
        __phase = SCENE_PHASE.STARTED;

        CAGameSetting.Load(true);

        eventManager.AddEventListener(btn_login, EVENT_CLICK, this.OnClickLoginIustice);
        eventManager.AddEventListener(btn_login_platform, EVENT_CLICK, this.OnClickLoginPlatform);
        eventManager.AddEventListener(btn_new_account, EVENT_CLICK, this.OnClickNewAccount);
        eventManager.AddEventListener(btn_notice, EVENT_CLICK, OnClickNotice);

        // Picks the platform button per OS first, then per market: iOS gets the Apple label, a
        // Google Play build gets the Google label, and every other case hides the button.
        if (btn_login_platform != null)
        {
            if (GUnityPlatform.os == GUnityPlatform.OS.IOS)
            {
                btn_login_platform.SetButtonText("#LOGIN_WITH_APPLE");
                tx_google.ActiveOff();                  // 구글용 로고
                tx_ios.ActiveOn();                      // 애플용 로고
                btn_login_platform.ActiveOn();          // 애플 로그인버튼
            }
            else if (CAApp.IAP_MARKET == CAApp.AppMarket.GOOGLE_PLAY)
            {
                btn_login_platform.SetButtonText("#LOGIN_WITH_GOOGLE");
                tx_google.ActiveOn();                   // 구글용 로고
                tx_ios.ActiveOff();                     // 애플용 로고
                btn_login_platform.ActiveOn();          // 구글플레이 로그인버튼
            }
            else
            {
                tx_google.ActiveOff();                  // 구글용 로고
                tx_ios.ActiveOff();                     // 애플용 로고
                btn_login_platform.ActiveOff();         // 제외 로그인버튼
                go_login_iustice.SetX(0f);
            }
        }

        //Login from unique device id
        CAAccount.UID = CAPlay.net.GetUniqueID();

        foreach (UITweener anim in group_bg.GetComponentsInChildren<UITweener>(true))
        {
            anim.PlayForward();
        }

        // Kept hidden until PrepareLoginUI calls StartLoginUI, which needs both the logo and the
        // server check to be done.
        group_login.SetActive(false);

        // Any non-empty stored value pre-checks the terms box; StartGame writes this key after
        // each successful login.
        string hasLogin = CAEnc.LoadStringEnc("hasLogin");
        if (!string.IsNullOrEmpty(hasLogin))
        {
            button_check.isChecked = true;
        }

        string old_emailId = CAEnc.LoadStringEnc(PREPER_KEY_EMAIL);
        // Null or empty stored values become an empty string, so the length checks in
        // OnClickLoginIustice never meet a null value.
        input_ID.value = String.IsNullOrEmpty(old_emailId) ? string.Empty : old_emailId;

        string old_password = CAEnc.LoadStringEnc(PREPER_KEY_PW);
        input_PASS.value = String.IsNullOrEmpty(old_password) ? string.Empty : old_password;

        Input.imeCompositionMode = IMECompositionMode.On;

        SetInfoText(CAText.Get("MSG_CHECKING_VERSION"));
        // The login UI waits for this request: its handler ends in LoginSetReady or
        // RequestNewInstall.
        Req_FirstConnection();
    }

    /// <summary> CALogo 로고출력이 끝나면 호출된다. </summary>
    public void OnLogoDisplay()
    {
        // One of the two flags PrepareLoginUI waits for; the other is set by LoginSetReady.
        _is_logo_display = true;
        PrepareLoginUI();
    }

    /// <summary>
    /// 서버점검중인지 클라이언트버전이 갱신되어야 하는지 등의 검사작업.
    /// </summary>
    private void Req_FirstConnection()
    {
        // The first connection request carries only the market name.
        Newtonsoft.Json.Linq.JObject link_cloud = new Newtonsoft.Json.Linq.JObject();
        link_cloud.Add("market", CAApp.MarketName);

        CA.CAPlay.net.Request(string.Empty, link_cloud, CANet.REQ.LOGIN_FIRST_CONNECTION, false, false)
            .Add(OnRecv_FirstConnection);
    }

    /// <summary>
    /// 서버점검 / 클라이언트버전 갱신 등을 체크함 
    /// </summary>
    private void OnRecv_FirstConnection(CAWebResult wrlt)
    {
        JObject new_version_info = wrlt.result.GetObject("APP_VERSION");
        // A network error or a missing APP_VERSION block shows an alert; its OK disposes the popup
        // and sends the same request again, looping until the server answers.
        if (wrlt.isNetworkError || new_version_info == null)
        {
            var pop = PopBasic.Alert(null, CAText.Get("INITAPP_FAILED_NETWORK_ERROR"));
            this.eventManager.AddEventListener(pop, "OnOK", (GEvent ev) =>
            {
                this.OnDisposeTarget(ev);
                this.Req_FirstConnection();
            });
            return;
        }

        // Stays 0 when the response has no Version entry, which keeps the upgrade test false and
        // lets login continue.
        int i_ver_client = 0;

        if (new_version_info.Has("Version"))
        {
            JToken ver = new_version_info.GetToken("Version");

            CAApp.SetServerVersion(ver.ToString("Server"));
            CAApp.SetClientDataVersion(ver.ToInt32("ClientData"));
            i_ver_client = ver.ToInt32("Client");

            CASvr_Terms.InitClass(ver);
            // Assigning through the setter shows or hides the agreement label and checkbox, based
            // on whether the terms URL is non-empty.
            url_terms = CASvr_Terms.url_terms;

            // The CdnZip address is preferred; Cdn is used only when CdnZip is absent or empty.
            var str_url_cdn_download = ver.ToString("CdnZip");
            if (string.IsNullOrEmpty(str_url_cdn_download))
            {
                str_url_cdn_download = ver.ToString("Cdn");
            }

            CAApp.SetDownloadURL(str_url_cdn_download);

            this._filePath_mus = ver.ToString("Mus");
            // Falls back to a fixed title track path when the server gives none, so PrepareLoginUI
            // always has a path to check or download.
            if (string.IsNullOrEmpty(this._filePath_mus))
            {
                this._filePath_mus = "Mus/ost_01_maintitle.mp3";
            }

            this._NoticeText = ver.ToString("NoticeText");
            this._NoticeURL = ver.ToString("NoticeURL");
            // The notice is shown only when both text and URL are non-empty; otherwise its label
            // and click area are both hidden.
            bool _display_notice = !string.IsNullOrEmpty(this._NoticeText) && !string.IsNullOrEmpty(this._NoticeURL);
            GNGUI.SetText(this.lb_notice, this._NoticeText);
            this.lb_notice.SetActive(_display_notice);
            this.btn_notice.SetActive(_display_notice);
        }

        try
        {
            // Compares the server's client number to 1412: for example 1413 leads to
            // RequestNewInstall, while 1412 or lower clears the info text and marks login ready.
            bool _need_upgrade = Convert.ToInt32(i_ver_client) > Convert.ToInt32(1412);
            if (_need_upgrade)
            {
                this.RequestNewInstall();
            }
            else
            {
                SetInfoText(string.Empty);
                this.LoginSetReady();
            }
        }
        catch (System.Exception)
        {
            // Do nothing
        }

    }

    /// <summary>
    /// 클라이언트 버전이 올라가서 새로운 패치파일을 받아야 하는 경우.
    /// </summary>
    private void RequestNewInstall()
    {
        Newtonsoft.Json.Linq.JObject link = new Newtonsoft.Json.Linq.JObject();
        link.Add("market", CAApp.MarketName);

        // Asks the server for per-market install links; this request repeats itself until it gets
        // a usable update entry.
        CAPlay.net.Request("info", link, CANet.REQ.LOGIN_NEW_INSTALL_FILE, true, false)
            .Add((wrlt) =>
            {
                // Starts from the error code; a missing update entry also counts as an error, and
                // both cases end in the retry alert below.
                bool _has_error = wrlt.ErrCode != 0;
                if (wrlt.ErrCode == 0)
                {
                    JObject jo_app_info = wrlt.result.GetObject("APP_INFO");
                    var new_version = jo_app_info.GetToken("update");
                    if (new_version == null)
                    {
                        _has_error = true;
                    }
                    else
                    {
                        string s_url_client_download = string.Empty;
                        // Reads the store link for the current market; markets not listed leave
                        // the link empty, and OneStore falls back to a fixed store address.
                        switch (CAApp.IAP_MARKET)
                        {
                            case CAApp.AppMarket.GOOGLE_PLAY:
                                s_url_client_download = new_version.ToString("Android");
                                break;
                            case CAApp.AppMarket.APPLE_APPSTORE:
                                s_url_client_download = new_version.ToString("iOS");
                                break;
                            case CAApp.AppMarket.ONESTORE:
                                s_url_client_download = new_version.ToString("OneStore");
                                if (string.IsNullOrEmpty(s_url_client_download))
                                {
                                    s_url_client_download = "http://m.onestore.co.kr/mobilepoc/apps/appsDetail.omp?prodId=0000719741";
                                }
                                break;
                        }

                        var pop = PopBasic.Confirm(CAText.Get("NEW_CLIENT_VERSION_TITLE"),
                            CAText.Get("NEW_CLIENT_VERSION_TEXT"));
                        // The popup is not disposed automatically, so it stays on screen: Yes
                        // opens the store page, and No quits the application.
                        pop.isAutoDispose = false;
                        this.eventManager.AddEventListener(pop, "OnYes", (GEvent ev) =>
                        {
                            Application.OpenURL(s_url_client_download);
                        });
                        this.eventManager.AddEventListener(pop, "OnNo", (GEvent ev) =>
                        {
                            Zenbenia.Unity.GUnity.ApplicationQuit();
                        });
                    }
                }

                if (_has_error)
                {
                    var pop = PopBasic.Alert(null, CAText.Get("INITAPP_FAILED_NETWORK_ERROR"));
                    this.eventManager.AddEventListener(pop, "OnOK", (GEvent ev) =>
                    {
                        // Removes this popup's listeners before the retry, so each attempt leaves
                        // only one set of handlers.
                        if (this.eventManager != null)
                        {
                            this.eventManager.RemoveEventListener(pop);
                        }
                        this.RequestNewInstall();
                    });
                }
            });
    }

    /// <summary>
    /// Set by OnLogoDisplay; together with _is_ready_to_login it gates PrepareLoginUI.
    /// </summary>
    private bool _is_logo_display;
    private bool _is_ready_to_login;
    /// <summary>
    /// Ensures the music download and first display happen once; later calls to PrepareLoginUI only
    /// show the login group again.
    /// </summary>
    private bool _has_mus_start;
    /// <summary>
    /// Relative music path from the server response, or the default track; it is resolved with
    /// CAPath.GetPathFile and downloaded under the CDN's ca/ folder.
    /// </summary>
    private string _filePath_mus;

    /// <summary> 로그인 준비상태가 되면 호출된다. </summary>
    public void LoginSetReady()
    {
        this._is_ready_to_login = true;
        PrepareLoginUI();
    }

    /// <summary> 로그인 UI를 출력하기 전에 미리 필요한 준비를 한다. </summary>
    private void PrepareLoginUI()
    {
        // Whichever of OnLogoDisplay and LoginSetReady is called second gets past this gate. If
        // the logo ends first, this returns; the later server answer then runs the rest.
        if (!this._is_logo_display || !this._is_ready_to_login)
        {
            return;
        }

        if (!this._has_mus_start)
        {
            this._has_mus_start = true;

            if (!string.IsNullOrEmpty(this._filePath_mus))
            {
                // If the music file is not on disk, it is downloaded first, and playback and the
                // login UI wait for the OnComplete event; otherwise the UI starts at once.
                if (!File.Exists(CAPath.GetPathFile(this._filePath_mus)))
                {
                    var display_download = DisplayFileDownloadMini.New(CAApp.URL_CDN + "ca/", CAPath.data_path);
                    display_download.AddFile(this._filePath_mus, 0);
                    this.eventManager.AddEventListener(display_download, "OnComplete", (GEvent evt_end) =>
                    {
                        if (evt_end.currentTarget != null)
                        {
                            // Removes the downloader's listeners and disposes it before playing
                            // the newly saved file.
                            this.eventManager.RemoveEventListener(evt_end.currentTarget);
                            evt_end.currentTarget.Dispose(null);
                        }

                        CAPlay.snd.BGMPlay(this._filePath_mus);
                        StartLoginUI(true);
                    });
                    display_download.StartDownload(true);
                }
                else
                {
                    this.StartLoginUI(true);
                }
            }
            else
            {
                this.StartLoginUI(true);
            }
        }
        else
        {
            // Runs on every later call, for example after a second LoginSetReady, and shows the UI
            // without restarting the music.
            StartLoginUI();
        }
    }

    private void StartLoginUI(bool bPlayMus = false)
    {
        if (bPlayMus && !string.IsNullOrEmpty(this._filePath_mus))
        {
            CAPlay.snd.BGMPlay(this._filePath_mus);
        }

        group_login.SetActive(true);
        // Includes inactive children, so tweens on hidden parts of the login group are also
        // replayed from the start.
        foreach (UITweener anim in group_login.GetComponentsInChildren<UITweener>(true))
        {
            anim.PlayForward();
        }
    }

    /// <summary> 약관동의 URL 이 저장된 곳 </summary>
    private string _url_terms;
    /// <summary>
    /// Write-only: each assignment also updates whether the agreement text and checkbox are
    /// visible.
    /// </summary>
    public string url_terms
    {
        set
        {
            this._url_terms = value;

            this.lb_agree_txt.SetActive(this.has_terms);
            this.button_check.SetActive(this.has_terms);
        }
    }

    /// <summary> 약관동의 URL 이 있는지 </summary>
    private bool has_terms
    {
        get
        {
            // True only for a non-null, non-empty URL; GetTermsNotChecks and OnClickTerms depend
            // on it.
            return this._url_terms != null && this._url_terms.Length > 0;
        }
    }

    /// <summary>
    /// Takes no event argument, unlike the other handlers here; it opens the terms page only when a
    /// URL has been received.
    /// </summary>
    public void OnClickTerms()
    {
        if (!this.has_terms)
        {
            return;
        }

        Application.OpenURL(this._url_terms);
    }

    private string _NoticeText;
    private string _NoticeURL;
    /// <summary> 로그인 화면 텍스트 누르면 열리는 URL </summary>
    public void OnClickNotice(GEvent evt)
    {
        if (string.IsNullOrEmpty(this._NoticeURL))
        {
            return;
        }
        Application.OpenURL(this._NoticeURL);
    }

    /// <summary>
    /// Returns true, after showing an alert, when terms exist and the box is unchecked; each login
    /// path then stops. With no terms URL it always returns false.
    /// </summary>
    private bool GetTermsNotChecks()
    {
        if (this.has_terms && !this.button_check.isChecked)
        {
            PopBasic.Alert(string.Empty, CAText.Get("MSG_NEWACCOUNT_CHECKBOX"));
            return true;
        }

        return false;
    }

    /// <summary> android/ios </summary>
    public void OnClickLoginPlatform(GEvent evt = null)
    {
        if (this.GetTermsNotChecks())
        { // 약관동의 필요
            return;
        }

        // While the service status is stop, a click repeats the version and maintenance check
        // instead of signing in.
        if (CAPlay.svr_status.status == CASvr_ServiceStatus.STATUS.stop)
        {
            this.Req_FirstConnection();
            return;
        }

        // Hidden during sign-in; CancelLoginPlayform and the auth failure handlers turn it back
        // on.
        group_login.SetActive(false);
        this.GooglePlayServiceSignIn(true);
    }

    private void ClearPopsAlert()
    {
        if (this._pop_alerts == null)
        {
            return;
        }

        // Walks the list backwards and skips null or already-disposed popups, then empties it, so
        // a later call finds nothing to dispose twice.
        for (int i = this._pop_alerts.Count - 1; i >= 0; --i)
        {
            if (this._pop_alerts[i] != null &&
                !this._pop_alerts[i].isDisposed)
            {
                this._pop_alerts[i].Dispose(null);
            }
        }
        this._pop_alerts.Clear();
    }

    /// <summary> 정의남 단말 ID 로그인 </summary>
    public void OnClickLoginIustice(GEvent evt = null)
    {
        if (this.GetTermsNotChecks())
        { // 약관동의 필요
            return;
        }

        if (CAPlay.svr_status.status == CASvr_ServiceStatus.STATUS.stop)
        {
            this.Req_FirstConnection();
            return;
        }

        // Checks the ID before the password, so only one alert appears even when both fields are
        // empty.
        if (input_ID.value.Length <= 0)
        {
            PopBasic.Alert(CAText.Get("ERROR"), CAText.Get("LOGIN_INPUT_ID"));
        }
        else if (input_PASS.value.Length <= 0)
        {
            PopBasic.Alert(CAText.Get("ERROR"), CAText.Get("LOGIN_INPUT_PW"));
        }
        else
        {
            group_login.SetActive(false);

            // Credentials are stored before the request is sent, so they are prefilled next time
            // even when the login fails.
            CAEnc.SaveStringEnc(PREPER_KEY_EMAIL, input_ID.value);
            CAEnc.SaveStringEnc(PREPER_KEY_PW, input_PASS.value);

            CAAccount.emailId = input_ID.value;

            this.Req_Login(input_ID.value, input_PASS.value);
        }
    }

    protected bool _isNewAccount;

    PopNewAccount _pop_new_account;

    /// <summary> 정의남 단말 신규계정 생성 </summary>
    public void OnClickNewAccount(GEvent evt = null)
    {
        if (this.GetTermsNotChecks())
        { // 약관동의 필요
            return;
        }

        if (CAPlay.svr_status.status == CASvr_ServiceStatus.STATUS.stop)
        {
            Req_FirstConnection();
            return;
        }

        // Disposes any earlier account popup so that only one exists and _pop_new_account always
        // refers to the one on screen.
        if (this._pop_new_account != null)
        {
            this._pop_new_account.Dispose(this.eventManager);
        }
        this._pop_new_account = null;

        PopNewAccount pop = PopNewAccount.New(CAPlay.trans);
        this._pop_new_account = pop;

        this.eventManager.AddEventListener(pop, "OnCancel", (GEvent ev) =>
        {
            ev.currentTarget.Dispose(eventManager);
            this._pop_new_account = null;
        });
        // The popup stays open after OK; OnRecv_NewAccount disposes it only when registration
        // succeeds.
        this.eventManager.AddEventListener(pop, "OnOK", (GEvent ev) =>
        {
            if (ev.currentTarget is PopNewAccount)
            {
                PopNewAccount _pop_account = (PopNewAccount)ev.currentTarget;
                string _email = _pop_account.email;
                string _password = _pop_account.password;

                group_login.SetActive(false);

                CAEnc.SaveStringEnc(PREPER_KEY_EMAIL, _email);
                CAEnc.SaveStringEnc(PREPER_KEY_PW, _password);
                CAAccount.emailId = _email;
                this.Req_NewAccount(_email, _password);
            }
        });
    }

    /// <summary> "auth/login/" 으로 로그인시도 해서 접속되면 이 함수가 불려진다.  </summary>
    private void OnRecv_Login(CAWebResult wrlt)
    {
        // A network error only restores the UI, but a server error code also repeats the first
        // connection check to refresh the service status.
        if (wrlt.isNetworkError)
        {
            PopBasic.Alert(null, CAText.Get("LOGIN_FAILED_NETWORK_ERROR"));

            group_login.SetActive(true);
            return;
        }

        if (wrlt.ErrCode > 0)
        {
            CAToast.New(wrlt.Message, 240);

            group_login.SetActive(true);
            Req_FirstConnection();
            return;
        }

        // A reply without AUTH_LOGIN is handled like a failure: the version check is repeated and
        // the login group is shown again.
        JObject jo_auth = wrlt.result.GetObject("AUTH_LOGIN");
        if (jo_auth == null)
        {
            this.Req_FirstConnection();
            this.group_login.SetActive(true);
        }
        else
        {
            // These values form the CA-Auth header that ReadGameData sends in its next request.
            CAAccount.userId = jo_auth.To<long>("UserId");
            CAAccount.isGuest = jo_auth.To<bool>("IsGuest");
            CAAccount.accessToken = jo_auth.To<string>("AccessToken");
            StartGame(wrlt.result);
        }
    }

    public void StartGame(JObject jo)
    {
        // On a rooted device the flow ends here, with the login buttons already disposed by
        // CheckRoot.
        if (CheckRoot())
        {
            return;
        }

        CAEnc.SaveStringEnc("hasLogin", " true");

        // STATIC_DATA is searched for anywhere in the response tree and is passed to three class
        // initializers before the game config is requested.
        JObject joStatic = jo.FirstObjectInTree("STATIC_DATA");

        CACFG_Fame.InitClass(joStatic);
        CASD_Trader.InitClass(joStatic);
        CAUser.InitClass(joStatic);

        Req_GameConfig();
    }


    #region _user_GAME_CONTENTS_

    /// <summary> CDN 에서 게임에서 사용하는 JSON 파일을 받아와서 해석시킨다. </summary>
    private void Req_GameConfig()
    {
        // Runs as a coroutine so the request can be polled each frame for the timeout below.
        StartCoroutine(ReadGameData());
    }

    private IEnumerator ReadGameData()
    {
        // 게임애셋-게임데이타 데이타 다운로드 .
        Dic<string, string> headers = new();
        headers.Add("Content-Type", "application/octet-stream");
        // Combines the user ID and token with a hash sign, for example 42 and tokenX become
        // 42#tokenX.
        headers.Add("CA-Auth", CAAccount.userId + "#" + CAAccount.accessToken);

        // Passing a body makes WWW send a POST; the one-byte body only serves to do that.
        WWW www = new WWW(CAApp.url + "file/template", new byte[1], headers);

        bool b_is_need_retry = false;

        // Sums frame times, so the request is dropped after roughly 15 seconds without a reply and
        // the retry alert is shown.
        float timeOutTimer = 0;

        // yield 구문으로 통신이 완료되기 전까지 잠시 대기한다.
        while (!www.isDone)
        {
            // 타임아웃 체크
            if (timeOutTimer > 15)
            {
                b_is_need_retry = true;
                break;
            }
            timeOutTimer += Time.deltaTime;

            yield return null;
        }

        if (!www.isDone || !string.IsNullOrEmpty(www.error))
        {
            b_is_need_retry = true;
        }
        else
        {
            try
            {
                // The response is gzip data; after decoding as UTF-8, a single leading character
                // that is not an opening brace, such as a byte-order mark, is removed.
                byte[] bin = GZipStream.UncompressBuffer(www.bytes);
                string text = Encoding.UTF8.GetString(bin);
                if (text[0] != '{')
                {
                    text = text.Remove(0, 1);
                }
                // A parse or init failure anywhere in this block counts as a failed load and leads
                // to the same retry alert as a network error.
                JToken joGame = (JToken)JsonConvert.DeserializeObject(text);
                CACFG.Init(joGame);
                CAPlayConst.InitClass(joGame);
                FileDownloadFileList();
            }
            catch (Exception)
            {
                b_is_need_retry = true;
            }
        }
        // Disposed in every case, including timeout, before any retry creates a new request.
        www.Dispose();

        // 게임콘텐츠 로딩에 실패!
        if (b_is_need_retry)
        {
            var pop = PopBasic.Alert(null, CAText.Get("MSG_ERROR_CONFIG_INIT"));
            this.eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
            // OK starts the whole template request again with a new coroutine.
            this.eventManager.AddEventListener(pop, "OnOK", (GEvent ev) =>
            {
                this.Req_GameConfig();
            });
        }
    }

    /// <summary>
    /// Counts how many times OnFileDownloadAll finds files still missing; after more than five such
    /// checks it gives up.
    /// </summary>
    private int _download_all_retry_count;

    #endregion // _user_GAME_CONTENTS_

    #region _run_login has "files.txt"_

    private const string FILENAME_FILELIST = "files.txt";

    /// <summary>
    /// Set by InitGooglePlayService so that the Play Games setup runs once per instance.
    /// </summary>
    private bool _hasInited;
    public void CompleteLogin()
    {
        LoadingScene loadingScene = CA.UI.LoadingScene.New(CAPlay.trans);
        // Removes its own listener before loading the lobby scene, so the event cannot trigger a
        // second scene load.
        this.eventManager.AddEventListener(loadingScene, "OnReadyToNext", (GEvent ev) =>
        {
            if (this.eventManager != null)
            {
                this.eventManager.RemoveEventListener(ev.currentTarget);
            }

            CAScene.LoadScene("10_Lobby");
        });
    }

    string pathFileList
    {
        get
        {
            return CAPath.data_path + FILENAME_FILELIST;
        }
    }

    private void FileDownloadFileList()
    {
        // Deletes any old list first, so the existence check in OnFileDownloadFileList only passes
        // when this download has actually written a new file.
        string downloadPath = CAPath.data_path + FILENAME_FILELIST;
        if (File.Exists(downloadPath))
        {
            File.Delete(downloadPath);
        }

        // The list is fetched from the CDN root, while the files it lists are later fetched under
        // the ca/ folder.
        PopFileDownload pop_down = PopFileDownload.New(CAApp.URL_CDN, CAPath.data_path, CAPlay.trans);
        pop_down.AddFile(FILENAME_FILELIST, 0);
        this.eventManager.AddEventListener(pop_down, "OnComplete", (GEvent ev) =>
        {
            if (this.eventManager != null)
            {
                this.eventManager.RemoveEventListener(ev.currentTarget);
            }

            // The same downloader is reused for the content files; passing null makes
            // OnFileDownloadFileList parse the new list and allow the size confirmation.
            this.OnFileDownloadFileList(pop_down, null, true);
        });
        pop_down.StartDownload(true);
    }

    private void FileDownloadFileListRetry(GDownloader pop_down)
    {
        // Disposes the failed downloader before offering a retry, which downloads the list again
        // from scratch.
        pop_down.Dispose(null);

        // 파일목록을 받아오는 FILELIST 다운로드에 실패했다! 재시도.
        var pop = PopBasic.Alert(null, CAText.Get("MSG_ERROR_CONFIG_INIT"));
        this.eventManager.AddEventListener(pop, "OnOK", (GEvent ev) =>
        {
            if (this.eventManager != null)
            {
                this.eventManager.RemoveEventListener(pop);
            }
            this.FileDownloadFileList();
        });
    }

    private void OnFileDownloadFileList(GDownloader pop_down, Dic<string, long> arr_files = null, bool bDisplayConfirmPopup = true)
    {
        // A missing list after the download counts as a failure and goes to the retry alert.
        if (!File.Exists(pathFileList))
        {
            this.FileDownloadFileListRetry(pop_down);
            return;
        }

        if (arr_files == null)
        {
            arr_files = this.GetFileList();
        }

        // Switches the root to the CDN's ca/ folder for content files, so list entries are paths
        // relative to it.
        pop_down.SetUrlDownloadRoot(CAApp.URL_CDN + "ca/");
        foreach (KeyValuePair<string, long> file in arr_files)
        {
            pop_down.AddFile(file.Key, file.Value);
        }
        // On completion both references are disposed and OnFileDownloadAll rechecks the list,
        // because a finished download does not guarantee every file arrived intact.
        this.eventManager.AddEventListener(pop_down, "OnComplete", (GEvent ev) =>
        {
            if (ev.currentTarget is GDownloader)
            {
                ((GDownloader)ev.currentTarget).Dispose(eventManager);
            }

            if (pop_down != null)
            {
                pop_down.Dispose(null);
            }

            OnFileDownloadAll();
        });

        pop_down.Prepare();

        // size_total is read after Prepare; zero means nothing needs fetching, so the downloader
        // is disposed and the flow goes straight on.
        if (pop_down.size_total > 0L)
        {
            // Integer division by 1,048,576: 15,000,000 bytes gives 14 MB and asks for
            // confirmation, while 11,000,000 gives 10 MB and starts at once.
            long size_mb = pop_down.size_total / 1048576L;
            if (bDisplayConfirmPopup && size_mb > 10)
            {
                var pop = PopBasic.Alert(string.Empty, CAText.Get("MSG_CONFIRM_DOWNLOAD_CONTENTS", size_mb));
                this.eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
                this.eventManager.AddEventListener(pop, "OnOK", (GEvent evt_ok) =>
                {
                    pop_down.StartDownload(false);
                });
            }
            else
            {
                pop_down.StartDownload(false);
            }
        }
        else
        {
            pop_down.Dispose(null);

            this.OnFileDownloadAll();
        }
    }

    public List<string> WriteSafeReadAllLines(string path)
    {
        if (File.Exists(path))
        {
            // Opens with FileShare.ReadWrite so the list can be read even while another handle has
            // it open for writing; a missing file gives an empty list.
            using (var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(input))
                {
                    List<string> list = new List<string>();
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (line == null)
                        {
                            continue;
                        }
                        // Lines are trimmed and blank lines dropped, so GetFileList only sees
                        // lines with content.
                        line = line.Trim();
                        if (string.IsNullOrEmpty(line))
                        {
                            continue;
                        }
                        list.Add(line);
                    }
                    return list;
                }
            }
        }
        return new List<string>();
    }

    /// <summary>
    /// Each entry reads name*size; size 0 checks only existence. A line starting with &lt; opens a
    /// group that ends at a line starting with &gt;, and if any member is missing or the wrong
    /// size, the group's own line is queued instead of its members.
    /// </summary>
    protected Dic<string, long> GetFileList()
    {
        Dic<string, long> arr_files = new Dic<string, long>();

        List<string> arr = this.WriteSafeReadAllLines(pathFileList);

        for (int i = 0, cnt = arr.Count; i < cnt; i++)
        {
            string line = arr[i];
            CAFileInfo newFile = null;
            // For example, <pack.zip*500, a.png*10, b.png*20, > with a local b.png of 19 bytes
            // queues pack.zip with size 500 and skips both members.
            if (line.StartsWith("<"))
            {
                // check exist file_names
                for (int ii = i + 1; ii < cnt; ii++)
                {
                    string sLine = arr[ii];
                    if (sLine.StartsWith(">"))
                    {
                        break;
                    }
                    CAFileInfo fileInfo = new CAFileInfo(sLine);
                    FileInfo f = new FileInfo(CAPath.data_path + fileInfo.fileName);
                    if (!f.Exists || (fileInfo.size > 0L && f.Length != fileInfo.size))
                    {
                        string sNewLine = line.Substring(1);
                        newFile = new CAFileInfo(sNewLine);
                        break;
                    }
                }


                // move to next folder
                for (int ii = i + 1; ii < cnt; ii++)
                {
                    string sLine = arr[ii];
                    if (sLine.StartsWith(">"))
                    {
                        i = ii;
                        break;
                    }
                }
            }
            else
            {
                CAFileInfo fileInfo = new CAFileInfo(line);
                FileInfo f = new FileInfo(CAPath.data_path + fileInfo.fileName);
                if (!f.Exists || (fileInfo.size > 0 && f.Length != fileInfo.size))
                {
                    newFile = fileInfo;
                }
            }

            if (newFile == null)
            {
                continue;
            }
            // A name that appears twice keeps the size of its last entry.
            if (arr_files.ContainsKey(newFile.fileName))
            {
                arr_files[newFile.fileName] = newFile.size;
            }
            else
            {
                arr_files.Add(newFile.fileName, newFile.size);
            }
        }

        return arr_files;
    }

    /// <summary>
    /// Runs after each download round: any files still missing start another round without the size
    /// popup, and an empty result completes login.
    /// </summary>
    private void OnFileDownloadAll()
    {
        Dic<string, long> arr_files = GetFileList();
        int cnt = arr_files.Count;
        if (cnt > 0)
        {
            // Trace: checks 1 to 5 that still find files download again; the sixth shows the
            // failure alert and resets the count, and closing that alert restarts the app.
            _download_all_retry_count++;
            if (_download_all_retry_count > 5)
            {
                _download_all_retry_count = 0;
                var pop = PopBasic.Alert(string.Empty, CAText.Get("MSG_DOWNLOAD_ALL_FAILED"));
                this.eventManager.AddEventListener(pop, EVENT_DISPOSE, (GEvent evt_dispose) =>
                {
                    CAScene.RestartApp();
                });
            }
            else
            {
                PopFileDownload pop_down = CA.UI.PopFileDownload.New(CAApp.URL_CDN, CAPath.data_path, CAPlay.trans);
                this.OnFileDownloadFileList(pop_down, arr_files, false);
            }
        }
        else
        {
            this.CompleteLogin();
        }
    }

    #endregion // _run_login has "files.txt"_

    #region _GooglePlay_


    /// <summary>
    /// Parses one list line such as data/a.bin*1024 into name and size; an empty name leaves
    /// fileName null, and a missing or unreadable size becomes 0.
    /// </summary>
    class CAFileInfo
    {
        public string fileName;
        public long size;
        public CAFileInfo(string s_line)
        {
            string[] arr = s_line.Split('*');
            if (arr.Length < 1)
            {
                return;
            }

            string fileName = arr[0];
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            long size = 0;
            if (arr.Length > 1)
            {
                long.TryParse(arr[1], out size);
            }

            this.fileName = fileName;
            this.size = size;
        }
    }

    /// <summary> 구글 플레이서비스 로그인 </summary>
    private void InitGooglePlayService()
    {
        if (_hasInited)
        {
            return;
        }
        _hasInited = true;
        // Requests email, a server auth code and an ID token; the ID token is what
        // GetGoogleIdToken later reads and sends to the server.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
                // requests the email address of the player be available.
                // Will bring up a prompt for consent.
                .RequestEmail()
                .RequestServerAuthCode(false)
                .RequestIdToken()
                .Build();
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
    }

    /// <summary>
    /// Restores the login group and clears the info text; signing out is optional, and any
    /// exception it throws is ignored so the UI is still restored.
    /// </summary>
    private void CancelLoginPlayform(bool bSignOut = true)
    {
        group_login.ActiveOn();
        btn_cancel_login_platform.ActiveOff();
        GNGUI.SetText(lb_info, string.Empty);

        if (bSignOut)
        {
            try
            {
                PlayGamesPlatform.Instance.SignOut();
            }
            catch
            {

            }
        }
    }

    private void GooglePlayServiceSignIn(bool bFirstTry = true)
    {
        this.InitGooglePlayService();

        // Without Play Games support, an install prompt is shown and the UI is restored without
        // signing out, since no sign-in took place.
        if (!GooglePlayGames.OurUtils.PlatformUtils.Supported)
        {
            var pop = PopBasic.Confirm(string.Empty, CAText.Get("MSG_NEED_GOOGLE_PLAY"), CAText.Get("TEXT_INSTALL"));
            this.eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
            this.eventManager.AddEventListener(pop, "OnYes", (GEvent ev) =>
            {
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.google.android.play.games");
            });

            this.CancelLoginPlayform(false);
            return;
        }

        // A token kept from an earlier sign-in is sent again straight away, skipping
        // authentication and token polling.
        if (!string.IsNullOrEmpty(this._idTokenGoogle))
        {
            this.OnRecvTokenGoogle();
            return;
        }

        try
        {
            GNGUI.SetText(this.lb_info, CAText.Get("TEXT_PROC_LOGIN_WITH_GOOGLE"));
            this.btn_cancel_login_platform.ActiveOn();
            // Success clears stacked alerts and starts token polling; failure shows code C1004,
            // signs out and logs the platform's message.
            Social.localUser.Authenticate((success, s) =>
            {
                GNGUI.SetText(this.lb_info, string.Empty);
                this.btn_cancel_login_platform.ActiveOff();
                if (success)
                {
                    CAToast.New(CAText.Get("TEXT_SUCCESS_LOGIN_WITH_GOOGLE"), 240);
                    this.ClearPopsAlert();
                    StartCoroutine(GetGoogleIdToken());
                }
                else
                {
                    PopBasic.Alert(null, CAText.Get("MSG_LOGIN_FAILED_GOOGLE", "(C1004)"));
                    CancelLoginPlayform();
                    Debug.Log("Zenbenia." + s);
                }
            });
        }
        catch
        {
            // C1001 covers exceptions thrown while starting authentication, as opposed to the
            // failed-result path inside the callback.
            PopBasic.Alert(null, CAText.Get("MSG_LOGIN_FAILED_GOOGLE", "(C1001)"));
            this.CancelLoginPlayform(true);
        }
    }

    private IEnumerator GetGoogleIdToken()
    {
        // Polls once per frame for up to 599 frames; the local user's token is tried first, then
        // the platform instance's, and the loop stops at the first non-empty one.
        for (int i_cnt = 1; i_cnt < 600; i_cnt++)
        {
            if (Social.localUser is PlayGamesLocalUser)
            {
                this._idTokenGoogle = ((PlayGamesLocalUser)Social.localUser).GetIdToken();
            }
            else
            {
                this._idTokenGoogle = string.Empty;
            }

            if (string.IsNullOrEmpty(this._idTokenGoogle))
            {
                this._idTokenGoogle = PlayGamesPlatform.Instance.GetIdToken();
            }

            if (!string.IsNullOrEmpty(this._idTokenGoogle))
            {
                break;
            }
            yield return null;
        }

        this.OnRecvTokenGoogle();
        yield return null;
    }

    private void OnRecvTokenGoogle()
    {
        // An empty token after polling shows code C1002 and signs out so the player can try again.
        if (string.IsNullOrEmpty(this._idTokenGoogle))
        {
            PopBasic.Alert(null, CAText.Get("MSG_LOGIN_FAILED_GOOGLE", "(C1002)"));
            CancelLoginPlayform(true);
            return;
        }

        Req_Login_Google(this._idTokenGoogle);
    }
    #endregion // _GooglePlay_

    private void Req_Login_Google(string access_token)
    {
        // Sends the Google ID token as the id field to auth/login/2; the reply goes to the same
        // handler as the ID login.
        Newtonsoft.Json.Linq.JObject link = CANet.NewClientReq();
        link.Add("id", access_token);

        CAPlay.net.Request("auth/login/2", link, CANet.REQ.LOGIN_AUTH_LOGIN, true, false)
            .Add(this.OnRecv_Login);
    }

    // /auth/register/1
    private void Req_NewAccount(string email, string pw, string betaKey = null)
    {
        // Same body shape as Req_Login but without the market field; the reply is handled by
        // OnRecv_NewAccount.
        Newtonsoft.Json.Linq.JObject link = CANet.NewClientReq();
        link.Add("id", email);
        link.Add("pw", pw);

        CAPlay.net.Request("auth/register/1", link, CANet.REQ.LOGIN_AUTH_NEW_ACCOUNT, true, false)
            .Add(this.OnRecv_NewAccount);
    }

    private void OnRecv_NewAccount(CAWebResult wrlt)
    {
        // Each failure shows an alert, shows the login group again and repeats the first
        // connection check, while the account popup stays open for another try.
        if (wrlt.isNetworkError)
        {
            PopBasic.Alert(null, CAText.Get("NEWACCOUNT_FAILED_NETWORK_ERROR"));

            group_login.SetActive(true);
            Req_FirstConnection();
            return;
        }

        if (wrlt.ErrCode > 0)
        {
            PopBasic.Alert(null, wrlt.Message);

            group_login.SetActive(true);
            Req_FirstConnection();
            return;
        }

        JObject jo_auth = wrlt.result.GetObject("AUTH_REGISTER");
        if (jo_auth == null)
        {
            PopBasic.Alert(null, CAText.Get("NEWACCOUNT_FAILED_NETWORK_ERROR"));

            group_login.SetActive(true);
            Req_FirstConnection();
        }
        else
        {
            // On success the popup is closed and the account is stored, but StartGame waits until
            // the player confirms the success alert.
            if (this._pop_new_account != null)
            {
                this._pop_new_account.Dispose(this.eventManager);
                this._pop_new_account = null;
            }
            CAAccount.userId = jo_auth.To<long>("UserId");
            CAAccount.isGuest = jo_auth.To<bool>("IsGuest");
            CAAccount.accessToken = jo_auth.To<string>("AccessToken");
            this._isNewAccount = true;
            var pop = PopBasic.Alert(null, CAText.Get("NEWACCOUNT_SUCCESS"));
            this.eventManager.AddEventListener(pop, "OnOK", (GEvent ev) =>
            {
                if (this.eventManager != null)
                {
                    this.eventManager.RemoveEventListener(pop);
                }
                this.StartGame(wrlt.result);
            });
        }
    }

    private void Req_Login(string email, string pw)
    {
        // Only the ID login adds the market field to its auth request; Google login and
        // registration do not.
        Newtonsoft.Json.Linq.JObject link = CANet.NewClientReq();
        link.Add("id", email);
        link.Add("pw", pw);
        link.Add("market", CAApp.MarketName);

        CAPlay.net.Request("auth/login/1", link, CANet.REQ.LOGIN_AUTH_LOGIN, true, false)
            .Add(this.OnRecv_Login);
    }
}
