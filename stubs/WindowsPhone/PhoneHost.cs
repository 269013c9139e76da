// Stand-in for the phone itself: a MonoGame window of 480 x 800 on one thread that starts the app, drives its
// started GameTimers each frame, makes the mouse one finger and each wheel notch a pinch, and runs the console
// commands (tap, slide, back, camera, screen) that stand in for the touch screen's Silverlight side and the keys.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace WindowsPhone
{
    /// <summary>
    /// Runs everything on the game thread. A background thread queues console lines, and each
    /// Update handles them in order: a line answers a pending Ask before it can be a command.
    /// Update then runs the actions other threads queued through Invoke, the After actions that are
    /// due, the mouse as touch, and each started timer's Tick; Draw calls each timer's OnDraw. The
    /// console, timed, touch and timer steps go through Guard. Initialize expects the app's
    /// constructor to have made a PhoneApplicationService and a root frame.
    /// </summary>
    public class PhoneHost : Game
    {
        static readonly MethodInfo addTouchEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) });
        static readonly Vector2 ScreenCentre = new Vector2(240, 400);

        readonly Func<Application> createApp;
        readonly string startUri;
        readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        readonly ConcurrentQueue<Action> invoked = new ConcurrentQueue<Action>();
        readonly List<(DateTime At, Action Action)> timed = new List<(DateTime, Action)>();
        Action<string> answer;
        MouseState lastMouse;

        public PhoneHost(Func<Application> createApp, string startUri)
        {
            Current = this;
            this.createApp = createApp;
            this.startUri = startUri;
            new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 480, PreferredBackBufferHeight = 800 };
            IsMouseVisible = true;
            TouchPanel.EnableMouseTouchPoint = true;
            TouchPanel.EnableMouseGestures = true;
            new Thread(() =>
            {
                for (var line = Console.ReadLine(); line != null; line = Console.ReadLine()) lines.Enqueue(line);
            }) { IsBackground = true }.Start();
        }

        public static PhoneHost Current { get; private set; }

        /// <summary>Set by GraphicsDevice.SetSharingMode: XNA draws the screen.</summary>
        internal static bool SharingMode { get; set; }

        /// <summary>Set by a test: the phone tombstones the app while a chooser is open.</summary>
        internal static bool TombstoneWhileChoosing { get; set; }

        /// <summary>Creates the app, raises Launching and navigates the root frame to the start page.</summary>
        protected override void Initialize()
        {
            base.Initialize();
            Guard(() =>
            {
                createApp();
                PhoneApplicationService.Current.OnLaunching();
                PhoneApplicationFrame.Root.Navigate(new Uri(startUri, UriKind.Relative));
            });
        }

        protected override void Update(GameTime gameTime)
        {
            while (lines.TryDequeue(out var line))
            {
                var pendingAnswer = answer;
                answer = null;
                Guard(() =>
                {
                    if (pendingAnswer != null) pendingAnswer(line.Trim());
                    else Command(line);
                });
            }
            // Only the actions queued before this loop: one queued meanwhile runs next frame, after that frame's lines.
            for (int count = invoked.Count; count > 0 && invoked.TryDequeue(out var action); count--) action();
            foreach (var due in timed.Where(t => t.At <= DateTime.Now).ToList())
            {
                timed.Remove(due);
                Guard(due.Action);
            }
            Guard(MouseAsTouch);
            foreach (var timer in GameTimer.Started.ToArray()) Guard(timer.Tick);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            if (!SharingMode) GraphicsDevice.Clear(Color.Black);
            foreach (var timer in GameTimer.Started.ToArray()) Guard(timer.OnDraw);
            base.Draw(gameTime);
        }

        /// <summary>A line as if typed on the console.</summary>
        public void Type(string line) => lines.Enqueue(line);

        /// <summary>Runs the function on the host's thread at the start of a frame and returns its result.</summary>
        public T Invoke<T>(Func<T> function)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            invoked.Enqueue(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() =>
        {
            action();
            return 0;
        });

        /// <summary>The next console line answers instead of being a command.</summary>
        internal void Ask(Action<string> answerWith) => answer = answerWith;

        internal static void After(TimeSpan delay, Action action)
        {
            if (delay <= TimeSpan.Zero) action();
            else Current.timed.Add((DateTime.Now + delay, action));
        }

        /// <summary>Feeds one touch event to MonoGame's TouchPanel, as its platforms do.</summary>
        internal static void Touch(int id, TouchLocationState state, Vector2 position, bool isMouse) =>
            addTouchEvent.Invoke(null, new object[] { id, state, position, isMouse });

        /// <summary>The mouse is one finger; each wheel notch pinches two fingers around the centre (up spreads them).</summary>
        void MouseAsTouch()
        {
            var mouse = Mouse.GetState();
            var position = new Vector2(mouse.X, mouse.Y);
            bool down = mouse.LeftButton == ButtonState.Pressed, wasDown = lastMouse.LeftButton == ButtonState.Pressed;
            if (down && !wasDown) Touch(0, TouchLocationState.Pressed, position, true);
            else if (down && position != new Vector2(lastMouse.X, lastMouse.Y)) Touch(0, TouchLocationState.Moved, position, true);
            else if (!down && wasDown) Touch(0, TouchLocationState.Released, position, true);
            // A notch is taken as 120 wheel units, the usual Windows step: a turn of -240 gives
            // notches -2, so two pinches of spread -10.
            for (int notches = (mouse.ScrollWheelValue - lastMouse.ScrollWheelValue) / 120; notches != 0; notches -= Math.Sign(notches))
                Pinch(Math.Sign(notches) * 10);
            lastMouse = mouse;
        }

        internal static void Pinch(float spread)
        {
            var finger = new Vector2(50, 0);
            // Unlike real fingers, which move over many frames, the whole pinch reaches TouchPanel
            // in one call. With spread 10, the fingers go from 100 to 110 pixels apart.
            Touch(100, TouchLocationState.Pressed, ScreenCentre - finger, false);
            Touch(101, TouchLocationState.Pressed, ScreenCentre + finger, false);
            finger.X += spread / 2;
            Touch(100, TouchLocationState.Moved, ScreenCentre - finger, false);
            Touch(101, TouchLocationState.Moved, ScreenCentre + finger, false);
            Touch(100, TouchLocationState.Released, ScreenCentre - finger, false);
            Touch(101, TouchLocationState.Released, ScreenCentre + finger, false);
        }

        void Command(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var argument = words.Length > 1 ? words[1].Trim() : "";
            var frame = PhoneApplicationFrame.Root;
            var page = (PhoneApplicationPage)frame.Content;
            switch (words[0])
            {
                case "tap":
                    var target = Find(page, argument);
                    // The tap reaches the element found by name or text directly, where the phone
                    // routes a touch by its place on the screen.
                    if (target is UIElement element) element.DoTap();
                    else if (target is ApplicationBarIconButton button) button.Tap();
                    else Console.WriteLine("nothing to tap: " + argument);
                    break;
                case "slide":
                    var parts = argument.Split(' ');
                    if (parts.Length == 2 && Find(page, parts[0]) is Slider slider &&
                        double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                        slider.Value = value;
                    else Console.WriteLine("no slider or value: " + argument);
                    break;
                case "back":
                    var back = new CancelEventArgs();
                    page.BackKeyPress(back);
                    if (back.Cancel) break;
                    if (frame.CanGoBack) frame.GoBack();
                    else
                    {
                        PhoneApplicationService.Current.OnClosing();
                        Quit();
                    }
                    break;
                case "camera":
                    CameraButtons.PressShutterKey();
                    break;
                case "screen":
                    Screen(page);
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }

        /// <summary>A shown element or app bar button by its x:Name or the text it shows.</summary>
        static object Find(PhoneApplicationPage page, string what) =>
            (object)XamlLoader.Tree(page, true).OfType<UIElement>().FirstOrDefault(e => (e as FrameworkElement)?.Name == what || Text(e) == what) ??
            page.ApplicationBar?.Buttons.OfType<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == what || page.FindName(what) == b);

        static string Text(UIElement e) => e is TextBlock t ? t.Text : (e as ContentControl)?.Content as string;

        static void Screen(PhoneApplicationPage page)
        {
            foreach (var e in XamlLoader.Tree(page, true).OfType<UIElement>())
            {
                var line = e.GetType().Name + " " + (e as FrameworkElement)?.Name;
                if (Text(e) is string text) line += " \"" + text.Replace("\n", "\\n") + "\"";
                if (e is ToggleButton toggle) line += toggle.IsChecked == true ? " checked" : " unchecked";
                if (e is Slider slider) line += " value=" + slider.Value.ToString(CultureInfo.InvariantCulture);
                Console.WriteLine(line);
            }
            foreach (var b in page.ApplicationBar?.Buttons.OfType<ApplicationBarIconButton>() ?? Enumerable.Empty<ApplicationBarIconButton>())
                Console.WriteLine("AppBarButton \"" + b.Text + "\" " + b.IconUri + (b.IsEnabled ? " enabled" : " disabled"));
        }

        /// <summary>An exception that escapes the app raises UnhandledException; unless handled, the app ends.</summary>
        void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (Application.Current?.OnUnhandledException(e) == true) return;
                Console.Error.WriteLine(e);
                Quit();
            }
        }

        protected virtual void Quit() => Exit();
    }
}
