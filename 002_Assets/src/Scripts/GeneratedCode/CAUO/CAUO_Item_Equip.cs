/*
 * Concrete equipment item built from an equip config row, adding binding, experience and enhance
 * state to the shared equipable data. New returns null for an unknown tid, so the private
 * constructor only runs with a valid row. SetFromServerJS reads Quality and the experience range
 * before it derives critical stats from config. CheckAgentEquipable applies the bind, uniqueness
 * and config requirement checks in that order.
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
	public class CAUO_Item_Equip : CAUO_Item_Equipable
	{
		public long								BindAgentId;
		public int								EquipExp;
		public long								EquipExp_Min;
		public long								EquipExp_Max;
		public bool								CanEnhance;



		private CAUO_Item_Equip( CACFG_Item_Equip con ) : base( con ) { _type = TYPE.ITEM_EQUIP; }

		public static CAUO_Item_Equip New( string s_tID )
		{
			CACFG_Item_Equip	con		= CACFG_Item_Equip.table.GetRow( s_tID );

			return	con != null ? new CAUO_Item_Equip( con ) : null;
		}





		public	CACFG_Item_Equip	config				{ get { return (CACFG_Item_Equip)_config; } }
		public	bool				IsUnique			{ get { return config.IsUnique; } }
		public	string				UniqueTid			{ get { return config.UniqueTid; } }		// 유니크 개체는 불변이므로 tID 복사보다는 dependency 참조로...
		public	bool				IsBind				{ get { return config.IsBind; } }

		/// <summary>
		/// Progress inside the current experience band, capped at 1: EquipExp 150 with Min 100 and
		/// Max 300 gives 50/200 = 0.25. A zero-width band returns 1 instead of dividing.
		/// </summary>
		public	float				Exp_rate			{ get { return EquipExp_Max - EquipExp_Min == 0 ? 1 : Math.Min( (float)(this.EquipExp - this.EquipExp_Min) / (this.EquipExp_Max - this.EquipExp_Min), 1.0f ); } }








		public override void SetFromServerJS( JToken js, List<GEvent> event_record )
		{
			base.SetFromServerJS( js, event_record );


			GJSConvert.To( ref this.BindAgentId, js,					"BindId" );
			GJSConvert.To( ref this.Quality, js,						"Quality" );

			GJSConvert.To( ref this.EquipExp, js,						"EquipExp" );
			// Min and Max are read from the nested EquipExpRange object rather than the item's top
			// level.
			GJSConvert.To( ref this.EquipExp_Min, js["EquipExpRange"],	"Min" );
			GJSConvert.To( ref this.EquipExp_Max, js["EquipExpRange"],	"Max" );

			GJSConvert.To( ref this.CanEnhance, js,						"CanEnhance" );


			// These lines run after Quality is read, because the critical values are taken from
			// config for that quality.
			if( config.hasCriAtk )		stat_total.CriAtk		= config.GetCriAtk( this.Quality );
			if( config.hasCriSkill )	stat_total.CriSkill		= config.GetCriSK( this.Quality );
		}


		public override bool CheckAgentEquipable( CAUO_Agent ag )
		{
			// A bound item refuses any agent other than the bound one; a BindAgentId of 0 or below
			// means it is not bound yet.
			if( config.IsBind && BindAgentId > 0 && BindAgentId != ag.Id )
				return false;


			// 유니크한 장비는 중복장착 방지.
			if( config.IsUnique )
			{
				CAHaven	hol		= CAPlay.GetHaven( ag.Id_Haven );
				// If the agent's haven can't be found, the list is empty and no duplicate is
				// detected.
				var		arr_eq	= hol != null ? hol.GetItemsEquipInAgent( ag.Id ) : new List<CAUO_Item_Equip>();

				if( arr_eq.FindIndex( ( CAUO_Item_Equip eq ) => eq.UniqueTid == this.UniqueTid ) >= 0 )		return false;
			}

		
			return config.require == null ? true : config.require.Check( ag );
		}
	};
};
