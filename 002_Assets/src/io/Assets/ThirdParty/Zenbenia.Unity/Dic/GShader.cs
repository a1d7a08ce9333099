/*
 * Caches Shader.Find results by name in a static dictionary shared by all callers. A name that
 * Unity cannot find is cached as null and is not searched again until Clear.
 */
using UnityEngine;

namespace Zenbenia.Unity.Dic
{
	/**
	 * Shader管理类. 按名称查找的Shader都由该类统一缓存
	 */
	public class GShader
	{
		/** Shader字典 */
		private static Dic<string, Shader> __dic_shader = new Dic<string, Shader> ();

		/**
         * constructor
         */
		public GShader ()
		{
			
		}

		/**
         * 获取Shader
         * @param s 完整路径
         * @return 返回Shader
         */
		public static Shader GetShader (string s)
		{
			Shader sdr = null;
			if (!__dic_shader.TryGetValue (s, out sdr))
			{
				sdr = Shader.Find (s);
				__dic_shader.Add (s, sdr);
			}
			return sdr;
		}
		
		/**
         * 清空字典
         */
		public static void Clear ()
		{
			__dic_shader.Clear ();
		}
	}
}
