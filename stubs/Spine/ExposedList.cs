// Stand-in for the Spine runtime (esotericsoftware spine-csharp): Spine.ExposedList<T>.
// A list whose backing array is public, as Spine's own; no drawing anywhere in this stand-in.
using System;

namespace Spine
{
	public class ExposedList<T>
	{
		public T[] Items;
		public int Count;

		public ExposedList()
		{
			Items = new T[4];
		}

		public void Add(T item)
		{
			if (Count == Items.Length)
			{
				Array.Resize(ref Items, Items.Length * 2);
			}
			Items[Count++] = item;
		}
	}
}
