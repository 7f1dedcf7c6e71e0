// Stand-in for the XNA "Skinned Model" sample's AnimationClip and Keyframe, with the named, timed
// events this game's clips carry.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    public class AnimationClip
    {
        internal AnimationClip(TimeSpan Duration, List<Keyframe> Keyframes, List<AnimationEvent> Events)
        {
            this.Duration = Duration;
            this.Keyframes = Keyframes;
            this.Events = Events;
        }

        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Sorted by time.
        /// </summary>
        public List<Keyframe> Keyframes { get; private set; }

        /// <summary>
        /// Sorted by time.
        /// </summary>
        public List<AnimationEvent> Events { get; private set; }
    }

    /// <summary>
    /// One bone's transform, relative to its parent, from this time on.
    /// </summary>
    public class Keyframe
    {
        internal Keyframe(int Bone, TimeSpan Time, Matrix Transform)
        {
            this.Bone = Bone;
            this.Time = Time;
            this.Transform = Transform;
        }

        public int Bone { get; private set; }
        public TimeSpan Time { get; private set; }
        public Matrix Transform { get; private set; }
    }

    public class AnimationEvent
    {
        internal AnimationEvent(TimeSpan Time, string EventName)
        {
            this.Time = Time;
            this.EventName = EventName;
        }

        public TimeSpan Time { get; private set; }
        public string EventName { get; private set; }
    }
}
