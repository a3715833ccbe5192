/*
 * Drives the drop-protection settings page. At construction InitGUI reads the driver's on/pause
 * state and the stored sensitivity, sets the radio buttons, slider and status images, and starts
 * or stops a shared 100 ms DispatcherTimer. Each tick compares STAccelDriver.FFEvent with the last
 * value acted on and does work only when it changes: while the value is 3 it shows the warning
 * image and locks both radio buttons, otherwise it restores Utils.Current_Status and unlocks them.
 * The click handlers record the new status in Utils.Current_Status, save it through the driver,
 * and start or stop both the driver's event loop and the timer. Slider moves become a sensitivity
 * name that is saved and passed to the driver.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace HDDFreeFallProtection {

    public sealed partial class FreeFallPage : Page {

        /// <summary>
        /// Only the value 0 lets InitGUI set the radio buttons, driver loop and timer from the
        /// driver state.
        /// </summary>
        private static readonly int GUI_BUTTONS = 0;
        /// <summary>
        /// Number of slider stops, 2 or 3. It picks the branches in both InitGUI and
        /// SliderSensitivity_ValueChanged, so the two must agree. At 2 the medium label is hidden.
        /// </summary>
        private static readonly int GUI_SENSITIVITIES = 2;

        /// <summary>
        /// Last FFEvent the tick acted on. Because it is static, it keeps its value when the page
        /// is created again. Starting at 2 means a first reading of 2 causes no redraw.
        /// </summary>
        private static int FFEvent_old = 2;

        /// <summary>
        /// Static, so every instance of the page shares this one timer.
        /// </summary>
        private static DispatcherTimer FFP_Timer = new DispatcherTimer();
        private static int FFP_TimerValue = 100; // miliseconds

        public FreeFallPage() {
            this.InitializeComponent();

            FFP_Timer.Tick += FFP_TimerElapseEvent;
            // Fires every FFP_TimerValue milliseconds; 100 gives ten checks a second.
            FFP_Timer.Interval = new TimeSpan(0, 0, 0, 0, FFP_TimerValue);

            InitGUI();
        }

        /// <summary>
        /// Detaches this page from the shared timer, so a page created later handles its ticks alone.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e) {
            FFP_Timer.Tick -= FFP_TimerElapseEvent;
        }

        /// <summary>
        /// Edge-triggered: the UI changes only when FFEvent differs from FFEvent_old, so ticks with
        /// no change do no UI work.
        /// </summary>
        private void FFP_TimerElapseEvent(Object sender, Object e) {

            if (STAccelDriver.FFEvent != FFEvent_old) {
                // 3 is the only value that shows the parked image and locks the choice. Any other
                // value is treated as the fall being over.
                if (STAccelDriver.FFEvent == 3) {
                    SetImageStatus("Warning");
                    Task.Run(async () => {
                        await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => {
                            this.radioButtonEnable.IsEnabled = false;
                            this.radioButtonTempDisable.IsEnabled = false;
                        });
                    });
                }
                else {
                    // Returns to the status the user last chose, since the click handlers keep
                    // Utils.Current_Status current.
                    SetImageStatus(Utils.Current_Status);
                    Task.Run(async () => {
                        await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => {
                            this.radioButtonEnable.IsEnabled = true;
                            this.radioButtonTempDisable.IsEnabled = true;
                        });
                    });
                }
                // Recorded after the UI work is queued, so each change of value is handled once.
                FFEvent_old = STAccelDriver.FFEvent;
            }
        }

        /// <summary>
        /// Sets both buttons explicitly instead of relying on the shared group, so the pair always
        /// matches the arguments.
        /// </summary>
        private async void SetRadioButtonStatus(Boolean RB_Enable, Boolean RB_TempDis) {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => {

                if (RB_Enable) {
                    this.radioButtonEnable.IsChecked = true;
                }
                else {
                    this.radioButtonEnable.IsChecked = false;
                }

                if (RB_TempDis) {
                    this.radioButtonTempDisable.IsChecked = true;
                }
                else {
                    this.radioButtonTempDisable.IsChecked = false;
                }
            });
        }

        /// <summary>
        /// Each known name shows exactly one disk image and one status icon. Any other string
        /// leaves every image as it was.
        /// </summary>
        private async void SetImageStatus(String status) {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => {

                if (status.Equals("Enable")) {
                    imageHdd_NotParked.Visibility = Visibility.Visible;
                    imageHdd_Parked.Visibility = Visibility.Collapsed;
                    imageStatus_Enable.Visibility = Visibility.Visible;
                    imageStatus_TempDis.Visibility = Visibility.Collapsed;
                    imageStatus_Warning.Visibility = Visibility.Collapsed;
                }
                else if (status.Equals("TempDisable")) {
                    imageHdd_NotParked.Visibility = Visibility.Visible;
                    imageHdd_Parked.Visibility = Visibility.Collapsed;
                    imageStatus_Enable.Visibility = Visibility.Collapsed;
                    imageStatus_TempDis.Visibility = Visibility.Visible;
                    imageStatus_Warning.Visibility = Visibility.Collapsed;
                }
                else if (status.Equals("Warning")) {
                    imageHdd_NotParked.Visibility = Visibility.Collapsed;
                    imageHdd_Parked.Visibility = Visibility.Visible;
                    imageStatus_Enable.Visibility = Visibility.Collapsed;
                    imageStatus_TempDis.Visibility = Visibility.Collapsed;
                    imageStatus_Warning.Visibility = Visibility.Visible;
                }
            });
        }

        public void InitGUI() {

            // FFStatus true means protection is on, so the driver's event loop and the timer run.
            // Otherwise both are stopped and no warning can appear.
            if (GUI_BUTTONS == 0) {
                if (STAccelDriver.FFStatus) //Enable
                {
                    Utils.Init_Status = "Enable";
                    SetRadioButtonStatus(true, false);
                    STAccelDriver.RunFFEventAsync();
                    FFP_Timer.Start();
                }
                else if (!STAccelDriver.FFStatus) //TempDisable
                {
                    Utils.Init_Status = "TempDisable";
                    SetRadioButtonStatus(false, true);
                    STAccelDriver.EndFFEventAsync();
                    FFP_Timer.Stop();
                }
            }

            // Sensitivity Slider
            String SensitivityLevel = Utils.GetSensitivityLevel();
            // Sends the stored level to the driver before the slider shows it, so the driver and
            // the page start out in agreement.
            STAccelDriver.Set_FFParams(SensitivityLevel);

            switch (GUI_SENSITIVITIES) {
                case 2:
                    sliderSensitivity.Minimum = 1.0;
                    sliderSensitivity.Maximum = 2.0;

                    textBlockLowSensitivity.Visibility = Visibility.Visible;
                    textBlockMediumSensitivity.Visibility = Visibility.Collapsed;
                    textBlockHighSensitivity.Visibility = Visibility.Visible;
                    // Two-stop layout: 1.0 is high and 2.0 is low. A stored SensitivityMEDIUM
                    // matches neither case and leaves the slider value untouched.
                    switch (SensitivityLevel) {
                        case "SensitivityHIGH":
                            sliderSensitivity.Value = 1.0;
                            break;
                        case "SensitivityLOW":
                            sliderSensitivity.Value = 2.0;
                            break;
                    }
                    break;
                case 3:
                    sliderSensitivity.Minimum = 1.0;
                    sliderSensitivity.Maximum = 3.0;

                    textBlockLowSensitivity.Visibility = Visibility.Visible;
                    textBlockMediumSensitivity.Visibility = Visibility.Visible;
                    textBlockHighSensitivity.Visibility = Visibility.Visible;
                    // Three-stop layout: 1.0 is high, 2.0 is medium and 3.0 is low.
                    switch (SensitivityLevel) {
                        case "SensitivityHIGH":
                            sliderSensitivity.Value = 1.0;
                            break;
                        case "SensitivityMEDIUM":
                            sliderSensitivity.Value = 2.0;
                            break;
                        case "SensitivityLOW":
                            sliderSensitivity.Value = 3.0;
                            break;
                    }
                    break;
            }
            // Subscribed only after the initial value is set, so loading the stored level does not
            // save it back or call the driver a second time.
            sliderSensitivity.ValueChanged += SliderSensitivity_ValueChanged;

            //Set current status to init status
            Utils.Current_Status = Utils.Init_Status;
            // Current_Status is copied from Init_Status first, because the tick handler restores
            // this value when a fall ends.
            SetImageStatus(Utils.Current_Status);
            InitLabels();
        }

        private void InitLabels() {

            this.radioButtonEnable.Content = Utils.stringEnable;
            this.radioButtonTempDisable.Content = Utils.stringTempDisable;
            textBlockVerLabel.Text = Utils.stringVersion;
            textBlockSensitivityLabel.Text = Utils.stringSensitivity;
            textBlockLowSensitivity.Text = Utils.stringSensitivityLow;
            textBlockMediumSensitivity.Text = Utils.stringSensitivityMedium;
            textBlockHighSensitivity.Text = Utils.stringSensitivityHigh;

            // Shows all four parts of the package version, for example 1.4.0.0.
            var version = Package.Current.Id.Version;
            textBlockVerNumber.Text = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }

        /// <summary>
        /// The image and Current_Status are set first. Saving the choice runs on the thread pool
        /// without being awaited. The driver loop and the timer are then started so that falls are
        /// reported again.
        /// </summary>
        private void RadioButtonEnable_Click(Object sender, RoutedEventArgs e) {
            SetImageStatus("Enable");
            Utils.Current_Status = "Enable";
            Task.Run(async () => { await STAccelDriver.SetFFStatusAsync(true); });

            STAccelDriver.RunFFEventAsync();
            FFP_Timer.Start();
        }

        /// <summary>
        /// Mirrors the enable handler: stopping the driver loop and the timer means no warning
        /// appears while protection is paused.
        /// </summary>
        private void RadioButtonTempDisable_Click(Object sender, RoutedEventArgs e) {
            SetImageStatus("TempDisable");
            Utils.Current_Status = "TempDisable";
            Task.Run(async () => { await STAccelDriver.SetFFStatusAsync(false); });
            STAccelDriver.EndFFEventAsync();
            FFP_Timer.Stop();
        }

        /// <summary>
        /// Keeps the status panel 340 pixels from the left unless the frame is narrower than
        /// Utils.MINIMUM_WIDTH, in which case it moves left by the shortfall. For example, a frame
        /// 100 pixels too narrow gives a left margin of 240.
        /// </summary>
        private void Page_SizeChanged(Object sender, SizeChangedEventArgs e) {
            Double screenWidth = ((Frame)Window.Current.Content).ActualWidth;
            if (screenWidth < Utils.MINIMUM_WIDTH) {
                Double diffWidth = Utils.MINIMUM_WIDTH - screenWidth;
                relativePanelStatus.Margin = new Thickness(340.0 - diffWidth, 90.0, 0.0, 0.0);
            }
            else {
                relativePanelStatus.Margin = new Thickness(340.0, 90.0, 0.0, 0.0);
            }
        }

        /// <summary>
        /// Reads the slider instead of e.NewValue and maps it back with the same table InitGUI
        /// uses. In two-stop mode, moving to 2.0 saves and applies SensitivityLOW. A value that is
        /// not on a stop matches no case and changes nothing.
        /// </summary>
        private void SliderSensitivity_ValueChanged(Object sender, RangeBaseValueChangedEventArgs e) {
            Double SensValue = sliderSensitivity.Value;
            switch (GUI_SENSITIVITIES) {
                case 2:
                    switch (SensValue) {
                        case 1.0:
                            Utils.SetSensitivityLevel("SensitivityHIGH");
                            STAccelDriver.Set_FFParams("SensitivityHIGH");
                            break;
                        case 2.0:
                            Utils.SetSensitivityLevel("SensitivityLOW");
                            STAccelDriver.Set_FFParams("SensitivityLOW");
                            break;
                    }
                    break;
                case 3:
                    switch (SensValue) {
                        case 1.0:
                            Utils.SetSensitivityLevel("SensitivityHIGH");
                            STAccelDriver.Set_FFParams("SensitivityHIGH");
                            break;
                        case 2.0:
                            Utils.SetSensitivityLevel("SensitivityMEDIUM");
                            STAccelDriver.Set_FFParams("SensitivityMEDIUM");
                            break;
                        case 3.0:
                            Utils.SetSensitivityLevel("SensitivityLOW");
                            STAccelDriver.Set_FFParams("SensitivityLOW");
                            break;
                    }
                    break;
            }
        }
    }
}
