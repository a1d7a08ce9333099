/*
 * Shows a haven from server data inside a separate camera view, with a close button. Awake creates
 * a CAHavenDisplaySimple child, binds it to camera_haven_view and hooks up the close button.
 * InitAs then applies the haven size and tid, places every building through AddBuild and refreshes
 * the view once at the end. Clicking a placed building opens a CAContext for its config, and
 * Update scales go_ui to the camera's orthographic size.
 */
using UnityEngine;

using Zenbenia.Unity;

namespace CA.UI
{
	/// <summary>
	/// ギルドマイハウス表示
	/// </summary>
	public class CAHavenView : GMonoBehaviour
	{
		/// <summary>
		/// prefab のパス
		/// </summary>
		public const string PREFAB = "UICommon/Component/CAHavenView";
		public Camera camera_haven_view;
		public GameObject go_ui;
		public CAButton btn_close;

		private CA.Sim.CAHavenDisplaySimple _view;
		public override void Dispose(EventManager evtm = null)
		{
			base.Dispose(evtm);
			if (_view != null)
			{
				// The display object is disposed along with this view, so it does not outlive the
				// window.
				_view.Dispose();
			}
			_view = null;
			camera_haven_view = null;
			go_ui = null;
			btn_close = null;
		}

		public override void Awake()
		{
			base.Awake();
			eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
			// The display is created in Awake so AddBuild and InitAs can run right after
			// instantiation; both return early if it is null.
			_view = NewGameObject<CA.Sim.CAHavenDisplaySimple>(transform);
			eventManager.AddEventListener(_view, "OnEndSet", OnHavenEndSet);
			_view.Init(camera_haven_view);
			_view.SetCameraG(camera_haven_view);
		}
		private void OnClickClose(GEvent evt)
		{
			Dispose();
		}
		public override void Update()
		{
			base.Update();
			// カメラズームやられてもサイズ同じにする
			if (camera_haven_view != null && go_ui != null)
			{
				// The scale equals orthographicSize, so go_ui grows as the camera zooms out: a
				// size of 2 gives twice the scale that a size of 1 gives.
				GUnity.SetScales(go_ui, camera_haven_view.orthographicSize);
			}
		}

		// haven 表示用
		private void OnHavenEndSet(GEvent evt)
		{
		}

		/// <summary>
		/// 表示物をセット
		/// </summary>
		/// <param name="s_tid"></param>
		/// <param name="i_pos_x"></param>
		/// <param name="i_pos_y"></param>
		/// <returns>一応作ったのを返す</returns>
		public CA.Sim.CAHavenBuild AddBuild(string s_tid, int i_pos_x, int i_pos_y, bool bRefreshBuildView = false)
		{
			// Returns null when there is no display or no city yet, so callers must check the
			// result, as InitAs does.
			if (_view == null)
			{
				return null;
			}
			if (_view.city == null)
			{
				return null;
			}
			var build = CA.Sim.CAHavenBuild.New(_view.city.transform, "haven_build");
			build.SetAsViewOnly(s_tid);
			build.buildPosX = i_pos_x;
			build.buildPosY = i_pos_y;
			_view.AddBuild(build, true);
			// The refresh is optional so that a batch of additions can refresh once; InitAs passes
			// false and refreshes after its loop.
			if (bRefreshBuildView)
			{
				_view.RefreshBuildView();
			}
			eventManager.AddEventListener(build, EVENT_CLICK, OnClickBuild);
			return build;
		}

		private void OnClickBuild(GEvent evt)
		{
			var build = evt.GetTarget<CA.Sim.CAHavenBuild>();
			// Buildings without a config get no popup.
			if (build == null || build.config == null) return;
			CAContext.New(build, 0f, 0f, true, CAPlay.trans, camera_haven_view).SetConfig(build.config);
		}

		public void InitAs(CA.ServerData.CASD_HavenView data)
		{
			if (_view == null || data == null) return;
			var simple = new CAHavenSimple();
			simple.Size = data.Size;
			simple.SetHavenTid(data.HavenTid);
			// The altitude is set before the screen setting is applied.
			_view.Altitude = 60000;
			_view.SetHavenScreenSetting(simple);
			// 建物を配置
			for (int i = 0, imax = data.builds.Count; i < imax; i++)
			{
				var b = data.builds[i];
				var build = AddBuild(b.config.Tid, b.x, b.y);
				if (build != null)
				{
					// HP is copied after placement, and RefreshStatus applies the new values to
					// the building.
					build.Hp = b.Hp;
					build.HpMax = b.MaxHp;
					build.RefreshStatus();
				}
			}
			_view.RefreshBuildView();
		}
	}
}
