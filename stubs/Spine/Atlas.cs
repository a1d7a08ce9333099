// Stand-in for the Spine runtime (esotericsoftware spine-csharp): Spine.Atlas, Spine.AttachmentLoader,
// Spine.AtlasAttachmentLoader. Atlas regions only map attachments to texture areas for drawing; nothing is
// drawn here, so an atlas holds no regions and the attachment loader makes no attachments.
using System;
using System.IO;
using Spine.Unity;

namespace Spine
{
	public class Atlas
	{
		public Atlas(TextReader reader, string dir, MaterialsTextureLoader textureLoader)
		{
			// This reads nothing from the reader, whereas Spine's Atlas parses pages and regions
			// from it.
			if (reader == null) throw new ArgumentNullException("reader");
		}

		/// <summary> Flips the regions' v texture coordinates: there are none without drawing. </summary>
		public void FlipV()
		{
		}
	}

	public interface AttachmentLoader
	{
	}

	public class AtlasAttachmentLoader : AttachmentLoader
	{
		public AtlasAttachmentLoader(params Atlas[] atlasArray)
		{
			if (atlasArray == null) throw new ArgumentNullException("atlasArray");
		}
	}
}
