/*
 * Keeps the two battle rosters, one list per side, and answers lookups, counts and per-side
 * queries over them. Add routes a character by its isPlayer flag and skips nulls and duplicates,
 * while Remove takes it out of both lists. The alive counts, x ranges and formation flag change
 * only when UpdatePosInfo runs, whereas the list accessors read the lists live.
 */
using System.Collections.Generic;

namespace CA.Act
{
	/// <summary>
	/// 전투의 캐릭터 목록 : 아군(0, PLAYER)과 적(1, ENEMY). 매 프레임 살아 있는 수와 위치 범위를 계산해 둔다.
	/// </summary>
	public class CsChrSet
	{
		public List<ChrState> ChrsPlayer = new List<ChrState>();
		public List<ChrState> ChrsEnemy = new List<ChrState>();

		public int countAlive_PL { get; private set; }
		public int countAlive_EN { get; private set; }
		public float minX_PL { get; private set; }
		public float maxX_PL { get; private set; }
		public float minX_EN { get; private set; }
		public float maxX_EN { get; private set; }

		/// <summary>
		/// 살아 있는 아군의 양끝 거리
		/// </summary>
		public float maxDistance_PL
		{
			// Example: counted players at x 120 and 480 give 360; the count guard returns 0 when
			// nobody was counted.
			get { return countAlive_PL > 0 ? maxX_PL - minX_PL : 0f; }
		}

		/// <summary>
		/// 아군이 적보다 오른쪽에 있다(진형이 뒤집혔다).
		/// </summary>
		public bool is_reverse_formation { get; private set; }

		public int CountPlayer
		{
			get { return ChrsPlayer.Count; }
		}

		public int CountEnemy
		{
			get { return ChrsEnemy.Count; }
		}

		public List<ChrState> GetChrs(bool bIsPlayer)
		{
			return bIsPlayer ? ChrsPlayer : ChrsEnemy;
		}

		private List<ChrState> GetChrs(int side)
		{
			// Any side value other than AC.PLAYER selects the enemy list.
			return side == AC.PLAYER ? ChrsPlayer : ChrsEnemy;
		}

		public int Count(bool bIsPlayer)
		{
			return GetChrs(bIsPlayer).Count;
		}

		public int Count(int side)
		{
			return GetChrs(side).Count;
		}

		public int CountChr(int side)
		{
			return GetChrs(side).Count;
		}

		public ChrState Get(bool bIsPlayer, int idx)
		{
			return Get(GetChrs(bIsPlayer), idx);
		}

		public ChrState Get(int side, int idx)
		{
			return Get(GetChrs(side), idx);
		}

		public ChrState GetPlayer(int idx)
		{
			return Get(ChrsPlayer, idx);
		}

		public ChrState GetEnemy(int idx)
		{
			return Get(ChrsEnemy, idx);
		}

		private static ChrState Get(List<ChrState> list, int idx)
		{
			// An index outside the list returns null instead of throwing, so callers must check
			// the result for null.
			return idx >= 0 && idx < list.Count ? list[idx] : null;
		}

		public ChrState GetChrByAgentID(long agentId)
		{
			// Players are searched first, so an id found on both sides resolves to the player; the
			// result is null when neither list has it.
			ChrState cs = ChrsPlayer.Find(c => c.ID_agent_from_server == agentId);
			if (cs == null)
			{
				cs = ChrsEnemy.Find(c => c.ID_agent_from_server == agentId);
			}
			return cs;
		}

		public void Add(ChrState cs)
		{
			if (cs == null)
			{
				return;
			}
			// The side is chosen by cs.isPlayer at the moment of adding, and the Contains check
			// keeps a character from being listed twice on that side.
			List<ChrState> list = GetChrs(cs.isPlayer);
			if (!list.Contains(cs))
			{
				list.Add(cs);
			}
		}

		public void Remove(ChrState cs)
		{
			// Removing from both lists spares the caller from knowing the side; a list without the
			// character is left unchanged.
			ChrsPlayer.Remove(cs);
			ChrsEnemy.Remove(cs);
		}

		public bool GetHasAliveMelee(bool bIsPlayer)
		{
			return GetChrs(bIsPlayer).Exists(c => c != null && c.isAlive && c.isAttackRangeMelee);
		}

		public bool GetHasAliveRanged(bool bIsPlayer)
		{
			return GetChrs(bIsPlayer).Exists(c => c != null && c.isAlive && !c.isAttackRangeMelee);
		}

		public void Util_RunChrsAll(AC.ChrStateFunction func)
		{
			for (int side = 0; side < 2; side++)
			{
				List<ChrState> list = GetChrs(side);
				for (int i = 0; i < list.Count; i++)
				{
					ChrState cs = list[i];
					// Null and empty slots are skipped, but dead characters are still passed to
					// func.
					if (cs == null || cs.empty)
					{
						continue;
					}
					func(cs);
				}
			}
		}

		/// <summary>
		/// 전장에 나와 살아 있는 캐릭터(대기/잠든 캐릭터 제외)의 수와 x 범위를 다시 계산한다.
		/// </summary>
		public void UpdatePosInfo()
		{
			float sumX_PL = 0f;
			float sumX_EN = 0f;
			int cnt;
			float min;
			float max;

			CalcPos(ChrsPlayer, out cnt, out min, out max, ref sumX_PL);
			countAlive_PL = cnt;
			minX_PL = min;
			maxX_PL = max;

			CalcPos(ChrsEnemy, out cnt, out min, out max, ref sumX_EN);
			countAlive_EN = cnt;
			minX_EN = min;
			maxX_EN = max;

			// Compares the average x of the counted characters; both counts must be non-zero,
			// which also keeps the divisions valid. Example: players at 100 and 300 average 200
			// and one enemy at 150 averages 150, so the formation is reversed.
			is_reverse_formation = countAlive_PL > 0 && countAlive_EN > 0 && sumX_PL / countAlive_PL > sumX_EN / countAlive_EN;
		}

		private static void CalcPos(List<ChrState> list, out int cnt, out float min, out float max, ref float sum)
		{
			cnt = 0;
			min = 0f;
			max = 0f;
			for (int i = 0; i < list.Count; i++)
			{
				ChrState cs = list[i];
				// Dead and sleeping characters add nothing to the count, the range or the sum.
				if (cs == null || !cs.isAlive || cs.state == STATE.Sleep)
				{
					continue;
				}
				// The cnt == 0 test seeds min and max from the first counted character; with none
				// counted both stay 0.
				if (cnt == 0 || cs.x < min)
				{
					min = cs.x;
				}
				if (cnt == 0 || cs.x > max)
				{
					max = cs.x;
				}
				sum += cs.x;
				cnt++;
			}
		}
	}
}
