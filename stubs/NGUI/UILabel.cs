// Stand-in for NGUI's UILabel: text measured with a fixed glyph width (half the font size) and a line height of the font size.
using System;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    public Overflow overflowMethod = Overflow.ResizeFreely;
    public int fontSize = 20;
    string mText = "";
    internal string typedText;  // the whole text while a TypewriterEffect shows part of it; sizes are measured on it


    public string text { get { return mText; } set { mText = value ?? ""; typedText = null; } }

    public override int width
    {
        get
        {
            if (overflowMethod != Overflow.ResizeFreely) return mWidth;
            int longest = 0;
            foreach (string line in (typedText ?? mText).Split('\n')) longest = Math.Max(longest, line.Length);
            return (int)Math.Ceiling(longest * fontSize * 0.5f);
        }
        set { mWidth = value; }
    }

    public override int height
    {
        get
        {
            if (overflowMethod == Overflow.ShrinkContent || overflowMethod == Overflow.ClampContent) return mHeight;
            bool wrap = overflowMethod == Overflow.ResizeHeight;
            int perLine = Math.Max(1, (int)(mWidth / (fontSize * 0.5f)));
            int lines = 0;
            foreach (string line in (typedText ?? mText).Split('\n')) lines += wrap ? Math.Max(1, (line.Length + perLine - 1) / perLine) : 1;
            return lines * fontSize;
        }
        set { mHeight = value; }
    }
}
