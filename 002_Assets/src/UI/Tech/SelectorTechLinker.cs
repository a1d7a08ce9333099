/*
 * Draws a straight linker segment between two rows at depth 2, anchored at the first row's
 * position, with its length set to the gap between them either horizontally or, after rotation,
 * vertically.
 */
using System;
using UnityEngine;
using Zenbenia.Unity;

namespace CA.UI.Tech
{
	public class SelectorTechLinker : SelectorTechLinkerDisplay
	{
		public const string	PREFAB = "Scenes/Sim/Selector/SelectorTechLinker";

		public SelectorTechLinkerDisplay SetToStarter(SelectorTechLine l_1, SelectorTechLine l_2)
		{
			this.depth   = 2;
			this.SetXY(l_1.x , l_1.y);
			// Length is the horizontal distance, so rows at x -370 and -30 give width 340.
			this.width   = (int)Math.Abs(l_1.x - l_2.x);
			return this;
		}

		public SelectorTechLinkerDisplay SetToStarterVertical(SelectorTechLine l_1, SelectorTechLine l_2)
		{
			this.depth   = 2;
			this.SetXY(l_1.x , l_1.y);
			this.width   = (int)Math.Abs(l_1.y - l_2.y);
			// The segment points toward the second row: -90 when it has the smaller y, 90
			// otherwise.
			this.SetRotation(l_1.y > l_2.y ? -90 : 90);
			return this;
		}
	}
}
