/*
 * Builds an effect setting from act data in one of two forms. A bare positive integer sets only
 * the effect number and leaves every other field at its initializer default. An object reads each
 * option by key over those defaults. Create picks the form by token type and returns null for
 * anything else.
 */
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
namespace CA.GActData
{
	/// <summary>
	/// act data 의 이펙트 설정. 숫자 하나(이펙트 번호) 또는 옵션 오브젝트.
	/// </summary>
	public class GADEffect
	{
		public readonly int no;
		public readonly string aniName = "ef";
		public readonly float x;
		public readonly float y;
		public readonly float rotate;
		/// <summary>
		/// Defaults when keys are missing: alpha 1, each colour channel 255, both scales 1,
		/// animation name "ef", and 0 or false for the rest.
		/// </summary>
		public readonly float color_a = 1f;
		public readonly float color_r = 255f;
		public readonly float color_g = 255f;
		public readonly float color_b = 255f;
		public readonly float xScale = 1f;
		public readonly float yScale = 1f;
		public readonly int time;
		public readonly int depth;
		public readonly int fadeOutStart;
		public readonly int fadeInEnd;
		public readonly bool useFixedPosition;
		public readonly bool cameraFollow;
		public readonly bool noZoom;
		public readonly bool noMagnet;
		public readonly bool outSider;
		public readonly bool isKeepBuff;
		public readonly bool on_head;

		private GADEffect(int i_no)
		{
			this.no = i_no;
		}

		private GADEffect(JToken jt)
		{
			GJSConvert.To(ref this.no, jt, "no");
			GJSConvert.To(ref this.aniName, jt, "aniName", false);
			GJSConvert.To(ref this.x, jt, "x");
			GJSConvert.To(ref this.y, jt, "y");
			GJSConvert.To(ref this.rotate, jt, "rotate");
			GJSConvert.To(ref this.color_a, jt, "color_a", false);
			GJSConvert.To(ref this.color_r, jt, "color_r", false);
			GJSConvert.To(ref this.color_g, jt, "color_g", false);
			GJSConvert.To(ref this.color_b, jt, "color_b", false);
			GJSConvert.To(ref this.xScale, jt, "xScale", false);
			GJSConvert.To(ref this.yScale, jt, "yScale", false);
			GJSConvert.To(ref this.time, jt, "time");
			GJSConvert.To(ref this.depth, jt, "depth");
			GJSConvert.To(ref this.fadeOutStart, jt, "fadeOutStart");
			GJSConvert.To(ref this.fadeInEnd, jt, "fadeInEnd");
			GJSConvert.To(ref this.useFixedPosition, jt, "useFixedPosition");
			GJSConvert.To(ref this.cameraFollow, jt, "cameraFollow");
			GJSConvert.To(ref this.noZoom, jt, "noZoom");
			GJSConvert.To(ref this.noMagnet, jt, "noMagnet");
			GJSConvert.To(ref this.outSider, jt, "outSider");
			GJSConvert.To(ref this.isKeepBuff, jt, "isKeepBuff");
			GJSConvert.To(ref this.on_head, jt, "on_head");
		}

		public static GADEffect Create(JToken jt)
		{
			if (jt == null)
			{
				return null;
			}
			switch (jt.Type)
			{
			case JTokenType.Integer:
				{
					int i_no = GJSConvert.ToInt32(jt);
					// Zero or a negative number gives null, meaning no effect.
					return i_no > 0 ? new GADEffect(i_no) : null;
				}
			case JTokenType.Object:
				// The object form is kept even without a "no" key, and no then stays 0, unlike the
				// integer form.
				return new GADEffect(jt);
			}
			// Strings, booleans and other token kinds give null.
			return null;
		}
	}
}
