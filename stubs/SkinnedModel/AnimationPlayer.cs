// Stand-in for the XNA "Skinned Model" sample's AnimationPlayer, as this game uses it: plays one
// clip at a time, looping, and calls the handler registered under an event's name whenever play
// passes that event's time. It keeps each bone's local, world and skinning transform.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Handles a clip event; the argument is the event's name.
    /// </summary>
    public delegate void AnimationEventCallback(string EventName);

    public class AnimationPlayer
    {
        SkinningData m_SkinningData;
        AnimationClip m_CurrentClip;
        TimeSpan m_CurrentTime;
        int m_CurrentKeyframe;
        int m_ClipStarts;
        bool m_JustStarted;
        bool m_Animating = true;

        Matrix[] m_BoneTransforms;
        Matrix[] m_WorldTransforms;
        Matrix[] m_SkinTransforms;

        Dictionary<string, AnimationEventCallback> m_RegisteredEvents = new Dictionary<string, AnimationEventCallback>();

        public AnimationPlayer(SkinningData SkinningData)
        {
            m_SkinningData = SkinningData;
            m_BoneTransforms = SkinningData.BindPose.ToArray();
            m_WorldTransforms = new Matrix[m_BoneTransforms.Length];
            m_SkinTransforms = new Matrix[m_BoneTransforms.Length];
            UpdateWorldTransforms(Matrix.Identity);
            UpdateSkinTransforms();
        }

        public SkinningData SkinningData
        {
            get { return m_SkinningData; }
        }

        public AnimationClip CurrentClip
        {
            get { return m_CurrentClip; }
        }

        /// <summary>
        /// Handlers by event name; an event with no handler passes unnoticed.
        /// </summary>
        public Dictionary<string, AnimationEventCallback> RegisteredEvents
        {
            get { return m_RegisteredEvents; }
        }

        /// <summary>
        /// Plays the clip from its start, even when it is already playing.
        /// </summary>
        public void StartClip(AnimationClip Clip)
        {
            m_CurrentClip = Clip;
            m_CurrentTime = TimeSpan.Zero;
            m_CurrentKeyframe = 0;
            m_ClipStarts++;
            m_JustStarted = true;
            m_SkinningData.BindPose.CopyTo(m_BoneTransforms);
        }

        /// <summary>
        /// Switches to the clip from its start, unless it is the clip already playing.
        /// </summary>
        public void SetNextClip(AnimationClip Clip)
        {
            if (Clip != m_CurrentClip)
            {
                StartClip(Clip);
            }
        }

        /// <summary>
        /// Moves the clip on, firing the events passed, then rebuilds the transforms with Root as
        /// the model's world matrix. Once the animation is given up (GiveUpControl), only the
        /// skinning transforms are rebuilt, from the world transforms the new owner writes.
        /// </summary>
        public void Update(TimeSpan Elapsed, Matrix Root)
        {
            if (m_Animating)
            {
                AdvanceTime(Elapsed);
                UpdateBoneTransforms();
                UpdateWorldTransforms(Root);
            }
            UpdateSkinTransforms();
        }

        /// <summary>
        /// World transforms, including the model's world matrix.
        /// </summary>
        public Matrix[] GetWorldTransforms()
        {
            return m_WorldTransforms;
        }

        /// <summary>
        /// What the model effect's Bones parameter takes: inverse bind pose times world.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return m_SkinTransforms;
        }

        /// <summary>
        /// Stops the clip and its events; from now on WorldTransforms, kept by reference, are the
        /// world transforms.
        /// </summary>
        internal void GiveUpControl(Matrix[] WorldTransforms)
        {
            m_Animating = false;
            m_CurrentClip = null;
            m_WorldTransforms = WorldTransforms;
        }

        void AdvanceTime(TimeSpan Elapsed)
        {
            AnimationClip clip = m_CurrentClip;
            if (clip == null)
            {
                return;
            }

            // Events fire in (from, to]; a clip just started also fires those at its time 0.
            TimeSpan from = m_JustStarted ? TimeSpan.FromTicks(-1) : m_CurrentTime;
            m_JustStarted = false;
            TimeSpan to = m_CurrentTime + Elapsed;
            int starts = m_ClipStarts;
            while (true)
            {
                foreach (AnimationEvent animationEvent in clip.Events)
                {
                    AnimationEventCallback handler;
                    if (animationEvent.Time > from && animationEvent.Time <= to
                        && m_RegisteredEvents.TryGetValue(animationEvent.EventName, out handler))
                    {
                        handler(animationEvent.EventName);
                        if (m_ClipStarts != starts || !m_Animating)
                        {
                            // A handler started another clip (or gave up control): it plays from
                            // its start.
                            return;
                        }
                    }
                }

                if (to < clip.Duration || clip.Duration <= TimeSpan.Zero)
                {
                    break;
                }

                // Loop: the pose starts again from the bind pose and the first keyframe.
                to -= clip.Duration;
                from = TimeSpan.FromTicks(-1);
                m_CurrentKeyframe = 0;
                m_SkinningData.BindPose.CopyTo(m_BoneTransforms);
            }
            m_CurrentTime = clip.Duration <= TimeSpan.Zero ? TimeSpan.Zero : to;
        }

        void UpdateBoneTransforms()
        {
            if (m_CurrentClip == null)
            {
                return;
            }

            List<Keyframe> keyframes = m_CurrentClip.Keyframes;
            while (m_CurrentKeyframe < keyframes.Count && keyframes[m_CurrentKeyframe].Time <= m_CurrentTime)
            {
                Keyframe keyframe = keyframes[m_CurrentKeyframe++];
                m_BoneTransforms[keyframe.Bone] = keyframe.Transform;
            }
        }

        void UpdateWorldTransforms(Matrix Root)
        {
            m_WorldTransforms[0] = m_BoneTransforms[0] * Root;
            for (int bone = 1; bone < m_WorldTransforms.Length; ++bone)
            {
                int parentBone = m_SkinningData.SkeletonHierarchy[bone];
                m_WorldTransforms[bone] = m_BoneTransforms[bone] * m_WorldTransforms[parentBone];
            }
        }

        void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < m_SkinTransforms.Length; ++bone)
            {
                m_SkinTransforms[bone] = m_SkinningData.InverseBindPose[bone] * m_WorldTransforms[bone];
            }
        }
    }
}
