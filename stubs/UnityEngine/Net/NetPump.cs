// Stand-in only: finishes web request operations on the main thread once a frame, so their completed events run there.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class NetPump
    {
        static readonly List<Func<bool>> s_Polls = new List<Func<bool>>();
        static GameObject s_Sentinel; // a hidden asset object: Engine.Reset destroys it along with the tickers

        // poll returns true once its work is finished.
        public static void Watch(Func<bool> poll)
        {
            if (s_Sentinel == null)
            {
                s_Sentinel = new GameObject("NetPump") { m_IsAsset = true };
                s_Polls.Clear();
                Engine.AddTicker(() => s_Polls.RemoveAll(p => p()));
            }
            s_Polls.Add(poll);
        }
    }
}
