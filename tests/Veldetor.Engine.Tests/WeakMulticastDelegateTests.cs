/*
 * Checks a weak multicast delegate: handlers whose target has been collected are dropped while
 * live and static ones still run, and removal matches target and method together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DigitalRune;
using Xunit;

namespace Veldetor.Engine.Tests
{
    public class WeakMulticastDelegateTests
    {
        private class Target
        {
            public List<string> Log;
            public void Hear(string s) { Log.Add(s); }
            public void Other(string s) { Log.Add("other " + s); }
        }

        private static readonly List<string> s_Static = new List<string>();
        private static void StaticHear(string s) { s_Static.Add(s); }

        /// <summary>
        /// Kept out of line so no local of the calling test holds the new Target, letting the
        /// collection below reclaim it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddShortLived(WeakMulticastDelegate d, List<string> log)
        {
            d.Add(new Action<string>(new Target { Log = log }.Hear));
        }

        private static void Collect()
        {
            // The second collection reclaims what the finalizers released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        [Fact]
        public void InvokesLiveTargetsAndDropsCollectedOnes()
        {
            List<string> log = new List<string>();
            Target kept = new Target { Log = log };
            WeakMulticastDelegate d = new WeakMulticastDelegate();
            d.Add(new Action<string>(kept.Hear));
            AddShortLived(d, log);
            d.Add(new Action<string>(StaticHear));
            Collect();

            // Of three handlers, the one whose target was collected is gone; the static one has no
            // target and stays.
            Assert.Equal(2, d.Count);
            d.Invoke("x");
            Assert.Equal(new[] { "x" }, log);
            Assert.Contains("x", s_Static);
            // Keeps kept reachable up to here, through the collection and the Invoke.
            GC.KeepAlive(kept);
            Assert.Throws<ArgumentNullException>(() => d.Add(null));
        }

        [Fact]
        public void RemoveTakesOnlyTheMatchingTargetAndMethod()
        {
            List<string> log = new List<string>();
            Target a = new Target { Log = log }, b = new Target { Log = log };
            WeakMulticastDelegate<Action<string>> d = new WeakMulticastDelegate<Action<string>>();
            d.Add(a.Hear);
            d.Add(a.Other);
            d.Add(b.Hear);
            d.Add(StaticHear);

            // Removing a.Hear leaves a.Other and b.Hear, which share only its target or only its
            // method; a handler on a fresh target matches nothing.
            d.Remove(a.Hear);
            d.Remove(StaticHear);
            d.Remove(new Target { Log = log }.Hear);
            // s_Static is shared with the other test, so it is emptied to see only this Invoke.
            s_Static.Clear();
            d.Invoke("y");

            Assert.Equal(2, d.Count);
            // Handlers run in the order they were added.
            Assert.Equal(new[] { "other y", "y" }, log);
            Assert.Empty(s_Static);
            // A type argument that is not a delegate fails when adding.
            Assert.Throws<InvalidCastException>(() => new WeakMulticastDelegate<string>().Add("not a delegate"));
        }
    }
}
