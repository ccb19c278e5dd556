/*
 * Sets the contract each detector driver implements: connecting, acquiring with pause, continue
 * and cancel, and offset, gain and defect calibration. Drivers report results through the status
 * and image events, whose signatures come from DStatusCallback and DImageCallback.
 */
namespace ImageHandler
{
    public interface IFlatPanel
    {
        EDRtype DeviceType { get; set; }
        event DStatusCallback StatusCallback;
        event DImageCallback ImageCallback;

        void GetDetectorStatus();

        bool Connect();
        void Disconnect();

        int Acquire();

        void Cancel();  // used when aborting image capture.

        bool Connected
        {
            get;
        }

        bool Pause
        {
            get;
            set;
        }

        void Continue();

        void PopUp(string message);

        bool OffsetCalibration(int numFrames, string outDir);
        bool GainCalibration(int numFrames, string outDir);
        bool DefectCalibration(int numFrames);
        bool CreateDefectMap(int lowThresh, int highThresh, string outDir);
        int GetCalibrationFileStatus(string configDir);
    }
}
