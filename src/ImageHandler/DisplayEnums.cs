using System.ComponentModel;

namespace ImageHandler
{
     /// <summary>
     /// Implicit values run 0 to 3 with no None member, so an unset field reads as PerkinElmer.
     /// </summary>
     public enum SupportedManufacturers { PerkinElmer, Varian, iRay, Vieworks }

    /// <summary>
    /// DRTypes = flat panel detectors supported by this application.
    /// </summary>
    public enum EDRtype
    {
        /// <summary>
        /// None is 0 so an unset EDRtype means no detector; later members number on from here, so
        /// inserting one shifts every value after it.
        /// </summary>
        None = 0,
        PerkinElmer1611,
        PerkinElmer1621,
        PerkinElmer1622xO,
        PerkinElmer1622xP,
        PerkinElmer0822xO,
        PerkinElmer0822xP,
        PerkinElmer4343F,
        PerkinElmer4336,
        PerkinElmer3025Gen2, // iRay
        PerkinElmerXRD3025, // PKI Detector
        Varian1515DXT,
        Varian2530HE,
        Varian2530C,
        Varian1313DXT,
        Varian1313DX,
        VarianPanel,
        Varian2530DX, // Varian HC
        Varian2530, // Varian Dosi
        Varian2520, // Varian HC
        Varian4030, // Varian 4030
        Mercu0909F,
        Mars1012VN,
        Vieworks3030, // Vieworks VP-Flat3030CF
        Vieworks1515, // Vieworks VP-Flat1515CFW
        Vieworks2323, // Vieworks VP-Flat2323ACF
        Vieworks2532 // Vieworks VP-Flat2532ACF
    };

    /// <summary>
    /// Acquisition modes for a detector.
    /// Fluoro = Fluoroscopy
    /// Rad = Radiography
    /// </summary>
    public enum EOperationMode
    {
        /// <summary>
        /// Rad is 0 and is the value of an unset EOperationMode.
        /// </summary>
        Rad, // Rad - RadiographyMode;
        Fluoro,// Fluoro Mode
        AED// AED Mode
    }

    /// <summary>
    /// How binned pixels are combined.
    /// </summary>
    public enum EBinningMode
    {
        /// <summary>
        /// Average is 0 and is the value of an unset EBinningMode.
        /// </summary>
        Average,
        Accumulation
    }

    /// <summary>
    /// Expected binning. 1x2 is not available on HC detectors. 1x4 isn't available on any detector.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum EBinningSize
    {
        /// <summary>
        /// The Description text is what EnumDescriptionTypeConverter shows; the underscore is only
        /// there because a name can't start with a digit. Square sizes hold 0 to 5, so new sizes
        /// belong at the end.
        /// </summary>
        [Description("1x1")]
        _1x1,
        [Description("2x2")]
        _2x2,
        [Description("3x3")]
        _3x3,
        [Description("4x4")]
        _4x4,
        [Description("5x5")]
        _5x5,
        [Description("6x6")]
        _6x6,
        [Description("1x2")]
        _1x2,
        [Description("1x4")]
        _1x4
    };

    /// <summary>
    /// Drive mode for Vieworks 3030.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum EDriveMode
    {
        /// <summary>
        /// Each description begins with the member's numeric value (CF_1x1 is 0, RAD_1x1 is 6), so
        /// reordering members means renumbering these prefixes.
        /// </summary>
        [Description("0 - CF_1x1_14fps")]
        CF_1x1, //!- Continuous Fluoroscopy: 1x1 / 14 fps. Frame Grab available
        [Description("1 - CF_2x2_45fps")]
        CF_2x2, //!- Continuous Fluoroscopy: 2x2 / 45 fps. Frame Grab available
        [Description("2 - CF_3x3_68fps")]
        CF_3x3, //!- Continuous Fluoroscopy: 3x3 / 68 fps. Frame Grab available
        [Description("3 - CF_4x4_90fps")]
        CF_4x4, //!- Continuous Fluoroscopy: 4x4 / 90 fps. Frame Grab available
        [Description("4 - CF_5x5_110fps")]
        CF_5x5, //!- Continuous Fluoroscopy: 5x5 / 110 fps. Frame Grab available
        [Description("5 - CF_6x6_130fps")]
        CF_6x6, //!- Continuous Fluoroscopy: 6x6 / 130 fps. Frame Grab available
        [Description("6 - RAD_1x1")]
        RAD_1x1 //!- Radiography mode
    };

    /// <summary>
    /// The capacitance of the detector. Different capacitors can be connected to increase or decrease the dynamic range as needed.
    /// Perkin Elmer uses a column parallel integrator on detectors such as all Ultra Flash Mode detectors such as the 1622 XRD series.
    /// Vieworks uses a double capacitor.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum EGainMode
    {
        /// <summary>
        /// Members run in ascending capacitance and take values by position, so inserting a new
        /// capacitance changes the value of each larger one.
        /// </summary>
        [Description("0.1 pF")]
        _0_1pF, // iRAY:0.1pF
        [Description("0.25 pF")]
        _0_25pF,
        [Description("0.3 pF")]
        _0_3pF,
        [Description("0.5 pF")]
        _0_5pF, // iRAY: 0.5pF; - Low Capacitor
        [Description("0.9 pF")]
        _0_9pF,
        [Description("1.0 pF")]
        _1pF,
        [Description("2.0 pF")]
        _2pF,
        [Description("4.0 pF")]
        _4pF,
        [Description("4.7 pF")]
        _4_7pF, // iRAY: 4.7pF; - High Capacitor
        [Description("5.1 pF")]
        _5_1pF,
        [Description("8.0 pF")]
        _8pF, // iRAY:8.0pF
        [Description("10.0 pF")]
        _10pF
    };
}
