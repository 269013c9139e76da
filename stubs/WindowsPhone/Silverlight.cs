// Stand-in for the phone's Silverlight runtime: the application object, the element tree and its controls,
// storyboards, navigation types, bitmaps and isolated storage settings. Plain: nothing is laid out or rendered;
// only the state and events that the app and its XAML use.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using WindowsPhone;
using XnaColor = Microsoft.Xna.Framework.Color;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
        }

        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.Load(component, resourceLocator);

        /// <summary>Raises UnhandledException; true when a handler marked it handled.</summary>
        internal bool OnUnhandledException(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs();
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T newValue)
        {
            NewValue = newValue;
        }

        public T NewValue { get; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public enum Visibility { Visible, Collapsed }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
        public UIElement Parent { get; internal set; }
        public event EventHandler<GestureEventArgs> Tap;

        /// <summary>What a tap does to the element itself, before Tap bubbles.</summary>
        internal virtual void OnTapped() { }

        /// <summary>A tap: the element acts, then Tap bubbles from it through its parents.</summary>
        internal void DoTap()
        {
            OnTapped();
            var args = new GestureEventArgs();
            for (var e = this; e != null; e = e.Parent)
                e.Tap?.Invoke(e, args);
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> Names;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public IList Resources { get; } = new List<object>();
        public event RoutedEventHandler Loaded;
        public event EventHandler LayoutUpdated;

        // Without an explicit size an element fills its parent; a page fills the 480 x 800 screen.
        public double ActualWidth => !double.IsNaN(Width) ? Width : Parent is FrameworkElement p ? p.ActualWidth : 480;
        public double ActualHeight => !double.IsNaN(Height) ? Height : Parent is FrameworkElement p ? p.ActualHeight : 800;

        public object FindName(string name) => Names != null && Names.TryGetValue(name, out var o) ? o : null;

        internal void OnLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
            LayoutUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Markup
{
    /// <summary>Names the property that a XAML element's children go to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Ink
{
    // The app only names this namespace in using directives.
    internal static class InkNamespace { }
}

namespace System.Windows.Controls
{
    /// <summary>Child elements; an added element gets the owner as its Parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement owner;

        public UIElementCollection(UIElement owner) => this.owner = owner;

        protected override void InsertItem(int index, UIElement item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() => Children = new UIElementCollection(this);
        public UIElementCollection Children { get; }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class Control : FrameworkElement { }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        object content;

        public object Content
        {
            get => content;
            set
            {
                content = value;
                if (value is UIElement e) e.Parent = this;
            }
        }
    }

    public class UserControl : ContentControl { }

    public class ScrollViewer : ContentControl { }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        UIElement child;

        public UIElement Child
        {
            get => child;
            set
            {
                child = value;
                // A null Child throws here, since the setter sets the new child's Parent;
                // Silverlight's Border accepts null.
                value.Parent = this;
            }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal override void OnTapped() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class ToggleButton : Button
    {
        public bool? IsChecked { get; set; } = false;
    }

    public class CheckBox : ToggleButton
    {
        internal override void OnTapped()
        {
            IsChecked = IsChecked != true;
            base.OnTapped();
        }
    }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        // Checking one unchecks the others of its group.
        internal override void OnTapped()
        {
            // Radio buttons of the whole tree with the same GroupName are grouped, so all buttons
            // without a GroupName form one group; in Silverlight, buttons without a GroupName are
            // grouped only with those of the same parent.
            var root = (UIElement)this;
            while (root.Parent != null) root = root.Parent;
            foreach (var other in XamlLoader.Tree(root, false))
                if (other is RadioButton r && r.GroupName == GroupName) r.IsChecked = false;
            IsChecked = true;
            base.OnTapped();
        }
    }

    public class Slider : Control
    {
        double value;

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 10;
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        /// <summary>Kept within Minimum..Maximum; a change raises ValueChanged.</summary>
        public double Value
        {
            get => value;
            set
            {
                var old = this.value;
                this.value = Math.Clamp(value, Minimum, Maximum);
                if (old != this.value) ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(this.value));
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Brush Fill { get; set; }
    }
}

namespace System.Windows.Media
{
    public class Brush { }

    /// <summary>Shows a camera's preview; the stand-in camera has no frames, so it shows nothing.</summary>
    public class VideoBrush : Brush
    {
        public void SetSource(Microsoft.Devices.PhotoCamera camera) { }
    }

    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }
}

namespace System.Windows.Media.Animation
{
    [ContentProperty("Children")]
    public class Storyboard
    {
        /// <summary>The element whose XAML holds the storyboard: its names are the targets.</summary>
        internal FrameworkElement Scope;

        public List<ObjectAnimationUsingKeyFrames> Children { get; } = new List<ObjectAnimationUsingKeyFrames>();

        public static void SetTargetName(ObjectAnimationUsingKeyFrames element, string name) => element.TargetName = name;
        public static void SetTargetProperty(ObjectAnimationUsingKeyFrames element, string path) => element.TargetProperty = path;

        /// <summary>Sets each key frame's value on its target's property at the frame's key time.</summary>
        public void Begin()
        {
            foreach (var animation in Children)
            {
                var target = Scope.FindName(animation.TargetName);
                var property = target.GetType().GetProperty(animation.TargetProperty);
                foreach (var frame in animation.KeyFrames)
                {
                    var value = frame.Value is string s ? XamlLoader.Convert(s, property.PropertyType) : frame.Value;
                    PhoneHost.After(frame.KeyTime, () => property.SetValue(target, value));
                }
            }
        }
    }

    [ContentProperty("KeyFrames")]
    public class ObjectAnimationUsingKeyFrames
    {
        internal string TargetName, TargetProperty;

        public List<DiscreteObjectKeyFrame> KeyFrames { get; } = new List<DiscreteObjectKeyFrame>();
    }

    public class DiscreteObjectKeyFrame
    {
        public TimeSpan KeyTime { get; set; }
        public object Value { get; set; }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; internal set; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) => this.frame = frame;

        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>A bitmap of premultiplied ARGB ints.</summary>
    public class WriteableBitmap
    {
        public WriteableBitmap(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            Pixels = new int[width * height];
        }

        public int PixelWidth { get; }
        public int PixelHeight { get; }
        public int[] Pixels { get; }
    }

    /// <summary>
    /// The phone's bitmap extensions (SaveJpeg, SaveToMediaLibrary) and the one of the WriteableBitmapEx library
    /// that the app uses (FillRectangle). JPEG encoding is MonoGame's.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The quality argument is ignored, and MonoGame's encoder picks its own; the phone encodes
        /// at the given quality from 0 to 100.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            var colors = new XnaColor[bitmap.Pixels.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                int p = bitmap.Pixels[i];
                colors[i] = new XnaColor((p >> 16) & 255, (p >> 8) & 255, p & 255, (p >> 24) & 255);
            }
            using var texture = new Texture2D(PhoneHost.Current.GraphicsDevice, targetWidth, targetHeight);
            texture.SetData(Microsoft.Xna.Framework.Graphics.PhoneGraphicsExtensions.Resize(colors, bitmap.PixelWidth, bitmap.PixelHeight, targetWidth, targetHeight));
            texture.SaveAsJpeg(targetStream, targetWidth, targetHeight);
        }

        /// <summary>Writes a new JPEG into "Saved Pictures/" under the working directory and prints its path.</summary>
        public static void SaveToMediaLibrary(this WriteableBitmap bitmap, string name, bool saveToCameraRoll)
        {
            Directory.CreateDirectory("Saved Pictures");
            var path = Path.GetFullPath(Path.Combine("Saved Pictures", name));
            for (int n = 1; File.Exists(path); n++)
                path = Path.GetFullPath(Path.Combine("Saved Pictures", Path.GetFileNameWithoutExtension(name) + "_" + n + Path.GetExtension(name)));
            using (var file = File.Create(path))
                bitmap.SaveJpeg(file, bitmap.PixelWidth, bitmap.PixelHeight, 0, 90);
            Console.WriteLine("Picture saved: " + path);
        }

        public static void FillRectangle(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, Color color)
        {
            int argb = color.A << 24 | color.R << 16 | color.G << 8 | color.B;
            for (int y = Math.Max(y1, 0); y < Math.Min(y2, bitmap.PixelHeight); y++)
                for (int x = Math.Max(x1, 0); x < Math.Min(x2, bitmap.PixelWidth); x++)
                    bitmap.Pixels[y * bitmap.PixelWidth + x] = argb;
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>The app's settings, kept in a file of its isolated storage so that they survive a restart.</summary>
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "ApplicationSettings.txt";
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ??= Load();

        public object this[string key]
        {
            get => values[key];
            set
            {
                values[key] = value;
                // Each set writes the file at once; the phone's class keeps changes in memory
                // until Save is called or the app closes.
                Save();
            }
        }

        public bool Contains(string key) => values.ContainsKey(key);

        public void Add(string key, object value)
        {
            values.Add(key, value);
            Save();
        }

        // One line a value: key, type, value.
        void Save()
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            using var writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create));
            foreach (var pair in values)
                writer.WriteLine(pair.Key + "\t" + pair.Value.GetType().FullName + "\t" + System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
        }

        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName)) return settings;
            using var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open));
            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                var parts = line.Split('\t');
                // A value comes back only when its type can be found by name and
                // Convert.ChangeType can make it from text, so mostly primitives and strings; the
                // phone serializes any data contract type.
                settings.values[parts[0]] = System.Convert.ChangeType(parts[2], Type.GetType(parts[1]), CultureInfo.InvariantCulture);
            }
            return settings;
        }
    }
}
