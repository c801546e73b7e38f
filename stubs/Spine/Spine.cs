// Stand-in for the Spine runtime (Spine, Spine.Unity): SkeletonAnimation, its AnimationState and Skeleton. Every animation lasts a fixed 0.5 s of the skeleton's time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

    public class TrackEntry
    {
        internal readonly int trackIndex;
        internal readonly bool loop;
        internal float time;
        internal int loopsDone;

        internal TrackEntry(int trackIndex, bool loop)
        {
            this.trackIndex = trackIndex;
            this.loop = loop;
        }

        /// <summary>Fired each time the animation reaches its end (once when it does not loop).</summary>
        public event CompleteDelegate Complete;

        internal void FireComplete(AnimationState state)
        {
            if (Complete != null)
            {
                Complete(state, trackIndex, loopsDone);
            }
        }
    }

    public class AnimationState
    {
        /// <summary>The length of every animation, in seconds of the skeleton's time.</summary>
        internal const float Length = 0.5f;

        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        /// <summary>Plays the animation on the track in place of the one there.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            // This stub ignores the name. Spine looks the animation up in the skeleton data and
            // throws when it is not found.
            TrackEntry entry = new TrackEntry(trackIndex, loop);
            tracks[trackIndex] = entry;
            return entry;
        }

        internal void Update(float delta)
        {
            foreach (TrackEntry entry in new List<TrackEntry>(tracks.Values))
            {
                if (!entry.loop && entry.loopsDone > 0)
                {
                    continue;
                }
                entry.time += delta;
                while (entry.time + 1e-6f >= Length * (entry.loopsDone + 1))
                {
                    entry.loopsDone++;
                    entry.FireComplete(this);
                    TrackEntry now;
                    if (!entry.loop || !tracks.TryGetValue(entry.trackIndex, out now) || now != entry)
                    {
                        break;
                    }
                }
            }
        }
    }

    public class Skeleton
    {
        public bool FlipX { get; set; }
    }
}

namespace Spine.Unity
{
    /// <summary>Advances its animations each frame while its object is active and it is enabled.</summary>
    public class SkeletonAnimation : MonoBehaviour
    {
        static readonly List<SkeletonAnimation> all = new List<SkeletonAnimation>();

        static SkeletonAnimation()
        {
            Engine.FrameHooks += Advance;
            Engine.Resetting += () => all.Clear();
        }

        public Spine.AnimationState state = new Spine.AnimationState();
        public Skeleton skeleton = new Skeleton();
        public float timeScale = 1;

        public SkeletonAnimation()
        {
            all.Add(this);
        }

        static void Advance(float deltaTime)
        {
            all.RemoveAll(s => s.destroyed);
            foreach (SkeletonAnimation s in all.ToArray())
            {
                if (!s.enabled || !s.gameObject.activeInHierarchy)
                {
                    continue;
                }
                try
                {
                    s.state.Update(deltaTime * s.timeScale);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
