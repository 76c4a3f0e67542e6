// Stand-in for NGUI's UILabel: text measured with a fixed glyph width (half the font size) and a line height of the font size.
using System;

public class UILabel : UIWidget
{
    public int fontSize = 20;
    string mText = "";
    internal string typedText;  // the whole text while a TypewriterEffect shows part of it; sizes are measured on it

    public string text { get { return mText; } set { mText = value ?? ""; typedText = null; } }

    // Sized to its text, as NGUI's ResizeFreely overflow.
    public override int width
    {
        get
        {
            int longest = 0;
            foreach (string line in (typedText ?? mText).Split('\n')) longest = Math.Max(longest, line.Length);
            return (int)Math.Ceiling(longest * fontSize * 0.5f);
        }
    }

    public override int height { get { return (typedText ?? mText).Split('\n').Length * fontSize; } }
}
