// Stand-in for the Spine runtime (esotericsoftware spine-csharp): Spine.Skeleton.
// Holds its SkeletonData and its tint colour; there are no bones or slots to pose (nothing is drawn).
// The modified runtime of this project exposed the fields `data`, `r`, `g`, `b`, `a` and the method SetColor(Color).
using System;
using UnityEngine;

namespace Spine
{
	public class Skeleton
	{
		public SkeletonData data;
		public float r = 1, g = 1, b = 1, a = 1;

		public Skeleton(SkeletonData data)
		{
			if (data == null) throw new ArgumentNullException("data");
			this.data = data;
		}

		public SkeletonData Data { get { return data; } }
		public float R { get { return r; } set { r = value; } }
		public float G { get { return g; } set { g = value; } }
		public float B { get { return b; } set { b = value; } }
		public float A { get { return a; } set { a = value; } }

		/// <summary> Tints the whole skeleton. </summary>
		public void SetColor(Color color)
		{
			r = color.r;
			g = color.g;
			b = color.b;
			a = color.a;
		}

		/// <summary> Puts bones and slots back to the setup pose: this skeleton has none, and the tint is not part of the pose. </summary>
		public void SetToSetupPose()
		{
		}
	}
}
