/*
 * Client model of a user ship in a haven: cannon, name, item slots, lazy agent slots, hit points,
 * and links to any ongoing acting, upgrade or transport operation. SetFromServerJS updates each
 * part only when its key appears. It keeps the current cannon config unless the tid changed, and
 * rebuilds the item slot array from scratch. The query helpers read those slots and flags, and the
 * is-properties treat a non-null operation reference as the ship being busy with it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;
using System;
using CaGameLib;


namespace CA
{
	public class CAUO_Ship : CAUO_InHaven
	{
		public	const int								MAX_AGENT_IN_SHIP		= 4;
		public	const int								MAX_ITEM_IN_SHIP		= 4;

		public	long									Id;
		public	CACFG_Item_Canon						Canon;					// nullable
				string									_NameShip;
		public	CACFG_Item_Use[]						ItemSlot				= null;
		public	GBitFlag								LazyAgentSlot			= new GBitFlag( 0 );

		public	CAOP_Acting								acting;
		public	CAOP_Work								upgrading;
		public	CAOP_Transport							transport;
		public	int										Hp;








		private CAUO_Ship( CACFG_Ship con ) : base( con ) { _type = TYPE.SHIP; }

		public static CAUO_Ship New( string s_tID )
		{
			CACFG_Ship	con		= CACFG_Ship.table.GetRow( s_tID );

			return	con != null ? new CAUO_Ship( con ) : null;
		}






		public	CACFG_Ship			config					{ get { return (CACFG_Ship)_config; } }
		public	override int		Tier					{ get { return config.Tier; } }
		public	int					Size					{ get { return config == null ? 1 : config.Size; } }

		/// <summary>
		/// Falls back to the config name when no custom name was received.
		/// </summary>
		public	string				NameShip				{ get { return string.IsNullOrEmpty( _NameShip ) ? config.Name : _NameShip; } }
		public	override string		Name					{ get { return NameShip; } }
		public	CONSTANT.SHIP_GROUP	Tgroup					{ get { return config.Tgroup; } }

		public	bool				isActing				{ get { return acting != null; } }
		public	bool				isUpgrading				{ get { return upgrading != null; } }
		public	bool				isTransport				{ get { return transport != null; } }

		public	int					Hp_max					{ get { return config != null ? config.Hp : 1; } }
		/// <summary>
		/// Hp_max is raised to at least 1 before dividing, and the result is capped at 1: Hp 30 of
		/// 120 gives 0.25.
		/// </summary>
		public	float				Hp_rate					{ get { return Math.Min( 1, (float)Hp / Math.Max( 1, Hp_max ) ); } }




		public override void SetFromServerJS( JToken js, List<GEvent> event_record )
		{
			base.SetFromServerJS( js, event_record );


			GJSConvert.To( ref this.Id, js,								"Id" );

			if( GJSConvert.Has( js, "CanonTid" ) )
			{
				string	s_canon		= GJSConvert.To<string>( js, "CanonTid" );

				if( this.Canon == null || this.Canon.Tid != s_canon )
					this.Canon		= string.IsNullOrEmpty( s_canon ) ? null : CACFG_Item_Canon.Get( s_canon );
			}


			GJSConvert.To( ref this._NameShip, js,						"Name" );


			// The current bit value serves as the default, so LazyAgentSlot is replaced only when
			// the key is read successfully.
			int	i_LazyAgentSlot	= this.LazyAgentSlot != null ? this.LazyAgentSlot.value : 0;

			if( GJSConvert.To( ref i_LazyAgentSlot, js,					"LazyAgentSlot" ) )
				this.LazyAgentSlot	= new GBitFlag( i_LazyAgentSlot );


			JArray	arr_ItemSlots	= GJSConvert.GetArray( js,			"ItemSlot" );

			if( arr_ItemSlots != null )
			{
				// The array is resized to the server list's length, and empty or null tids become
				// null slots.
				this.ItemSlot	= new CACFG_Item_Use[arr_ItemSlots.Count];

				for( int i = 0; i < arr_ItemSlots.Count; i++ )
				{
					string	s_tID	= GJSConvert.ToString( arr_ItemSlots[i] );

					this.ItemSlot[i]	= s_tID == null || s_tID.Length <= 0 ? null : CACFG_Item_Use.Get( s_tID );
				}
			}


			GJSConvert.To( ref Hp, js,									"Hp" );
		}



		public bool GetHasItemSet( string s_tid_item )
		{
			if( this.ItemSlot != null )
			{
				for( int i = 0, size = this.ItemSlot.Length; i < size; i++ )
				{
					if( this.ItemSlot[i] != null && this.ItemSlot[i].Tid == s_tid_item )
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the 1-based number of the first free slot within config.SlotCount, or 0 if all
		/// are used. With SlotCount 3 and ItemSlot [A, null] it returns 2, and indices beyond the
		/// array's length count as free.
		/// </summary>
		public int GetItemSlotEmpty()
		{
			int	i_empty	= 0;

			for( int i = 0; i < this.config.SlotCount; i++ )
			{
				if( this.ItemSlot != null && this.ItemSlot.Length > i && this.ItemSlot[i] != null )
					continue;
			
				i_empty	= i+1;		break;
			}

			return i_empty;
		}

		public bool isLazyAgentSlot( int slotNum_0_to_3 )
		{
			// Only slots 1 to 3 are checked; any other number, including 0, returns false.
			if( slotNum_0_to_3 < 1 || slotNum_0_to_3 > 3 )
				return false;

			return this.LazyAgentSlot.Get( slotNum_0_to_3 );
		}

		/// <summary>
		/// Null ships are skipped, and a null list gives an empty list.
		/// </summary>
		public static List<long> GetIds( List<CAUO_Ship> arr_sh )
		{
			List<long>		ret		= new List<long>();

			if( arr_sh != null )
				for( int i = 0, size = arr_sh.Count; i < size; i++ )
					if( arr_sh[i] != null )
						ret.Add( arr_sh[i].Id );


			return	ret;
		}
	}
};
