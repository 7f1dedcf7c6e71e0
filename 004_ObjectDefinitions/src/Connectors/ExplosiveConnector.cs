using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Mathematics;


namespace Object_Definitions.Connectors{
	public class ExplosiveConnector : Connector
	{
        /// <summary>
        /// Callers branch on this flag to treat this connector as explosive.
        /// </summary>
        public override bool IsExplosive
        {
            get { return true; }
        }

		public ExplosiveConnector() : base( "Explosive" ) { }


        /// <summary>
        /// Get the colour to be rendered for this item
        /// </summary>
        /// <returns></returns>
        public override Color GetRenderColour()
        {
            return Color.DarkKhaki;
        }

        /// <summary>
        /// Get rendering information
        /// </summary>
        /// <returns></returns>
        public override string GetEndSpriteName()
        {
            return "Connector_End_Explo";
        }

        /// <summary>
        /// Get rendering information
        /// </summary>
        /// <returns></returns>
        public override string GetSelectorSpriteName()
        {
            return "Cursor_Explo";
        }

        /// <summary>
        /// Get rendering information
        /// </summary>
        /// <returns></returns>
        public override string GetCentreSpriteName()
        {
            return "Connector_Center_Explo";
        }

        /// <summary>
        /// Get rendering information
        /// </summary>
        /// <returns></returns>
        public override string GetStretchSpriteName()
        {
            return "Connector_Stretch_Explo";
        }


        /// <summary>
        /// Instantiate and return a new rope -- the Tag for this rope must be an instance of this class or subclass
        /// </summary>
        /// <param name="Simulator"></param>
        /// <param name="StartPoint"></param>
        /// <param name="EndPoint"></param>
        /// <param name="Body1"></param>
        /// <param name="Body2"></param>
        /// <returns></returns>
        public override Path Instantiate(PhysicsSimulator Simulator, Vector2 StartPoint, Vector2 EndPoint, Body Body1, Body Body2)
        {
            // Four links of mass 0.5 are created without the simulator, so only the
            // joints linked below are known to it here.
            Path path = ComplexFactory.Instance.CreateChain(StartPoint, EndPoint, 4, 0.5f, LinkType.PinJoint);
            // Near zero softness keeps the pin joints close to rigid, so the chain barely
            // stretches.
            foreach (PinJoint pin in path.Joints)
                pin.Softness = 0.00001f;

            // Link the joint to the actual bodies
            Connector.LinkEndPoints(Simulator, Body1, Body2, path);
            return path;
        }

        /// <summary>
        /// Empty on purpose for this connector: activation changes nothing about the chain.
        /// </summary>
        public override void SetupAfterActivation(Path Path, float Power, PhysicsSimulator Simulator)
        {
        }
	}
}
