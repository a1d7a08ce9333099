/*
 * Shared base for equipment-like items: it holds quality, the agent and slot the item is placed
 * in, and a combined stat block filled from server JSON. SetFromServerJS first lets the base item
 * read its own fields. It then copies the agent placement and each total stat, and parses the two
 * space-separated integer lists only when their keys are present. The display helpers turn Quality
 * and config text into color-tagged strings. Quality itself is not read here, so a subclass has to
 * set it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;
using CaGameLib;


namespace CA
{
	public abstract class CAUO_Item_Equipable : CAUO_Item
	{
		public const int QUALITY_MIN					= 0;
		public const int QUALITY_MAX					= 10;



		public int								Quality;
		public long								AgentId;
		public int								AgentSlotNo;


		public CAEquipStat stat_total = new CAEquipStat();

		

		public CAUO_Item_Equipable( CACFG_Row con ) : base( con ) { }



		/// <summary>
		/// Only grades 1 to QUALITY_MAX get a text key such as EQUIP_GRADE_3; grade 0 (QUALITY_MIN)
		/// or any out-of-range value yields an empty string, which GetNameDisplay treats as no
		/// quality suffix.
		/// </summary>
		public static string GetQulityText( int iGrade )
		{
			return iGrade >= 1 && iGrade <= QUALITY_MAX ? CAText.Get( "EQUIP_GRADE_" + iGrade ) : string.Empty;
		}




		public	CACFG_Item_Equipable	config				{ get { return (CACFG_Item_Equipable)_config; } }
		public	override int			Tier				{ get { return config.Tier; } }
		public	int						FixMP				{ get { return config.FixMP; } }

		








		public override void SetFromServerJS( JToken js, List<GEvent> event_record )
		{
			base.SetFromServerJS( js, event_record );


			GJSConvert.To( ref this.AgentId, js,						"AgentId" );
			GJSConvert.To( ref this.AgentSlotNo, js,					"AgentSlotNo" );


			GJSConvert.To( ref this.stat_total.Dps, js,					"Dps" );
			GJSConvert.To( ref this.stat_total.Def, js,					"Def" );
			GJSConvert.To( ref this.stat_total.Hp, js,					"Hp" );
			GJSConvert.To( ref this.stat_total.Tech, js,				"Tech" );
			GJSConvert.To( ref this.stat_total.Movespeed, js,			"MoveSpeed" );
			GJSConvert.To( ref this.stat_total.Weight, js,				"Weight" );
			GJSConvert.To( ref this.stat_total.Score, js,				"Score" );

			if( GJSConvert.Has( js, "StatusTough" ) )	this.stat_total.tough.Parse( GJSConvert.ToIntArray( js,	"StatusTough", ' ' ) );
			if( GJSConvert.Has( js, "AttrDef" ) )		this.stat_total.DefAttr.Parse( GJSConvert.ToIntArray( js,	"AttrDef", ' ' ) );
		}


		public string GetDesc2Parsed( string s_color = "55FF55" )
		{
			if( config == null ) return string.Empty;


			string	s_desc	= config.Desc2;

			// Each formula embedded in Desc2 is evaluated against this item's Quality, truncated
			// to int and wrapped in color markup using s_color.
			s_desc	= CAFomulaDesc.Convert( s_desc, ( string s_fomula ) =>
			{
				string	s_ret	= string.Empty;

				CAFomulaDesc	fo	= new CAFomulaDesc( s_fomula );

				s_ret	= string.Format( "[{1}]{0}[-]", (int)fo.CaculateEquip( this.Quality ), s_color );

				return s_ret;
			} );


			return s_desc;
		}


		public string GetNameDisplay()
		{
			string	s_quality	= GetQulityText( this.Quality );

			if( !string.IsNullOrEmpty( s_quality ) )
			{
				// The gray level rises with quality: Quality 1 gives 115, hex "73", so "737373";
				// Quality 10 gives 250, hex "fa".
				string	s_scale	= string.Format( "{0:x2}", 100 + 15 * this.Quality );

				s_quality		= string.Format( " [{0}{0}{0}]({1})[-]", s_scale, s_quality );
			}


			// The rarity color wraps only the name when a color exists; the quality suffix is
			// appended after that closing tag.
			string	s_color	= UI.CALabel.GetRarityColor( this.config.Rare );

			string	s_name	= this.Name;

			if( !string.IsNullOrEmpty( s_color ) )
				s_name	= string.Format( "[{0}]{1}[-]", s_color, s_name );

			if( !string.IsNullOrEmpty( s_quality ) )
				s_name	+= s_quality;


			return s_name;
		}
	};
};
