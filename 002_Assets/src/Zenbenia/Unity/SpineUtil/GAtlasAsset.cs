/*
 * Builds a Spine atlas from atlas text held in a string field, using the asset's materials as
 * textures. The parsed atlas is cached after the first success. Missing text or missing materials
 * clear the asset and return null, and a parse exception also returns null.
 */
using System;
using System.IO;
using UnityEngine;
using Spine.Unity;


namespace Zenbenia.Unity.SpineUtil
{
	public class GAtlasAsset : AtlasAsset
    {
        public string 	atlasFileText = null;
        
		public override Spine.Atlas GetAtlas()
        {
			
			if (atlasFileText == null)
            {
                Clear();

                return null;
            }
			if (materials == null || materials.Length == 0)
            {
                Clear();
                return null;
            }

            // Return from cache if it exists.
            if (atlas != null)
                return atlas;
            try
            {
				atlas = new Spine.Atlas (new StringReader (atlasFileText), string.Empty, new MaterialsTextureLoader (this));
				// The atlas is stored in the cache before the flip, so it is flipped only once.
				atlas.FlipV ();
				return atlas;
            }
            catch (Exception)
            {
            }

            return null;
        }

    }

}
