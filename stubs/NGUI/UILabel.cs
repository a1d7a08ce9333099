// Stand-in for NGUI's UILabel (NGUI/Scripts/UI/UILabel.cs): a text widget. It keeps its text, font
// size, alignment, overflow and spacing, and measures the printed size of its text with a plain
// font model (a narrow character is half the font size wide, a CJK/Hangul character the full size;
// a line is fontSize + spacingY high), wrapping and resizing as the overflow method says.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] int mSpacingY = 0;

	Vector2 mCalculatedSize = Vector2.zero;
	bool mShouldBeProcessed = true;
	bool mProcessing = false;

	// NGUI's color and style symbols ([ff0000], [-], [b], [/url], ...), which print nothing.
	static readonly Regex mSymbols = new Regex(
		@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[biusc]|/?sub|/?sup|/url|url=[^\]]*)\]");

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText == value) return;
			mText = value;
			ProcessText();
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set
		{
			value = Mathf.Clamp(value, 0, 256);
			if (mFontSize == value) return;
			mFontSize = value;
			ProcessText();
		}
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set { mAlignment = value; }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set
		{
			if (mOverflow == value) return;
			mOverflow = value;
			ProcessText();
		}
	}

	public int spacingY
	{
		get { return mSpacingY; }
		set
		{
			if (mSpacingY == value) return;
			mSpacingY = value;
			ProcessText();
		}
	}

	/// <summary>Size of the text as printed, in pixels.</summary>
	public Vector2 printedSize
	{
		get
		{
			if (mShouldBeProcessed) ProcessText();
			return mCalculatedSize;
		}
	}

	protected override void OnDimensionsChanged ()
	{
		if (!mProcessing) ProcessText();
	}

	protected override void OnUpdate ()
	{
		if (mShouldBeProcessed) ProcessText();
	}

	/// <summary>Measure the text; resize the widget for ResizeFreely / ResizeHeight, shrink the font for ShrinkContent.</summary>
	void ProcessText ()
	{
		mProcessing = true;
		mShouldBeProcessed = false;

		string plain = mSymbols.Replace(mText, "");
		bool freeWidth = (mOverflow == Overflow.ResizeFreely);
		bool freeHeight = (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight);
		float regionW = freeWidth ? float.MaxValue : mWidth;
		float regionH = freeHeight ? float.MaxValue : mHeight;

		Vector2 size = Vector2.zero;

		for (int ps = mFontSize; ps >= 1; --ps)
		{
			List<string> lines = Wrap(plain, ps, regionW);

			if (mOverflow == Overflow.ClampContent)
			{
				int fit = Mathf.Max(1, Mathf.FloorToInt((regionH + mSpacingY) / (ps + mSpacingY)));
				if (lines.Count > fit) lines.RemoveRange(fit, lines.Count - fit);
			}

			size = Measure(lines, ps);

			if (mOverflow == Overflow.ShrinkContent && ps > 1 && (size.x > regionW || size.y > regionH))
				continue;
			break;
		}

		mCalculatedSize = size;

		if (freeWidth) width = Mathf.CeilToInt(size.x);
		if (freeHeight) height = Mathf.CeilToInt(size.y);

		mProcessing = false;
	}

	static float GlyphWidth (char c, int ps)
	{
		return c >= '\u1100' ? ps : ps * 0.5f;
	}

	/// <summary>Break the text into lines no wider than maxWidth, at spaces where possible.</summary>
	static List<string> Wrap (string s, int ps, float maxWidth)
	{
		List<string> lines = new List<string>();
		if (string.IsNullOrEmpty(s)) return lines;

		foreach (string para in s.Replace("\r", "").Split('\n'))
		{
			StringBuilder line = new StringBuilder();
			float w = 0f;
			int lastSpace = -1;

			foreach (char c in para)
			{
				float gw = GlyphWidth(c, ps);

				if (w + gw > maxWidth && line.Length > 0)
				{
					if (c == ' ')
					{
						lines.Add(line.ToString());
						line.Clear();
						w = 0f;
						lastSpace = -1;
						continue;
					}

					if (lastSpace > 0)
					{
						string head = line.ToString(0, lastSpace);
						string rest = line.ToString(lastSpace + 1, line.Length - lastSpace - 1);
						lines.Add(head);
						line.Clear().Append(rest);
					}
					else
					{
						lines.Add(line.ToString());
						line.Clear();
					}
					w = 0f;
					foreach (char r in line.ToString()) w += GlyphWidth(r, ps);
					lastSpace = -1;
				}

				if (c == ' ') lastSpace = line.Length;
				line.Append(c);
				w += gw;
			}
			lines.Add(line.ToString());
		}
		return lines;
	}

	Vector2 Measure (List<string> lines, int ps)
	{
		if (lines.Count == 0) return Vector2.zero;

		float maxW = 0f;
		foreach (string l in lines)
		{
			float w = 0f;
			foreach (char c in l) w += GlyphWidth(c, ps);
			if (w > maxW) maxW = w;
		}
		float h = lines.Count * ps + (lines.Count - 1) * mSpacingY;
		return new Vector2(maxW, h);
	}
}
