/*
 * Base for thumbnail buttons in a scroll list that fill in their contents only the first time they
 * reach the visible area, then load a thumbnail image by file path and show it once a texture
 * arrives.
 */
using UnityEngine;
using Zenbenia.Unity;
using CA.App;

namespace CA.UI
{
	/// <summary>
	/// The base class of the thumbnail UI.
	/// </summary>
	public abstract class CAThumb : CAButton, IGScrollItem
	{
		public UITexture texture_thumb;

		protected bool _hasView = false;
		protected string _filepath;

		public void OnViewArea()
		{
			// Because _hasView is never reset, SetContents runs at most once per instance.
			if (_hasView == true)
			{
				return;
			}

			_hasView = true;
			if (GUnity.GetActive(this) == false)
			{
				this.ActiveOn();
			}
			this.SetContents();
		}

		public override void Awake()
		{
			base.Awake();
			// The thumbnail stays hidden until LoadImage's callback reports a loaded texture.
			this.texture_thumb.SetActive(false);
		}
		public abstract void SetContents();

		public void OnViewAreaOut() { }

		public bool isUseContext { get; set; }

		public virtual void SetPos(float x, float y)
		{
			GUnity.SetXY(this, x, y);
		}

		protected void LoadImage(string s_filepath)
		{
			// Requesting the same path again is skipped, so repeated SetContents calls don't
			// reload.
			if (this._filepath == s_filepath)
			{
				return;
			}
			this._filepath = s_filepath;

			CAPlay.rsc.SetTextureFullPath(this.texture_thumb, this._filepath, (gtx) =>
			{
				if (gtx.hasTexture == true)
				{
					this.texture_thumb.SetActive(true);
				}
			});
		}
	}
}
