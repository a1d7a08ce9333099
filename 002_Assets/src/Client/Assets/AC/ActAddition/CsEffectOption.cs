/*
 * Holds the display settings for one effect. They are copied field by field from a GADEffect
 * through SetFrom, or read from a comma-separated option string through Parse. Parse matches each
 * token by prefix in a fixed order, so a later token overwrites an earlier value. Exceptions are x
 * and y, which add to the current value, and rotate, which is subtracted when leftView is false.
 * leftView must be set before Parse because it decides the sign of the x and rotate offsets.
 */
using System;
using UnityEngine;
using CA.GActData;

namespace CA.Act
{
	/// <summary>
	/// 스크립트 또는 일부 시스템의 조작을 통해서 이펙트를 제어할 때 발생시키는 옵션.
	/// </summary>
	public class CsEffectOption
	{
		public int fxNum;
		public bool leftView;

		/// <summary>
		/// Used as the animation name unless a start: token or SetFrom replaces it.
		/// </summary>
		public string aniName = "ef";
		public float x;
		public float y;
		public float rotate;
		public float color_a = 1f;
		/// <summary>
		/// Red, green and blue default to 255 while alpha defaults to 1; the ca, cr, cg and cb
		/// tokens store their numbers as written.
		/// </summary>
		public float color_r = 255f;
		public float color_g = 255f;
		public float color_b = 255f;
		/// <summary>
		/// A scale of 1 is the unscaled size; the xs and ys tokens give percentages that Parse
		/// divides by 100.
		/// </summary>
		public float xScale = 1.0f;
		public float yScale = 1.0f;
		public int time;
		public int depth;
		public int fadeOutStart;
		public int fadeInEnd;
		public bool useFixedPosition;
		public bool cameraFollow;
		public bool noZoom;
		public bool noMagnet;
		public bool outSider;
		public bool isKeepBuff;
		public bool on_head;
		public bool isPg;

		/// <summary>
		/// A null or empty string leaves every field unchanged.
		/// </summary>
		public void Parse(string eventStr)
		{
			if (string.IsNullOrEmpty(eventStr))
				return;

			// A value Convert cannot read throws here. The fields set by earlier tokens are kept
			// and the remaining tokens are skipped.
			try
			{
				string[] datas = eventStr.Split(',');
				for (int i = 0; i < datas.Length; i++)
				{
					string dt = datas[i].Trim(); // Trim을 하지 않으면 공백문자를 토큰으로 삼고 말아버림.
					// Order matters because tests are by prefix. camera, outsider, xs and ys are
					// checked before ca, out, x and y, which they also start with. nocancle tokens
					// are skipped.
					if (dt.StartsWith("nocancle"))
                        continue;
					else if (dt.StartsWith("outsider"))
						this.outSider = true;
					else if (dt.StartsWith("iskeepbuff"))
						this.isKeepBuff = true;
					else if (dt.StartsWith("fadeoutstart"))
					{
						// The value is whatever follows the key. fadeoutstart has 12 characters,
						// so fadeoutstart20 yields 20.
						string fadeoutstart = dt.Remove(0, dt.IndexOf("fadeoutstart") + 12);
						this.fadeOutStart = Convert.ToInt32(fadeoutstart);
					}
					else if (dt.StartsWith("fadeinend"))
					{
						// fadeinend has 9 characters, so fadeinend15 yields 15.
						string fadeinend = dt.Remove(0, dt.IndexOf("fadeinend") + 9);
						this.fadeInEnd = Convert.ToInt32(fadeinend);
					}
					else if (dt.StartsWith("nomagnet"))
						this.noMagnet = true;
					else if (dt.StartsWith("camera"))
						this.cameraFollow = true;
					else if (dt.StartsWith("nozoom"))
						this.noZoom = true;
					else if (dt.StartsWith("start:"))
					{
						string start = dt.Remove(0, dt.IndexOf("start:") + 6);
						// Everything after start: becomes the animation name, trimmed of
						// surrounding spaces.
						this.aniName = start.Trim();
					}
					else if (dt.StartsWith("time"))
					{
						string time = dt.Remove(0, dt.IndexOf("time") + 4);
						this.time = Convert.ToInt32(time);
					}
					else if (dt.StartsWith("xs"))
					{
						string xs = dt.Remove(0, dt.IndexOf("xs") + 2);
						// The number is a percentage, e.g. xs150 gives an xScale of 1.5.
						this.xScale = Convert.ToSingle(xs) * 0.01f;
					}
					else if (dt.StartsWith("ys"))
					{
						string ys = dt.Remove(0, dt.IndexOf("ys") + 2);
						this.yScale = Convert.ToSingle(ys) * 0.01f;
					}
					else if (dt.StartsWith("ca"))
					{
						string ca = dt.Remove(0, dt.IndexOf("ca") + 2);
						// Alpha is taken as written, not divided like the scales.
						this.color_a = Convert.ToSingle(ca);
					}
					else if (dt.StartsWith("cr"))
					{
						string cr = dt.Remove(0, dt.IndexOf("cr") + 2);
						this.color_r = Convert.ToSingle(cr);
					}
					else if (dt.StartsWith("cg"))
					{
						string cg = dt.Remove(0, dt.IndexOf("cg") + 2);
						this.color_g = Convert.ToSingle(cg);
					}
					else if (dt.StartsWith("cb"))
					{
						string cb = dt.Remove(0, dt.IndexOf("cb") + 2);
						this.color_b = Convert.ToSingle(cb);
					}
					else if (dt.StartsWith("r"))
					{
						// When leftView is true the value replaces rotate; otherwise it is
						// subtracted, e.g. r30 on a rotate of 0 gives -30.
						string r = dt.Remove(0, dt.IndexOf("r") + 1);
						if (leftView)
							this.rotate = Convert.ToSingle(r);
						else
							this.rotate -= Convert.ToSingle(r);
					}
					else if (dt.StartsWith("d"))
					{
						string d = dt.Remove(0, dt.IndexOf("d") + 1);
						this.depth = Convert.ToInt32(d);
					}
					else if (dt.StartsWith("x"))
					{
						// The offset is added when leftView is true and subtracted otherwise, so
						// x10 on an x of 5 gives 15 or -5.
						string _x = dt.Remove(0, dt.IndexOf("x") + 1);
						if (leftView)
							this.x += Convert.ToSingle(_x);
						else
							this.x -= Convert.ToSingle(_x);
					}
					else if (dt.StartsWith("y"))
					{
						string _y = dt.Remove(0, dt.IndexOf("y") + 1);
						// The y offset is always added, whichever way the effect faces.
						this.y += Convert.ToSingle(_y);
					}
					else if (dt.StartsWith("out"))
					{
						// A bare out token sets both flags that nomagnet and outsider set one at a
						// time.
						this.noMagnet = true;
						this.outSider = true;
					}
				}
			}
			catch (Exception e)
			{
				// 현재 오류는 무시.
			}
		}

		/// <summary>
		/// Replaces x and y outright, unlike the x and y tokens in Parse, which add to whatever is
		/// already set.
		/// </summary>
		public void SetXY(Vector2 v)
		{
			this.x = v.x;
			this.y = v.y;
		}

		public void SetXY(float f_x, float f_y)
		{
			this.x = f_x;
			this.y = f_y;
		}

		/// <summary>
		/// Copies every option except leftView and isPg, which keep their current values.
		/// </summary>
		public void SetFrom(GADEffect dt)
		{
			this.fxNum = dt.no;
			this.aniName = dt.aniName;
			this.x = dt.x;
			this.y = dt.y;
			this.rotate = dt.rotate;
			this.color_a = dt.color_a;
			this.color_r = dt.color_r;
			this.color_g = dt.color_g;
			this.color_b = dt.color_b;
			this.xScale = dt.xScale;
			this.yScale = dt.yScale;
			this.time = dt.time;
			this.depth = dt.depth;
			this.fadeOutStart = dt.fadeOutStart;
			this.fadeInEnd = dt.fadeInEnd;
			this.useFixedPosition = dt.useFixedPosition;
			this.cameraFollow = dt.cameraFollow;
			this.noZoom = dt.noZoom;
			this.noMagnet = dt.noMagnet;
			this.outSider = dt.outSider;
			this.isKeepBuff = dt.isKeepBuff;
			this.on_head = dt.on_head;
		}
	}

}
