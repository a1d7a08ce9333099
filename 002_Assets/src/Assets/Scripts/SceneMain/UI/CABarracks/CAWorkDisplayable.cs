/*
 * Shows the work assigned to a building as a clickable button and keeps that display current. Init
 * stores the building and haven ids, subscribes to the user's work add, update and remove events,
 * and loads the building's main work. Each matching event reloads work_main from CAPlay and passes
 * it to SetWork, which records the work, sets the icon and raises EVENT_CHANGE only when the work
 * object differs. While a work is set, Update calls UpdateTimeRemain once every 30 frames. A click
 * completes or time-cuts the current work, or opens the work selector for a workable idle
 * building.
 */
using UnityEngine;
using CaGameLib;
using CA.UI;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using GEvent = Zenbenia.Unity.GEvent;

namespace CA.UI
{
	/// <summary>
	/// [노동수 표시 Class]
	/// </summary>
	public abstract class CAWorkDisplayable : CAButton
	{
		public const string EVENT_CHANGE = "OnChange";
		const float SECONDS_REFRESH_TERM = 0.5f; //새로고침 간격 (초단위)

		public long Id_Build { get; private set; } //빌딩 아이디
		public long Id_Haven { get; private set; } //항구 아이디
		public long Id_Work { get; private set; } //노동 오브젝트 아이디
		public CAOP_Work work { get; private set; } //설정된 노동 오브젝트
		public string workTargetTid { get; private set; } //설정된 노동의 타겟 tid
		public bool hasWork { get { return work != null; } }
		protected int _frame_refresh_remain;
		readonly int _frame_refresh = 30; //새로고침 간격 (프레임단위)

		public override void Update()
		{
			base.Update();
			if (work == null)
				return;
			// Counts frames down. With _frame_refresh at 30, UpdateTimeRemain runs every 30th
			// frame. SetWork resets the counter to 0, so the next Update refreshes at once.
			if ((_frame_refresh_remain -= 1) > 0)
				return;
			_frame_refresh_remain = _frame_refresh;
			UpdateTimeRemain();
		}
		protected virtual void UpdateTimeRemain()
		{
		}
		protected void Init(CAUO_Building bd)
		{
			Id_Build = bd.Id;
			Id_Haven = bd.Id_Haven;
			eventManager.AddEventListener(CAPlay.user, "OnOperateWorkAdd", OnOperateWorkUpdateOrAdd);
			eventManager.AddEventListener(CAPlay.user, "OnOperateWorkUpdate", OnOperateWorkUpdateOrAdd);
			eventManager.AddEventListener(CAPlay.user, "OnOperateWorkRemove", OnOperateWorkRemove);
			SetWork(bd.work_main);
		}
		void OnOperateWorkUpdateOrAdd(GEvent evt)
		{
			CAOP_Work work = evt.GetValue<CAOP_Work>();
			// Ignores work from other havens or other buildings. The event's own work object is
			// not shown; the building's work_main is read again instead, so a removal shows
			// whatever main work remains, or none.
			if (work == null || work.Id_Haven != Id_Haven || work.WorkerId != Id_Build)
				return;
			var bd = CAPlay.GetBuild(Id_Build, Id_Haven);
			if (bd != null)
				SetWork(bd.work_main);
		}
		void OnOperateWorkRemove(GEvent evt)
		{
			CAOP_Work work = evt.GetValue<CAOP_Work>();
			if (work == null || work.Id_Haven != Id_Haven || work.WorkerId != Id_Build)
				return;
			var bd = CAPlay.GetBuild(Id_Build, Id_Haven);
			if (bd != null)
				SetWork(bd.work_main);
		}
		public virtual void SetWork(CAOP_Work wk)
		{
			// Compares references. Setting the same object again still refreshes the fields and
			// icon but dispatches no EVENT_CHANGE.
			bool bChanged = (work != wk);
			work = wk;
			Id_Work = (wk == null) ? 0 : wk.Id;
			// SetIcon runs before workTargetTid is updated, so an override can compare the new tid
			// with the previous one.
			SetIcon(wk == null ? null : wk.TargetTid);
			workTargetTid = (wk == null) ? null : wk.TargetTid;
			_frame_refresh_remain = 0;
			if (bChanged)
			{ dispatchEvent(EVENT_CHANGE); }
		}
		public override void OnButtonClick()
		{
			base.OnButtonClick();
			if (work != null)
			{
				if (work.isComplete)
				{ CAUIUtil.ProcWorkComplete(work); }
				else
				{ CAUIUtil.TimeCutPrepare(work); }
			}
			else
			{
				var bd = CAPlay.GetBuild(Id_Build, Id_Haven);
				if (bd == null || !bd.isWorkable)
					return;
				CAUIUtil.DisplayBuildWorkSelector(transform, bd);
			}
		}
		protected abstract void SetIcon(string s_tid);
	}
}
