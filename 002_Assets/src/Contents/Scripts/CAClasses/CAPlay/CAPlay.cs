/*
 * Keeps game-wide state in static members. The first read of trans, net, snd, fms or rsc creates a
 * persistent root GameObject that carries the network, sound, push, resource, back-button and
 * camera components, so no separate init call is needed. It also holds the current user, the act
 * about to start, a queue of act rewards not yet shown, and a stack of back-button targets. User
 * lookups forward to CAUser and return null or 0 while no user exists. ResetUser disposes the user
 * and clears the per-user queues, so a later InitUser starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;

using Zenbenia.Util;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Unity.Platform;
using Zenbenia.Unity.Sound;

using CaGameLib;

using CA.Service;
using CA.ServerData;

namespace CA {

/// <summary>
/// 실행중인 게임 : 통신, 유저, 리소스, 사운드, 해븐.
/// 씬이 바뀌어도 남는 UI 루트(trans)에 통신/사운드/푸시/리소스 컴포넌트를 붙여 둔다.
/// </summary>
public static class CAPlay {

    /// <summary>
    /// Event name sent through instance whenever preparedAct is set to a non-null value.
    /// </summary>
    public const string EVENT_ACT_START = "OnActStart";

    /// <summary> 서버 시간 문자열 형식 </summary>
    private static readonly string[] FORMAT_SERVER_TIME = new string[] {
        "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.fffZ", "yyyy-MM-dd HH:mm:ss.fff",
    };

    #region 루트

    /// <summary>
    /// Unity's overloaded != null also treats a destroyed object as null, so a destroyed root is
    /// rebuilt with fresh components on the next access.
    /// </summary>
    private static GameObject __go_root;

    /// <summary> 씬이 바뀌어도 남는 UI 루트 </summary>
    public static Transform trans {
        get {
            InitRoot();
            return __go_root.transform;
        }
    }

    /// <summary>
    /// Assigns the component fields only here. DontDestroyOnLoad keeps the root and its components
    /// alive across scene loads.
    /// </summary>
    private static void InitRoot() {
        if (__go_root != null) {
            return;
        }
        __go_root = new GameObject("CAPlay");
        UnityEngine.Object.DontDestroyOnLoad(__go_root);

        __net = __go_root.AddComponent<CANet>();
        __snd = __go_root.AddComponent<GSoundManager>();
        // Set right after AddComponent, so anything reaching the sound manager through snd already
        // sees this path.
        __snd.defaultPath = CAPath.data_path; // 소리 파일은 CDN 에서 받아둔 곳에서 읽는다.
        __fms = __go_root.AddComponent<GGoogleFireBase>();
        __rsc = __go_root.AddComponent<CAResourceManager>();
        __go_root.AddComponent<CAPlayBackButton>();
        __go_root.AddComponent<Camera>(); // UI 카메라 (팝업, 컨텍스트의 위치 변환)
    }

    /// <summary>
    /// Filled only by InitRoot. Read them through the properties below so the root is created
    /// first.
    /// </summary>
    private static CANet __net;
    private static GSoundManager __snd;
    private static GGoogleFireBase __fms;
    private static CAResourceManager __rsc;

    /// <summary> 서버 통신 </summary>
    public static CANet net { get { InitRoot(); return __net; } }

    /// <summary> 사운드 </summary>
    public static GSoundManager snd { get { InitRoot(); return __snd; } }

    /// <summary> 푸시 메시지 (토큰) </summary>
    public static GGoogleFireBase fms { get { InitRoot(); return __fms; } }

    /// <summary> 텍스쳐, 스파인 리소스 </summary>
    public static CAResourceManager rsc { get { InitRoot(); return __rsc; } }

    /// <summary> 게임 전체 이벤트 (OnActStart) </summary>
    public static readonly EventDispatcher instance = new EventDispatcher();

    /// <summary> 서버 점검 상태 </summary>
    public static readonly CASvr_ServiceStatus svr_status = new CASvr_ServiceStatus();

    /// <summary>
    /// One instance shared by every caller. System.Random is not thread-safe.
    /// </summary>
    public static readonly System.Random random = new System.Random();

    #endregion

    #region 유저

    /// <summary>
    /// Set only by InitUser and cleared only by ResetUser.
    /// </summary>
    public static CAUser user { get; private set; }

    /// <summary>
    /// Calling this again keeps the existing user rather than replacing it.
    /// </summary>
    public static void InitUser() {
        if (user == null) {
            user = new CAUser();
        }
    }

    /// <summary>
    /// Disposes the user first, then drops rewards, the prepared act and back-button targets, so
    /// nothing from the previous user carries over. _preparedAct is cleared directly, which skips
    /// the setter, so no event fires. lastActType is left unchanged.
    /// </summary>
    public static void ResetUser() {
        if (user != null) {
            user.Dispose(null);
        }
        user = null;
        __rewards.Clear();
        _preparedAct = null;
        __back_buttons.Clear();
    }

    /// <summary>
    /// Returns 0 while no user exists.
    /// </summary>
    public static long view_haven_Id { get { return user != null ? user.view_haven_Id : 0; } }
    public static CAHaven view_haven { get { return user != null ? user.view_haven : null; } }

    public static CAHaven GetHaven(long Id_Haven) {
        return user != null ? user.GetHaven(Id_Haven) : null;
    }

    /// <summary>
    /// l_id_haven is passed through unchanged, and CAUser decides what the default 0 means.
    /// </summary>
    public static CAUO_Agent GetAgent(long l_id, long l_id_haven = 0) {
        return user != null ? user.GetAgent(l_id, l_id_haven) : null;
    }

    public static CAUO_Building GetBuild(long l_id, long l_id_haven = 0) {
        return user != null ? user.GetBuilding(l_id, l_id_haven) : null;
    }

    public static CAUO_Gladia GetGladia(long l_id, long l_id_haven = 0) {
        return user != null ? user.GetGladia(l_id, l_id_haven) : null;
    }

    public static CAUO_Item GetItem(long l_id, long l_id_haven = 0) {
        return user != null ? user.GetItem(l_id, l_id_haven) : null;
    }

    public static CAUO_Ship GetShip(long l_id, long l_id_haven = 0) {
        return user != null ? user.GetShip(l_id, l_id_haven) : null;
    }

    public static CAOP_Acting GetActing(long l_Id_Act) {
        return user != null ? user.GetActing(l_Id_Act) : null;
    }

    public static CAOP_Transport GetTransport(long l_Id_Act) {
        return user != null ? user.GetTransport(l_Id_Act) : null;
    }

    /// <summary>
    /// Returns null, not an empty list, when no user exists.
    /// </summary>
    public static List<CAUO> GetObject(List<CATIDID> arr) {
        return user != null ? user.GetObject(arr) : null;
    }

    public static int GetQuestClearCount(string tid) {
        return user != null ? user.GetQuestClearCount(tid) : 0;
    }

    #endregion

    #region 액트

    /// <summary>
    /// Writing through preparedAct also dispatches the start event. Writing this field directly
    /// does not.
    /// </summary>
    private static CASD_ActEnter _preparedAct;

    /// <summary> 시작할 액트. 넣으면 "OnActStart" 를 보낸다. </summary>
    public static CASD_ActEnter preparedAct {
        get { return _preparedAct; }
        set {
            _preparedAct = value;
            // Setting null only clears the act. No event fires and lastActType keeps the previous
            // type.
            if (value != null) {
                lastActType = value.act_type;
                // The field is assigned before dispatch, so listeners reading preparedAct see the
                // new act.
                instance.dispatchEvent(new GEvent<CASD_ActEnter>(EVENT_ACT_START, value));
            }
        }
    }

    public static long preparedActID { get { return _preparedAct != null ? _preparedAct.actID : 0; } }
    public static string preparedActTID { get { return _preparedAct != null ? _preparedAct.tid : null; } }

    /// <summary> 마지막으로 시작한 액트의 종류 </summary>
    public static CASD_ActEnter.ACT_TYPE lastActType { get; private set; }

    /// <summary>
    /// FIFO queue: ParseActResult fills it, GetNextReward drains it one item at a time, and
    /// ResetUser empties it.
    /// </summary>
    private static readonly Queue<CaGameLib.UTIL.ServerData.CASD_ActResult> __rewards = new Queue<CaGameLib.UTIL.ServerData.CASD_ActResult>();

    /// <summary> 아직 보여주지 않은 액트 보상. 없으면 null </summary>
    public static CaGameLib.UTIL.ServerData.CASD_ActResult GetNextReward() {
        return __rewards.Count > 0 ? __rewards.Dequeue() : null;
    }

    /// <summary> 응답에 실린 액트 결과(ACT_PLAY_RESULT)를 보상 목록에 넣는다 </summary>
    public static void ParseActResult(JObject result) {
        // Searches the whole response tree for tokens named after the enum value. Each object
        // token becomes one queued reward in the order found, and tokens that are not objects are
        // skipped.
        List<JToken> arr = result.FindTokensInTree(GString.EnumToString(CONSTANT.PACKET_CODE.ACT_PLAY_RESULT));
        for (int i = 0; i < arr.Count; i++) {
            if (arr[i].Type == JTokenType.Object) {
                __rewards.Enqueue(new CaGameLib.UTIL.ServerData.CASD_ActResult(arr[i]));
            }
        }
    }

    #endregion

    #region 서버 시간

    /// <summary> 현재 서버 시간 (UTC) </summary>
    public static DateTime server_time { get { return DateTime.UtcNow; } }

    /// <summary> 서버 시간 문자열 (UTC) </summary>
    public static DateTime ParseServerTime(string s) {
        // Null or empty input gives DateTime.MinValue, the same result as an unparsable string.
        if (string.IsNullOrEmpty(s)) {
            return DateTime.MinValue;
        }
        DateTime dt;
        // Tries the exact formats first. AssumeUniversal reads a string without a zone as UTC, and
        // AdjustToUniversal returns it with Kind Utc.
        if (DateTime.TryParseExact(s, FORMAT_SERVER_TIME, CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt)) {
            return dt;
        }
        // Fallback for other shapes, for example one carrying an offset, which is converted to
        // UTC.
        if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt)) {
            return dt;
        }
        return DateTime.MinValue;
    }

    /// <summary> 값이 바뀌면 true </summary>
    public static bool ParseServerTime(ref DateTime dt, JToken tx, string attribname) {
        // A missing or unparsable value becomes MinValue, so a time that was set and then removed
        // also counts as a change.
        DateTime dt_new = ParseServerTime(GJSConvert.ToString(tx, attribname));
        if (dt_new == dt) {
            return false;
        }
        dt = dt_new;
        return true;
    }

    /// <summary> 값이 있는지를 has 에 넣는다. 값이 바뀌면 true </summary>
    public static bool ParseServerTime(ref bool has, ref DateTime dt, JToken tx, string attribname) {
        // has only reflects whether a non-empty string is present, not whether it parsed.
        has = !string.IsNullOrEmpty(GJSConvert.ToString(tx, attribname));
        return ParseServerTime(ref dt, tx, attribname);
    }

    /// <summary> 서버 시간 기준 남은 초 </summary>
    public static int GetRemainSecServerTime(DateTime dt) {
        // Rounds up, so 2.1 seconds left gives 3. A time already past, or MinValue, gives 0.
        double sec = (dt - server_time).TotalSeconds;
        return sec > 0 ? (int)Math.Ceiling(sec) : 0;
    }

    #endregion

    #region 백버튼

    /// <summary>
    /// Used as a stack: the last element is the top.
    /// </summary>
    private static readonly List<IBackButton> __back_buttons = new List<IBackButton>();

    /// <summary> 단말의 뒤로 버튼을 받을 대상. 나중에 등록된 것부터 받는다. </summary>
    public static void RegistIBackButton(IBackButton target) {
        // Removing first moves a re-registered target to the top instead of adding a duplicate.
        __back_buttons.Remove(target);
        __back_buttons.Add(target);
    }

    /// <summary>
    /// Walks down from the top and removes every entry it visits, including the one that handles
    /// the press. Each registration therefore gets at most one press. Disposed entries, or entries
    /// that are not GMonoBehaviour, are dropped and the next one is tried.
    /// </summary>
    private static void OnBackButton() {
        for (int i = __back_buttons.Count - 1; i >= 0; i--) {
            GMonoBehaviour gm = __back_buttons[i] as GMonoBehaviour;
            __back_buttons.RemoveAt(i);
            if (gm == null || gm.isDisposed) {
                continue;
            }
            ((IBackButton)gm).OnBackButton();
            return;
        }
    }

    /// <summary> 뒤로 버튼 입력 </summary>
    private class CAPlayBackButton : GMonoBehaviour {
        /// <summary>
        /// Polled every frame on the persistent root. In Unity, the Android back key arrives as
        /// KeyCode.Escape.
        /// </summary>
        public override void Update() {
            base.Update();
            if (Input.GetKeyDown(KeyCode.Escape)) {
                OnBackButton();
            }
        }
    }

    #endregion
}

}
