/*
 * Shows a window detailing one research config: thumbnail, tier, name, description, required time,
 * costs, prerequisites and results. SetResearch clears the three lists and refills them from the
 * config. Costs go into the use list and prerequisite tids into the require list, skipping
 * duplicates, and each line is checked against the given haven. Awake hides both buttons until a
 * caller enables them through the setters. Close starts disposal, and the command button
 * dispatches EVENT_COMMAND for listeners.
 */
using Zenbenia.Unity;
using System.Collections.Generic;

namespace CA.UI
{
	public class ViewTechDetail : CAUIWindow
	{
        public const string PREFAB = "Scenes/Sim/View/ViewTechDetail";

		// << Event definitions
        public const string EVENT_COMMAND = "OnCommand";
		// >> Event definitions
		
		// << Component bindings.
		public CAButton btn_close;	// Close button
		public CAButton btn_command;
		public UILabel lb_name;
		public UILabel lb_tier;
		public UITexture tx_img;
		public UILabel lb_desc;
		public UILabel lb_time_need;
		public ViewListItem list_view_use;
		public ViewListItem list_view_require;
		public ViewListItem list_view_result;
		// >> Component bindings.

		public CACFG_Research config_research {get; private set;}

		public	bool			isViewCloseButton	{set {btn_close  .SetActive(value);}}
		public	bool			isViewCommandButton	{set {btn_command.SetActive(value);}}

		/// <summary>
		/// Tids already placed in the require list for the current form; ClearForm empties it, so
		/// duplicates are skipped within one SetResearch.
		/// </summary>
		List<string> _tids_require = new List<string>();

		public override void Awake ()
		{
			base.Awake();

			// << OnClick event add
			eventManager.AddEventListener(btn_close, CAButton.EVENT_CLICK, OnClickClose);
			eventManager.AddEventListener(btn_command, CAButton.EVENT_CLICK, OnClickCommand);
			isViewCloseButton = false;
            isViewCommandButton = false;
            window_view_position = VIEW_POSITION.CENTER;
		}

        public void SetCommandText(string s)
        {
			if(btn_command != null)
				btn_command.SetButtonText(s);
        }

		public void SetDesc(string s, string s2)
		{
			if(lb_desc == null)
				return;
            // A non-empty second text is added on a new line inside the [8E8E8E]...[-] colour
            // markup.
            if (string.IsNullOrEmpty(s2))
                lb_desc.SetText(s);
            else
                lb_desc.SetText(string.Format("{0}\n[8E8E8E]{1}[-]", s, s2));
		}

		protected void SetThumb(string s_thumb_path)
		{
			CAPlay.rsc.SetTextureFullPath(tx_img, s_thumb_path, (Zenbenia.Unity.IO.GLoaderTexture gtx)=>{
				// The image stays hidden when no texture was loaded.
				GUnity.SetActive(tx_img, gtx.hasTexture);
			});
		}

        protected void SetRequireTime(int iSec)
        {
            lb_time_need.SetText(CAG.FormatTime(iSec, "99FF00"));
        }

        protected void SetRequire(CARequire req, CAHaven hv)
        {
			if(req == null) return;
			// Use lines are added in this order: sphere, material counts, food, nyang, then refine
			// entries; zero prices add no line.
			if(req.PriceSphere > 0) list_view_use.AddLine(CAItemType.sphere, req.PriceSphere).CheckUserStatus(hv);
			if(req.PriceMaTidCount != null){
				for(int i=0, n=req.PriceMaTidCount.Length; i < n; ++i){
					list_view_use.AddLine(req.PriceMaTidCount[i]).CheckUserStatus(hv);
				}
			}
			if(req.PriceFood  > 0) list_view_use.AddLine(CAItemType.food,   req.PriceFood).CheckUserStatus(hv);
            if(req.PriceNyang > 0) list_view_use.AddLine(CAItemType.nyang,   req.PriceNyang).CheckUserStatus(hv);
            foreach (var v in list_view_use.AddLines(req.PriceRefine, false))
            {
                v.CheckUserStatus(hv);
            }
			if(req.DoRequireTid != null){
				for(int i=0, n=req.DoRequireTid.Length; i < n; ++i){
					AddRequire(req.DoRequireTid[i], hv);
				}
			}

			// Scroll positions are reset only after all lines are added.
			if(list_view_use.list_view != null)
				list_view_use.list_view.ResetPosition();

			if(list_view_require.list_view != null)
				list_view_require.list_view.ResetPosition();
        }

		void AddRequire(CATIDCount tc, CAHaven hv)
		{
			if(list_view_require == null){
				return;
			}
			if(tc == null){
				return;
			}
			// A tid that is already listed adds no second line.
			if(_tids_require.IndexOf(tc.tid) >= 0){
				return;
			}

			list_view_require.AddLine(tc).CheckUserStatus(hv);
			_tids_require.Add(tc.tid);
		}
		
		protected void ClearForm()
		{
			list_view_use.ClearLines();
			list_view_use.isViewButton = false;
			list_view_use.isSelectWithDoubleClick = false;

			list_view_require.ClearLines();
			list_view_require.isViewButton = false;
			list_view_require.isSelectWithDoubleClick = false;
			_tids_require.Clear();

			list_view_result.ClearLines();
			list_view_result.isViewButton = false;
			list_view_result.isSelectWithDoubleClick = false;
		}

		public void SetResearch(CACFG_Research crt, CAHaven hv)
		{
			// The config is stored before the null check, so null clears the property but leaves
			// the previous form content.
			config_research = crt;
			if(crt == null){
				return;
			}

			ClearForm();

			SetThumb(CAPath.GetPathFullThumb(crt.ImgName, "jpg"));

			lb_tier.SetText(crt.Tier);
			lb_name.SetText(crt.Name);
			SetDesc(crt.Desc, crt.Desc2);
			// Minutes become whole seconds, truncated: 2.5 gives 150.
			SetRequireTime((int)(crt.TimeMin*60));
			SetRequire(crt.require, hv);

			if(list_view_result != null){
				if(crt.GetTid != null)
				{
					for(int i=0, n=crt.GetTid.Length; i < n; ++i)
					{
						list_view_result.AddLine(crt.GetTid[i]);
					}
				}

				if(list_view_result.list_view != null)
					list_view_result.list_view.ResetPosition(true);
			}
		}

		#region SetOnClick Event
        private void OnClickClose(GEvent evt)
        {
			// Closing disposes the window itself.
			StartDispose(null);
        }

		private void OnClickCommand(GEvent evt)
		{
			// The window itself does not carry out the command; listeners on EVENT_COMMAND handle
			// it.
			dispatchEvent(EVENT_COMMAND);
		}
		#endregion
	}
}
