/*
 * Drives app startup as a polling state machine. The constructor launches the full-trust helper
 * and starts a device watcher. An app-service connection arriving through OnBackgroundActivated
 * triggers a request for six threshold and duration values. The watcher callbacks store the
 * accelerometer's ID and open it. A 200 ms thread-pool timer started in OnLaunched then
 * initialises the driver once the values have arrived and the device is ready, and navigates to
 * FreeFallPage. Every step reports failure through the shared static flags and errorMessage, which
 * the same timer turns into an error dialog, as does a 20 second timeout.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.Core;
using Windows.Devices.Enumeration;
using Windows.Devices.Custom;
using Windows.Foundation.Collections;
using Windows.System.Threading;
using Windows.UI.Core;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Core.Preview;

namespace HDDFreeFallProtection
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    sealed partial class App : Application
    {
        /// <summary>
        /// Static so the watcher outlives the constructor's call and can be stopped from the
        /// enumeration-completed callback.
        /// </summary>
        private static DeviceWatcher deviceWatcher;
        private AppServiceConnection connection;
        /// <summary>
        /// Held for the lifetime of the app-service connection and completed only when the
        /// background task is cancelled, which keeps the connection open meanwhile.
        /// </summary>
        private BackgroundTaskDeferral appServiceDeferral;

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            this.InitializeComponent();
            this.Suspending += OnSuspending;
            this.Resuming += OnResuming;
            //open AppService Connection
            AppServiceConnected += App_AppServiceConnected;

            // The launch task is discarded and not awaited, so the constructor continues straight
            // on to start device enumeration in parallel with the helper's startup.
            _ = Windows.ApplicationModel.FullTrustProcessLauncher.LaunchFullTrustProcessForCurrentAppAsync();
            StartDeviceWatcher();
        }

        private static string errorMessage = "";
        /// <summary>
        /// These flags are written from watcher callbacks, the thread-pool task in getParameters
        /// and the timer thread, and read by the timer. Volatile makes each write visible to the
        /// next tick without locking.
        /// </summary>
        private static volatile bool deviceEnumeration_Completed = false;
        private static volatile bool initSTAccelDriver_Completed = false;
        private static volatile bool regKeysQuery_Completed = false;
        private static volatile bool forceExit = false;
        private static volatile bool deviceFound = false;
        private static readonly int timerPeriod_msec = 200;
        /// <summary>
        /// With the 200 ms period this gives 20000 / 200 = 100 timer ticks before the timeout error
        /// is raised.
        /// </summary>
        private static readonly int TIMEOUT_MSEC = 20000;    //20sec
        private static int timerCounter = 0;

        /// <summary>
        /// getParameters reads the connection through this property on the current App instance.
        /// </summary>
        public AppServiceConnection DatabaseServiceConnection { get => connection; }
        public event EventHandler AppServiceConnected;

        /// <summary>
        /// Invoked when application execution is being activated through a background trigger, such as when
        /// an app service is activated.
        /// </summary>
        /// <param name="args">Details about the background activation request.</param>
        protected override void OnBackgroundActivated(BackgroundActivatedEventArgs args)
        {
            if (args.TaskInstance.TriggerDetails is AppServiceTriggerDetails details)
            {
                appServiceDeferral = args.TaskInstance.GetDeferral();
                args.TaskInstance.Canceled += OnTaskCanceled;

                // Any trigger other than an app-service one is ignored and takes no deferral.
                if (args.TaskInstance.TriggerDetails is AppServiceTriggerDetails appService)
                {
                    connection = appService.AppServiceConnection;
                    // Raises the event with null args, which runs App_AppServiceConnected and
                    // sends the registry query.
                    AppServiceConnected?.Invoke(this, null);
                }
            }
        }
        private void OnTaskCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            if (appServiceDeferral != null)
            {
                //Complete the service deferral
                appServiceDeferral.Complete();
            }
        }


        // get Connection in Background Task
        private void App_AppServiceConnected(object sender, EventArgs e)
        {
            // The query runs on the thread pool so the activation handler returns at once. The
            // task is discarded, so an exception inside it is not observed and the timeout path
            // then ends startup.
            _ = Task.Run(async () =>
            {
                await getParameters();
            });                
        }
        private async Task getParameters()
        {           
            // A null connection means activation never delivered one, and startup is failed with
            // the service error.
            if (DatabaseServiceConnection != null)
            {

                //Create a message for the AppService
                var message = new ValueSet();

                message.Add("request", "RunRegKeysQuery");

                //Send the message and wait for a response
                var Response = await DatabaseServiceConnection.SendMessageAsync(message);

                //Get the response
                if (Response.Status == AppServiceResponseStatus.Success)
                {
                    // The helper must reply with all six keys, each holding a ushort. The casts
                    // unbox the values, so a missing key or another numeric type throws before
                    // regKeysQuery_Completed is set.
                    STAccelDriver.Th_LOW_mg = (ushort)Response.Message["ThresLOW_mg"];
                    STAccelDriver.Th_MEDIUM_mg = (ushort)Response.Message["ThresMEDIUM_mg"];
                    STAccelDriver.Th_HIGH_mg = (ushort)Response.Message["ThresHIGH_mg"];
                    STAccelDriver.Dur_LOW_ms = (ushort)Response.Message["DurLOW_ms"];
                    STAccelDriver.Dur_MEDIUM_ms = (ushort)Response.Message["DurMEDIUM_ms"];
                    STAccelDriver.Dur_HIGH_ms = (ushort)Response.Message["DurHIGH_ms"];
                    // Set only after all six values are stored, because the timer reads this flag
                    // as permission to initialise the driver with them.
                    regKeysQuery_Completed = true;
                }
                else
                {
                    errorMessage = Utils.regKeysQueryResultErrorString;
                    forceExit = true;
                }
            }
            else
            {
                errorMessage = Utils.regKeysQueryServiceErrorString;
                forceExit = true;
            }
        }

        /// <summary>
        /// Invoked when the application is launched normally by the end user.  Other entry points
        /// will be used such as when the application is launched to open a specific file.
        /// </summary>
        /// <param name="e">Details about the launch request and process.</param>
        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            Frame rootFrame = Window.Current.Content as Frame;

            // Do not repeat app initialization when the Window already has content,
            // just ensure that the window is active
            Utils.InitTitleBar();
            // Title bar and window size are applied on every launch, including when the window
            // already has content.
            Utils.InitWindowSize();                

            if (rootFrame == null)
            {
                // Create a Frame to act as the navigation context and navigate to the first page
                rootFrame = new Frame();

                rootFrame.NavigationFailed += OnNavigationFailed;

                // Place the frame in the current Window
                Window.Current.Content = rootFrame;
            }

            // A prelaunched app skips the startup sequence and window activation until a real
            // launch.
            if (e.PrelaunchActivated == false)
            {
                // The timer is created only when the frame has no page yet, so a repeated launch
                // does not start a second startup sequence.
                if (rootFrame.Content == null)
                {
                    //should WaitForConnection (mandatory to get result)

                    ThreadPoolTimer PeriodicTimer = ThreadPoolTimer.CreatePeriodicTimer(
                        (timer) =>
                        {
                            // Checked first on every tick, so any error reported by any step wins
                            // over progress made in the same tick.
                            if (forceExit)
                            {
                                timer.Cancel();
                                // The dialog is marshalled to the UI thread because this callback
                                // runs on a thread-pool thread.
                                _ = Task.Run(async () =>
                                {
                                    await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
                                    CoreDispatcherPriority.Normal,
                                    () => { Utils.ShowDialog("Error", errorMessage, true); });
                                });
                            }
                            else
                            {
                                // Driver setup waits for the helper's values. Device enumeration
                                // finishing earlier just leaves its flag set until then.
                                if (regKeysQuery_Completed)
                                {
                                    if (deviceEnumeration_Completed == true)
                                    {
                                        // Cleared before the call so InitSTAccelDriver runs
                                        // exactly once. A later tick then sees
                                        // initSTAccelDriver_Completed and navigates.
                                        deviceEnumeration_Completed = false;
                                        InitSTAccelDriver();
                                    }
                                    else if (initSTAccelDriver_Completed)
                                    {
                                        timer.Cancel();
                                        ShowFreeFallPage(rootFrame);
                                    }
                                }
                            }
                            // The counter grows on every tick, including ticks after success or
                            // error in which the timer was just cancelled.
                            timerCounter = timerCounter + 1;
                            if (timerCounter >= (TIMEOUT_MSEC / timerPeriod_msec))
                            {
                                errorMessage = Utils.errorTimeoutString;
                                forceExit = true;
                            }
                        },
                        TimeSpan.FromMilliseconds(timerPeriod_msec));
                    
                }
                // Ensure the current window is active
                Window.Current.Activate();
            }
        }

        /// <summary>
        /// Invoked when Navigation to a certain page fails
        /// </summary>
        /// <param name="sender">The Frame which failed navigation</param>
        /// <param name="e">Details about the navigation failure</param>
        void OnNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            throw new Exception("Failed to load Page " + e.SourcePageType.FullName);
        }

        /// <summary>
        /// Invoked when application execution is being suspended.  Application state is saved
        /// without knowing whether the application will be terminated or resumed with the contents
        /// of memory still intact.
        /// </summary>
        /// <param name="sender">The source of the suspend request.</param>
        /// <param name="e">Details about the suspend request.</param>
        private void OnSuspending(object sender, SuspendingEventArgs e)
        {
            // The call is not awaited, so the deferral completes right after it starts.
            STAccelDriver.EndFFEventAsync();
            var deferral = e.SuspendingOperation.GetDeferral();
            deferral.Complete();
        }

        /// <summary>
        /// Invoked when application execution is being resumed.  Application state is 
        /// restored from memory
        /// </summary>
        /// <param name="sender">The source of the resume request.</param>
        /// <param name="e">Details about the resume request.</param>
        private void OnResuming(object sender, object e)
        {
            STAccelDriver.RunFFEventAsync();
        }

        private void DeviceAdded(DeviceWatcher sender, DeviceInformation devInterface)
        {
            // Each device found overwrites the stored ID, so with several matching devices the
            // last one reported is used.
            STAccelDriver.SetDeviceID(devInterface.Id);
            deviceFound = true;
        }

        /// <summary>
        /// Runs once the watcher has reported every device that was present when enumeration began.
        /// </summary>
        private async void DeviceEnumerationCompletedAsync(DeviceWatcher sender, object e)
        {
            // Stopped first so that later device arrivals cannot change the stored ID after it has
            // been opened.
            StopDeviceWatcher();
            if (deviceFound == false)
            {
                errorMessage = Utils.deviceNotFoundString;
                forceExit = true;
            }
            else
            {
                try
                {
                    // Opened read-write in shared mode. Any exception from the open is mapped to
                    // the generic device error.
                    STAccelDriver.STDevice = await CustomDevice.FromIdAsync(STAccelDriver.GetDeviceID(), DeviceAccessMode.ReadWrite,
                        DeviceSharingMode.Shared);
                }
                catch
                {
                    errorMessage = Utils.deviceErrorString;
                    forceExit = true;
                }
            }
            // Set on every path and only after the open has finished, so the timer never
            // initialises the driver before STDevice is assigned. On failure forceExit, checked
            // first, ends startup instead.
            deviceEnumeration_Completed = true;
        }

        /// <summary>
        /// Called from the timer thread. Any exception from the driver initialisation becomes the
        /// driver error shown by the next tick.
        /// </summary>
        private void InitSTAccelDriver()
        {
            try
            {
                STAccelDriver.InitSTAccelDriverStatus();                       
                initSTAccelDriver_Completed = true;
            }
            catch
            {
                errorMessage = Utils.driverErrorString;
                forceExit = true;
            }
        }

        private void StartDeviceWatcher()
        {            
            // The selector limits enumeration to custom devices exposing the driver's interface
            // GUID.
            deviceWatcher = DeviceInformation.CreateWatcher(CustomDevice.GetDeviceSelector(STAccelDriver.DeviceInterfaceGuid));
            deviceWatcher.Added += DeviceAdded;
            // Handlers are attached before Start so that no Added or EnumerationCompleted event is
            // missed.
            deviceWatcher.EnumerationCompleted += DeviceEnumerationCompletedAsync;
            deviceWatcher.Start();
        }

        private void StopDeviceWatcher()
        {
            deviceWatcher.Stop();
        }

        private async void ShowFreeFallPage(Frame rootFrame)
        {
            // Navigation must happen on the UI thread, while this is called from the thread-pool
            // timer.
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
            CoreDispatcherPriority.Normal,
            () =>
            {                
                rootFrame.Navigate(typeof(FreeFallPage));
                Window.Current.Activate();
            });            
        }
    }


    /// <summary>
    /// Fixed opaque colours for the title bar, with a white background.
    /// </summary>
    class MyColors
    {
        public static readonly Color Color_TitleBar_Foreground = Color.FromArgb(255, 0x4E, 0x4F, 0x50);
        public static readonly Color Color_TitleBar_Background = Color.FromArgb(255, 255, 255, 255);
    }
}
