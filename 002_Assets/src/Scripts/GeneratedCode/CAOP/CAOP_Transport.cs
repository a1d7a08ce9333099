/*
 * Client-side record of a ship transport between two havens, carrying currency, food, resources,
 * item counts and agents, filled from a server JSON object. SetFromServerJS resolves the ship and
 * agent tids to config rows and reads the raw and refined resource sets from the Resource object.
 * It updates the start and end times only when they are present, then recomputes remaining and
 * total time. remain_sec uses the frozen millisecond count while stopped and the server clock
 * otherwise.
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
	public class CAOP_Transport : CAOperate
	{
		public long								Id;
		public	long							FromHolId;
		public long								ToHolId;
		public long								ShipId;
		public	CACFG_Ship						config_ship;
		public	string							ShipName;
		public long								Nyang;
		public long								Food;
		public	CAResourceSet					rsc;
		public	CAResourceSet					rsc_raw;
		public	int								EquipItemCount;
		public	int								StackItemCount;
		public List<CACFG_Agent>				Agents				= new List<CACFG_Agent>();
		public DateTime							StartDt;
		public DateTime							EndDt;







		public	override int	remain_sec		{ get { return isStop ? (int)(RemainMSec / 1000L) : CAPlay.GetRemainSecServerTime( this.EndDt ); } }



		public void SetFromServerJS( JObject tk )
		{
			GJSConvert.To(	ref Id,				tk,				"Id" );
			GJSConvert.To(	ref FromHolId,		tk,				"FromHolId" );
			GJSConvert.To(	ref ToHolId,		tk,				"ToHolId" );
			GJSConvert.To(	ref ShipId,			tk,				"ShipId" );

			// The ship config is looked up again from ShipTid on every call.
			config_ship		= CACFG_Ship.Get( GJSConvert.ToString( tk, "ShipTid" ) );

			GJSConvert.To(	ref ShipName,		tk,				"ShipName" );
			GJSConvert.To(	ref Nyang,			tk,				"Nyang" );
			GJSConvert.To(	ref Food,			tk,				"Food" );


			// Both resource sets come from the same Resource object, under Raw and Refined
			// respectively.
			JToken			tok_raw				= GJSConvert.GetToken( GJSConvert.GetObject( tk, "Resource" ), "Raw" );
			rsc_raw						= CAResourceSet.NewFromJson( tok_raw );

			JToken			tok_rsc				= GJSConvert.GetToken( GJSConvert.GetObject( tk, "Resource" ), "Refined" );
			rsc							= CAResourceSet.NewFromJson( tok_rsc );

			JArray			arr_agent			= GJSConvert.GetArray( tk,		"AgentTids" );

			if( arr_agent != null )
			{
				for( int i = 0, size = arr_agent.Count; i < size; i++ )
				{
					string		s_tid		= GJSConvert.ToString( arr_agent[i] );
					CACFG_Agent	agent		= CACFG_Agent.Get( s_tid );

					// Agent tids with no config row are skipped, so Agents can hold fewer entries
					// than AgentTids.
					if( agent != null )
						Agents.Add( agent );
				}
			}

			GJSConvert.To( ref EquipItemCount,	tk,				"EquipItemCount" );
			GJSConvert.To( ref StackItemCount,	tk,				"StackItemCount" );



			if( GJSConvert.Has( tk, "StartDt" ) )
			{
				DateTime	newStartDt		= CAPlay.ParseServerTime( GJSConvert.To<string>( tk, "StartDt" ) );

				if( newStartDt != this.StartDt )
					this.StartDt	= newStartDt;
			}

			if( GJSConvert.Has( tk, "EndDt" ) )
			{
				DateTime	newEndDt		= CAPlay.ParseServerTime( GJSConvert.To<string>( tk, "EndDt" ) );

				if( newEndDt != this.EndDt )
					this.EndDt		= newEndDt;
			}


			// Recomputed on each call from the stored times, whether or not new ones arrived; an
			// EndDt 30 s after server time gives RemainMSec 30000.
			RemainMSec			= (long)( EndDt - CAPlay.server_time ).TotalMilliseconds;
			TotalSecond			= (int)( EndDt - StartDt ).TotalSeconds;
		}
	}
};
