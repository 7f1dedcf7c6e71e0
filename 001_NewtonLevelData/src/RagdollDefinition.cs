/*
 * Describes a ragdoll as a list of per-bone rectangles and builds physics geometry for each bone
 * of a skinned model. SetupTemplateGeoms must run first: it adds one template rectangle per entry
 * in Bones, in the same order. SetupForBone then looks up a bone by name and clones the template
 * at the matching position onto the caller's body. GetBodyDimensions reads the unscaled size from
 * the same lookup.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using SkinnedModel;

namespace NewtonLevelData
{
    public class RagdollDefinition
    {
        public List<BoneDefinition> Bones;
        private List<Geom> TemplateGeoms = new List<Geom>();

        public void SetupTemplateGeoms()
        {
            Body templateBody = BodyFactory.Instance.CreateBody(1.0f, 1.0f);
            for (int i = 0; i < Bones.Count; i++)
            {
                // Templates are ten times the stored Size, so a Size of (2, 5) gives a 20 by 50
                // rectangle, while GetBodyDimensions reports the unscaled 2 and 5.
                TemplateGeoms.Add(GeomFactory.Instance.CreateRectangleGeom(templateBody, Bones[i].Size.X * 10.0f, Bones[i].Size.Y * 10.0f));
            }
        }

        /// <summary>
        /// Returns null and leaves Offset unchanged when no definition matches the bone's name;
        /// with duplicate names the first match wins.
        /// </summary>
        public Geom SetupForBone(SkinnedModel.SkinnedModel Model, int BoneIndex, ref Vector2 Offset, FarseerGames.FarseerPhysics.PhysicsSimulator Simulator, Body BoneBody)
        {
            Geom geom = null;
            string BoneName = Model.AnimPlayer.SkinningData.BoneNames[BoneIndex];

            int i = 0;
            foreach (BoneDefinition bd in Bones)
            {
                if (bd.BoneName == BoneName)
                {
                    // The counter i tracks the position in Bones, which is also the index of that
                    // bone's template in TemplateGeoms.
                    geom = GeomFactory.Instance.CreateGeom(Simulator, BoneBody, TemplateGeoms[i]);
                    // Each bone geom detects one contact and runs one iteration.
                    geom.MaxContactsToDetect = 1;
                    geom.Iterations = 1;

                    Offset = bd.BodyOffset;

                    break;
                }
                i++;
            }

            return geom;
        }

        /// <summary>
        /// Leaves BodyWidth and BodyHeight unchanged when no definition matches the bone name.
        /// </summary>
        public void GetBodyDimensions(SkinnedModel.SkinnedModel Model, int BoneIndex, ref float BodyWidth, ref float BodyHeight)
        {
            string BoneName = Model.AnimPlayer.SkinningData.BoneNames[BoneIndex];

            foreach (BoneDefinition bd in Bones)
            {
                if (bd.BoneName == BoneName)
                {
                    BodyWidth = bd.Size.X;
                    BodyHeight = bd.Size.Y;
                    
                    break;
                }
            }
        }

        public class BoneDefinition
        {
            public Vector2 Size;
            public Vector2 BodyOffset;
            public string BoneName;
        }
    }
}
