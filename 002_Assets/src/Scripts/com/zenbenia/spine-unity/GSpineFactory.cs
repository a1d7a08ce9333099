/*
 * Builds GSkeletonDataAsset objects from atlas text, skeleton JSON and textures. Each texture
 * becomes a material using a shader looked up once by InitClass. All materials go into a single
 * GAtlasAsset, and the JSON is then loaded into the asset. InitClass is guarded by a static flag
 * that DisposeClass resets, so the shaders are looked up again after a dispose.
 */
using System;
using UnityEngine;

namespace Zenbenia.Unity.SpineUtil
{
	/// <summary>
	/// Spine 工厂
	/// </summary>
	public class GSpineFactory
	{
		
		private static bool __classIsInited = false;
		
		public static void InitClass()
		{
			if(__classIsInited){
				return;
			}
			__classIsInited = true;
			
			// Shader.Find returns null for an unknown name; in that case SetSkeletonDataAsset
			// falls back to the default shader.
			if(__shader_spine == null)
			{
				try{
					__shader_spine = Shader.Find("Spine/Skeleton Zenbenia");
				}catch{
				}
			}
			
			if(__shader_default == null)
			{
				try{
					__shader_default = Shader.Find("Transparent/Diffuse");
				}catch{
				}
			}
		}
		
		public static void DisposeClass()
		{
			__classIsInited = false;
			__shader_spine = null;
			__shader_default = null;
		}

		private static Shader __shader_spine = null;
		private static Shader __shader_default = null;
		/// <summary>
		/// All materials are shared by this one atlas asset.
		/// </summary>
		private const int COUNT_ATLAS = 1;
		
		public static GSkeletonDataAsset GetSkeletonDataAsset(GSpineDataSet sd)
		{
			// sd must be non-null here.
			GSkeletonDataAsset sda = GetSkeletonDataAsset(sd.texture_count, sd.texture_filenames
			                                              , sd.data_atlas, sd.data_json, sd.textures);
			return sda;
		}
		
		public static GSkeletonDataAsset GetSkeletonDataAsset(int i_cnt_texture, string[] arr_filenames_texture
		                                                      , string s_atlas, string str_json, UnityEngine.Texture[] png_texture)
		{
			GSkeletonDataAsset sda = GSkeletonDataAsset.New();
			SetSkeletonDataAsset(sda, i_cnt_texture, arr_filenames_texture, s_atlas, str_json, png_texture);
			
			return sda;
		}

		public static GSkeletonDataAsset SetSkeletonDataAsset(GSkeletonDataAsset sda, GSpineDataSet sd)
		{
			if (sd == null)
			{
				return sda;
			}
			return SetSkeletonDataAsset (sda, sd.texture_count, sd.texture_filenames, sd.data_atlas, sd.data_json, sd.textures);
		}

		public static GSkeletonDataAsset SetSkeletonDataAsset(GSkeletonDataAsset sda, int i_cnt_texture, string[] arr_filenames_texture
		                                                      , string s_atlas, string str_json, UnityEngine.Texture[] png_texture)
		{
			InitClass ();
			
			if (sda == null)
			{
				return sda;
			}
			Material[] arr_mtrl;
			// Without textures the atlas gets no materials.
			if (png_texture == null) {
				arr_mtrl = new Material[0];
			} 
			else {
				// Indexes png_texture and arr_filenames_texture up to i_cnt_texture, so both need
				// at least that many entries. An atlas listing 'a.png' and 'b.png' gives two
				// materials, and their textures are renamed 'a' and 'b'.
				arr_mtrl = new Material[i_cnt_texture];
				for (int i = 0; i < i_cnt_texture; i++) {
					Material mt_new = new Material (__shader_spine != null ? __shader_spine : __shader_default);
					mt_new.mainTexture = png_texture [i];
					if (mt_new.mainTexture != null) {
						mt_new.mainTexture.name = arr_filenames_texture[i].Replace (".png", string.Empty);	
					}
					
					arr_mtrl [i] = mt_new;
				}
			}
			
			
			GAtlasAsset[] arr_atlases = new GAtlasAsset[COUNT_ATLAS];
			for (int i = 0; i < COUNT_ATLAS; i++) {
				arr_atlases[i] = GAtlasAsset.CreateInstance<GAtlasAsset> ();
				arr_atlases[i].materials = arr_mtrl;
				arr_atlases[i].atlasFileText = s_atlas;
			}
			
			// Cleared before the new atlases are assigned, so the asset drops anything built from
			// earlier data.
			sda.Clear();
			sda.atlasAssets = arr_atlases;
			
			sda.scale = 1;
			// Runs last because the skeleton data is read against the atlas assets set just above.
			sda.SetSkeletonData(str_json, false, false);
			
			return sda;
		}
		
	}
}
