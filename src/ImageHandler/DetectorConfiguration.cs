/*
 * Holds acquisition settings for flat-panel detectors. A base class keeps the options every
 * detector family shares, and each family's subclass adds its own fields and passes the shared
 * ones to the base constructor. BinningMode derives a sensor's pixel count and its dots per inch
 * from pixel pitch and pixel dimensions. ConnectedDeviceInfo carries a device's identification
 * strings.
 */
namespace ImageHandler
{
    public struct ConnectedDeviceInfo
    {
        public string DeviceName;
        public string ManufacturerName;
        public string ModelName;
        /// <summary>
        /// Joins the three fields with their labels into one line; a null field is concatenated as
        /// an empty string.
        /// </summary>
        public override string ToString() { return "Device Name: " + DeviceName + " Manufacturer Name: " + ManufacturerName + "Model Name: " + ModelName; }
    }

    public class DetectorConfiguration
    {
        private string ConfigDirectory;
        private string OutputDirectory;
        private int Frames;
        private bool Continuous;
        private bool ApplyOffset;
        private bool ApplyGain;
        private bool ApplyDefect;
        private float FrameRate;

        public DetectorConfiguration(string inConfigDirectory, string inOutputDirectory,
                                        int inFrames, float inFrameRate, bool inContinuous,
                                        bool inApplyOffset, bool inApplyGain, bool inApplyDefect)
        {
            ConfigDirectory = inConfigDirectory;
            OutputDirectory = inOutputDirectory;
            Frames = inFrames;
            Continuous = inContinuous;
            ApplyOffset = inApplyOffset;
            ApplyGain = inApplyGain;
            ApplyDefect = inApplyDefect;
            FrameRate = inFrameRate;
        }
    }

    public class VieworksConfiguration : DetectorConfiguration
    {
        /// <summary>
        /// Kept as a plain int, not as EDriveMode, so no value is range-checked here.
        /// </summary>
        private int DriveMode;

        public VieworksConfiguration(string inConfigDirectory, string inOutputDirectory,
                                        int inFrames, float inFrameRate, bool inContinuous,
                                        bool inApplyOffset, bool inApplyGain, bool inApplyDefect,
                                        int inDriveMode)
            : base(inConfigDirectory, inOutputDirectory, inFrames, inFrameRate, inContinuous, inApplyOffset, inApplyGain, inApplyDefect)
        {
            DriveMode = inDriveMode;
        }
    }

    /// <summary>
    /// Unlike the other subclasses, its extra settings are public fields that callers can read and
    /// change after construction.
    /// </summary>
    public class VarianConfiguration : DetectorConfiguration
    {
        public string Mode;
        public int Buffers;

        public VarianConfiguration(
            string inConfigDirectory, string inOutputDirectory, int inFrames, float inFrameRate,
                bool inContinuous, bool inApplyOffset, bool inApplyGain, bool inApplyDefect,
                string inMode, int inBuffers
            )
            : base(inConfigDirectory, inOutputDirectory, inFrames, inFrameRate, inContinuous, inApplyOffset, inApplyGain, inApplyDefect)
        {
            Mode = inMode;
            Buffers = inBuffers;
        }
    }

    public class BinningMode
    {
        public uint SensorWidth, SensorHeight, SensorSize;
        public uint DPIx, DPIy;

        public BinningMode(uint inMicronX, uint inMicronY, uint inWidth, uint inHeight)
        {
            SensorWidth = inWidth;
            SensorHeight = inHeight;
            // Multiplied as uint with no overflow check; for example, 3072 x 3072 gives 9,437,184
            // pixels.
            SensorSize = inWidth * inHeight;
            // One inch is 25,400 microns, so this gives pixels per inch, and the cast truncates: a
            // 139 micron pitch gives 25400 / 139 = 182.7, stored as 182.
            DPIx = (uint)(25400f / inMicronX);
            DPIy = (uint)(25400f / inMicronY);
        }
    }

    public class PerkinElmerConfiguration : DetectorConfiguration
    {
        private EOperationMode OperationMode;
        private int Delay;
        private EBinningSize BinningSize;
        private EBinningMode BinningMode;
        private int TimingMode;
        private EGainMode GainMode;
        private int OffsetFrames;

        /// <summary>
        /// Arguments come in a different order from the base constructor, with the output directory
        /// before the config directory. The inFrameReadOutMilliSeconds value fills the base class's
        /// FrameRate field.
        /// </summary>
        public PerkinElmerConfiguration(
                EOperationMode inOperationMode, bool inContinuous, int inDelay, EBinningSize inBinningSize, EBinningMode inBinningMode,
                float inFrameReadOutMilliSeconds, string inOutputDirectory, string inConfigDirectory, int inFrames, int inTimingMode,
                EGainMode inGainMode, int inOffsetFrames, bool inApplyOffset, bool inApplyGain, bool inApplyDefect
            )
            : base(inConfigDirectory, inOutputDirectory, inFrames, inFrameReadOutMilliSeconds,
                inContinuous, inApplyOffset, inApplyGain, inApplyDefect
            )
        {
            OperationMode = inOperationMode;
            Delay = inDelay;
            BinningSize = inBinningSize;
            // The field named BinningMode holds an EBinningMode and hides the BinningMode class
            // inside this type; this. names the field explicitly.
            this.BinningMode = inBinningMode;
            TimingMode = inTimingMode;
            GainMode = inGainMode;
            OffsetFrames = inOffsetFrames;
        }
    }
}
