using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace NewtonLevel
{
    //! A vertex declaration for particle rendering.
    public struct Particle
    {
        //! The particle position.
        public Vector4   Position;                

        //! SourceUV.
        public Vector4   SourceUV;         

        //! Velocity and particle acceleration.
        /*!
          Makeup: [X] - Velocity vector X component
                  [Y] - Velocity vector Y component
                  [Z] - Velocity vector Z component
                  [W] - Acceleration
        */
        public Vector4   VelocityAcc;      
        
        //! Age, Starting Age, Start Scale and Rotation.
        /*!
          Makeup: [X] - Current particle age
                  [Y] - Starting age
                  [Z] - Start scale.
                  [W] - Rotation.
        */
        public Vector4   AgeStartingAgeScaleRotation;      

        //! The particle start colour.
        public Vector4   Colour1;     
        
        //! The particle middle colour.
        public Vector4   Colour2;    
        
        //! The particle end colour.
        public Vector4   Colour3;    

        //! Vertex declaration for particle rendering.
        public static VertexElement[] VertexElements = new VertexElement[]
            {
                new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.Position, 0),
                new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0),

                new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
                new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2),

                new VertexElement(64, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
                new VertexElement(80, VertexElementFormat.Vector4, VertexElementUsage.Color, 1),
                new VertexElement(96, VertexElementFormat.Vector4, VertexElementUsage.Color, 2)
            };
       
    }
}
