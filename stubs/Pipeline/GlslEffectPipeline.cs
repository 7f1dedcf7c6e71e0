// Stand-in for the effect compiler, which needs Wine here: builds an effect from a plain GLSL
// description and writes it in MonoGame's OpenGL effect format (MGFX version 10), the bytes that
// MonoGame's own EffectReader loads.
//
// A .glfx file starts with declarations, one a line ("#" starts a comment):
//   technique NAME                   the effect's one technique (one pass)
//   param TYPE NAME                  TYPE is float, float2, float3, float4, float4x3, float4x4 or
//                                    texture, with "[N]" after it for an array; texture params
//                                    are samplers of that name, on texture slots in order
//   attribute SEMANTIC NAME          a vertex input, e.g. "attribute POSITION0 Position"
// then "@vertex" and/or "@pixel", each followed by GLSL source. Before each source the processor
// puts "U" (the stage's vec4 uniform array) and a #define of each non-texture param's first
// register in it, e.g. U[View + 1] is the second column of View.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace Pipeline
{
    public class GlslEffectDescription
    {
        public string Technique = "Technique1";
        public List<string[]> Params = new List<string[]>();
        public List<string[]> Attributes = new List<string[]>();
        public string VertexSource;
        public string PixelSource;
    }

    [ContentImporter(".glfx", DisplayName = "GLSL Effect Description", DefaultProcessor = "GlslEffectProcessor")]
    public class GlslEffectImporter : ContentImporter<GlslEffectDescription>
    {
        public override GlslEffectDescription Import(string Filename, ContentImporterContext Context)
        {
            GlslEffectDescription description = new GlslEffectDescription();
            StringBuilder vertex = null, pixel = null, source = null;

            foreach (string line in File.ReadAllLines(Filename))
            {
                if (line.Trim() == "@vertex")
                {
                    source = vertex = new StringBuilder();
                }
                else if (line.Trim() == "@pixel")
                {
                    source = pixel = new StringBuilder();
                }
                else if (source != null)
                {
                    source.AppendLine(line);
                }
                else
                {
                    string[] words = line.Split('#')[0].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        continue;
                    }
                    switch (words[0])
                    {
                        case "technique": description.Technique = words[1]; break;
                        case "param": description.Params.Add(words); break;
                        case "attribute": description.Attributes.Add(words); break;
                        default: throw new InvalidContentException("Unknown line '" + line + "'.", new ContentIdentity(Filename));
                    }
                }
            }

            description.VertexSource = vertex?.ToString();
            description.PixelSource = pixel?.ToString();
            return description;
        }
    }

    [ContentProcessor(DisplayName = "GLSL Effect")]
    public class GlslEffectProcessor : ContentProcessor<GlslEffectDescription, CompiledEffectContent>
    {
        const byte kMgfxVersion = 10;
        const byte kOpenGLProfile = 0;

        class Param
        {
            public string Name;
            public EffectParameterClass Class;
            public EffectParameterType Type;
            public int Rows;
            public int Columns;
            public int Elements;
            public int Register;
            public int Slot;
        }

        public override CompiledEffectContent Process(GlslEffectDescription Input, ContentProcessorContext Context)
        {
            List<Param> parameters = new List<Param>();
            int registers = 0, slots = 0;
            foreach (string[] words in Input.Params)
            {
                Param param = ParseParam(words[1], words[2]);
                if (param.Type == EffectParameterType.Texture2D)
                {
                    param.Slot = slots++;
                }
                else
                {
                    param.Register = registers;
                    registers += Math.Max(param.Elements, 1) * (param.Class == EffectParameterClass.Matrix ? param.Columns : param.Rows);
                }
                parameters.Add(param);
            }

            MemoryStream stream = new MemoryStream();
            BinaryWriter body = new BinaryWriter(stream);

            // Constant buffers: the vertex stage's, then the pixel stage's, with the same layout.
            string[] bufferNames = { "vs_uniforms_vec4", "ps_uniforms_vec4" };
            body.Write(registers > 0 ? 2 : 0);
            for (int b = 0; registers > 0 && b < 2; ++b)
            {
                body.Write(bufferNames[b]);
                body.Write((short)(registers * 16));
                // Both stages get the same buffer, holding every non-texture param whether or not
                // their GLSL reads it, unlike MonoGame's own effect processor, which lists in each
                // stage's buffer only the constants that shader uses.
                List<Param> inBuffer = parameters.FindAll(P => P.Type != EffectParameterType.Texture2D);
                body.Write(inBuffer.Count);
                foreach (Param param in inBuffer)
                {
                    body.Write(parameters.IndexOf(param));
                    body.Write((ushort)(param.Register * 16));
                }
            }

            // Shaders: the vertex shader (if any) is 0, the pixel shader follows.
            List<bool> stages = new List<bool>();
            if (Input.VertexSource != null)
            {
                stages.Add(true);
            }
            if (Input.PixelSource != null)
            {
                stages.Add(false);
            }
            body.Write(stages.Count);
            foreach (bool isVertex in stages)
            {
                WriteShader(body, isVertex, isVertex ? Input.VertexSource : Input.PixelSource, parameters, registers, Input.Attributes);
            }

            body.Write(parameters.Count);
            foreach (Param param in parameters)
            {
                WriteParam(body, param, param.Name, param.Elements);
            }

            body.Write(1);
            body.Write(Input.Technique);
            body.Write(0);
            body.Write(1);
            body.Write("");
            body.Write(0);
            body.Write(Input.VertexSource != null ? 0 : -1);
            body.Write(Input.PixelSource != null ? stages.Count - 1 : -1);
            // The blend, depth-stencil and rasterizer flags are always false, so the pass sets no
            // state and drawing keeps whatever the device has. MonoGame's own effect processor
            // writes the states that the .fx pass declares.
            body.Write(false);
            body.Write(false);
            body.Write(false);
            body.Write(Encoding.ASCII.GetBytes("MGFX"));

            byte[] bodyBytes = stream.ToArray();
            MemoryStream effect = new MemoryStream();
            BinaryWriter header = new BinaryWriter(effect);
            header.Write(Encoding.ASCII.GetBytes("MGFX"));
            header.Write(kMgfxVersion);
            header.Write(kOpenGLProfile);
            header.Write(Hash(bodyBytes));
            header.Write(bodyBytes);
            return new CompiledEffectContent(effect.ToArray());
        }

        static Param ParseParam(string Type, string Name)
        {
            Param param = new Param { Name = Name, Type = EffectParameterType.Single, Rows = 1, Columns = 1 };
            int bracket = Type.IndexOf('[');
            if (bracket >= 0)
            {
                param.Elements = int.Parse(Type.Substring(bracket + 1, Type.Length - bracket - 2), CultureInfo.InvariantCulture);
                Type = Type.Substring(0, bracket);
            }

            switch (Type)
            {
                case "float": param.Class = EffectParameterClass.Scalar; break;
                case "float2": case "float3": case "float4":
                    param.Class = EffectParameterClass.Vector;
                    param.Columns = Type[5] - '0';
                    break;
                case "float4x3": case "float4x4":
                    param.Class = EffectParameterClass.Matrix;
                    param.Rows = 4;
                    param.Columns = Type[7] - '0';
                    break;
                case "texture":
                    param.Class = EffectParameterClass.Object;
                    param.Type = EffectParameterType.Texture2D;
                    param.Rows = param.Columns = 0;
                    break;
                default: throw new InvalidContentException("Unknown param type '" + Type + "'.");
            }
            return param;
        }

        static void WriteShader(BinaryWriter Body, bool IsVertex, string Source, List<Param> Parameters, int Registers, List<string[]> Attributes)
        {
            StringBuilder glsl = new StringBuilder();
            if (Registers > 0)
            {
                string buffer = IsVertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
                glsl.AppendLine("uniform vec4 " + buffer + "[" + Registers + "];");
                glsl.AppendLine("#define U " + buffer);
            }
            List<Param> samplers = new List<Param>();
            foreach (Param param in Parameters)
            {
                if (param.Type == EffectParameterType.Texture2D)
                {
                    samplers.Add(param);
                }
                else
                {
                    glsl.AppendLine("#define " + param.Name + " " + param.Register);
                }
            }
            glsl.AppendLine("#line 1");
            glsl.Append(Source);

            Body.Write(IsVertex);
            byte[] code = Encoding.ASCII.GetBytes(glsl.ToString());
            Body.Write(code.Length);
            Body.Write(code);

            Body.Write((byte)(IsVertex ? 0 : samplers.Count));
            foreach (Param sampler in IsVertex ? new List<Param>() : samplers)
            {
                Body.Write((byte)0);
                Body.Write((byte)sampler.Slot);
                Body.Write((byte)sampler.Slot);
                // No sampler state is ever written, so each texture samples with the device's
                // SamplerState at that slot. MonoGame's own processor writes one when the .fx
                // sampler declares a sampler_state.
                Body.Write(false);
                Body.Write(sampler.Name);
                Body.Write((byte)Parameters.IndexOf(sampler));
            }

            Body.Write((byte)(Registers > 0 ? 1 : 0));
            if (Registers > 0)
            {
                Body.Write((byte)(IsVertex ? 0 : 1));
            }

            Body.Write((byte)(IsVertex ? Attributes.Count : 0));
            foreach (string[] attribute in IsVertex ? Attributes : new List<string[]>())
            {
                string semantic = attribute[1];
                int digits = semantic.Length;
                while (char.IsDigit(semantic[digits - 1]))
                {
                    --digits;
                }
                Body.Write(attribute[2]);
                Body.Write((byte)Usage(semantic.Substring(0, digits)));
                Body.Write((byte)int.Parse(semantic.Substring(digits), CultureInfo.InvariantCulture));
                Body.Write((short)0);
            }
        }

        static VertexElementUsage Usage(string Semantic)
        {
            switch (Semantic)
            {
                case "POSITION": return VertexElementUsage.Position;
                case "COLOR": return VertexElementUsage.Color;
                case "TEXCOORD": return VertexElementUsage.TextureCoordinate;
                case "NORMAL": return VertexElementUsage.Normal;
                case "BLENDINDICES": return VertexElementUsage.BlendIndices;
                case "BLENDWEIGHT": return VertexElementUsage.BlendWeight;
                default: throw new InvalidContentException("Unknown semantic '" + Semantic + "'.");
            }
        }

        /// <summary>
        /// A parameter, then its array elements, then its (no) struct members, then its initial
        /// value (zeros) when it is a plain value.
        /// </summary>
        static void WriteParam(BinaryWriter Body, Param Param, string Name, int Elements)
        {
            Body.Write((byte)Param.Class);
            Body.Write((byte)Param.Type);
            Body.Write(Name);
            Body.Write("");
            Body.Write(0);
            Body.Write((byte)Param.Rows);
            Body.Write((byte)Param.Columns);

            Body.Write(Elements);
            for (int i = 0; i < Elements; ++i)
            {
                WriteParam(Body, Param, "", 0);
            }
            Body.Write(0);

            if (Elements == 0 && Param.Type == EffectParameterType.Single)
            {
                for (int i = 0; i < Param.Rows * Param.Columns; ++i)
                {
                    Body.Write(0f);
                }
            }
        }

        static int Hash(byte[] Data)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (byte b in Data)
                {
                    hash = (hash ^ b) * 16777619;
                }
                return hash;
            }
        }
    }
}
