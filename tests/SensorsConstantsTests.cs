/*
 * Table checks for the three SensorsConstants lookups that the driver chains. Get_AccRange turns a
 * model and full-scale setting into a range code. Get_AccSensThres turns a model and that range
 * code into a threshold sensitivity in mg. Get_AccODRfreq turns a model and a control register
 * value into a data rate in Hz. Each table also has rows for failed input, so the value that one
 * lookup returns on failure is shown to be handled by the next.
 */
using Xunit;

namespace HDDFreeFallProtection.Tests
{
    public class SensorsConstantsTests
    {
        [Theory]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS3DH, SensorsConstants.LIS3DH_ACCEL_PLUS_MINUS_8G, 5)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LNG2DM, SensorsConstants.LNG2DM_ACCEL_PLUS_MINUS_16G, 28)]
        [InlineData(0x08, 0x00, 0)]                                                 // unknown model
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS331DLM, 0x03, -3)]    // unlisted setting
        public void Get_AccRange_NumbersEachModelAndSetting(int model, int setting, int expected)
        {
            // An unknown model gives 0, while a known model with an unlisted setting gives the
            // negative -3, so the two failures can be told apart.
            Assert.Equal(expected, SensorsConstants.Get_AccRange(model, setting));
        }

        [Theory]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS3DH, 5, 62.5)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS3DE, 21, 187.5)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS2HH, 22, 7.8125)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS3DH, 14, -1)]         // another model's range code
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS302DL, -3, -1)]       // a failed range lookup
        public void Get_AccSensThres_NeedsTheRangeCodeOfTheSameModel(int model, int range, double expected)
        {
            // A range code is only valid for its own model, so LIS3DH with code 14 gives -1. So
            // does -3 from a failed Get_AccRange, so a failure carries through as -1.
            Assert.Equal(expected, SensorsConstants.Get_AccSensThres(model, range));
        }

        [Theory]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS3DH, 0x57, 100)]      // bit 3 clear
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS3DE, 0x87, 0)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS2DH, 0x97, 1250)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LNG2DM, 0x8F, 1600)]     // bit 3 set
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS3DH, 0x9F, 5000)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LNG3DM, 0x5F, 100)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LNG3DM, 0x57, 0)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS331DLM, 0x38, 1000)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS331DLM, 0x58, 0.5)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS331DLM, 0x18, 0)]     // power-down
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS2HH, 0xBF, 100)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS2HH, 0x70, 0)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS302DL, 0x80, 400)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS302DL, 0x07, 100)]
        [InlineData(SensorsConstants.ST_SENSOR_ACCEL_MODEL_LIS3DH, 0x107, 0)]       // more than one byte
        [InlineData(0x08, 0x57, 0)]                                                 // unknown model
        public void Get_AccODRfreq_DecodesEachModelsRateBits(int model, int register, double expected)
        {
            // 0x57 and 0x5F differ only in bit 3: LIS3DH gives 100 for 0x57, and LNG3DM gives 100
            // for 0x5F but 0 for 0x57. LIS3DH gives 0 for 0x107, so a value wider than one byte is
            // not masked down to 0x07.
            Assert.Equal(expected, SensorsConstants.Get_AccODRfreq(model, register));
        }
    }
}
