/*
 * Client-side record of a ship's ongoing activity, such as hunting or dispatch, refreshed from a
 * server JSON object. SetFromServerJS copies the ids and the type, and overwrites the start and
 * end times only when those keys are present. It then recomputes the remaining milliseconds and
 * the total duration from whatever times are held. remain_sec reads the frozen millisecond count
 * while stopped and the live server clock otherwise.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;
using CaGameLib;


namespace CA
{
	public class CAOP_Acting : CAOperate
	{
		public long					Id;
		private long				HolId;
		public long					ShipId;

		public CONSTANT.ACT_TYPE	ActType;
		public string				ActTid;

		public DateTime				StartDt;
		public DateTime				EndDt;







		public	bool		isTypeHunt		{ get { return ActType == CONSTANT.ACT_TYPE.HUNTING; } }
		public	bool		isTypeDispatch	{ get { return ActType == CONSTANT.ACT_TYPE.DISPATCH; } }



		/// <summary>
		/// While stopped, remaining time comes from RemainMSec by integer division, so 2999 ms
		/// shows as 2 s.
		/// </summary>
		public	override int	remain_sec		{ get { return isStop ? (int)(RemainMSec / 1000L) : CAPlay.GetRemainSecServerTime( this.EndDt ); } }



		public void SetFromServerJS( JObject tk )
		{		
			GJSConvert.To( ref Id,				tk,				"Id" );
			GJSConvert.To( ref ShipId,			tk,				"ShipId" );
			GJSConvert.To( ref HolId,			tk,				"HolId" );

			// The haven id is copied into the inherited _Id_Haven field as well as the private
			// HolId.
			_Id_Haven			= HolId;


			GJSConvert.ToEnum< CONSTANT.ACT_TYPE >( ref ActType,tk,			"ActType" );
			GJSConvert.To( ref ActTid,			tk,				"ActTid" );
		

			if( GJSConvert.Has( tk, "StartDt" ) )
			{
				DateTime	newStartDt	= CAPlay.ParseServerTime( GJSConvert.To<string>( tk, "StartDt" ) );

				if( newStartDt != this.StartDt )
					this.StartDt	= newStartDt;
			}

			if( GJSConvert.Has( tk, "EndDt" ) )
			{
				DateTime	newEndDt	= CAPlay.ParseServerTime( GJSConvert.To<string>( tk, "EndDt" ) );

				if( newEndDt != this.EndDt )
					this.EndDt		= newEndDt;
			}


			// Both values are recomputed on every call from the stored EndDt and StartDt, even if
			// no new times arrived; a 90-minute span gives TotalSecond 5400.
			RemainMSec			= (long)( EndDt - CAPlay.server_time ).TotalMilliseconds;
			TotalSecond			= (int)( EndDt - StartDt ).TotalSeconds;
		}



		public string NameActing
		{
			get
			{

				// An ActTid with no config row yields an empty name; hunting and dispatch wrap the
				// config name in their text templates, and other types show it bare.
				CACFG_Row		db			= CACFG.GetConfig( this.ActTid );

				if( db == null )
					return string.Empty;


				switch( ActType )
				{
					case CONSTANT.ACT_TYPE.HUNTING:		return CAText.Get( "NAME_ACTING_HUNT",		db.Name );
					case CONSTANT.ACT_TYPE.DISPATCH:	return CAText.Get( "NAME_ACTING_DISPATCH",	db.Name  );
					default:							return db.Name;
				}
			}
		}
	}
};
