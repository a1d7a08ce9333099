// Stand-in for the Spine runtime (spine-unity): Spine.Unity.AtlasAsset and Spine.Unity.MaterialsTextureLoader.
// An atlas asset holds the materials of the atlas pages and the Atlas made from them (by a subclass;
// GetAtlas is virtual in this project's modified runtime). Nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
	public class AtlasAsset : ScriptableObject
	{
		public Material[] materials;
		protected Atlas atlas;

		public void Clear()
		{
			atlas = null;
		}

		public virtual Atlas GetAtlas()
		{
			// This gives null until a subclass sets the atlas, whereas spine-unity's AtlasAsset
			// builds it here.
			return atlas;
		}
	}

	/// <summary> Gives the atlas pages the materials of an AtlasAsset. </summary>
	public class MaterialsTextureLoader
	{
		public MaterialsTextureLoader(AtlasAsset atlasAsset)
		{
			this.atlasAsset = atlasAsset;
		}

		public AtlasAsset atlasAsset { get; private set; }
	}
}
