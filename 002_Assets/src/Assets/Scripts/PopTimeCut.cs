/*
 * Shows a popup that offers two ways to pay a time cost: spheres or time points. It tells its
 * listener which one was chosen by dispatching an event, then closes itself. New builds the popup
 * from its prefab, fills its labels through Init and brings it to the front. Awake wires the four
 * buttons. Init stores the two costs that the click handlers later check against the user's
 * current balances.
 */
using CA;
using CA.UI;
using Zenbenia.Unity;

public class PopTimeCut : GMonoBehaviour
{
    private const string PREFAB = "UICommon/Popup/PopTimeCut";
    /// <summary>
    /// Dispatched only after the user answers yes in the follow-up confirm dialog.
    /// </summary>
    public const string EVENT_USE_SPHERE = "OnUseSphere";
    /// <summary>
    /// Dispatched only when the time point cost is not negative and the user's balance covers it.
    /// </summary>
    public const string EVENT_USE_TIMEPOINT = "OnUseTimePoint";

    public UILabel lb_title;
    public UILabel lb_text;
    public UILabel lb_sphere_need;
    public UILabel lb_sphere_have;
    public UILabel lb_timePoint_need;
    public UILabel lb_timePoint_have;
    public UILabel lb_cannot_use_timePoint;
    public CAButton btn_use_sphere;
    public CAButton btn_use_timePoint;
    public CAButton btn_close;
    public CAButton btn_close_top;

    private int _need_sphere;
    /// <summary>
    /// A negative value marks time points as unusable for this popup.
    /// </summary>
    private int _need_timepoint;

    public static PopTimeCut New(string s_title, string s_text, int i_sphere, int i_timepoint)
    {
        PopTimeCut popup = GMonoBehaviour.New<PopTimeCut>(PREFAB, CAPlay.trans, null);
        popup.Init(s_title, s_text, i_sphere, i_timepoint);
        GNGUI.BringForward(popup, true);
        return popup;
    }

    public override void Awake()
    {
        base.Awake();
        eventManager.AddEventListener(btn_close, EVENT_CLICK, new GEvent.EventFunction(ev => { Dispose(null); }));
        eventManager.AddEventListener(btn_close_top, EVENT_CLICK, new GEvent.EventFunction(ev => { Dispose(null); }));
        eventManager.AddEventListener(btn_use_sphere, EVENT_CLICK, new GEvent.EventFunction(OnClickUseSphere));
        eventManager.AddEventListener(btn_use_timePoint, EVENT_CLICK, new GEvent.EventFunction(OnClickUseTimePoint));
    }

    public void Init(string s_title, string s_text, int i_sphere, int i_timepoint)
    {
        _need_sphere = i_sphere;
        _need_timepoint = i_timepoint;

        GNGUI.SetText(lb_title, s_title);
        GNGUI.SetText(lb_text, s_text);
        GNGUI.SetText(lb_sphere_need, (object)i_sphere);
        GNGUI.SetText(lb_sphere_have, "/" + CAPlay.user.Sphere);
        // Clamped so that a negative cost such as -1 shows as 0, while the cannot-use label
        // explains why.
        GNGUI.SetText(lb_timePoint_need, (object)System.Math.Max(i_timepoint, 0));
        GNGUI.SetText(lb_timePoint_have, "/" + CAPlay.user.TimePoint);

        // A negative time point cost means time points cannot be used.
        GUnity.SetActive(lb_cannot_use_timePoint, i_timepoint < 0);
    }

    private void OnClickUseTimePoint(GEvent evt)
    {
        // Time points are unusable, so the click does nothing and the popup stays open.
        if (_need_timepoint < 0)
        {
            return;
        }

        // Example: a cost of 30 with a balance of 20 shows an alert quoting both numbers and
        // leaves the popup open.
        if (CAPlay.user.TimePoint < _need_timepoint)
        {
            PopBasic.Alert(
                CAText.Get("TITLE_NOT_ENOUGH_TIMEPOINT"),
                CAText.Get("MSG_NOT_ENOUGH_TIMEPOINT", _need_timepoint, CAPlay.user.TimePoint),
                null, null);
            return;
        }

        // The event goes out before Dispose, so listeners are notified while the popup still
        // exists.
        dispatchEvent(EVENT_USE_TIMEPOINT);
        Dispose(null);
    }

    private void OnClickUseSphere(GEvent evt)
    {
        // A true result from CheckCash returns early with no confirm dialog, and the popup stays
        // open.
        if (CAUIUtil.CheckCash(_need_sphere, string.Empty))
        {
            return;
        }

        PopBasic confirm = PopBasic.Confirm(null, CAText.Get("CONFIRM_TIME_CUT_SPHERE", _need_sphere), null, null, null);
        // Declining the confirm dialog leaves this popup open with no event sent.
        confirm.addEventListener("OnYes", new GEvent.EventFunction(evtYes =>
        {
            dispatchEvent(EVENT_USE_SPHERE);
            Dispose(null);
        }));
    }
}
