// Stand-in for NGUI's TypewriterEffect: reveals its UILabel's text charsPerSecond characters at a time on the game clock.
using System;
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;

    string mFull = "", mShown;
    float mCount;
    UILabel mLabel;

    UILabel label { get { if (mLabel == null) mLabel = GetComponent<UILabel>(); return mLabel; } }

    void OnEnable() { ResetToBeginning(); }

    void OnDisable() { if (label != null) label.typedText = null; }

    public void ResetToBeginning()
    {
        Take();
        mCount = 0f;
        Show();
    }

    public void Finish()
    {
        Take();
        mCount = mFull.Length;
        Show();
    }

    void Update()
    {
        Take();
        if (mCount >= mFull.Length) return;
        mCount += charsPerSecond * Time.deltaTime;
        Show();
    }

    // Text set by the scripts since the last reveal becomes the new text, typed from its start.
    void Take()
    {
        if (label.text == mShown) return;
        mFull = label.text;
        mCount = 0f;
    }

    void Show()
    {
        mShown = mFull.Substring(0, Math.Min(mFull.Length, (int)mCount));
        label.text = mShown;
        label.typedText = mShown.Length < mFull.Length ? mFull : null;
    }
}
