using UnityEngine;

namespace CA.Sys
{
	public static class CASys
	{
		/// <summary>
		/// 해븐을 옮길 때 등, 쓰지 않는 리소스와 메모리를 비운다
		/// </summary>
		public static void ClearMemory()
		{
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
	}
}
