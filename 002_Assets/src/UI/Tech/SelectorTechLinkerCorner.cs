/*
 * Draws the bent linker pieces between two rows, placed 170 to the right of the first row.
 * SetToStarter anchors at the first row's y, SetToEnder at the second row's y, and the y
 * comparison picks the rotation and which side spans half the vertical gap.
 */
using System;
using UnityEngine;
using Zenbenia.Unity;

namespace CA.UI.Tech
{
	public class SelectorTechLinkerCorner : SelectorTechLinkerDisplay
	{
		public const string	PREFAB = "Scenes/Sim/Selector/SelectorTechLinkerCorner";

		public int height{set{if(img != null){img.height = value;}}}
		public float rotation{set{GUnity.SetRotation(this, value);}}

		public SelectorTechLinkerDisplay SetToStarter(SelectorTechLine l_1, SelectorTechLine l_2)
		{
			this.depth   = 1;
			this.SetXY(l_1.x + 170, l_1.y);
			// 아래
			if(l_2.y > l_1.y){
				this.rotation = 90;
				this.height   = 170;
				// Half the vertical gap plus 20, so rows 170 apart give 105.
				this.width    = (int)Math.Abs(l_1.y - l_2.y)/2 + 20;
			}
			// 위
			else {
				this.rotation = 180;
				this.width    = 170;
				// Rows at y 0 and -170 take this branch: rotation 180, width 170, height 170/2+20
				// = 105.
				this.height   = (int)Math.Abs(l_1.y - l_2.y)/2 + 20;
			}

			return this;
		}

		public SelectorTechLinkerDisplay SetToEnder(SelectorTechLine l_1, SelectorTechLine l_2)
		{
			this.depth   = 1;
			this.SetXY(l_1.x + 170, l_2.y);
			// 아래
			if(l_2.y > l_1.y){
				this.rotation = -90;
				// Horizontal span minus the 170 already covered by the offset, plus 20, so rows
				// 340 apart give 190.
				this.height   = (int)Math.Abs(l_1.x - l_2.x) - 170 + 20;
				this.width    = (int)Math.Abs(l_1.y - l_2.y)/2;
			}
			// 위
			else {
				// Without a rotation, width carries the horizontal remainder and height carries
				// half the vertical gap, e.g. 190 and 85 for rows 340 across and 170 apart.
				this.width    = (int)Math.Abs(l_1.x - l_2.x) - 170 + 20;
				this.height   = (int)Math.Abs(l_1.y - l_2.y)/2;
			}

			return this;
		}
	}
}
