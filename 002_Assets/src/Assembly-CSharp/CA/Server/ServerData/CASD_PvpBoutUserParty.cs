/*
 * Holds one PvP party: its sequence number, name, eight agent id slots, an Elo rating and win and
 * loss counts. It is built either empty from a number or from a server JSON token. GetFromArray
 * finds a party in an array by sequence, Clone makes a new instance with the agent ids copied,
 * SetAgent writes one slot, and hasAgent tells whether any slot is filled.
 */
using System;
using System.Linq;
using CaGameLib;
using CA;
using Zenbenia;
using Zenbenia.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	public class CASD_PvpBoutUserParty
	{
		public int PartySeq;
		public string Name = string.Empty;
		/// <summary>
		/// The slot array is fixed at eight entries, and a zero id marks an empty slot.
		/// </summary>
		public readonly long[] Ids_Agent = new long[ 8 ];
		public CAElo elo = new CAElo();
		public int WinCount;
		public int LoseCount;

		public CASD_PvpBoutUserParty( int iPartyNo)
		{
			PartySeq = iPartyNo;
		}

		public CASD_PvpBoutUserParty( JToken jt )
		{
			GJSConvert.To( ref PartySeq, jt, "PartySeq", true );
			GJSConvert.To( ref this.Name, jt, "Name", true );
			GJSConvert.ToArray( ref Ids_Agent, jt, "AgentIds", true, ' ' );
			elo.Parse( GJSConvert.GetToken(jt, "Ranking") );
			GJSConvert.To( ref WinCount, jt , "WinCount", true);
			GJSConvert.To( ref LoseCount, jt , "LoseCount", true);
		}

		/// <summary>
		/// Scans in order, skips null entries and returns the first party whose PartySeq matches; a
		/// null array or no match gives null.
		/// </summary>
		public static CASD_PvpBoutUserParty GetFromArray( CASD_PvpBoutUserParty[] arr, int iPartySeq )
		{
			if( arr == null )
				return null;
			int i = 0, iCount = arr.Length;
			CASD_PvpBoutUserParty p;
			for(	; i < iCount; i++ )
			{
				p = arr[ i ];
				if(	p == null )
					continue;
				if(	p.PartySeq == iPartySeq )
					return p;
			}
			return null;
		}

		public long Score
		{
			get
			{
				return elo.point;
			}
		}

		public long Ranking
		{
			get
			{
				return elo.rank;
			}
		}

		public CASD_PvpBoutUserParty Clone()
		{
			CASD_PvpBoutUserParty a = new CASD_PvpBoutUserParty( PartySeq );
			a.Name = Name;
			Array.Copy( this.Ids_Agent, a.Ids_Agent, 8 );
			a.elo = this.elo;
			a.WinCount = this.WinCount;
			a.LoseCount = this.LoseCount;
			return a;
		}
		public void SetAgent(CAUO_Agent ag, int i_slotNo_1_to_8)
		{
			// Converts the 1-based slot to an index: slot 1 writes index 0 and slot 8 writes index
			// 7, while slot 0 or 9 falls outside and is ignored.
			int iIndex1_to_8 = i_slotNo_1_to_8 - 1;
			if((iIndex1_to_8 < 0) || (iIndex1_to_8 >= 8))
				return;
			// A null agent clears the slot to 0.
			if(ag == null)
				Ids_Agent[iIndex1_to_8] = 0;
			else
				Ids_Agent[iIndex1_to_8] = ag.Id;
		}
		public bool hasAgent
		{
			get
			{
				// Any positive id counts as filled; zero or negative ids are treated as empty.
				for (int i = 0, c = Ids_Agent.Length; i < c; i++)
				{
					if (Ids_Agent[i] > 0)
						return true;
				}
				return false;
			}
		}
	}
}
