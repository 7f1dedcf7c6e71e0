// Stand-in for this game's skinned model wrapper from the XNA "Skinned Model" sample
// (SkinnedModel.SkinnedModel): a Model whose Tag is SkinningData, with its own AnimationPlayer,
// world matrix and glow. One Model may be shared by many of these; all play state lives here.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SkinnedModel
{
    public class SkinnedModel
    {
        /// <summary>
        /// The buffers bound by the last model drawn, so consecutive models bind only what
        /// differs. The stride, offset and declaration are kept for the callers that reset them.
        /// </summary>
        public struct CurrentRenderState
        {
            public IndexBuffer CurrentIB;
            public VertexBuffer CurrentVB;
            public int StreamOffset;
            public int VertexStride;
            public VertexDeclaration VertexDecl;
        }

        Model m_Model;
        AnimationPlayer m_AnimPlayer;
        Matrix m_WorldPosition = Matrix.Identity;
        Vector4 m_Glow;

        public SkinnedModel(Model Model)
        {
            SkinningData skinningData = Model.Tag as SkinningData;
            if (skinningData == null)
            {
                throw new InvalidOperationException("The model has no SkinningData in its Tag.");
            }

            m_Model = Model;
            m_AnimPlayer = new AnimationPlayer(skinningData);
        }

        public AnimationPlayer AnimPlayer
        {
            get { return m_AnimPlayer; }
        }

        /// <summary>
        /// The model's world matrix, folded into every bone's world transform.
        /// </summary>
        public Matrix WorldPosition
        {
            get { return m_WorldPosition; }
            set { m_WorldPosition = value; }
        }

        /// <summary>
        /// Sent to the effect's glow parameter when drawn.
        /// </summary>
        public Vector4 Glow
        {
            get { return m_Glow; }
            set { m_Glow = value; }
        }

        public void PlayAnim(string ClipName)
        {
            m_AnimPlayer.StartClip(m_AnimPlayer.SkinningData.AnimationClips[ClipName]);
        }

        public void Update(TimeSpan Elapsed)
        {
            m_AnimPlayer.Update(Elapsed, m_WorldPosition);
        }

        /// <summary>
        /// Hands the bones to their new owner (a ragdoll): the animation and its events stop, and
        /// WorldTransforms, which the owner keeps writing, become the model's world transforms.
        /// </summary>
        public void DestroyAnimControl(Matrix[] WorldTransforms)
        {
            m_AnimPlayer.GiveUpControl(WorldTransforms);
        }

        /// <summary>
        /// Draws inside the caller's effect pass: sets the bones and glow, applies the pass, and
        /// draws every mesh part.
        /// </summary>
        public void Draw(Effect Effect, EffectParameter Bones, EffectParameter Glow, GraphicsDevice Device, ref CurrentRenderState State)
        {
            Bones.SetValue(m_AnimPlayer.GetSkinTransforms());
            Glow.SetValue(m_Glow);
            Effect.CurrentTechnique.Passes[0].Apply();

            foreach (ModelMesh mesh in m_Model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    if (part.VertexBuffer != State.CurrentVB)
                    {
                        Device.SetVertexBuffer(part.VertexBuffer);
                        State.CurrentVB = part.VertexBuffer;
                    }
                    if (part.IndexBuffer != State.CurrentIB)
                    {
                        Device.Indices = part.IndexBuffer;
                        State.CurrentIB = part.IndexBuffer;
                    }
                    Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, part.StartIndex, part.PrimitiveCount);
                }
            }
        }
    }
}
