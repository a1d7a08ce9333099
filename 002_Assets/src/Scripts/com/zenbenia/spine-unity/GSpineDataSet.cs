/*
 * Holds the atlas text, skeleton JSON and textures for one Spine skeleton. The text comes either
 * synchronously from files or through two GLoaderString loads chained atlas first, then JSON.
 * isLoadedData turns true only when both texts are in place. Setting data_atlas derives the
 * texture file names and count from the atlas's .png lines. Textures are assigned from outside,
 * and isLoadedTexture only reports whether that array is set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Zenbenia.Unity.IO;

namespace Zenbenia.Unity.SpineUtil
{
	/// <summary>
	/// 骨骼数据集
	/// </summary>
	public class GSpineDataSet
	{
		protected GSpineDataSet()
		{
		}
		
		/// <summary>
		/// Instances are created here because the constructor is protected. With bWithThread the
		/// text arrives later, so check isLoadedData before using it.
		/// </summary>
		public static GSpineDataSet NewFromFilePath(string s_path, string s_fileName_atlas, string s_fileName_json, bool bWithThread = true)
		{
			GSpineDataSet sds = new GSpineDataSet ();
			sds.texture_filepath = s_path;
			if(bWithThread){
				sds.ReadDataWithThread(s_path, s_fileName_atlas, s_fileName_json);
			}else{
				sds.ReadData(s_path, s_fileName_atlas, s_fileName_json);
			}
			return sds;
		}
		
		public static string[] GetFileNamesFromAtlas(string data_atlas)
		{
			// Splitting on both CR and LF turns each CRLF into an extra empty entry, which the
			// length check drops. Matching is case-sensitive on the last four characters, so
			// 'hero.png\r\nsize: 512,512' gives ['hero.png'].
			string[] list_lines = data_atlas.Split ('\r', '\n');
			List<string> cache = new List<string> ();
			
			foreach(string iLine in list_lines)
			{
				if(iLine != null && iLine.Length >= 4 && iLine.Substring(iLine.Length-4).Equals(".png"))
				{
					cache.Add(iLine);
				}
			}
			
			return cache.ToArray ();
		}

		#region Data
		
		/// <summary> 名字 </summary>
		public string name = string.Empty;
		/// <summary> 路径 </summary>
		public string texture_filepath = string.Empty;
		
		private string _data_atlas = string.Empty;
		/// <summary> atlas </summary>
		public string data_atlas 
		{
			get{ return _data_atlas; }
			set{
				_data_atlas = value;
				// A null or empty atlas, as Dispose sets, resets to zero textures. Otherwise the
				// count equals the number of .png lines found.
				if(string.IsNullOrEmpty(_data_atlas)){
					_texture_count = 0;
					_texture_filenames = new string[0];
				}else{
					_texture_filenames = GetFileNamesFromAtlas( _data_atlas );
					_texture_count = _texture_filenames.Length;
				}
			}
		}
		
		/// <summary> json </summary>
		public string data_json = string.Empty;
		
		public bool isLoadedData	{ get; private set; }
		
		/// <summary> texture的个数 </summary>
		private int _texture_count = 0;
		/// <summary> texture的个数 </summary>
		public int texture_count { get { return _texture_count; } }
		
		private string[] _texture_filenames = new string[0];
		/// <summary> texture的文件名 </summary>
		public string[] texture_filenames { get { return _texture_filenames; } }
		
		/// <summary> " Png对应的Unity Texture 如果没有加载 则为null" </summary>
		public Texture[] textures = null;
		
		/// <summary>
		/// True as soon as an array is assigned, even if it holds null slots; CheckTextures
		/// discards such an array.
		/// </summary>
		public bool isLoadedTexture			{ get{ return textures != null; } }
		
		#region Process

		private GLoaderString _loader_atlas = null;
		private GLoaderString _loader_json = null;
		
		public void SetData(string s_data_atlas, string s_data_json)
		{
			data_atlas = s_data_atlas;
			data_json = s_data_json;
			isLoadedData = true;
		}
		
		public void ReadDataWithThread(string s_path, string s_fileName_atlas, string s_fileName_json)
		{
			// Paths are joined by plain concatenation, so s_path needs its trailing separator.
			_loader_atlas = new GLoaderString(s_path + s_fileName_atlas, false);
			_loader_json = new GLoaderString(s_path + s_fileName_json, false);

			
			
			// Only the atlas load starts here. OnLoadDataAtlas starts the JSON load, so the two
			// run one after the other.
			_loader_atlas.OnLoadEnd = OnLoadDataAtlas;
			_loader_atlas.Load();
		}

		private void OnLoadDataAtlas(GLoader loader){
			// Reads the stored loader rather than the argument, and falls back to empty text when
			// the loader is gone.
			data_atlas = _loader_atlas != null ? _loader_atlas.text : string.Empty;
			_loader_atlas = null;

			if (_loader_json != null) {
				_loader_json.OnLoadEnd = OnLoadDataJson;
				_loader_json.Load ();
			}
		}

		private void OnLoadDataJson(GLoader loader){
			data_json = _loader_json != null ? _loader_json.text : string.Empty;
			_loader_json = null;
			
			// Set only here, after both texts, so isLoadedData never reports a half-loaded set.
			isLoadedData = true;
		}
		
		
		/// <summary>
		/// A missing or unreadable file leaves its text empty instead of throwing, and SetData
		/// still marks the set as loaded.
		/// </summary>
		public void ReadData(string s_path, string s_fileName_atlas, string s_fileName_json)
		{
			string s_data_atlas = string.Empty;
			try{
				if(File.Exists(s_path + s_fileName_atlas)){
					s_data_atlas = File.ReadAllText(s_path + s_fileName_atlas);
				}
			}catch(Exception e){
			}
			
			string s_data_json = string.Empty;
			try{
				if(File.Exists(s_path + s_fileName_json)){
					s_data_json = File.ReadAllText(s_path + s_fileName_json);
				}
			}catch(Exception e){
			}
			
			SetData(s_data_atlas, s_data_json);
		}
		
		
		public void CheckTextures()
		{
			if(textures == null){
				return;
			}
			
			// A single null slot discards the whole array, so isLoadedTexture then reports false.
			for (int i = textures.Length-1; i >= 0; i--) 
			{
				if( textures[i] == null ){
					textures = null;
					break;	
				}
			}
		}
		
		#endregion
		
		#region Dispose
		
		/// <summary> 是否已经释放数据 </summary>
		public bool isDisposed { get; private set; }
		
		public void Dispose()
		{
			name = null;
			data_atlas = null;
			data_json = null;
			if(textures != null){
				// The slots are cleared before the reference is dropped, which also empties the
				// array for anyone else holding it.
				for (int i = textures.Length-1; i >= 0; i--) 
				{
					textures[i] = null;
				}
			}
			textures = null;
			
			isDisposed = true;
		}
		
		#endregion
		
		#endregion
		
		
	}
}
