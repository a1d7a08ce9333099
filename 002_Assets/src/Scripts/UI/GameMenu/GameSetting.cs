/*
 * A settings panel that edits the sound volumes and three push notification toggles held in
 * CAGameSetting. A touch on the SFX or BGM bar turns the touch x position into a volume from 0 to
 * 1, and button clicks flip the push flags. Every change goes through ApplyAndRefresh, which saves
 * the settings and then redraws the bar widths and the on/off indicators. Load draws the current
 * values and asks the server for the push flags, which arrive as a bit mask and overwrite the
 * local ones. Dispose sends the current flags back in the same mask layout.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Json;
using CaGameLib;
using Zenbenia.Util;

namespace CA.UI.GameMenu
{
public class GameSetting : GMonoBehaviour
{
    /// <summary>
    /// Width of a volume bar at full volume. The touch mapping treats the bar as centred, so x runs
    /// from -W_VOLUME/2 to +W_VOLUME/2.
    /// </summary>
    private const float W_VOLUME = 263;
    //----------------------------------------------------------------------------------------------------------------------------Inspector
    public GMonoBehaviour go_sfx;
    public UITexture tx_sfx;
    public GMonoBehaviour go_bgm;
    public UITexture tx_bgm;

    public CAButton btn_push;
    public CAButton btn_push_night;
    public CAButton btn_push_raid;

    /// <summary>
    /// Index 0 holds the object shown when the option is on; index 1 holds the one shown when it is
    /// off.
    /// </summary>
    public GameObject[] go_push = new GameObject[2];
    public GameObject[] go_push_night = new GameObject[2];
    public GameObject[] go_push_raid = new GameObject[2];

    //----------------------------------------------------------------------------------------------------------------------------Override
    public override void Dispose(EventManager evtm = null)
    {
        base.Dispose(evtm);
        // Push flags go to the server only when the panel is disposed, not on each toggle.
        this.ReqSavePushSetting();
    }
    public override void Awake()
    {
        base.Awake();
        go_sfx.areaGTouch = new GScreenArea(300, 80, -150, 40);
        go_bgm.areaGTouch = new GScreenArea(300, 80, -150, 40);

        eventManager.AddEventListener(go_sfx, "OnGTouchUp", OnTouchSFX);
        eventManager.AddEventListener(go_bgm, "OnGTouchUp", OnTouchBGM);

        eventManager.AddEventListener(btn_push, EVENT_CLICK, OnClickPush);
        eventManager.AddEventListener(btn_push_night, EVENT_CLICK, OnClickPushNight);
        eventManager.AddEventListener(btn_push_raid, EVENT_CLICK, OnClickPushRaid);

    }
    //----------------------------------------------------------------------------------------------------------------------------Functions
    private void ApplyAndRefresh()
    {
        // Saves first and redraws afterwards, so the redraw reads the values just stored.
        CAGameSetting.Save(bApply:true);
        Refresh();
    }

    private void Refresh()
    {
        // The width scales with volume and is capped at W_VOLUME. For example, volume 0.5 gives
        // 131.5, which is truncated to 131. At volume 0 the bar is hidden entirely.
        float f = Math.Min(W_VOLUME, W_VOLUME * CAGameSetting.volume_sfx);
        tx_sfx.width = (int)f;
        GUnity.SetActive(tx_sfx, CAGameSetting.volume_sfx > 0);

        f = Math.Min(W_VOLUME, W_VOLUME * CAGameSetting.volume_bgm);
        tx_bgm.width = (int)f;
        GUnity.SetActive(tx_bgm, CAGameSetting.volume_bgm > 0);

        // Whenever master push is off, the night and raid flags are cleared here before their
        // indicators are drawn, so both show as off.
        SetPush(CAGameSetting.isUsePush);
        if (!CAGameSetting.isUsePush) CAGameSetting.isUsePushNight = false;
        if (!CAGameSetting.isUsePush) CAGameSetting.isUsePushRaid = false;
        SetPushNight(CAGameSetting.isUsePushNight);
        SetPushRaid(CAGameSetting.isUsePushRaid);
    }

    //----------------------------------------------------------------------------------------------------------------------------Func
    private void OnTouchBGM(GEvent evt)
    {
        if(go_bgm == null || go_bgm.areaGTouch == null)
        {
            return;
        }
        Vector2 v = evt.GetValue<Vector2>();
        // Maps touch x to volume: x = -131.5 gives 0, x = 0 gives 0.5 and x = 131.5 gives 1.
        // Touches past either edge are clamped into the range 0 to 1.
        float f = (v.x + W_VOLUME / 2) / W_VOLUME;
        CAGameSetting.volume_bgm = Math.Min(Math.Max(f, 0), 1);
        ApplyAndRefresh();
    }

    private void OnTouchSFX(GEvent evt)
    {
        if (go_sfx == null || go_sfx.areaGTouch == null)
        {
            return;
        }
        Vector2 v = evt.GetValue<Vector2>();
        float f = (v.x + W_VOLUME / 2) / W_VOLUME;
        // Uses the same centred mapping and clamping as the BGM bar.
        CAGameSetting.volume_sfx = Math.Min(Math.Max(f, 0), 1);
        ApplyAndRefresh();
    }

    private void OnClickPush(GEvent evt)
    {
        CAGameSetting.isUsePush = !CAGameSetting.isUsePush;
        // Turning master push on also turns night push back on. Raid keeps whatever value it had,
        // which Refresh clears while push is off.
        if(CAGameSetting.isUsePush) CAGameSetting.isUsePushNight = true;
        ApplyAndRefresh();
    }

    private void OnClickPushNight(GEvent evt)
    {
        // Night push can only be toggled while master push is on.
        if (!CAGameSetting.isUsePush) return;
        CAGameSetting.isUsePushNight = !CAGameSetting.isUsePushNight;
        ApplyAndRefresh();
    }

    private void OnClickPushRaid(GEvent evt)
    {
        // Raid push is likewise locked while master push is off.
        if (!CAGameSetting.isUsePush) return;
        CAGameSetting.isUsePushRaid = !CAGameSetting.isUsePushRaid;
        ApplyAndRefresh();
    }


    //----------------------------------------------------------------------------------------------------------------------------External Functions
    //----------------------------------------------Start
    public void Load()
    {
        Refresh();
        ReqLoadPushSetting();
    }

    public void SetPush(bool b)
    {
        // Each indicator array is expected to hold two entries, in the on/off order described for
        // go_push.
        if(go_push == null)
        {
            return;
        }
        if (b)
        {
            GUnity.ActiveOn(go_push[0]);
            GUnity.ActiveOff(go_push[1]);
        }
        else
        {
            GUnity.ActiveOff(go_push[0]);
            GUnity.ActiveOn(go_push[1]);
        }
    }
    public void SetPushNight(bool b)
    {
        if (go_push_night == null)
        {
            return;
        }
        if (b)
        {
            GUnity.ActiveOn(go_push_night[0]);
            GUnity.ActiveOff(go_push_night[1]);
        }
        else
        {
            GUnity.ActiveOff(go_push_night[0]);
            GUnity.ActiveOn(go_push_night[1]);
        }
    }
    public void SetPushRaid(bool b)
    {
        if (go_push_raid == null)
        {
            return;
        }
        if (b)
        {
            GUnity.ActiveOn(go_push_raid[0]);
            GUnity.ActiveOff(go_push_raid[1]);
        }
        else
        {
            GUnity.ActiveOff(go_push_raid[0]);
            GUnity.ActiveOn(go_push_raid[1]);
        }
    }
    private void ReqSavePushSetting()
    {
        JObject jo = CANet.NewClientReq();
        int i = 0;
        // Mask layout is 1 for master, 2 for night and 4 for raid. For example, push and raid on
        // with night off gives 5.
        if (CAGameSetting.isUsePush) i |= 1;
        if (CAGameSetting.isUsePushNight) i |= 2;
        if (CAGameSetting.isUsePushRaid) i |= 4;
        jo.Add("enabled", i);
        CAPlay.net.Request("user/push/set", jo, CANet.REQ.USER_GAMESETTING_PUSH_SAVE, false, true);
    }

    private void ReqLoadPushSetting()
    {
        JObject jo = CANet.NewClientReq();
        CAPlay.net.Request("user/push/info", jo, CANet.REQ.USER_GAMESETTING_PUSH_LOAD, false, true).
            Add(wrlt => {
                // If the Push_Info token is missing, the local settings are left unchanged.
                JToken jt = GJSConvert.FirstTokenInTree(wrlt.result, CONSTANT.PACKET_CODE.Push_Info.ToString());
                if (jt == null) return;
                int i = GJSConvert.ToInt32(jt);
                // Positions 0, 1 and 2 are read, matching the 1, 2 and 4 mask that
                // ReqSavePushSetting writes.
                CAGameSetting.isUsePush = GBitFlag.Get(i, 0);
                CAGameSetting.isUsePushNight = GBitFlag.Get(i, 1);
                CAGameSetting.isUsePushRaid = GBitFlag.Get(i, 2);
                ApplyAndRefresh();
            });
    }



}
}
