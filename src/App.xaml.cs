using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace C3dKaleidoscope
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Gets the <see cref="ContentManager" /> for loading XNA Framework content.
        /// </summary>
        public ContentManager Content { get; private set; }

        /// <summary>
        /// Gets the <see cref="GameTimer" /> used as the time base for the XNA Framework's
        /// <see cref="FrameworkDispatcher" />.
        /// </summary>
        public GameTimer FrameworkDispatcherTimer { get; private set; }

        /// <summary>
        /// Gets the XNA Framework service container.
        /// </summary>
        public AppServiceProvider Services { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Game-specific initialization
            InitializeXnaApplication();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Disable the application idle detection by setting the UserIdleDetectionMode property of the
                // application's PhoneApplicationService object to Disabled.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Outside the debugger a failed navigation is ignored here and nothing is reported.
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // e.Handled is never set, so outside the debugger the exception still ends the
            // application.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The flag makes a second call a no-op, so the frame and its handlers are never
            // created twice.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is set only after the first navigation completes, which keeps the splash
            // screen up until a page can render.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        #region XNA Framework application initialization
        /// <summary>
        /// Runs after InitializeComponent, so ApplicationLifetimeObjects declared in App.xaml
        /// already exist when scanned here.
        /// </summary>
        private void InitializeXnaApplication()
        {
            // Create the services container
            Services = new AppServiceProvider();

            // Register IGraphicsDeviceService if set by the application constructor
            foreach (var obj in ApplicationLifetimeObjects)
            {
                // Every lifetime object implementing IGraphicsDeviceService is registered under
                // the same key; a second one makes AddService throw, because Dictionary.Add
                // rejects duplicate keys.
                if (obj is IGraphicsDeviceService)
                    Services.AddService(typeof(IGraphicsDeviceService), obj);
            }

            // Create the Content object
            Content = new ContentManager(Services, "Content");

            // Create FrameworkDispatcher
            FrameworkDispatcherTimer = new GameTimer();
            // XNA audio and input need FrameworkDispatcher.Update called regularly; a GameTimer
            // supplies that tick while Silverlight owns the main loop.
            FrameworkDispatcherTimer.FrameAction += FrameworkDispatcherFrameAction;
            FrameworkDispatcherTimer.Start();
        }

        private void FrameworkDispatcherFrameAction(object sender, EventArgs e)
        {
            FrameworkDispatcher.Update();
        }
        #endregion
    }

    // AppServiceProvider supplies services that are required by XNA Framework objects.
    public class AppServiceProvider : IServiceProvider
    {
        #region Private Fields

        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        #endregion

        #region Methods

        /// <summary>
        /// Adds a service to the service collection.
        /// </summary>
        /// <param name="serviceType">The service type.</param>
        /// <param name="service">The service object.</param>
        public void AddService(Type serviceType, object service)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");
            if (service == null)
                throw new ArgumentNullException("service");
            // Rejects a service whose runtime type cannot be cast to the key, so a later cast of
            // GetService's result cannot fail.
            if (!serviceType.IsAssignableFrom(service.GetType()))
                throw new ArgumentException("service does not match the specified serviceType");

            // Dictionary.Add throws ArgumentException when the type is already registered; call
            // RemoveService first to replace one.
            services.Add(serviceType, service);
        }

        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <returns>The service that was specified or null if not found.</returns>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");

            object service;
            // An unregistered type yields null rather than an exception, as IServiceProvider
            // callers expect.
            return services.TryGetValue(serviceType, out service) ? service : null;
        }

        /// <summary>
        /// Removes a service from the service collection.
        /// </summary>
        /// <param name="serviceType">The service type.</param>
        public void RemoveService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");

            // Removing a type that is not registered does nothing.
            services.Remove(serviceType);
        }
        #endregion
    }
}
