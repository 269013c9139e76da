// Stand-in for the phone's own libraries: pages and the frame, the shell (application service, app bar, tiles),
// the tasks, the camera and the ad control. Launchers print what the app set; the camera has no frames and
// the ad control shows no ads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using WindowsPhone;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
        internal void NavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);
        internal void BackKeyPress(CancelEventArgs e) => OnBackKeyPress(e);
    }

    /// <summary>
    /// Shows one page at a time and keeps the pages to go back to. A navigation asked for while one runs
    /// (from OnNavigatedTo, say) runs after it.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        /// <summary>The app's frame: the first one it creates.</summary>
        internal static PhoneApplicationFrame Root;

        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        readonly Queue<Action> pending = new Queue<Action>();
        bool navigating;

        public PhoneApplicationFrame() => Root ??= this;

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack => backStack.Count > 0;

        public bool Navigate(Uri source)
        {
            Run(() =>
            {
                var parts = source.OriginalString.Split('?', 2);
                var type = XamlLoader.PageType(parts[0]);
                if (type == null)
                {
                    NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                    return;
                }
                var page = (PhoneApplicationPage)Activator.CreateInstance(type);
                page.NavigationContext.QueryString = (parts.Length > 1 ? parts[1].Split('&') : new string[0])
                    .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
                Show(page, true);
            });
            return true;
        }

        public void GoBack() => Run(() => Show(backStack.Pop(), false));

        /// <summary>The current page is left for a chooser (deactivated) ...</summary>
        internal void Deactivate() => ((PhoneApplicationPage)Content).NavigatedFrom(new NavigationEventArgs());

        /// <summary>... and navigated to again when it returns.</summary>
        internal void Reactivate() => Run(() => Arrive((PhoneApplicationPage)Content, new NavigationEventArgs()));

        /// <summary>The app was tombstoned meanwhile: the current page is made again, with its query.</summary>
        internal void Recreate()
        {
            var old = (PhoneApplicationPage)Content;
            var page = (PhoneApplicationPage)Activator.CreateInstance(old.GetType());
            page.NavigationContext.QueryString = old.NavigationContext.QueryString;
            page.NavigationService = old.NavigationService;
            Content = page;
        }

        void Show(PhoneApplicationPage page, bool forward)
        {
            var e = new NavigationEventArgs();
            if (Content is PhoneApplicationPage old)
            {
                old.NavigatedFrom(e);
                if (forward) backStack.Push(old);
            }
            Content = page;
            page.NavigationService ??= new NavigationService(this);
            Arrive(page, e);
        }

        void Arrive(PhoneApplicationPage page, NavigationEventArgs e)
        {
            page.NavigatedTo(e);
            page.OnLoaded();
            Navigated?.Invoke(this, e);
        }

        void Run(Action navigation)
        {
            pending.Enqueue(navigation);
            if (navigating) return;
            navigating = true;
            try
            {
                while (pending.Count > 0) pending.Dequeue()();
            }
            finally
            {
                navigating = false;
                pending.Clear();
            }
        }
    }

    [ContentProperty("Items")]
    public class Pivot : Control
    {
        public Pivot() => Items = new UIElementCollection(this);
        public UIElementCollection Items { get; }
    }

    public class PivotItem : ContentControl { }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }

        public PhoneApplicationService() => Current = this;

        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void OnLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void OnClosing() => Closing?.Invoke(this, new ClosingEventArgs());
        internal void OnActivated() => Activated?.Invoke(this, new ActivatedEventArgs());
        internal void OnDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
    }

    public interface IApplicationBarIconButton
    {
        Uri IconUri { get; set; }
        bool IsEnabled { get; set; }
    }

    public class ApplicationBarIconButton : IApplicationBarIconButton
    {
        public Uri IconUri { get; set; }
        public bool IsEnabled { get; set; } = true;
        public string Text { get; set; }
        public event EventHandler Click;

        /// <summary>A tap raises Click, unless the button is disabled.</summary>
        internal void Tap()
        {
            if (IsEnabled) Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class StandardTileData
    {
        public string Title { get; set; }
        public Uri BackgroundImage { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    /// <summary>The start screen's tiles: those created in this run.</summary>
    public class ShellTile
    {
        static readonly List<ShellTile> tiles = new List<ShellTile>();

        public static IEnumerable<ShellTile> ActiveTiles => tiles;
        public Uri NavigationUri { get; private set; }

        public static void Create(Uri navigationUri, StandardTileData initialData)
        {
            tiles.Add(new ShellTile { NavigationUri = navigationUri });
            Console.WriteLine("Tile created: " + navigationUri + " \"" + initialData.Title + "\" " + initialData.BackgroundImage);
        }

        public void Delete() => tiles.Remove(this);
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; set; }
    }

    /// <summary>A launcher prints one line: its name and the fields the app set.</summary>
    public abstract class Launcher
    {
        public void Show() => Console.WriteLine(GetType().Name + ": " + string.Join(", ",
            GetType().GetProperties().Where(p => p.GetValue(this) != null).Select(p => p.Name + "=" + p.GetValue(this))));
    }

    public sealed class EmailComposeTask : Launcher
    {
        public string To { get; set; }
        public string Subject { get; set; }
    }

    public sealed class MarketplaceReviewTask : Launcher { }

    public sealed class MarketplaceDetailTask : Launcher
    {
        public string ContentIdentifier { get; set; }
    }

    public sealed class ShareLinkTask : Launcher
    {
        public string Title { get; set; }
        public Uri LinkUri { get; set; }
        public string Message { get; set; }
    }

    public sealed class GameInviteTask : Launcher
    {
        public event EventHandler<TaskEventArgs> Completed;
    }

    /// <summary>
    /// The app is deactivated and the host asks on the console for a photo's path. The answer raises Completed
    /// (OK with the file, or Cancel for an empty line or a missing file), then the page is navigated to again.
    /// When the phone tombstones the app meanwhile, the page is made again first and only a chooser that the new
    /// page made gets Completed.
    /// </summary>
    public sealed class PhotoChooserTask
    {
        static PhotoChooserTask latest;

        public PhotoChooserTask() => latest = this;

        public int PixelHeight { get; set; }
        public int PixelWidth { get; set; }
        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            var frame = PhoneApplicationFrame.Root;
            frame.Deactivate();
            Shell.PhoneApplicationService.Current.OnDeactivated();
            Console.WriteLine("Photo chooser: type a photo's path (an empty line cancels)");
            PhoneHost.Current.Ask(path =>
            {
                Shell.PhoneApplicationService.Current.OnActivated();
                var task = this;
                if (PhoneHost.TombstoneWhileChoosing)
                {
                    latest = null;
                    frame.Recreate();
                    task = latest;
                }
                var found = path.Length > 0 && File.Exists(path);
                task?.Completed?.Invoke(task, new PhotoResult
                {
                    TaskResult = found ? TaskResult.OK : TaskResult.Cancel,
                    ChosenPhoto = found ? File.OpenRead(path) : null
                });
                frame.Reactivate();
            });
        }
    }
}

namespace Microsoft.Devices
{
    public enum CameraType { Primary, FrontFacing }

    /// <summary>Device stand-in: both cameras are there, and neither gives frames. Open counts the cameras held.</summary>
    public class PhotoCamera : IDisposable
    {
        internal static int Open;

        public PhotoCamera(CameraType type) => Open++;

        public void Dispose() => Open--;

        public static bool IsCameraTypeSupported(CameraType type) => true;
    }

    public static class CameraButtons
    {
        public static event EventHandler<EventArgs> ShutterKeyPressed;

        internal static void PressShutterKey() => ShutterKeyPressed?.Invoke(null, EventArgs.Empty);
    }
}

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs { }
}

namespace Microsoft.Advertising.Mobile.UI
{
    /// <summary>Ad stand-in: shows no ads and raises no errors.</summary>
    public class AdControl : Control
    {
        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
        public event EventHandler<AdErrorEventArgs> ErrorOccurred;
    }
}
