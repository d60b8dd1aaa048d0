// Stand-in plumbing for things that play over time (audio, video, particles, directors): advanced once per frame on EngineLoop.BeforeUpdate.
using System.Collections.Generic;
using Stubs.Engine;

namespace UnityEngine
{
    internal interface ITimedPlayback
    {
        /// <summary>Advances one frame; false when it no longer needs to be advanced.</summary>
        bool Advance();
    }

    internal static class PlaybackTicker
    {
        private static readonly List<ITimedPlayback> Players = new List<ITimedPlayback>();

        static PlaybackTicker()
        {
            EngineLoop.BeforeUpdate += Tick;
            EngineLoop.OnReset += Players.Clear;
        }

        internal static void Add(ITimedPlayback player)
        {
            if (!Players.Contains(player)) Players.Add(player);
        }

        private static void Tick()
        {
            foreach (ITimedPlayback player in Players.ToArray())
            {
                bool keep;
                try
                {
                    keep = player.Advance();
                }
                catch (System.Exception e)
                {
                    Players.Remove(player);
                    EngineLoop.ReportException(e);
                    continue;
                }
                if (!keep) Players.Remove(player);
            }
        }
    }
}
