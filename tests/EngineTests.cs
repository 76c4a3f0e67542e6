/*
 * Loads a small text scene into Engine, steps it frame by frame, and checks the CoolingBtn cycle.
 * A click sends its message to the target. Further clicks are ignored while the progress sprite
 * refills over cooltime. When the sprite is full, the coolDone message is sent. Receiver logs each
 * message with the sender's name, so the order can be asserted.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class Receiver : MonoBehaviour
{
    public List<string> got = new List<string>();
    void Fired(GameObject from) { got.Add("fired " + from.name); }
    void Ready(GameObject from) { got.Add("ready " + from.name); }
}

// The engine stand-in joined with the game's own code.
public class EngineTests
{
    static void Run(float seconds)
    {
        // Steps whole frames until their FrameTime sum reaches seconds, so a run can overshoot by
        // up to one frame.
        for (float t = 0; t < seconds; t += Engine.FrameTime) Engine.Step();
    }

    [Fact]
    public void CoolingBtn_sends_its_message_then_refills_over_its_cooltime()
    {
        Engine.Reset();
        Engine.LoadScene(@"object Target
  component Receiver
object Btn
  component BoxCollider
  component CoolingBtn
    target = @Target
    message = Fired
    coolDone = Ready
    cooltime = 2
    soundOn = false
  object progress
    component UI2DSprite
  object Label
    component UILabel");
        Engine.Step();
        var receiver = GameObject.Find("Target").GetComponent<Receiver>();
        var btn = GameObject.Find("Btn").GetComponent<CoolingBtn>();
        btn.SendMessage("OnClick");
        Run(0.1f);
        Assert.Equal(new[] { "fired Btn" }, receiver.got);
        Assert.True(btn.progress.fillAmount < 0.1f);

        btn.SendMessage("OnClick");   // still cooling: refused
        Run(1f);
        Assert.Single(receiver.got);
        Assert.InRange(btn.progress.fillAmount, 0.3f, 0.95f);

        Run(1.1f);
        // The click was followed by 0.1 + 1 + 1.1 = 2.2 s, which is past the 2 s cooltime. So the
        // sprite is full and Ready has come after Fired.
        Assert.Equal(1f, btn.progress.fillAmount);
        Assert.Equal(new[] { "fired Btn", "ready Btn" }, receiver.got);
    }
}
