/*
 * Drives STAccelDriver's static API against a CustomDevice whose fields the tests set and read
 * directly, with no running app. The constructor opens the device as App does and fills the six
 * threshold and duration settings. Because all of this is static, each test starts by overwriting
 * it, and Dispose stops any polling loop a test started. Expected device values come from dividing
 * a threshold by the model's sensitivity and multiplying a duration by the 400 Hz that the
 * device's CTRL_REG1 reports.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Custom;
using Xunit;

namespace HDDFreeFallProtection.Tests
{
    /// <summary>
    /// The driver layer as App and FreeFallPage use it, against the free-fall driver's stand-in
    /// (a LIS3DH at +/-2 g and 400 Hz).
    /// </summary>
    public class STAccelDriverTests : IDisposable
    {
        /// <summary>
        /// This is the same object the driver sends its IOCTLs to, so field changes made here are
        /// what the driver reads.
        /// </summary>
        readonly CustomDevice device;

        public STAccelDriverTests()
        {
            // As App does once the device watcher has found the accelerometer.
            STAccelDriver.SetDeviceID("stand-in accelerometer");
            // Blocking on Result cannot stall, since FromIdAsync returns an already completed
            // task.
            STAccelDriver.STDevice = CustomDevice.FromIdAsync(STAccelDriver.GetDeviceID(), DeviceAccessMode.ReadWrite,
                DeviceSharingMode.Shared).Result;
            device = STAccelDriver.STDevice;
            // The helper's defaults, as App stores them from its reply.
            STAccelDriver.Th_LOW_mg = 120;
            STAccelDriver.Th_MEDIUM_mg = 290;
            STAccelDriver.Th_HIGH_mg = 380;
            STAccelDriver.Dur_LOW_ms = 40;
            STAccelDriver.Dur_MEDIUM_ms = 15;
            STAccelDriver.Dur_HIGH_ms = 6;
        }

        public void Dispose()
        {
            // This runs even for tests that never started polling.
            STAccelDriver.EndFFEventAsync();
        }

        static void Eventually(Func<bool> condition)
        {
            // Set_FFParams and Set_FFDuration are not awaited, so the device is polled for up to 5
            // s until their writes land.
            Assert.True(SpinWait.SpinUntil(condition, 5000));
        }

        [Fact]
        public void StartUp_TurnsTheSettingsIntoCounts_AndSensitivityReachesTheDevice()
        {
            STAccelDriver.FFStatus = false;

            // The device starts enabled. Setting FFStatus false beforehand makes the state read at
            // start-up visible.
            Assert.True(STAccelDriver.InitSTAccelDriverStatus());
            Assert.True(STAccelDriver.FFStatus);

            // 380 mg / 15.625 mg and 6 ms * 400 Hz, truncated.
            STAccelDriver.Set_FFParams("SensitivityHIGH");
            Eventually(() => device.Threshold == 24 && device.Duration == 2);
            // 120 mg / 15.625 mg and 40 ms * 400 Hz.
            STAccelDriver.Set_FFParams("SensitivityLOW");
            Eventually(() => device.Threshold == 7 && device.Duration == 16);
        }

        [Fact]
        public void StartUp_WithAModelTheTablesDontKnow_FailsWithoutReadingTheState()
        {
            // The range lookup returns 0 for model 0x08. The device is disabled while FFStatus is
            // true, so if the state were read anyway, FFStatus would turn false.
            device.Model = 0x08;
            device.Enabled = false;
            STAccelDriver.FFStatus = true;

            Assert.False(STAccelDriver.InitSTAccelDriverStatus());
            // FFStatus is still true, which proves the enabled state was never requested after the
            // failed range lookup.
            Assert.True(STAccelDriver.FFStatus);
        }

        [Fact]
        public async Task ThresholdAndDuration_AreCappedAt127()
        {
            // Both values exceed 127, and the device stores whatever byte it receives. Reading
            // back 127 therefore shows the driver caps them before sending.
            await STAccelDriver.SetFFThresholdAsync(200);
            await STAccelDriver.SetFFDurationAsync(128);

            Assert.Equal(127, await STAccelDriver.GetFFThresholdAsync());
            Assert.Equal(127, await STAccelDriver.GetFFDurationAsync());
        }

        [Fact]
        public async Task SetFFStatus_SwitchesTheDeviceAndFFStatus()
        {
            await STAccelDriver.SetFFStatusAsync(false);
            Assert.False(device.Enabled);
            Assert.False(STAccelDriver.FFStatus);

            await STAccelDriver.SetFFStatusAsync(true);
            Assert.True(device.Enabled);
            Assert.True(STAccelDriver.FFStatus);
        }

        [Fact]
        public void SetFFDuration_LeavesTheThresholdAlone()
        {
            STAccelDriver.InitSTAccelDriverStatus();
            // A threshold that no level produces, so if it stays at 50 after the call, only the
            // duration was sent.
            device.Threshold = 50;

            STAccelDriver.Set_FFDuration("SensitivityLOW");

            // 40 ms * 400 Hz / 1000 = 16.
            Eventually(() => device.Duration == 16);
            Assert.Equal(50, device.Threshold);
        }

        [Fact]
        public void RunFFEvent_ReportsTheParkedDisk_UntilEndFFEventStopsThePolling()
        {
            STAccelDriver.RunFFEventAsync();

            device.Parked = true;
            // The device answers 2 when parked and 1 when idle; FFEvent shows these as 3 and 2.
            Eventually(() => STAccelDriver.FFEvent == 3);
            device.Parked = false;
            Eventually(() => STAccelDriver.FFEvent == 2);

            STAccelDriver.EndFFEventAsync();
            // The device's wait returns within 50 ms, so 200 ms is enough for the loop to stop. If
            // FFEvent stays 2 after parking again, no poll ran after EndFFEventAsync.
            Thread.Sleep(200);
            device.Parked = true;
            Thread.Sleep(200);
            Assert.Equal(2, STAccelDriver.FFEvent);
        }
    }
}
