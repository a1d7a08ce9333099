namespace Zenbenia.Util
{
	/// <summary>
	/// 이미지 데이터의 포맷 판별 (파일 앞부분의 시그니처로)
	/// </summary>
	public static class GImageFormat
	{
		public enum ImageFormat
		{
			unknown,
			png,
		}

		// PNG 시그니처 : 89 50 4E 47 0D 0A 1A 0A
		private static readonly byte[] SIGNATURE_PNG = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		/// <summary>
		/// 데이터의 이미지 포맷
		/// </summary>
		public static ImageFormat GetImageFormat(byte[] data)
		{
			if (StartsWith(data, SIGNATURE_PNG))
			{
				return ImageFormat.png;
			}
			return ImageFormat.unknown;
		}

		private static bool StartsWith(byte[] data, byte[] signature)
		{
			if (data == null || data.Length < signature.Length)
			{
				return false;
			}
			for (int i = 0; i < signature.Length; i++)
			{
				if (data[i] != signature[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
