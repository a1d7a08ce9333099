/*
 * Scrolling list of one haven's buildings (Id_Haven), filtered and ordered by mode. RefreshList
 * rebuilds every SelectorBuildLine from CAPlay.GetHaven. Building-list changes refresh it only
 * while isAutoUpdate is set, and only for the same haven. Builder work added to that haven also
 * refreshes it, whatever isAutoUpdate is. Both automatic refreshes keep the scroll position. A
 * line asking to open a sub-window first closes any open one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenbenia.Unity;
namespace CA.UI
{
  public class ViewListBuild : CAUIViewList
  {
    /**
     * 출력 형태
     */
    public enum LIST_MODE
    {
      all,
      produce,
      construct,
      ship,
      hospital,
      etc,
      sp_manager,
      sp_forge,
      sp_workshop,
    }
    public ViewListBuild.LIST_MODE mode { get; set; }
    /// <summary>
    /// True when any current line reports an open sub-window.
    /// </summary>
    public bool hasSubWindow { get { return _lines != null && _lines.Find(l => l.hasSubWindow) != null; } }
    /**
     * 현재 리스트를 자동으로 합치는 여부
     */
    [UnityEngine.HideInInspector]
    public bool isAutoUpdate = true;
    public long Id_Haven { get; set; }

    private List<SelectorBuildLine> _lines = new List<SelectorBuildLine>();
    public override void Dispose(Zenbenia.Unity.EventManager evtm = null)
    {
      if (_lines != null)
      {
        foreach (SelectorBuildLine line in _lines)
        {
          line.Dispose(eventManager);
        }
      }
      _lines.Clear();
      _lines = null;
      base.Dispose(evtm);
    }

    public override void Awake()
    {
      base.Awake();
      eventManager.AddEventListener(CAPlay.user, "OnOperateWorkAdd", OnWorkAdd);
      eventManager.AddEventListener(CAPlay.user, "OnBuildChangeList", (evt) =>
      {
        if (isAutoUpdate == false) return;
        CAHaven hv = evt.GetValue<CAHaven>();
        if (hv == null || hv.Id != Id_Haven) return;

        RefreshList(false);
      });
    }

    private void OnWorkAdd(Zenbenia.Unity.GEvent evt)
    {
      CAOP_Work work = evt.GetValue<CAOP_Work>();
      if (work == null || work.Id_Haven != Id_Haven) return;

      // Only builder work changes what the lists show, so other worker types are ignored.
      if (work.WorkerType == CaGameLib.CONSTANT.WORKER_TYPE.BUILDER)
        RefreshList(false);
    }

    public override void CreateListView()
    {
      // Created once, with cells of 270 by 195.
      if (list_view == null)
      {
        list_view = gameObject.AddComponent<Zenbenia.Unity.GScrollView>();
        list_view.CellWidth = 270;
        list_view.CellHeight = 195;
      }
    }

    public override void ClearLines()
    {
      base.ClearLines();
      if (_lines != null)
        _lines.Clear();
    }
    public void RefreshList(bool bRefreshPosition = true)
    {
      if (list_view == null) return;
      // Saved before the lines are cleared, so a refresh with bRefreshPosition false restores this
      // position.
      var list_view_pos = list_view.current_position;
      this.ClearLines();

      List<CAUO_Building> bds = null;
      var hv = CAPlay.GetHaven(this.Id_Haven);
      // A missing haven returns with the lines already cleared.
      if (hv == null) return;
      bool doSort = true;
      switch (mode)
      {
        case ViewListBuild.LIST_MODE.all: bds = hv.buildings.ToList(); break;
        case ViewListBuild.LIST_MODE.sp_workshop: bds = hv.GetBuilds(BUILD_TGROUP.WORKSHOP); break;
        case ViewListBuild.LIST_MODE.sp_forge: bds = hv.GetBuilds(BUILD_TGROUP.FORGE); break;
        case ViewListBuild.LIST_MODE.sp_manager:
          // Buildings with no agent (AgentId 0 or below) come first. The general sort is then
          // skipped.
          bds = hv.buildings.FindAll(bd => bd.UseManager);
          bds.Sort((s1, s2) =>
          {
            bool b1 = s1.AgentId <= 0, b2 = s2.AgentId <= 0;
            return b1 == b2 ? 0 : b1 ? -1 : 1;
          });
          doSort = false;
          break;

        case ViewListBuild.LIST_MODE.produce:
          bds = hv.buildings.ToList();
          bds.RemoveAll(it => Array.IndexOf(CAG.BUILD_TGROUP_PRODUCE, it.Tgroup) < 0);
          break;
        // Builder buildings come first in haven order. Other buildings whose upgrade check is not
        // S1_NO_VIEW follow, ordered by status from high to low. IndexOf stops a builder building
        // from being added twice.
        case ViewListBuild.LIST_MODE.construct:
          bds = hv.buildings.ToList();
          bds.RemoveAll(it => it.Tgroup != BUILD_TGROUP.BUILDER);
          doSort = false;
          {
            List<CAHaven.WorkUpgradeCheckedBuild> view_bds = new List<CAHaven.WorkUpgradeCheckedBuild>();
            var lst_it = hv.buildings.ToList();
            for (var idx = lst_it.Count - 1; idx >= 0; idx--)
            {
              var it = lst_it[idx];
              var src = hv.CheckBuildUpgradable(it);
              if (src == CAHaven.ExcuteStatus.S1_NO_VIEW) continue;
              view_bds.Add(new CAHaven.WorkUpgradeCheckedBuild(it, src));
            }
            view_bds.Sort((s1, s2) => s1.status.CompareTo(s2.status) * -1);
            foreach (var v_it in view_bds)
            {
              if (bds.IndexOf(v_it.build) < 0) bds.Add(v_it.build);
            }
          }
          break;
        case ViewListBuild.LIST_MODE.ship:
          bds = hv.buildings.ToList();
          bds.RemoveAll(it => Array.IndexOf(CAG.BUILD_TGROUP_SHIP, it.Tgroup) < 0);
          break;
        case ViewListBuild.LIST_MODE.hospital: bds = hv.GetBuilds(BUILD_TGROUP.HOSPITAL); break;
        case ViewListBuild.LIST_MODE.etc:
          bds = hv.buildings.ToList();
          bds.RemoveAll(it => Array.IndexOf(CAG.BUILD_TGROUP_ETC, it.Tgroup) < 0);
          break;
      }

      if (bds == null || bds.Count <= 0)
      {
        // The empty label's visibility follows the line count, not this early return.
        GUnity.SetActive(lb_no_list, (list_view.CountLine <= 0));
        return;
      }
      if (doSort)
      {
        // Order: HOL group first, then workable, then completed work. Next come idle before
        // working, then buildings using a manager. A workable idle building sorts above a workable
        // one with unfinished work.
        bds.Sort((CAUO_Building s1, CAUO_Building s2) =>
        {
          if ((s1.Tgroup == BUILD_TGROUP.HOL) != (s2.Tgroup == BUILD_TGROUP.HOL))
            return s1.Tgroup == BUILD_TGROUP.HOL ? -1 : 1;
          if (s1.isWorkable != s2.isWorkable) return s1.isWorkable ? -1 : 1;
          bool c1 = s1.isWorking && s1.work_main.isComplete, c2 = s2.isWorking && s2.work_main.isComplete;
          if (c1 != c2) return c1 ? -1 : 1;

          if (s1.isWorking != s2.isWorking) return s1.isWorking ? 1 : -1;
          if (s1.UseManager != s2.UseManager) return s1.UseManager ? -1 : 1;
          return 0;
        });
      }
      foreach (var bd in bds)
      {
        var cf = SelectorBuildLine.New(bd, null);
        list_view.AddLine(cf, false);
        cf.SetScales(lineScale);
        // Listeners are attached per line.
        eventManager.AddEventListener(cf, "OnPrepareSubWindow", OnLinePrepareSubWindow);
        eventManager.AddEventListener(cf, EVENT_CLICK, OnClickLine);
        _lines.Add(cf);
      }
      if (bRefreshPosition)
        list_view.ResetPosition(false, 4f);
      else
        list_view.current_position = list_view_pos;

      list_view.Refresh();
      GUnity.SetActive(lb_no_list, (list_view.CountLine <= 0));
    }

    private void OnLinePrepareSubWindow(Zenbenia.Unity.GEvent evt)
    {
      SelectorBuildLine line = evt.GetTarget<SelectorBuildLine>();
      if (line == null) return;
      // Closes the current sub-window before the requesting line opens its own.
      RemoveSubWindow();
    }

    private void OnClickLine(Zenbenia.Unity.GEvent evt)
    {
      SelectorBuildLine line = evt.GetTarget<SelectorBuildLine>();
      if (line == null) return;
    }
  }
}
