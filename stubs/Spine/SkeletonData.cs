// Stand-in for the Spine runtime (esotericsoftware spine-csharp): Spine.SkeletonData and the reading of
// Spine's skeleton JSON. Only what an animation player needs is read: each animation's name, its duration
// (the last key time of its timelines) and its event keys; bones, slots, skins and attachments are not read
// (nothing is drawn). Data that cannot be read gives an empty SkeletonData.
// An animation asked for by name that the data does not hold is made on demand with DEFAULT_DURATION,
// so that every animation name the game asks for plays and completes.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Spine
{
	public class SkeletonData
	{
		/// <summary> Duration, in seconds, of an animation that the data does not define. </summary>
		public const float DEFAULT_DURATION = 1f;

		internal readonly ExposedList<Animation> animations = new ExposedList<Animation>();
		internal readonly Dictionary<string, EventData> events = new Dictionary<string, EventData>();
		private readonly object _lock = new object();

		public ExposedList<Animation> Animations { get { return animations; } }

		/// <summary> The animation of that name; one of DEFAULT_DURATION is added if the data has none. </summary>
		public Animation FindAnimation(string animationName)
		{
			if (animationName == null) throw new ArgumentNullException("animationName");
			lock (_lock)
			{
				for (int i = 0; i < animations.Count; i++)
				{
					if (animations.Items[i].name == animationName) return animations.Items[i];
				}
				Animation made = new Animation(animationName, DEFAULT_DURATION);
				animations.Add(made);
				return made;
			}
		}

		/// <summary> Reads Spine skeleton JSON. </summary>
		internal static SkeletonData ReadJson(string json)
		{
			SkeletonData data = new SkeletonData();
			if (string.IsNullOrWhiteSpace(json)) return data;
			JsonDocument doc;
			try
			{
				doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			}
			catch (JsonException)
			{
				return data;
			}
			using (doc)
			{
				JsonElement root = doc.RootElement;
				if (root.ValueKind != JsonValueKind.Object) return data;

				JsonElement map;
				if (root.TryGetProperty("events", out map) && map.ValueKind == JsonValueKind.Object)
				{
					foreach (JsonProperty ev in map.EnumerateObject())
					{
						EventData ed = new EventData(ev.Name);
						ed.Int = GetInt(ev.Value, "int", 0);
						ed.String = GetString(ev.Value, "string", string.Empty);
						data.events[ev.Name] = ed;
					}
				}

				if (root.TryGetProperty("animations", out map) && map.ValueKind == JsonValueKind.Object)
				{
					foreach (JsonProperty an in map.EnumerateObject())
					{
						Animation animation = new Animation(an.Name, MaxTime(an.Value));
						JsonElement keys;
						if (an.Value.ValueKind == JsonValueKind.Object && an.Value.TryGetProperty("events", out keys) && keys.ValueKind == JsonValueKind.Array)
						{
							foreach (JsonElement key in keys.EnumerateArray())
							{
								string name = GetString(key, "name", null);
								EventData ed;
								if (name == null || !data.events.TryGetValue(name, out ed)) continue;
								Event e = new Event(GetFloat(key, "time", 0), ed);
								e.Int = GetInt(key, "int", ed.Int);
								e.String = GetString(key, "string", ed.String);
								animation.events.Add(e);
							}
							animation.events.Sort((x, y) => x.Time.CompareTo(y.Time));
						}
						data.animations.Add(animation);
					}
				}
			}
			return data;
		}

		/// <summary> The largest "time" of any key under this element: the animation's duration. </summary>
		private static float MaxTime(JsonElement e)
		{
			float max = 0;
			if (e.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty p in e.EnumerateObject())
				{
					if (p.Name == "time" && p.Value.ValueKind == JsonValueKind.Number)
						max = Math.Max(max, p.Value.GetSingle());
					else
						max = Math.Max(max, MaxTime(p.Value));
				}
			}
			else if (e.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement item in e.EnumerateArray()) max = Math.Max(max, MaxTime(item));
			}
			return max;
		}

		private static float GetFloat(JsonElement o, string name, float defaultValue)
		{
			JsonElement v;
			return o.ValueKind == JsonValueKind.Object && o.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
		}

		private static int GetInt(JsonElement o, string name, int defaultValue)
		{
			JsonElement v;
			int i;
			return o.ValueKind == JsonValueKind.Object && o.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out i) ? i : defaultValue;
		}

		private static string GetString(JsonElement o, string name, string defaultValue)
		{
			JsonElement v;
			return o.ValueKind == JsonValueKind.Object && o.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
		}
	}
}
