/*
 * Runs a full-screen fade one frame at a time, advanced by its owner. New instantiates the prefab
 * under a parent at zero position and unit scale and attaches this component. FadeInRequest or
 * FadeOutRequest arms a fade, and each UpdateManual call moves it forward by one frame. Fade-in
 * raises the child sprite's alpha over 30 frames; fade-out lowers it over 30 frames and then
 * disposes the object.
 */
using UnityEngine;

namespace CA.Act
{
	public class CsActFade : Zenbenia.Unity.GMonoBehaviour
	{
		public UISprite sprite
		{
			get;
			private set;
		}

		public override void Awake()
		{
			base.Awake();
			// The fade tints the first UISprite found in the children; if there is none,
			// UpdateManual counts frames but never changes a colour.
			this.sprite = this.GetComponentInChildren<UISprite>();
		}

		public static CsActFade New(GameObject gameClearFadeOutObjPrf, Transform parent)
		{
			GameObject obj = UnityEngine.Object.Instantiate(gameClearFadeOutObjPrf, Vector3.zero, Quaternion.identity);
			obj.transform.SetParent(parent);
			ChangePos(obj.transform, Vector3.zero);
            ChangeScale(obj.transform, Vector3.one);

			return obj.AddComponent<CsActFade>();
		}

		private bool req_FadeIn = false;
		private int req_FadeInFame = 0;

		/// <summary>
		/// Ignored while a fade-in is running, and also after one has finished, because its frame
		/// counter stays at 30 until FadeOutRequest sets it back to 0.
		/// </summary>
		public void FadeInRequest()
		{
			if (req_FadeIn)
				return;

			if (req_FadeInFame != 0)
				return;

			req_FadeIn = true;
			req_FadeInFame = 0;
		}

		private bool req_FadeOut = false;
		private int req_FadeOutFame = 0;

		/// <summary>
		/// Also zeroes the fade-in counter, so a later FadeInRequest is accepted again.
		/// </summary>
		public void FadeOutRequest()
		{
			if (req_FadeOut)
				return;

			req_FadeOut = true;
			req_FadeOutFame = 0;
			req_FadeInFame = 0;
		}

		public void UpdateManual()
		{
			if (req_FadeIn)
			{
				req_FadeInFame++;

				if (this.sprite != null)
				{
					// Alpha is frame/30, e.g. frame 15 gives 0.5 and frame 30 gives 1, where the
					// fade-in stops.
					float a = req_FadeInFame / 30f; // 현재 0.5초
					if (a > 1f)
						a = 1f;
					this.sprite.color = new Color(1, 1, 1, a);

					if (req_FadeInFame == 30)
					{
						req_FadeIn = false;
					}
				}
			}

			if (req_FadeOut)
			{
				req_FadeOutFame++;

				if (this.sprite != null)
				{
					// Alpha falls as 1 - frame/30, e.g. 0.5 at frame 15 and 0 at frame 30, where
					// the object is disposed.
					float a = 1 - (req_FadeOutFame / 30f);  // 현재 0.5초
					if (a > 1f)
						a = 1f;
					this.sprite.color = new Color(1, 1, 1, a);

					if (req_FadeOutFame == 30)
					{
						req_FadeOut = false;
						this.Dispose();
					}
				}
			}
		}
	}
}
