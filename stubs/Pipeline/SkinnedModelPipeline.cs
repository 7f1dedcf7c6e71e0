// Stand-in for the XNA "Skinned Model" sample's content pipeline, and for the model art the
// content tool can't import here: imports a plain skeleton-and-clips description into a bone tree
// with animations and a one-colour mesh of a box per bone, and processes it into a Model whose Tag
// is the SkinningData the SkinnedModel runtime reads (clips with their named, timed events, bind
// pose, hierarchy, names).
//
// A .model file has these lines ("#" starts a comment):
//   include FILE                     read FILE's lines here (a shared skeleton)
//   bone NAME PARENT X Y Z           a bone, its parent ("-" for the root, listed first) and its
//                                    bind-pose offset from the parent; parents come before children
//   clip NAME SECONDS                a clip of that length, holding the bind pose
//   key CLIP SECONDS BONE X Y Z      from that time on (until the bone's next key), the bone turns
//                                    by those degrees about X, then Y, then Z at its joint
//   event CLIP SECONDS NAME          an event of that clip, fired when play passes that time
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Pipeline
{
    /// <summary>
    /// A named moment in a clip; kept in the clip's OpaqueData under "Events".
    /// </summary>
    public class AnimationEventContent
    {
        public TimeSpan Time;
        public string Name;
    }

    [ContentImporter(".model", DisplayName = "Skeleton and Clips Description", DefaultProcessor = "SkinnedModelProcessor")]
    public class SkeletonImporter : ContentImporter<NodeContent>
    {
        const float kHalfWidth = 1.25f;
        const float kHalfLeafSize = 1.5f;

        /// <summary>
        /// Each box's corners, a face at a time, clockwise seen from outside. Corner i lies at the
        /// high end of X if i &amp; 1 is set, of Y if i &amp; 2 is, of Z if i &amp; 4 is.
        /// </summary>
        static readonly int[] kBoxFaces = { 4, 6, 7, 5, 0, 1, 3, 2, 1, 5, 7, 3, 0, 2, 6, 4, 2, 3, 7, 6, 0, 4, 5, 1 };

        public override NodeContent Import(string Filename, ContentImporterContext Context)
        {
            Dictionary<string, BoneContent> bones = new Dictionary<string, BoneContent>();
            BoneContent root = null;
            ContentIdentity identity = new ContentIdentity(Filename);

            foreach (string[] words in ReadLines(Filename, Context))
            {
                switch (words[0])
                {
                    case "bone":
                        BoneContent bone = new BoneContent { Name = words[1], Identity = identity };
                        bone.Transform = Matrix.CreateTranslation(ParseFloat(words[3]), ParseFloat(words[4]), ParseFloat(words[5]));
                        if (words[2] == "-")
                        {
                            root = bone;
                        }
                        else
                        {
                            bones[words[2]].Children.Add(bone);
                        }
                        bones.Add(bone.Name, bone);
                        break;

                    case "clip":
                        AnimationContent clip = new AnimationContent { Name = words[1], Identity = identity };
                        clip.Duration = TimeSpan.FromSeconds(ParseFloat(words[2]));
                        clip.OpaqueData.Add("Events", new List<AnimationEventContent>());
                        foreach (BoneContent each in bones.Values)
                        {
                            AnimationChannel channel = new AnimationChannel();
                            channel.Add(new AnimationKeyframe(TimeSpan.Zero, each.Transform));
                            clip.Channels.Add(each.Name, channel);
                        }
                        root.Animations.Add(clip.Name, clip);
                        break;

                    case "key":
                        AnimationChannel keys = root.Animations[words[1]].Channels[words[3]];
                        TimeSpan time = TimeSpan.FromSeconds(ParseFloat(words[2]));
                        if (keys[0].Time == time)
                        {
                            // A key at the clip's start takes the place of the bind pose there.
                            keys.RemoveAt(0);
                        }
                        Matrix turn = Matrix.CreateRotationX(MathHelper.ToRadians(ParseFloat(words[4])))
                            * Matrix.CreateRotationY(MathHelper.ToRadians(ParseFloat(words[5])))
                            * Matrix.CreateRotationZ(MathHelper.ToRadians(ParseFloat(words[6])));
                        keys.Add(new AnimationKeyframe(time, turn * bones[words[3]].Transform));
                        break;

                    case "event":
                        ((List<AnimationEventContent>)root.Animations[words[1]].OpaqueData["Events"]).Add(
                            new AnimationEventContent { Time = TimeSpan.FromSeconds(ParseFloat(words[2])), Name = words[3] });
                        break;

                    default:
                        throw new InvalidContentException("Unknown line '" + string.Join(" ", words) + "'.", identity);
                }
            }

            NodeContent model = new NodeContent { Name = "Model", Identity = identity };
            model.Children.Add(root);
            model.Children.Add(BuildMesh(root));
            return model;
        }

        /// <summary>
        /// A box from each bone to each of its children, or a cube on a bone with none, in the
        /// bind pose and weighted wholly to that bone.
        /// </summary>
        static MeshContent BuildMesh(BoneContent Root)
        {
            List<(Vector3 Min, Vector3 Max, string Bone)> boxes = new List<(Vector3, Vector3, string)>();
            foreach (BoneContent bone in MeshHelper.FlattenSkeleton(Root))
            {
                Vector3 start = bone.AbsoluteTransform.Translation;
                if (bone.Children.Count == 0)
                {
                    boxes.Add((start - new Vector3(kHalfLeafSize), start + new Vector3(kHalfLeafSize), bone.Name));
                }
                foreach (NodeContent child in bone.Children)
                {
                    Vector3 end = child.AbsoluteTransform.Translation;
                    boxes.Add((Vector3.Min(start, end) - new Vector3(kHalfWidth), Vector3.Max(start, end) + new Vector3(kHalfWidth), bone.Name));
                }
            }

            // The builder takes every position before any triangle.
            MeshBuilder builder = MeshBuilder.StartMesh("Body");
            foreach ((Vector3 Min, Vector3 Max, string Bone) box in boxes)
            {
                for (int corner = 0; corner < 8; ++corner)
                {
                    builder.CreatePosition((corner & 1) != 0 ? box.Max.X : box.Min.X, (corner & 2) != 0 ? box.Max.Y : box.Min.Y, (corner & 4) != 0 ? box.Max.Z : box.Min.Z);
                }
            }

            int weights = builder.CreateVertexChannel<BoneWeightCollection>(VertexChannelNames.Weights(0));
            builder.SetMaterial(new BasicMaterialContent());
            for (int i = 0; i < boxes.Count; ++i)
            {
                BoneWeightCollection weight = new BoneWeightCollection { new BoneWeight(boxes[i].Bone, 1.0f) };
                for (int face = 0; face < kBoxFaces.Length; face += 4)
                {
                    foreach (int corner in new int[] { 0, 1, 2, 0, 2, 3 })
                    {
                        builder.SetVertexChannelData(weights, weight);
                        builder.AddTriangleVertex(8 * i + kBoxFaces[face + corner]);
                    }
                }
            }
            return builder.FinishMesh();
        }

        static IEnumerable<string[]> ReadLines(string Filename, ContentImporterContext Context)
        {
            foreach (string rawLine in File.ReadAllLines(Filename))
            {
                string[] words = rawLine.Split('#')[0].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                if (words[0] == "include")
                {
                    string included = Path.Combine(Path.GetDirectoryName(Filename), words[1]);
                    Context.AddDependency(included);
                    foreach (string[] includedWords in ReadLines(included, Context))
                    {
                        yield return includedWords;
                    }
                }
                else
                {
                    yield return words;
                }
            }
        }

        static float ParseFloat(string Text)
        {
            return float.Parse(Text, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A clip as the runtime reads it: keyframes sorted by time, then the events by time.
    /// </summary>
    public class AnimationClipContent
    {
        public TimeSpan Duration;
        public List<(int Bone, TimeSpan Time, Matrix Transform)> Keyframes = new List<(int, TimeSpan, Matrix)>();
        public List<AnimationEventContent> Events;
    }

    public class SkinningDataContent
    {
        public Dictionary<string, AnimationClipContent> AnimationClips = new Dictionary<string, AnimationClipContent>();
        public List<Matrix> BindPose = new List<Matrix>();
        public List<Matrix> InverseBindPose = new List<Matrix>();
        public List<int> SkeletonHierarchy = new List<int>();
        public List<string> BoneNames = new List<string>();
    }

    [ContentProcessor(DisplayName = "Skinned Model")]
    public class SkinnedModelProcessor : ModelProcessor
    {
        /// <summary>
        /// Builds the model as usual, then stores the skeleton and clips in its Tag.
        /// </summary>
        public override ModelContent Process(NodeContent Input, ContentProcessorContext Context)
        {
            BoneContent skeleton = MeshHelper.FindSkeleton(Input);
            if (skeleton == null)
            {
                throw new InvalidContentException("The model has no skeleton.", Input.Identity);
            }

            IList<BoneContent> bones = MeshHelper.FlattenSkeleton(skeleton);
            SkinningDataContent data = new SkinningDataContent();
            Dictionary<string, int> boneIndices = new Dictionary<string, int>();
            foreach (BoneContent bone in bones)
            {
                boneIndices.Add(bone.Name, data.BoneNames.Count);
                data.BindPose.Add(bone.Transform);
                data.InverseBindPose.Add(Matrix.Invert(bone.AbsoluteTransform));
                data.SkeletonHierarchy.Add(bone == skeleton ? -1 : bones.IndexOf((BoneContent)bone.Parent));
                data.BoneNames.Add(bone.Name);
            }

            foreach (KeyValuePair<string, AnimationContent> animation in skeleton.Animations)
            {
                AnimationClipContent clip = new AnimationClipContent { Duration = animation.Value.Duration };
                foreach (KeyValuePair<string, AnimationChannel> channel in animation.Value.Channels)
                {
                    foreach (AnimationKeyframe keyframe in channel.Value)
                    {
                        clip.Keyframes.Add((boneIndices[channel.Key], keyframe.Time, keyframe.Transform));
                    }
                }
                clip.Keyframes.Sort((A, B) => A.Time.CompareTo(B.Time));

                clip.Events = animation.Value.OpaqueData.GetValue("Events", new List<AnimationEventContent>());
                clip.Events.Sort((A, B) => A.Time.CompareTo(B.Time));
                data.AnimationClips.Add(animation.Key, clip);
            }

            ModelContent model = base.Process(Input, Context);
            model.Tag = data;
            return model;
        }
    }

    [ContentTypeWriter]
    public class SkinningDataWriter : ContentTypeWriter<SkinningDataContent>
    {
        protected override void Write(ContentWriter Output, SkinningDataContent Value)
        {
            Output.Write(Value.AnimationClips.Count);
            foreach (KeyValuePair<string, AnimationClipContent> clip in Value.AnimationClips)
            {
                Output.Write(clip.Key);
                Output.Write(clip.Value.Duration.Ticks);
                Output.Write(clip.Value.Keyframes.Count);
                foreach ((int Bone, TimeSpan Time, Matrix Transform) keyframe in clip.Value.Keyframes)
                {
                    Output.Write(keyframe.Bone);
                    Output.Write(keyframe.Time.Ticks);
                    Output.Write(keyframe.Transform);
                }

                Output.Write(clip.Value.Events.Count);
                foreach (AnimationEventContent animationEvent in clip.Value.Events)
                {
                    Output.Write(animationEvent.Time.Ticks);
                    Output.Write(animationEvent.Name);
                }
            }

            Output.Write(Value.BoneNames.Count);
            for (int i = 0; i < Value.BoneNames.Count; ++i)
            {
                Output.Write(Value.BindPose[i]);
                Output.Write(Value.InverseBindPose[i]);
                Output.Write(Value.SkeletonHierarchy[i]);
                Output.Write(Value.BoneNames[i]);
            }
        }

        public override string GetRuntimeType(TargetPlatform TargetPlatform)
        {
            return "SkinnedModel.SkinningData, Game";
        }

        public override string GetRuntimeReader(TargetPlatform TargetPlatform)
        {
            return "SkinnedModel.SkinningDataReader, Game";
        }
    }
}
