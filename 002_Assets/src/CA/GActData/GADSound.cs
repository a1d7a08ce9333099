/*
 * Reads a sound setting given either as a bare file name or as an object with file and volume, and
 * plays it as an SFX from the Snd folder.
 */
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
namespace CA.GActData
{
	/// <summary>
	/// act data 의 사운드 설정. 파일 이름 하나 또는 {file, volume}.
	/// </summary>
	public class GADSound
	{
		public readonly string file;
		/// <summary>
		/// This default of 1 is what the bare-string form always uses.
		/// </summary>
		public readonly float volume = 1f;

		private GADSound(JToken jt)
		{
			if (jt.Type == JTokenType.String)
			{
				this.file = GJSConvert.ToString(jt);
			}
			else
			{
				GJSConvert.To(ref this.file, jt, "file");
				GJSConvert.To(ref this.volume, jt, "volume", false);
			}
		}

		public static GADSound Create(JToken jt, string attribname)
		{
			return GADSound.Create(GJSConvert.GetToken(jt, attribname));
		}

		public static GADSound Create(JToken jt)
		{
			// Only string and object tokens are accepted; anything else, or a missing token, gives
			// null.
			if (jt == null || (jt.Type != JTokenType.String && jt.Type != JTokenType.Object))
			{
				return null;
			}
			var sd = new GADSound(jt);
			// An empty file name also gives null, so a returned instance always has a file to
			// play.
			return string.IsNullOrEmpty(sd.file) ? null : sd;
		}

		public void Play()
		{
			// For example, file "hit" plays "Snd/hit" at the stored volume.
			CAPlay.snd.SFXPlay(string.Format("Snd/{0}", this.file), this.volume);
		}
	}
}
