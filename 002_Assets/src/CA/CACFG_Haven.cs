/*
 * Reads haven layout and image settings from the "haven" node into a static table and builds image
 * paths from them. An explicit file name is joined to CAPath.data_path; when none is given, the
 * path is built from the row's Tid under a Haven folder.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;

namespace CA
{
	public class CACFG_Haven : CACFG_Data
	{
		static public CACFG_Table_Haven table;
		
		public const string TID_DEFAULT                = "HV0001";
		public const string TID_HEAD                = "TB";
		
		public readonly int TopX;
		public readonly int TopY;
		public readonly int BgWidth;
		public readonly int BgHeight;
		public readonly float Scales;
		public readonly string FileImgHaven;
		public readonly string FileImgBG;
		
		public CACFG_Haven( JToken tx ) : base( tx ) 
		{
			config_type = CACFG.Type.haven;
			
			Zenbenia.Json.GJSConvert.To(ref TopX,tx, "TopX", true);
			Zenbenia.Json.GJSConvert.To(ref TopY,tx, "TopY", true);
			Zenbenia.Json.GJSConvert.To(ref BgWidth,tx, "BgWidth", true);
			Zenbenia.Json.GJSConvert.To(ref BgHeight,tx, "BgHeight", true);
			Zenbenia.Json.GJSConvert.To(ref Scales,tx, "Scales", true);
			// A missing, zero or negative scale is replaced with 1, so Scales is positive after
			// construction.
			if( Scales <= 0 )
			{
				Scales = 1;
			}
			Zenbenia.Json.GJSConvert.To(ref FileImgHaven,tx, "FileImgHaven", true);
			Zenbenia.Json.GJSConvert.To(ref FileImgBG,tx, "FileImgBG", true);
		}
		
		static public void InitClass( JToken root )
		{
			table = new CACFG_Table_Haven();
			table.Init( root );
		}
		
		static public CACFG_Haven Get( string tID ) { return table == null ? null : table.GetRow( tID ); }
		
		/// <summary>
		/// This path is relative to the data folder, unlike PathImgOrbit, which adds the
		/// CAPath.data_path prefix to the same file.
		/// </summary>
		public string FileImgOrbit
		{
			get
			{
				return String.Format( "Haven/{0}/img_o.png", Tid );
			}
		}
		public string PathImgOrbit
		{
			get
			{
				return String.Format( "{0}Haven/{1}/img_o.png", CAPath.data_path, Tid );
			}
		}

		/// <summary>
		/// Uses FileImgHaven when it is set; otherwise it falls back to img.png in the Tid's
		/// folder, so a row with Tid HV0001 and no file maps to the data path plus
		/// "Haven/HV0001/img.png".
		/// </summary>
		public string PathImgHaven
		{
			get
			{
				if( !String.IsNullOrEmpty( FileImgHaven ) )
				{
					return String.Format( "{0}{1}", CAPath.data_path, FileImgHaven );
				} else {
					return String.Format( "{0}Haven/{1}/img.png", CAPath.data_path, Tid );
				}
			}
		}

		/// <summary>
		/// Follows the same rule as PathImgHaven, with bg.jpg as the default file.
		/// </summary>
		public string PathImgBG
		{
			get
			{
				if( !String.IsNullOrEmpty( FileImgBG ) )
				{
					return String.Format( "{0}{1}", CAPath.data_path, FileImgBG );
				} else {
					return String.Format("{0}Haven/{1}/bg.jpg", CAPath.data_path, Tid);
				}
			}
		}
		
		public class CACFG_Table_Haven : Zenbenia.Json.GJSTable< CACFG_Haven, string >
		{
			public override string DEFINE_NODE_NAME () { return "haven"; }
			public override CACFG_Haven CreateRow ( JToken tx ) { return new CACFG_Haven( tx ); }
		}
	}
}
