namespace HDDFreeFallProtection
{
    /// <summary>
    /// Named ushort function codes for accelerometer and free-fall requests, kept as constants so
    /// request code refers to them by name.
    /// </summary>
    class IOCTL
    {
        public const ushort SENSOR_ACCEL_GET_CHIP_MODEL_FNCODE = 2048;
        public const ushort SENSOR_ACCEL_GET_RANGE_FNCODE = 2306;
        public const ushort SENSOR_READ_REGISTER_FNCODE = 2450;
        public const ushort SENSOR_ACCEL_FREEFALL_ENABLE_FNCODE = 2816;
        public const ushort SENSOR_ACCEL_FREEFALL_WAIT_FOR_STATE_CHANGE_FNCODE = 2817;
        public const ushort SENSOR_ACCEL_FREEFALL_GET_ENABLED_STATE_FNCODE = 2824;
        public const ushort SENSOR_ACCEL_FREEFALL_SET_THRESHOLD_FNCODE = 2820;
        public const ushort SENSOR_ACCEL_FREEFALL_GET_THRESHOLD_FNCODE = 2821;
        public const ushort SENSOR_ACCEL_FREEFALL_SET_DURATION_FNCODE = 2822;
        public const ushort SENSOR_ACCEL_FREEFALL_GET_DURATION_FNCODE = 2823;
    };
}
