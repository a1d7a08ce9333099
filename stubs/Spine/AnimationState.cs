// Stand-in for the Spine runtime (esotericsoftware spine-csharp): Spine.AnimationState and Spine.TrackEntry.
// Plays one animation per track: time advances by Update(delta) (SkeletonAnimation calls it each frame with
// Time.deltaTime) and the track's callbacks fire as Spine's do: Start when set, Event for each event key
// passed, Complete at each loop end (or once at the end of a non-looping animation, which then stays on its
// last frame), End when the entry is replaced. Entry callbacks fire before the state's, after the update.
// `isNotAutoUpdate` and `UpdateManual` come from this project's modified runtime: with isNotAutoUpdate set,
// SkeletonAnimation no longer advances the state and only UpdateManual(delta) does.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

		public event TrackEntryEventDelegate Event;

		/// <summary> When set, the owning SkeletonAnimation does not advance this state; UpdateManual does. </summary>
		public bool isNotAutoUpdate;

		private readonly SkeletonData _data;
		private readonly List<TrackEntry> _tracks = new List<TrackEntry>();
		private readonly List<Action> _queue = new List<Action>();
		private bool _draining;

		public AnimationState(SkeletonData data)
		{
			if (data == null) throw new ArgumentNullException("data");
			_data = data;
		}

		/// <summary> Sets the current animation of a track; the entry it replaces ends. </summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			if (trackIndex < 0) throw new ArgumentOutOfRangeException("trackIndex");
			Animation animation = _data.FindAnimation(animationName);
			while (_tracks.Count <= trackIndex) _tracks.Add(null);
			TrackEntry old = _tracks[trackIndex];
			TrackEntry entry = new TrackEntry(trackIndex, animation, loop);
			_tracks[trackIndex] = entry;
			if (old != null) _queue.Add(() => old.OnEnd());
			_queue.Add(() => entry.OnStart());
			Drain();
			return entry;
		}

		/// <summary> The entry playing on a track, or null. </summary>
		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex >= 0 && trackIndex < _tracks.Count ? _tracks[trackIndex] : null;
		}

		/// <summary> Advances every track by delta seconds (times the entry's TimeScale). </summary>
		public void Update(float delta)
		{
			for (int i = 0; i < _tracks.Count; i++)
			{
				TrackEntry entry = _tracks[i];
				if (entry != null) Advance(entry, delta * entry.TimeScale);
			}
			Drain();
		}

		/// <summary> Advances the state by delta seconds, whether or not isNotAutoUpdate is set. </summary>
		public void UpdateManual(float delta)
		{
			Update(delta);
		}

		private void Advance(TrackEntry entry, float delta)
		{
			float last = entry.TrackTime;
			float now = last + delta;
			entry.TrackTime = now;
			float duration = entry.AnimationEnd;
			List<Event> keys = entry.Animation.events;

			if (!entry.Loop)
			{
				QueueEvents(entry, keys, last, Math.Min(now, duration));
				if (!entry.completed && now >= duration)
				{
					entry.completed = true;
					_queue.Add(() => entry.OnComplete());
				}
				return;
			}
			if (duration <= 0)
			{
				_queue.Add(() => entry.OnComplete());
				return;
			}
			int loopLast = (int)Math.Floor(last / duration);
			int loopNow = (int)Math.Floor(now / duration);
			for (int loop = loopLast; loop <= loopNow; loop++)
			{
				float from = loop == loopLast ? last - loop * duration : 0;
				float to = loop == loopNow ? now - loop * duration : duration;
				QueueEvents(entry, keys, from, to);
				if (loop < loopNow) _queue.Add(() => entry.OnComplete());
			}
		}

		/// <summary> Queues the event keys with from &lt;= time &lt; to. </summary>
		private void QueueEvents(TrackEntry entry, List<Event> keys, float from, float to)
		{
			for (int i = 0; i < keys.Count; i++)
			{
				Event e = keys[i];
				if (e.Time >= from && e.Time < to) _queue.Add(() => OnEvent(entry, e));
			}
		}

		private void OnEvent(TrackEntry entry, Event e)
		{
			entry.OnEvent(e);
			if (Event != null) Event(entry, e);
		}

		/// <summary> Fires the queued callbacks in order; callbacks may set animations, whose callbacks join the queue. </summary>
		private void Drain()
		{
			if (_draining) return;
			_draining = true;
			try
			{
				for (int i = 0; i < _queue.Count; i++) _queue[i]();
			}
			finally
			{
				_queue.Clear();
				_draining = false;
			}
		}
	}

	public class TrackEntry
	{
		public event AnimationState.TrackEntryDelegate Start, End, Complete;
		public event AnimationState.TrackEntryEventDelegate Event;

		internal bool completed;

		internal TrackEntry(int trackIndex, Animation animation, bool loop)
		{
			TrackIndex = trackIndex;
			Animation = animation;
			Loop = loop;
			TimeScale = 1;
		}

		public int TrackIndex { get; private set; }
		public Animation Animation { get; private set; }
		public bool Loop { get; set; }
		/// <summary> Seconds played since the entry was set. </summary>
		public float TrackTime { get; set; }
		public float TimeScale { get; set; }
		/// <summary> Time at which the animation ends (its duration). </summary>
		public float AnimationEnd { get { return Animation.duration; } }

		internal void OnStart() { if (Start != null) Start(this); }
		internal void OnEnd() { if (End != null) End(this); }
		internal void OnComplete() { if (Complete != null) Complete(this); }
		internal void OnEvent(Event e) { if (Event != null) Event(this, e); }

		public override string ToString()
		{
			return Animation.name;
		}
	}
}
