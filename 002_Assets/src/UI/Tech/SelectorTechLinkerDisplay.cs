/*
 * Base for linker graphics, whose write-only depth and width are forwarded to img and dropped when
 * img is null.
 */
using UnityEngine;
using Zenbenia.Unity;

namespace CA.UI.Tech
{
	public abstract class SelectorTechLinkerDisplay : GMonoBehaviour
	{
		public UITexture		img;

		public int depth{set{if(img != null){img.depth = value;}}}
		public int width{set{if(img != null){img.width = value;}}}
	}
}
