// Stand-in for the XNA members that only the phone had: GameTimer, the shared graphics device, the
// Silverlight-to-texture renderer (not rebuilt: its texture stays blank), sharing mode, the sized
// Texture2D.FromStream and the Guide. Everything else is MonoGame's XNA.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Xna.Framework.Graphics;
using WindowsPhone;

namespace Microsoft.Xna.Framework
{
    public class GameTimerEventArgs : EventArgs
    {
        public GameTimerEventArgs(TimeSpan totalTime) => TotalTime = totalTime;

        public TimeSpan TotalTime { get; }
    }

    /// <summary>Driven by the host each frame while started; TotalTime counts from Start.</summary>
    public class GameTimer
    {
        internal static readonly List<GameTimer> Started = new List<GameTimer>();
        readonly Stopwatch clock = new Stopwatch();
        TimeSpan? lastUpdate;

        public TimeSpan UpdateInterval { get; set; } = TimeSpan.FromTicks(333333);
        public event EventHandler<EventArgs> FrameAction;
        public event EventHandler<GameTimerEventArgs> Update;
        public event EventHandler<GameTimerEventArgs> Draw;

        public void Start()
        {
            if (Started.Contains(this)) return;
            Started.Add(this);
            clock.Restart();
            lastUpdate = null;
        }

        public void Stop() => Started.Remove(this);

        /// <summary>FrameAction, and Update once its interval has passed.</summary>
        internal void Tick()
        {
            FrameAction?.Invoke(this, EventArgs.Empty);
            var now = clock.Elapsed;
            if (lastUpdate.HasValue && now - lastUpdate < UpdateInterval) return;
            Update?.Invoke(this, new GameTimerEventArgs(now));
            lastUpdate = now;
        }

        internal void OnDraw() => Draw?.Invoke(this, new GameTimerEventArgs(clock.Elapsed));
    }

    /// <summary>Hands out the host's graphics device.</summary>
    public class SharedGraphicsDeviceManager : IGraphicsDeviceService
    {
        public SharedGraphicsDeviceManager() => Current = this;

        public static SharedGraphicsDeviceManager Current { get; private set; }
        public GraphicsDevice GraphicsDevice => PhoneHost.Current.GraphicsDevice;
        public event EventHandler<EventArgs> DeviceCreated;
        public event EventHandler<EventArgs> DeviceDisposing;
        public event EventHandler<EventArgs> DeviceReset;
        public event EventHandler<EventArgs> DeviceResetting;
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>The Silverlight renderer is not rebuilt: the texture stays blank and Render draws nothing.</summary>
    public class UIElementRenderer : IDisposable
    {
        public UIElementRenderer(UIElement rootElement, int textureWidth, int textureHeight)
        {
            Texture = new Texture2D(PhoneHost.Current.GraphicsDevice, textureWidth, textureHeight);
            Texture.SetData(new Color[textureWidth * textureHeight]);
        }

        public Texture2D Texture { get; }

        public void Render() { }

        public void Dispose() => Texture.Dispose();
    }

    public static class PhoneGraphicsExtensions
    {
        /// <summary>While sharing mode is off the host shows a blank screen where the phone showed Silverlight.</summary>
        public static void SetSharingMode(this GraphicsDevice device, bool enabled) => PhoneHost.SharingMode = enabled;

        extension(Texture2D)
        {
            /// <summary>Decodes the image and scales it to width x height.</summary>
            public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream, int width, int height, bool zoom)
            {
                using var image = Texture2D.FromStream(graphicsDevice, stream);
                var colors = new Color[image.Width * image.Height];
                image.GetData(colors);
                var texture = new Texture2D(graphicsDevice, width, height);
                texture.SetData(Resize(colors, image.Width, image.Height, width, height));
                return texture;
            }
        }

        /// <summary>The image scaled to newWidth x newHeight, taking the nearest pixel.</summary>
        internal static Color[] Resize(Color[] image, int width, int height, int newWidth, int newHeight)
        {
            var result = new Color[newWidth * newHeight];
            for (int y = 0; y < newHeight; y++)
                for (int x = 0; x < newWidth; x++)
                    result[y * newWidth + x] = image[y * height / newHeight * width + x * width / newWidth];
            return result;
        }
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>Store stand-in: the app is unpaid (trial); only a test's own call may change that.</summary>
    public static class Guide
    {
        public static bool IsTrialMode { get; internal set; } = true;
        public static bool IsScreenSaverEnabled { get; set; }
    }
}
