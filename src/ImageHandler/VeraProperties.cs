/*
 * Collects fixed text labels for status messages, such as frame count and time, battery and device
 * temperature, signal strength, and errors loading calibration files. They are plain strings,
 * matching the string message ID that DStatusCallback takes.
 */
using System;
using System.Windows;

namespace ImageHandler
{
    #region Windows Messages
    #region Fields
    public static class StatusMessages
    {
        public const String FRAME_COUNT = "Frame Count";
        public const String FRAME_TIME = "Frame Time";
        public const String DEVICE_INFO = "Device Info";
        public const String BATTERY_STRENGTH = "Battery Status";
        public const String BATTERY_TEMPERATURE = "Battery Temperature";
        public const String DEVICE_TEMPERATURE = "Device Temperature";
        public const String TIMER_MODE_VALUES = "Timer Mode Values";
        public const String WIRELESS_STRENGTH = "Wireless Status";
        public const String DEFECT_PIXEL_COUNT = "Defect Pixel Count";
        public const String ERROR_LOADING_DEFECT_MAP = "Error loading defect map!";
        public const String ERROR_LOADING_OFFSET = "Error loading offset!";
        public const String ERROR_LOADING_GAIN = "Error loading gain!";
        public const String POP_UP = "Pop Up";
    }
    #endregion


    #endregion
}
