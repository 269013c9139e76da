using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace C3dKaleidoscope.Tests
{
    /// <summary>
    /// MonoGame allows one graphics thread a process, so the whole run shares one host and one App, started
    /// once on its own thread; tests run their steps on it through Invoke.
    /// </summary>
    public class TestHost : PhoneHost
    {
        static readonly Lazy<TestHost> shared = new Lazy<TestHost>(Start);
        Action afterDraw;

        TestHost() : base(() => new App(), "/GamePage.xaml") { }

        public static TestHost Shared => shared.Value;

        /// <summary>How often the app asked to end (the shared host goes on).</summary>
        public int Quits { get; private set; }

        static TestHost Start()
        {
            TestHost host = null;
            var created = new ManualResetEventSlim();
            new Thread(() =>
            {
                host = new TestHost();
                created.Set();
                host.Run();
            }) { IsBackground = true }.Start();
            created.Wait();
            host.Invoke(() => { });
            return host;
        }

        protected override void Quit() => Quits++;

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            var action = Interlocked.Exchange(ref afterDraw, null);
            action?.Invoke();
        }

        /// <summary>The back buffer as the next frame drew it.</summary>
        public Color[] BackBuffer()
        {
            var result = new TaskCompletionSource<Color[]>();
            afterDraw = () =>
            {
                var colors = new Color[480 * 800];
                GraphicsDevice.GetBackBufferData(colors);
                result.SetResult(colors);
            };
            return result.Task.Result;
        }

        public PhoneApplicationPage Page => Invoke(() => (PhoneApplicationPage)((App)Application.Current).RootFrame.Content);

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) Invoke(() => { });
        }

        /// <summary>Types the lines on the console and returns what the app printed meanwhile.</summary>
        public string Console(params string[] lines)
        {
            var output = new StringWriter();
            var old = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                foreach (var line in lines) Type(line);
                Frames(2);
            }
            finally
            {
                System.Console.SetOut(old);
            }
            return output.ToString();
        }

        /// <summary>GamePage shown, with no tip shown or to come.</summary>
        public GamePage OnGamePage()
        {
            while (!(Page is GamePage)) Console("back");
            var page = (GamePage)Page;
            Invoke(() =>
            {
                SetField(page, "tipNextTime", DateTime.MaxValue);
                page.tipControl.Visibility = Visibility.Collapsed;
            });
            return page;
        }

        /// <summary>Lets the app's timers, which run on the clock, see what was fed.</summary>
        public void Wait(int milliseconds = 80)
        {
            Thread.Sleep(milliseconds);
            Frames(1);
        }

        public SettingsPage OnSettingsPage()
        {
            OnGamePage();
            Console("tap settings");
            return (SettingsPage)Page;
        }

        /// <summary>The mouse finger, fed to TouchPanel as the host feeds the mouse.</summary>
        public void Finger(TouchLocationState state, Vector2 position, int wait = 40)
        {
            Invoke(() => Touch(0, state, position, true));
            Wait(wait);
        }

        public void Tap(Vector2 position)
        {
            Finger(TouchLocationState.Pressed, position);
            Finger(TouchLocationState.Released, position, 80);
        }

        public void DoubleTap(Vector2 position)
        {
            Finger(TouchLocationState.Pressed, position, 20);
            Finger(TouchLocationState.Released, position, 20);
            Tap(position);
            Wait(300);
        }

        public static object Field(object owner, string name)
        {
            var type = owner as Type ?? owner.GetType();
            return type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(owner is Type ? null : owner);
        }

        public static void SetField(object owner, string name, object value)
        {
            var type = owner as Type ?? owner.GetType();
            type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).SetValue(owner is Type ? null : owner, value);
        }
    }
}
