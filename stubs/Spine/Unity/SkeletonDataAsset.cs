// Stand-in for the Spine runtime (spine-unity): Spine.Unity.SkeletonDataAsset.
// Holds the SkeletonData read from the skeleton JSON (see Spine.SkeletonData: animations, durations, events),
// with its atlas assets and scale as spine-unity keeps them. Nothing is drawn.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		public AtlasAsset[] atlasAssets = new AtlasAsset[0];
		public float scale = 0.01f;
		public TextAsset skeletonJSON;

		private SkeletonData _skeletonData;

		public bool IsLoaded { get { return _skeletonData != null; } }

		public void Clear()
		{
			_skeletonData = null;
		}

		public void InitializeWithData(SkeletonData sd)
		{
			_skeletonData = sd;
		}

		/// <summary> The loaded SkeletonData, or null before InitializeWithData. </summary>
		public SkeletonData GetSkeletonData(bool quiet)
		{
			return _skeletonData;
		}

		/// <summary> The atlases of the atlas assets that have one. </summary>
		public Atlas[] GetAtlasArray()
		{
			List<Atlas> atlases = new List<Atlas>();
			if (atlasAssets == null) return atlases.ToArray();
			for (int i = 0; i < atlasAssets.Length; i++)
			{
				AtlasAsset aa = atlasAssets[i];
				if (aa == null) continue;
				Atlas a = aa.GetAtlas();
				if (a == null) continue;
				atlases.Add(a);
			}
			return atlases.ToArray();
		}

		/// <summary> Reads skeleton data; the binary form is not read here (its bytes are read as JSON text). </summary>
		public static SkeletonData ReadSkeletonData(byte[] bytes, AttachmentLoader attachmentLoader, float scale)
		{
			return SkeletonData.ReadJson(bytes == null ? null : Encoding.UTF8.GetString(bytes));
		}

		public static SkeletonData ReadSkeletonData(string text, AttachmentLoader attachmentLoader, float scale)
		{
			return SkeletonData.ReadJson(text);
		}
	}
}
