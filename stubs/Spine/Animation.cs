// Stand-in for the Spine runtime (esotericsoftware spine-csharp): Spine.Animation, Spine.Event, Spine.EventData.
// An animation here is a name, a duration and its event keys; there are no bone/slot timelines (nothing is drawn).
// The project's modified runtime exposed the lower-case fields (`name`, `duration`) beside the properties.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public string name;
		public float duration;
		/// <summary> Event keys, sorted by time. </summary>
		internal readonly List<Event> events = new List<Event>();

		public Animation(string name, float duration)
		{
			if (name == null) throw new ArgumentNullException("name");
			this.name = name;
			this.duration = duration;
		}

		public string Name { get { return name; } }
		public float Duration { get { return duration; } set { duration = value; } }

		public override string ToString()
		{
			return name;
		}
	}

	public class EventData
	{
		public EventData(string name)
		{
			if (name == null) throw new ArgumentNullException("name");
			Name = name;
		}

		public string Name { get; private set; }
		internal int Int;
		internal string String;
	}

	public class Event
	{
		public Event(float time, EventData data)
		{
			if (data == null) throw new ArgumentNullException("data");
			Time = time;
			Data = data;
		}

		public EventData Data { get; private set; }
		public float Time { get; private set; }
		public int Int { get; set; }
		public string String { get; set; }

		public override string ToString()
		{
			return Data.Name;
		}
	}
}
