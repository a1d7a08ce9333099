/*
 * Drives the strategy screen: once the player is logged in, it fetches the viewed haven's data,
 * retries on failure, and then takes one of three paths. The opening tutorial runs if its quest is
 * uncleared, entry dialogs play if matching scripts exist, and otherwise the UI and haven display
 * are built. After the haven display reports it is set, the loading screen is dismissed, a
 * disaster sequence plays, and only then is the UI shown and initialised. Moving to another haven
 * tears down the UI and display and reruns the same load path. An act-start event from CAPlay
 * clears every listener and hands off to the act scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Zenbenia;
using Zenbenia.Unity;
using static Zenbenia.Unity.GEvent;

using CA;
using CA.Library;
using CA.Service;
using CA.UI;
using CA.ServerData;
using CA.UI.Talk;
using CA.Sim;
using CA.Sys;

/// <summary>
/// 시뮬 전략화면
/// </summary>

public class SimMain : GMonoBehaviour
{
  /// <summary>
  /// Handed to the haven display's Init in Init.
  /// </summary>
  [SerializeField]
  public Camera camera_haven;
  /// <summary>
  /// Parent transform for the UI prefab created in Init.
  /// </summary>
  public UIRoot root_ui;
  /// <summary>
  /// Parent transform for the haven display object created in Init.
  /// </summary>
  public UIRoot root_haven;

  private CAUISim _ui;
  private CAHavenDisplay _haven;

  /// <summary>
  /// Counts failed haven-info requests. It is reset only in Start, so failures add up across
  /// retries and haven moves.
  /// </summary>
  int _count_try_haven_info;
  public override void Awake()
  {
    // A logged-out player is sent to the login scene, and the music is left untouched.
    if (!CAAccount.isLogin)
    {
      CAScene.LoadScene("00_LogIn");
      return;
    }

    CAPlay.snd.BGMStop(true, true);
  }

  public override void Start()
  {
    _count_try_haven_info = 0;

    // Stays registered until OnActStarted removes every listener.
    eventManager.AddEventListener(CAPlay.instance, "OnActStart", OnActStarted);

    LoadHavenInfo(CAPlay.user.view_haven_Id);
  }

  void LoadHavenInfo(long l_id_haven)
  {
    CAPlay.net.Req_Haven_Info_full(l_id_haven).Add(OnRecvHavenInfo);
  }

  /// <summary>
  /// 해븐 정보 
  /// </summary>
  /// <param name="wrlt"></param>
  void OnRecvHavenInfo(CAWebResult wrlt)
  {
    // 에러: 네트워크, 기타
    if (wrlt.isNetworkError || wrlt.ErrCode > 0)
    {
      // 에러 팝업
      _count_try_haven_info++;

      // The sixth failure ends retrying and restarts the app instead of showing another popup.
      if (_count_try_haven_info > 5)
      {
        if (LoadingScene.instance != null)
        {
          LoadingScene.instance.Hide(true);
        }

        CAScene.RestartApp();
        return;
      }

      var pop = PopBasic.Alert(null, CAText.Get("MSG_ERROR_NETWORK_RETRY", wrlt.Message));
      eventManager.AddEventListener(pop, "OnOK", (GEvent ev) =>
      {
        if (eventManager != null)
        {
          eventManager.RemoveEventListener(pop);
        }

        // Retries with the stored view id rather than the original argument; OnHavenMove updates
        // that id before loading, so both match.
        CAPlay.net.Req_Haven_Info_full(CAPlay.user.view_haven_Id).Add(OnRecvHavenInfo);
      });
      return;
    }

    if (LoadingScene.instance != null)
    {
      LoadingScene.instance.SetPer(80);
    }

    // 튜토리얼 미완료 체크
    if (CheckOpeningNotClear())
    {
      return;
    }

    // Entry dialogs run only if the user has a script for sim_enter or none.
    CASD_Script sct_enter = CAPlay.user.scripts.Find((CASD_Script sct)=> 
    {
      return sct.Menu == CASD_Script.MENU.sim_enter || sct.Menu == CASD_Script.MENU.none;
    });
    if(sct_enter != null)
    {
      // Pop 종료
      if(LoadingScene.instance != null)
      {
        LoadingScene.instance.Hide(true);
      }

      // Dialog: 홈 진입시
      CAUISimTalkChecker.New(CASD_Script.MENU.sim_enter, (GEvent ev)=>
      {
        // Chains the second dialog after the first, so sim_enter dialogs play before none dialogs,
        // and OnEndTalkEnter runs last.
        CAUISimTalkChecker.New(CASD_Script.MENU.none, OnEndTalkEnter);  
      });
    }
    else
    {
      Init();
    }
  }

  void OnEndTalkEnter(GEvent evt)
  {
    // The loading screen was hidden for the dialogs, so a new one is shown before the heavy setup
    // in Init.
    var go_loading = LoadingScene.New(CAPlay.trans);
    eventManager.AddEventListener(go_loading, "OnReadyToNext", (GEvent ev)=>
    {
      if(LoadingScene.instance != null)
      {
        LoadingScene.instance.SetPer(80);
      }

      Init();
    });
  }

  void Init()
  {
    // 마천루 생성 
    _ui = New<CAUISim>("Scenes/Sim/CAUISim", root_ui.transform);
    // The UI stays inactive until the disaster sequence finishes in OnEndViewDisaster.
    GUnity.ActiveOff(_ui);

    _haven = NewGameObject<CAHavenDisplay>(root_haven.transform);
    eventManager.AddEventListener(_haven, "OnEndSet", OnHavenEndSet);
    // Setup finishes asynchronously with OnEndSet, which continues in OnHavenEndSet.
    _haven.Init(camera_haven);
  }

  /// <summary>
  /// 오프닝 완료 했는지 체크 
  /// </summary>
  /// <returns></returns>
  bool CheckOpeningNotClear()
  {
    string s_quest = CAPlayConst.Get("TidQuestOpening");
    int count_clear = CAPlay.GetQuestClearCount(s_quest);
    // A count of zero or less means the opening quest was never cleared, so normal setup in Init
    // is skipped entirely.
    if(count_clear <= 0)
    {
      CAUISim.isNotDisplayHavenReport = true;

      LoadingScene.instance.Hide(true);

      var pop = PopBasic.Alert(string.Empty, CAText.Get("MSG_FILE_DOWNLOAD_END_AND_GOTO_OPENING"));
      eventManager.AddEventListener(pop, EVENT_DISPOSE, (GEvent ev)=>
      {
        OnDisposeTarget(ev);

        var ctalk = CATalk.New(CAPlayConst.Get("file_script_opening"), false, null);
        ctalk.addEventListener(EVENT_DISPOSE, OnEndOpeningMovie);
      });
      return true;
    }

    return false;
  }

  void OnEndOpeningMovie(GEvent evt = null)
  {
    // 비행기 가져오기 
    var lst_ship = CAPlay.view_haven.GetShips();
    // With no ships, id 0 is sent in the quest-start list.
    CAUO_Ship cao_ship = lst_ship.Count > 0 ? lst_ship[0] : null;
    long l_id_ship = cao_ship != null ? cao_ship.Id : 0;

    // 시작 
    List<long> lst = new List<long>();
    lst.Add(l_id_ship);

    string s_quest = CAPlayConst.Get("TidQuestOpening");
    CAPlay.net.Req_Quest_Start(s_quest, lst).Add((CAWebResult wrlt)=>
    {
      // 실패 -> 잠시 후 다시 시도 
      if (wrlt.CheckError(false) == true)
      {
        // On failure the request is rescheduled after a delay of 60, and it repeats until it
        // succeeds.
        GDelayFunction.New(this, 60, ()=>
        {
          OnEndOpeningMovie(null);
        });
        return;
      }

      CASD_ActEnter ade = CASD_ActEnter.Get(wrlt.result, CASD_ActEnter.ACT_TYPE.quest);
      if(ade != null)
      {
        // Stored on CAPlay for use later; nothing here loads the act.
        CAPlay.preparedAct = ade;
      }
    });
  }

  /// <summary>
  /// 해븐 설정 끝 
  /// </summary>
  /// <param name="evt_end_set"></param>
  void OnHavenEndSet(GEvent evt_end_set)
  {
    // Removed first, so another OnEndSet from the same display is ignored.
    eventManager.RemoveEventListener(_haven, "OnEndSet");

    // 스크린 On / Off 이벤트 
    eventManager.AddEventListener(_ui, "OnScreenOn", (GEvent evt)=>
    {
      if(_ui != null)
      {
        _ui.menu_on = true;
      }

      GUnity.SetActive(_haven, true);
      // Assets are freed and memory collected when the screen returns to the haven view.
      Resources.UnloadUnusedAssets();
      GC.Collect();
    });

    eventManager.AddEventListener(_ui, "OnScreenOff", (GEvent evt)=>
    {
      if(_ui != null)
      {
        _ui.menu_on = false;
      }

      GUnity.SetActive(_haven, false);
    });

    // 마천루 이동 제어
    eventManager.AddEventListener(_ui, "OnHavenMove", OnHavenMove);

    // 화면 가리기 제거 
    if(LoadingScene.instance != null)
    {
      // The disaster sequence waits until the loading screen is fully disposed; with no loading
      // screen it starts at once.
      eventManager.AddEventListener(LoadingScene.instance, EVENT_DISPOSE, (GEvent evt)=>
      {
        OnDisposeTarget(evt);

        StartViewDisaster();
      });
      LoadingScene.instance.Hide(false);
    }
    else
    {
      StartViewDisaster();
    }
  }

  public override void Update()
  {
    base.Update();

    // menu 처리
    if(_ui != null)
    {
      // Runs each frame once Init has created the UI, even while it is inactive.
      _ui.UpdateUI();
    }
  }

  void StartViewDisaster(GEvent evt = null)
  {
    eventManager.AddEventListener(_haven, "OnEndDisaster", OnEndViewDisaster);
    _haven.DisplayDisaster();
  }
  void OnEndViewDisaster(GEvent evt)
  {
    eventManager.RemoveEventListener(_haven, "OnEndDisaster");

    GUnity.SetActive(_ui, true);
    _ui.Init();
  }

  /// <summary>
  /// 액트 시작됨  
  /// </summary>
  /// <param name="evt"></param>
  void OnActStarted(GEvent evt)
  {
    // Drops all listeners, including the UI and haven ones, so no further screen events reach this
    // object during the transition.
    eventManager.RemoveAllEventListener();

    var go_prepare = LoadingScene.New(CAPlay.trans);
    eventManager.AddEventListener(go_prepare, "OnReadyToNext", (GEvent ev)=>
    {
      if(eventManager != null)
      {
        eventManager.RemoveEventListener(ev.currentTarget);
      }

      PrepareAct();
    });
  }

  /// <summary>
  /// 빌드 해븐 이동 
  /// </summary>
  /// <param name="evt"></param>
  void OnHavenMove(GEvent evt)
  {
    var hv = evt.GetValue<CAHaven>();
    // Events without a CAHaven value are ignored.
    if (hv == null)
    {
      return;
    }

    var ld_screen = LoadingScene.New(CAPlay.trans);
    eventManager.AddEventListener(ld_screen, "OnReadyToNext", (GEvent ev)=>
    {
      if(eventManager != null)
      {
        eventManager.RemoveEventListener(ev.currentTarget);
      }

      // 해븐 정보 다시 로드    
      eventManager.RemoveEventListener(_ui);
      // Both objects are disposed before reloading, and LoadHavenInfo then rebuilds them through
      // Init.
      _ui.Dispose(null);
      _ui = null;

      eventManager.RemoveEventListener(_haven);
      _haven.Dispose(null);

      // 이동 할 해븐 Id로 seletec  
      CASys.ClearMemory();

      // Must be set before loading so retries in OnRecvHavenInfo target the new haven.
      CAPlay.user.SetViewHavenId(hv.Id);

      // 해븐 로드 
      LoadHavenInfo(hv.Id);
    });
  }

  void PrepareAct()
  {
    if(_ui != null)
    {
      _ui.Dispose(eventManager);
    }
    _ui = null;

    if(_haven != null)
    {
      _haven.Dispose(eventManager);
    }

    // Both objects are disposed before the scene changes.
    CAScene.LoadScene("20_ActCore_");
  }
}
