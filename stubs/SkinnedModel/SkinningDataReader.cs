// Stand-in for the XNA "Skinned Model" sample's content readers: reads the SkinningData that
// stubs/Pipeline's SkinningDataWriter wrote (clips with keyframes and events, then per bone its
// bind pose, inverse bind pose, parent and name).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// Rebuilds SkinningData from a content stream: a clip count, then per clip its name, duration
    /// ticks, keyframes and events; then a bone count and, per bone, two matrices, parent index and
    /// name.
    /// </summary>
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader Input, SkinningData ExistingInstance)
        {
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            int clipCount = Input.ReadInt32();
            for (int c = 0; c < clipCount; ++c)
            {
                string name = Input.ReadString();
                TimeSpan duration = new TimeSpan(Input.ReadInt64());

                List<Keyframe> keyframes = new List<Keyframe>();
                int count = Input.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    keyframes.Add(new Keyframe(Input.ReadInt32(), new TimeSpan(Input.ReadInt64()), Input.ReadMatrix()));
                }

                List<AnimationEvent> events = new List<AnimationEvent>();
                count = Input.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    events.Add(new AnimationEvent(new TimeSpan(Input.ReadInt64()), Input.ReadString()));
                }

                clips.Add(name, new AnimationClip(duration, keyframes, events));
            }

            List<Matrix> bindPose = new List<Matrix>();
            List<Matrix> inverseBindPose = new List<Matrix>();
            List<int> hierarchy = new List<int>();
            List<string> names = new List<string>();
            int boneCount = Input.ReadInt32();
            for (int i = 0; i < boneCount; ++i)
            {
                bindPose.Add(Input.ReadMatrix());
                inverseBindPose.Add(Input.ReadMatrix());
                hierarchy.Add(Input.ReadInt32());
                names.Add(Input.ReadString());
            }

            return new SkinningData(clips, bindPose, inverseBindPose, hierarchy, names);
        }
    }
}
