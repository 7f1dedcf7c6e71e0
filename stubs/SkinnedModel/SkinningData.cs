// Stand-in for the XNA "Skinned Model" sample's SkinningData, with the bone names this game adds:
// what stubs/Pipeline's SkinnedModelProcessor stores in Model.Tag.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    public class SkinningData
    {
        internal SkinningData(Dictionary<string, AnimationClip> AnimationClips, List<Matrix> BindPose,
            List<Matrix> InverseBindPose, List<int> SkeletonHierarchy, List<string> BoneNames)
        {
            this.AnimationClips = AnimationClips;
            this.BindPose = BindPose;
            this.InverseBindPose = InverseBindPose;
            this.SkeletonHierarchy = SkeletonHierarchy;
            this.BoneNames = BoneNames;
        }

        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        /// <summary>
        /// Each bone's transform relative to its parent, in the pose the model was built in.
        /// </summary>
        public List<Matrix> BindPose { get; private set; }

        /// <summary>
        /// The inverse of each bone's model-space bind transform.
        /// </summary>
        public List<Matrix> InverseBindPose { get; private set; }

        /// <summary>
        /// Each bone's parent index; the root, bone 0, has -1. Parents come before children.
        /// </summary>
        public List<int> SkeletonHierarchy { get; private set; }

        public List<string> BoneNames { get; private set; }
    }
}
