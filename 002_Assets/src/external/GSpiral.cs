using UnityEngine;

namespace Zenbenia.Unity.Matrix
{
		/// <summary>
		/// Maps an index to a cell of a square spiral around the origin.
		/// </summary>
		public static class GSpiral
		{

				/// <summary>
				///나선형 좌표 
				/// </summary>
				public struct GSpiralPoint
				{
						public int x;
						public int y;
				}

				public enum DIRECT
				{
						top,
						left,
						right,
						bottom
				}

				public static DIRECT GetNext(DIRECT direct, bool isClockwise)
				{
						switch (direct)
						{
								// Clockwise order is top, right, bottom, left.
								case DIRECT.top: return (isClockwise) ? DIRECT.right:DIRECT.left;
								case DIRECT.left: return (isClockwise) ? DIRECT.top:DIRECT.bottom;
								case DIRECT.right: return (isClockwise) ? DIRECT.bottom:DIRECT.top;
								case DIRECT.bottom: return (isClockwise) ? DIRECT.left:DIRECT.right;
						}
						return DIRECT.top;
				}

				/// <summary>
				///가장 빠른 계산값 전체 좌표개가 몇개인지 찾는 정사각형 크기를 찾는다. 
				/// </summary>
				/// <param name="iCount"></param>
				public static int GetCubeSize(int iCount)
				{
						// Smallest odd side n with n*n > iCount, which is the ring holding that
						// index. For example, 8 gives 3 and 9 gives 5.
						int countSize = 1;
						while ((iCount + 1) > (countSize * countSize))
						{
								countSize += 2;
						}
						return countSize;
				}

				public static bool DirectionAxisIsY(DIRECT d)
				{
						return (d == DIRECT.bottom || d == DIRECT.top);
				}

				///<summary>
				///기본 방향이 음수방향인가?
				///</summary>
				public static bool DirectionIsOdd(DIRECT d)
				{
						return (d == DIRECT.bottom || d == DIRECT.left);
				}

				///<summary>
				///바로 인덱스 한방에 찾아본다. 
				///</summary>
				///<param name="idx">몇번째</param>
				///<param name="direct_escape">시작방향</param>
				///<param name="isClockwise">시계방향인가?</param>
				///<returns></returns>
				public static GSpiralPoint GetPos(int idx, DIRECT direct_escape, bool isClockwise)
				{
						GSpiralPoint re = new GSpiralPoint();

						// Index 0 is the origin.
						if (idx == 0) return re;

						int sizePerfect = GetCubeSize(idx); // 큐브의 크기를 찾는다. 

						int sizeHalf = sizePerfect / 2; // 중앙의 인덱스

						//기본방향 odd 는 양의 방향으로 기본 움직인다. 
						bool isOdd = DirectionIsOdd(direct_escape);

						//방향과 x축과 인덱스 조정 및 맨구석좌표로  시작한다. 
						if (DirectionAxisIsY(direct_escape))
						{
								// Starts one cell short of the corner on the escape side, so the
								// first step moves onto the ring.
								re.y = (isOdd) ? sizeHalf * -1 : sizeHalf;
								re.x = sizeHalf - 1;
								if ((isClockwise == true && isOdd == false) || (isClockwise == false && isOdd == true)) re.x *= -1;
						}
						else
						{
								re.x = (isOdd) ? sizeHalf * -1 : sizeHalf;
								re.y = sizeHalf - 1;
								if ((isClockwise == false && isOdd == false) || (isClockwise == true && isOdd == true)) re.y *= -1;
						}
						// Cells in the outer ring. For example, n = 3 gives 8.
						int lastSideSize = sizePerfect * 4 - 4; // 전체 좌표 개수 마지막 외각을 찾는다. 

						// Offset within the ring. For example, idx 9 with n = 5 gives 0.
						int iIndex = idx - ((sizePerfect - 2) * (sizePerfect - 2)); // 바깥쪽에서 한겹 제외한 퍼펙트 매트릭스에서 넘어가는 인덱스

						DIRECT direct = direct_escape;

						for (int i = 0; i < lastSideSize; i++)
						{
								if (i == iIndex) break;

								//방향변경해줘야하는 포인트 인덱스가 발견되면 방향을 바꾼다. 
								if ((i == 0) || (i == (sizePerfect - 2)) || (i == (sizePerfect * 2 - 3)) || (i == (sizePerfect * 3 - 4)))
								{

										// Turns happen at steps 0, n-2, 2n-3 and 3n-4. With top
										// and clockwise, idx 1 gives (0,1) and idx 2 gives (1,1).
										direct = GetNext(direct, isClockwise); // 방향을 전환 
								}
								//현재 방향에따른 인덱스 변경
								switch (direct)
								{
										case DIRECT.top:
												re.y++;
												break;
										case DIRECT.left:
												re.x--;
												break;
										case DIRECT.right:
												re.x++;
												break;
										case DIRECT.bottom:
												re.y--;
												break;
								}
						}
						return re;
				}
		}
}
