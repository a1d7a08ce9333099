/*
 * Character graphic settings keyed by image file name, loaded from the grp_chr node. Lookups strip
 * the folder and ".png" so that a full path finds its row. The instance methods scale and place a
 * UITexture from the row's face or talk values plus the caller's offsets. The static wrappers
 * return false when the texture, path or row is missing, and true once placement is done.
 */
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using Zenbenia.Unity;
namespace CA.Graphic
{
	public class CACFG_Grp_Chr : IGJSTableKey<string>
	{
		public static CACFG_Table_Grp_Chr table;
		public readonly string File;
		public readonly float Scale;
		public readonly int FaceX;
		public readonly int FaceY;
		public readonly float ScaleTalk;
		public readonly int ScreenY;
		public readonly int ImgCenterX;

		public CACFG_Grp_Chr(JToken tx)
		{
			GJSConvert.To(ref this.File, tx, "File", true);
			GJSConvert.To(ref this.Scale, tx, "Scale", true);
			GJSConvert.To(ref this.FaceX, tx, "FaceX", true);
			GJSConvert.To(ref this.FaceY, tx, "FaceY", true);
			GJSConvert.To(ref this.ScaleTalk, tx, "ScaleTalk", true);
			GJSConvert.To(ref this.ScreenY, tx, "ScreenY", true);
			GJSConvert.To(ref this.ImgCenterX, tx, "ImgCenterX", true);
		}

		/// <summary>
		/// Rows are keyed by the bare File value, which is why Get reduces its argument to that
		/// same form.
		/// </summary>
		public string tableKey{get{return File;}}

		//--------------------------
		
		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Grp_Chr();
			table.Init(root);
		}
		
		public static CACFG_Grp_Chr Get(string s_file_name)
		{
			// Example: "Chr/abc.png" becomes "Chr\abc.png", then "abc.png" after the last
			// backslash, then "abc". Replace removes every ".png" in the name, not only a trailing
			// one.
			s_file_name = s_file_name.Replace("/", "\\");
			int i = s_file_name.LastIndexOf("\\");
			if(i>=0) s_file_name = s_file_name.Substring(i+1);
			s_file_name = s_file_name.Replace(".png", String.Empty); // 拡張子除外文字を削除
			return(table != null? table.GetRow(s_file_name): null);
		}

		public static bool SetTexturePosWithFace(UITexture tx_chr ,string s_path, float f_add_x , float f_add_y,float fScale=1)
		{
			if(tx_chr == null || string.IsNullOrEmpty(s_path))
				return false;
			CACFG_Grp_Chr cfg = CACFG_Grp_Chr.Get(s_path);
			if(cfg != null)
			{
				cfg.SetTexturePosWithFace(tx_chr, f_add_x, f_add_y, fScale);
				return true;
			}
			return false;
		}
		
		
		public static bool SetTexturePosWithTalk(UITexture tx_chr ,string s_path, float f_add_x , float f_add_y,float fScale=1)
		{
			if(tx_chr == null || string.IsNullOrEmpty(s_path))
				return false;
			CACFG_Grp_Chr cfg = CACFG_Grp_Chr.Get(s_path);
			if(cfg != null)
			{
				cfg.SetTexturePosWithTalk(tx_chr, f_add_x, f_add_y, fScale);
				return true;
			}
			return false;
		}
		
		public void SetTexturePosWithTalk(UITexture tx_chr, float f_add_x , float f_add_y,float fScale=1)
		{
			// Example: ScaleTalk 0.5 with fScale 2 gives s 1; ImgCenterX 400 then gives X = 112 +
			// f_add_x. Y uses 512 minus ScreenY.
			float s = this.ScaleTalk * fScale;
			tx_chr.SetScales(s);
			tx_chr.SetX( (512-this.ImgCenterX) * s + f_add_x);
			tx_chr.SetY( (512-this.ScreenY) * s + f_add_y);
		}
		
		public void SetTexturePosWithFace(UITexture tx_chr, float f_add_x, float f_add_y, float fScale=1)
		{
			// X works as in the talk layout but with FaceX. Y is reversed here, FaceY minus 512:
			// FaceY 600 with s 1 gives Y = 88 + f_add_y.
			float s = this.Scale * fScale;
			tx_chr.SetScales(s);
			tx_chr.SetXY((512-this.FaceX)* s +f_add_x ,(this.FaceY-512) *s + f_add_y);
		}

		public class CACFG_Table_Grp_Chr : GJSTable<CACFG_Grp_Chr, string>
		{
			public override string DEFINE_NODE_NAME(){return "grp_chr";}
			
			public override CACFG_Grp_Chr CreateRow(JToken tx){return new CACFG_Grp_Chr(tx);}
		}
	}
}
