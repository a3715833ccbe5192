/*
 * Wraps the motion-sensor driver behind a static class that sends buffered IOCTLs through one
 * CustomDevice handle. The caller assigns STDevice and the millisecond/milli-g fields, then calls
 * InitSTAccelDriverStatus. That method reads the sensor model, range and data-rate register,
 * converts each sensitivity level into device counts and caches whether protection is on.
 * Set_FFParams and Set_FFDuration later push those cached counts to the driver. RunFFEventAsync
 * polls the parking state into FFEvent until EndFFEventAsync clears the shared polling flag.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;

using Windows.Foundation.Metadata;
using Windows.Storage;
using Windows.Devices.Custom;

namespace HDDFreeFallProtection
{
    static class STAccelDriver
    {
        /// <summary>
        /// Raw values the state IOCTL returns in its first byte; RunFFEventAsync maps them onto
        /// FFEvent.
        /// </summary>
        private static readonly int FREEFALL_HDD_STATE_NOT_PARKED = 1;        //DeviceHDD free-fall state: idle
        private static readonly int FREEFALL_HDD_STATE_PARKED = 2;            //DeviceHDD free-fall state: free-fall

        /// <summary>
        /// Volatile so that a clear from EndFFEventAsync on another thread is seen by the polling
        /// loop on its next pass.
        /// </summary>
        private static volatile bool pollingDriver = false;                   //Device polling
        public static readonly Guid DeviceInterfaceGuid = new Guid("75766A42-598E-4601-908B-088839F4A465");
        private static readonly UInt16 DeviceType = 40000;                    //Custom DeviceHDD protection
        /// <summary>
        /// Every IOCTL method dereferences this, so it must be opened and assigned before
        /// InitSTAccelDriverStatus or any other call.
        /// </summary>
        public static CustomDevice STDevice = null;                           //DeviceHDD custom IO controller
        private static string STDevice_ID = "";                               //DeviceHDD ID

        //Accelerometer parameters
        private static int AccModel = 0;
        private static int AccRange = 0;
        /// <summary>
        /// Raw CTRL_REG1 byte, kept so SensorsConstants can turn it into a sampling frequency.
        /// </summary>
        private static int AccOdrReg = 0;
        private static double AccSensitivityTHS = 0;
        /// <summary>
        /// Samples per second, since milliseconds times this over 1000 gives sample counts.
        /// </summary>
        private static double AccOdrFreq = 0;                // ctrl reg1

        //FF parameters in Engineering Units
        public static int Th_LOW_mg = 0;
        public static int Th_MEDIUM_mg = 0;
        public static int Th_HIGH_mg = 0;

        public static int Dur_LOW_ms = 0;
        public static int Dur_MEDIUM_ms = 0;
        public static int Dur_HIGH_ms = 0;

        //FF parameters in Hardware (device) values
        private static int Th_LOW_lsb = 0;
        private static int Th_MEDIUM_lsb = 0;
        private static int Th_HIGH_lsb = 0;
        private static int Dur_LOW_lsb = 0;
        private static int Dur_MEDIUM_lsb = 0;
        private static int Dur_HIGH_lsb = 0;

        public static volatile bool FFStatus = false;
        /// <summary>
        /// Written only by RunFFEventAsync; it keeps its last value when the driver reports any
        /// other state.
        /// </summary>
        public static volatile int FFEvent = 2;                    //Free fall system: 3=Free fall happens, 2=Free fall is over

        //Global methods
        public static void SetDeviceID(string devID) { STDevice_ID = devID; }
        public static string GetDeviceID() { return STDevice_ID; }

        /// <summary>
        /// Check if the device supports Free Fall capability. 
        /// </summary>
        public static bool InitSTAccelDriverStatus()
        {
            // Stays false when the model or range read back is zero or negative, and in that case
            // no counts are computed and FFStatus is not read.
            bool retVal = false;

            // The model must be read first, because GetAccRangeAsync passes AccModel to
            // SensorsConstants when decoding the range.
            AccModel = Get_AccModel();
            AccRange = Get_AccRange();
            AccOdrReg = Get_OdrRegValue();
            
            if ((AccModel > 0) && (AccRange > 0))
            {
                retVal = true;

                AccSensitivityTHS = SensorsConstants.Get_AccSensThres(AccModel, AccRange);
                AccOdrFreq = SensorsConstants.Get_AccODRfreq(AccModel, AccOdrReg);

                // Casting to int truncates. For example, 300 mg at 16 mg per count gives 18
                // counts.
                Th_HIGH_lsb = (int)(Th_HIGH_mg / AccSensitivityTHS);
                // For example, 50 ms at 400 Hz gives 50 * 400 / 1000 = 20 samples. A fractional
                // result is truncated toward zero.
                Dur_HIGH_lsb = (int)(Dur_HIGH_ms * AccOdrFreq / 1000.0);

                Th_MEDIUM_lsb = (int)(Th_MEDIUM_mg / AccSensitivityTHS);
                Dur_MEDIUM_lsb = (int)(Dur_MEDIUM_ms * AccOdrFreq / 1000.0);

                Th_LOW_lsb = (int)(Th_LOW_mg / AccSensitivityTHS);
                Dur_LOW_lsb = (int)(Dur_LOW_ms * AccOdrFreq / 1000.0);

                // Blocks the caller until the driver answers. Running the await on the thread pool
                // keeps .Result from waiting on the calling thread's context, and driver errors
                // surface as an AggregateException.
                FFStatus = Task.Run(async () => { return await GetFFStatusAsync(); }).Result;
            }

            return retVal;
        }

        /// <summary>
        /// Set Free Fall threshold and duration. 
        /// </summary>
        public static void Set_FFParams(string sensitivity)
        {
            // Each write starts on its own pool task and is not awaited. The method returns before
            // the driver has received either value, and the two writes have no fixed order. An
            // unrecognised string sends nothing.
            switch (sensitivity)
            {
                case "SensitivityHIGH":
                    Task.Run(async () => { await SetFFThresholdAsync(Th_HIGH_lsb); });
                    Task.Run(async () => { await SetFFDurationAsync(Dur_HIGH_lsb); });
                    break;

                case "SensitivityMEDIUM":
                    Task.Run(async () => { await SetFFThresholdAsync(Th_MEDIUM_lsb); });
                    Task.Run(async () => { await SetFFDurationAsync(Dur_MEDIUM_lsb); });
                    break;

                case "SensitivityLOW":
                    Task.Run(async () => { await SetFFThresholdAsync(Th_LOW_lsb); });
                    Task.Run(async () => { await SetFFDurationAsync(Dur_LOW_lsb); });
                    break;
            }
        }

        /// <summary>
        /// Set Free Fall duration. 
        /// </summary>
        public static void Set_FFDuration(string sensitivity)
        {
            // Same fire-and-forget pattern as Set_FFParams, but only the duration is sent and the
            // threshold the driver holds is left as it was.
            switch (sensitivity)
            {
                case "SensitivityHIGH":
                    Task.Run(async () => { await SetFFDurationAsync(Dur_HIGH_lsb); });
                    break;

                case "SensitivityMEDIUM":
                    Task.Run(async () => { await SetFFDurationAsync(Dur_MEDIUM_lsb); });
                    break;

                case "SensitivityLOW":
                    Task.Run(async () => { await SetFFDurationAsync(Dur_LOW_lsb); });
                    break;
            }
        }

        private static int Get_AccModel()
        {
            // Synchronous wrapper used only during initialisation; it blocks until the driver
            // replies.
            return Task.Run(async () => { return await GetAccModelAsync(); }).Result;
        }

        private static int Get_AccRange()
        {
            return Task.Run(async () => { return await GetAccRangeAsync(); }).Result;
        }

        private static int Get_OdrRegValue()
        {
            return Task.Run(async () =>
            {
                return await ReadRegisterAsync(0x20);      //CTRL_REG1
            }).Result;
        }

        /// <summary>
        /// The one input byte carries the register address, and the driver returns that register's
        /// value in one output byte. The value is widened to int and lies in 0..255.
        /// </summary>
        public async static Task<int> ReadRegisterAsync(byte reg)
        {
            var iocControlCode = new IOControlCode(DeviceType,
                                           IOCTL.SENSOR_READ_REGISTER_FNCODE,
                                           IOControlAccessMode.Read,
                                           IOControlBufferingMethod.Buffered);

            byte[] outbuf = new byte[1];
            byte[] inbuf = new byte[] { reg };

            await STDevice.SendIOControlAsync(iocControlCode, inbuf.AsBuffer(), outbuf.AsBuffer());

            return outbuf[0];
        }

        public async static Task<int> GetAccModelAsync()
        {
            var iocControlCode = new IOControlCode(DeviceType,
                                       IOCTL.SENSOR_ACCEL_GET_CHIP_MODEL_FNCODE,
                                       IOControlAccessMode.Read,
                                       IOControlBufferingMethod.Buffered);

            byte[] outbuf = new byte[4];

            // No input buffer is sent; the model comes back as a four-byte integer in machine byte
            // order.
            await STDevice.SendIOControlAsync(iocControlCode, null, outbuf.AsBuffer());

            return BitConverter.ToInt32(outbuf, 0);
        }

        public async static Task<int> GetAccRangeAsync()
        {
            var iocControlCode = new IOControlCode(DeviceType,
                           IOCTL.SENSOR_ACCEL_GET_RANGE_FNCODE,
                           IOControlAccessMode.Read,
                           IOControlBufferingMethod.Buffered);

            // The driver returns two ints. Only the second one, at byte offset 4, is read as the
            // range register value, and the first is ignored.
            byte[] outbuf = new byte[2 * sizeof(int)];

            await STDevice.SendIOControlAsync(iocControlCode, null, outbuf.AsBuffer());

            var accRangeRegValue = BitConverter.ToInt32(outbuf, 1 * sizeof(int));

            return SensorsConstants.Get_AccRange(AccModel, accRangeRegValue);
        }

        public async static Task<bool> GetFFStatusAsync()
        {
            var iocControlCode = new IOControlCode(DeviceType,        //Free fall state
                           IOCTL.SENSOR_ACCEL_FREEFALL_GET_ENABLED_STATE_FNCODE,
                           IOControlAccessMode.Read,
                           IOControlBufferingMethod.Buffered);

            byte[] outbuf = new byte[sizeof(int)];

            await STDevice.SendIOControlAsync(iocControlCode, null, outbuf.AsBuffer());

            // Any positive value counts as enabled; zero or a negative value counts as disabled.
            if (BitConverter.ToInt32(outbuf, 0) > 0)
                return true;
            else
                return false;
        }

        public async static Task SetFFStatusAsync(bool status)
        {
            var iocControlCode = new IOControlCode(DeviceType,
                                       IOCTL.SENSOR_ACCEL_FREEFALL_ENABLE_FNCODE,
                                       IOControlAccessMode.Write,
                                       IOControlBufferingMethod.Buffered);

            // Convert.ToByte maps true to 1 and false to 0.
            byte[] inbuf = new byte[1] { Convert.ToByte(status) };

            await STDevice.SendIOControlAsync(iocControlCode, inbuf.AsBuffer(), null);

            // Updated only after the driver call completes, so if the call throws, FFStatus keeps
            // its previous value.
            STAccelDriver.FFStatus = status;
        }

        public async static Task<int> GetFFThresholdAsync()
        {
            var iocControlCode = new IOControlCode(DeviceType,
                                       IOCTL.SENSOR_ACCEL_FREEFALL_GET_THRESHOLD_FNCODE,
                                       IOControlAccessMode.Read,
                                       IOControlBufferingMethod.Buffered);

            byte[] outbuf = new byte[4];

            await STDevice.SendIOControlAsync(iocControlCode, null, outbuf.AsBuffer());

            return BitConverter.ToInt32(outbuf, 0);
        }

        public async static Task SetFFThresholdAsync(int threshold)
        {
            var iocControlCode = new IOControlCode(DeviceType,
                                       IOCTL.SENSOR_ACCEL_FREEFALL_SET_THRESHOLD_FNCODE,
                                       IOControlAccessMode.Write,
                                       IOControlBufferingMethod.Buffered);

            byte[] inbuf = new byte[1];

            // Counts above 127 are capped so the value fits one byte. Counts below zero are not
            // capped, and Convert.ToByte then throws OverflowException.
            if (threshold > 127)
                threshold = 127;

            inbuf[0] = Convert.ToByte(threshold);

            await STDevice.SendIOControlAsync(iocControlCode, inbuf.AsBuffer(), null);
        }

        public async static Task SetFFDurationAsync(int duration)
        {
            var iocControlCode = new IOControlCode(DeviceType,
                                       IOCTL.SENSOR_ACCEL_FREEFALL_SET_DURATION_FNCODE,
                                       IOControlAccessMode.Write,
                                       IOControlBufferingMethod.Buffered);

            byte[] inbuf = new byte[1];

            // Same cap as the threshold: a duration of 200 counts is sent as 127. A negative count
            // throws in Convert.ToByte.
            if (duration > 127)
                duration = 127;

            inbuf[0] = Convert.ToByte(duration);

            await STDevice.SendIOControlAsync(iocControlCode, inbuf.AsBuffer(), null);
        }

        public async static Task<int> GetFFDurationAsync()
        {
            var iocControlCode = new IOControlCode(DeviceType,
                                       IOCTL.SENSOR_ACCEL_FREEFALL_GET_DURATION_FNCODE,
                                       IOControlAccessMode.Read,
                                       IOControlBufferingMethod.Buffered);

            byte[] outbuf = new byte[4];

            await STDevice.SendIOControlAsync(iocControlCode, null, outbuf.AsBuffer());

            return BitConverter.ToInt32(outbuf, 0);
        }

        /// <summary>
        /// Async void, so the caller cannot await it, and an exception from the driver call is
        /// raised on the captured context instead of being returned.
        /// </summary>
        public async static void RunFFEventAsync()
        {
            var iocControlCode = new IOControlCode(DeviceType,
                                       IOCTL.SENSOR_ACCEL_FREEFALL_WAIT_FOR_STATE_CHANGE_FNCODE,
                                       IOControlAccessMode.Read,
                                       IOControlBufferingMethod.Buffered);

            byte[] outbuf = new byte[4];

            // Setting the flag here means a stop requested before this line runs is overwritten
            // and the loop starts anyway.
            pollingDriver = true; //Run while later exiting

            // Each pass waits for the driver reply before the next request, so the loop ends only
            // after the request in flight when EndFFEventAsync is called completes.
            while (pollingDriver)
            {
                await STDevice.SendIOControlAsync(iocControlCode, null, outbuf.AsBuffer());

                // Only the first of the four returned bytes is examined.
                if (outbuf[0] == FREEFALL_HDD_STATE_NOT_PARKED)  //Free fall state is released
                    FFEvent = 2;                                 //Free fall is over
                else if (outbuf[0] == FREEFALL_HDD_STATE_PARKED) //Free fall state occurred
                    FFEvent = 3;                                 //Free fall happens          
            }
        }

        public static void EndFFEventAsync()
        {
            // Only signals the loop; it returns at once, without waiting for RunFFEventAsync to
            // exit.
            pollingDriver = false;
        }
    }
}
