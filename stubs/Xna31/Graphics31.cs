// Stand-in for the XNA 3.1 graphics calls that MonoGame (the XNA 4.0 API) no longer has:
// the old SpriteBatch.Begin overloads, Effect/EffectPass Begin/End, GraphicsDevice.RenderState,
// SetRenderTarget(int, ...) and RenderTarget2D.GetTexture(). Each maps onto the 4.0 call.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The 3.1 sprite blend modes. AlphaBlend is straight (non-premultiplied) alpha.
    /// </summary>
    public enum SpriteBlendMode
    {
        None,
        AlphaBlend,
        Additive
    }

    /// <summary>
    /// The 3.1 state-saving modes. MonoGame restores nothing, so both behave alike.
    /// </summary>
    public enum SaveStateMode
    {
        None,
        SaveState
    }

    public static class Xna31SpriteBatchExtensions
    {
        static BlendState ToBlendState(SpriteBlendMode BlendMode)
        {
            switch (BlendMode)
            {
                case SpriteBlendMode.Additive: return BlendState.Additive;
                case SpriteBlendMode.None: return BlendState.Opaque;
                default: return BlendState.NonPremultiplied;
            }
        }

        public static void Begin(this SpriteBatch SpriteBatch, SpriteBlendMode BlendMode)
        {
            Begin(SpriteBatch, BlendMode, SpriteSortMode.Deferred, SaveStateMode.None, Matrix.Identity);
        }

        public static void Begin(this SpriteBatch SpriteBatch, SpriteBlendMode BlendMode, SpriteSortMode SortMode, SaveStateMode StateMode)
        {
            Begin(SpriteBatch, BlendMode, SortMode, StateMode, Matrix.Identity);
        }

        public static void Begin(this SpriteBatch SpriteBatch, SpriteBlendMode BlendMode, SpriteSortMode SortMode, SaveStateMode StateMode, Matrix TransformMatrix)
        {
            SpriteBatch.Begin(SortMode, ToBlendState(BlendMode), null, null, null, null, TransformMatrix);
        }
    }

    public static class Xna31EffectExtensions
    {
        /// <summary>
        /// 3.1 applied parameters when the pass began; 4.0 applies them with EffectPass.Apply.
        /// </summary>
        public static void Begin(this Effect Effect) { }

        public static void Begin(this Effect Effect, SaveStateMode StateMode) { }

        public static void End(this Effect Effect) { }

        public static void Begin(this EffectPass Pass)
        {
            Pass.Apply();
        }

        public static void End(this EffectPass Pass) { }
    }

    public static class Xna31RenderTargetExtensions
    {
        /// <summary>
        /// Only target index 0 exists here; null returns to the back buffer.
        /// </summary>
        public static void SetRenderTarget(this GraphicsDevice Device, int RenderTargetIndex, RenderTarget2D RenderTarget)
        {
            Device.SetRenderTarget(RenderTarget);
        }

        /// <summary>
        /// In 4.0 a render target is itself the texture.
        /// </summary>
        public static Texture2D GetTexture(this RenderTarget2D RenderTarget)
        {
            return RenderTarget;
        }
    }

    /// <summary>
    /// The 3.1 RenderState properties the game sets. Each setter swaps in a 4.0 state object
    /// with that one value changed; state objects are cached because MonoGame binds them.
    /// </summary>
    public class RenderState
    {
        static readonly Dictionary<(BlendFunction, Blend, Blend), BlendState> s_BlendStates = new Dictionary<(BlendFunction, Blend, Blend), BlendState>();
        static readonly Dictionary<CullMode, RasterizerState> s_RasterizerStates = new Dictionary<CullMode, RasterizerState>();
        static readonly Dictionary<(bool, bool), DepthStencilState> s_DepthStates = new Dictionary<(bool, bool), DepthStencilState>();

        readonly GraphicsDevice m_Device;

        public RenderState(GraphicsDevice Device)
        {
            m_Device = Device;
        }

        public BlendFunction BlendFunction
        {
            get { return m_Device.BlendState.ColorBlendFunction; }
            set { SetBlend(value, SourceBlend, DestinationBlend); }
        }

        public Blend SourceBlend
        {
            get { return m_Device.BlendState.ColorSourceBlend; }
            set { SetBlend(BlendFunction, value, DestinationBlend); }
        }

        public Blend DestinationBlend
        {
            get { return m_Device.BlendState.ColorDestinationBlend; }
            set { SetBlend(BlendFunction, SourceBlend, value); }
        }

        public CullMode CullMode
        {
            get { return m_Device.RasterizerState.CullMode; }
            set
            {
                lock (s_RasterizerStates)
                {
                    if (!s_RasterizerStates.TryGetValue(value, out RasterizerState State) || State.IsDisposed)
                    {
                        State = new RasterizerState { CullMode = value };
                        s_RasterizerStates[value] = State;
                    }
                    m_Device.RasterizerState = State;
                }
            }
        }

        public bool DepthBufferEnable
        {
            get { return m_Device.DepthStencilState.DepthBufferEnable; }
            set { SetDepth(value, DepthBufferWriteEnable); }
        }

        public bool DepthBufferWriteEnable
        {
            get { return m_Device.DepthStencilState.DepthBufferWriteEnable; }
            set { SetDepth(DepthBufferEnable, value); }
        }

        void SetBlend(BlendFunction Function, Blend Source, Blend Destination)
        {
            lock (s_BlendStates)
            {
                var Key = (Function, Source, Destination);
                if (!s_BlendStates.TryGetValue(Key, out BlendState State) || State.IsDisposed)
                {
                    State = new BlendState
                    {
                        ColorBlendFunction = Function,
                        AlphaBlendFunction = Function,
                        ColorSourceBlend = Source,
                        AlphaSourceBlend = Source,
                        ColorDestinationBlend = Destination,
                        AlphaDestinationBlend = Destination
                    };
                    s_BlendStates[Key] = State;
                }
                m_Device.BlendState = State;
            }
        }

        void SetDepth(bool Enable, bool WriteEnable)
        {
            lock (s_DepthStates)
            {
                var Key = (Enable, WriteEnable);
                if (!s_DepthStates.TryGetValue(Key, out DepthStencilState State) || State.IsDisposed)
                {
                    // Every field except the two depth flags keeps its constructor default, so any
                    // stencil setting or depth function already on the device is replaced. In XNA
                    // 3.1, setting one RenderState property changed only that value. The blend and
                    // cull setters above do the same to the other fields of BlendState and
                    // RasterizerState.
                    State = new DepthStencilState { DepthBufferEnable = Enable, DepthBufferWriteEnable = WriteEnable };
                    s_DepthStates[Key] = State;
                }
                m_Device.DepthStencilState = State;
            }
        }
    }

    public static class Xna31RenderStateExtension
    {
        extension(GraphicsDevice Device)
        {
            public RenderState RenderState => new RenderState(Device);
        }
    }
}
