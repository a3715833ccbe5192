/*
 * Stand-in, off Windows, for the accelerometer's free-fall driver, reached through the same
 * Windows.Devices.Custom names as the real device: only what STAccelDriver uses, and FromIdAsync as
 * App opens the device. It answers each buffered IOCTL function code from its own state, which
 * starts as a LIS3DH at +/-2 g with CTRL_REG1 (0x20) selecting 400 Hz, protection on; a test may
 * change that state, and park the disk by setting Parked.
 */
using System;
using System.Threading.Tasks;
using HDDFreeFallProtection;
using Windows.Storage.Streams;

// STAccelDriver imports this namespace.
namespace Windows.Foundation.Metadata { }

namespace Windows.Storage.Streams
{
    public interface IBuffer { }

    /// <summary>
    /// Wraps an array without copying it, so what the device writes is what the caller reads.
    /// </summary>
    class ArrayBuffer : IBuffer
    {
        public readonly byte[] Array;
        public ArrayBuffer(byte[] array) { Array = array; }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source) { return new ArrayBuffer(source); }
    }
}

namespace Windows.Devices.Custom
{
    public enum DeviceAccessMode { ReadWrite }
    public enum DeviceSharingMode { Shared }
    public enum IOControlAccessMode { Read, Write }
    public enum IOControlBufferingMethod { Buffered }

    public class IOControlCode
    {
        public ushort Function { get; }

        public IOControlCode(ushort deviceType, ushort function, IOControlAccessMode accessMode, IOControlBufferingMethod bufferingMethod)
        {
            Function = function;
        }
    }

    public class CustomDevice
    {
        public int Model = 0x02;                  // LIS3DH
        public int FullScaleSetting = 0x00;       // +/-2 g
        public byte[] Registers = new byte[256];
        public bool Enabled = true;
        public int Threshold;
        public int Duration;
        public volatile bool Parked;

        public CustomDevice() { Registers[0x20] = 0x77; }   // CTRL_REG1: 400 Hz, X, Y and Z on

        public static Task<CustomDevice> FromIdAsync(string deviceId, DeviceAccessMode desiredAccess, DeviceSharingMode sharingMode)
        {
            return Task.FromResult(new CustomDevice());
        }

        public async Task<uint> SendIOControlAsync(IOControlCode ioControlCode, IBuffer inputBuffer, IBuffer outputBuffer)
        {
            byte[] input = (inputBuffer as ArrayBuffer)?.Array;
            byte[] output = (outputBuffer as ArrayBuffer)?.Array;
            switch (ioControlCode.Function)
            {
                case IOCTL.SENSOR_ACCEL_GET_CHIP_MODEL_FNCODE: return Answer(output, 0, Model);
                case IOCTL.SENSOR_ACCEL_GET_RANGE_FNCODE: return Answer(output, sizeof(int), FullScaleSetting);
                case IOCTL.SENSOR_READ_REGISTER_FNCODE: output[0] = Registers[input[0]]; return 1;
                case IOCTL.SENSOR_ACCEL_FREEFALL_ENABLE_FNCODE: Enabled = input[0] != 0; return 0;
                case IOCTL.SENSOR_ACCEL_FREEFALL_GET_ENABLED_STATE_FNCODE: return Answer(output, 0, Enabled ? 1 : 0);
                case IOCTL.SENSOR_ACCEL_FREEFALL_SET_THRESHOLD_FNCODE: Threshold = input[0]; return 0;
                case IOCTL.SENSOR_ACCEL_FREEFALL_GET_THRESHOLD_FNCODE: return Answer(output, 0, Threshold);
                case IOCTL.SENSOR_ACCEL_FREEFALL_SET_DURATION_FNCODE: Duration = input[0]; return 0;
                case IOCTL.SENSOR_ACCEL_FREEFALL_GET_DURATION_FNCODE: return Answer(output, 0, Duration);
                case IOCTL.SENSOR_ACCEL_FREEFALL_WAIT_FOR_STATE_CHANGE_FNCODE:
                    // Waits for the parked state to change, or 50 ms, then gives 1 (idle) or 2 (parked).
                    bool parked = Parked;
                    for (int waited = 0; waited < 50 && Parked == parked; waited += 5)
                        await Task.Delay(5);
                    output[0] = (byte)(Parked ? 2 : 1);
                    return 1;
                default:
                    throw new NotSupportedException("The driver refuses IOCTL function " + ioControlCode.Function + ".");
            }
        }

        private static uint Answer(byte[] output, int offset, int value)
        {
            BitConverter.GetBytes(value).CopyTo(output, offset);
            return (uint)(offset + sizeof(int));
        }
    }
}
