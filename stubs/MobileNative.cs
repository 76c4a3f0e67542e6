// Stand-in for the phone's native layer: records each call; a billing request is answered at the next engine update, unpaid unless BillingAnswer is set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class MobileNative
    {
        public static readonly List<(string type, string value)> Calls = new List<(string type, string value)>();
        public static Action<string, string> OnCall;
        public static string BillingAnswer;

        static int pending, due;
        static readonly Action updater = Answer;

        public static void Send(string type, string value)
        {
            Calls.Add((type, value));
            if (OnCall != null) OnCall(type, value);
            if (type != "BILLING") return;
            pending++;
            if (!Engine.Updaters.Contains(updater)) Engine.Updaters.Add(updater);
        }

        static void Answer()
        {
            for (; due > 0; due--)
            {
                GameObject gm = GameObject.Find("GameManager");
                if (gm != null) gm.SendMessage("FromNative", BillingAnswer ?? "BILLING|error");
            }
            due = pending;   // asked in this frame: answered in the next
            pending = 0;
        }
    }
}
