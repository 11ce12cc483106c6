// Stand-in for the maker's disc-burning library (Adav2): its enums and its progress callback.
namespace Adav2.Interop.Types
{
    /// <summary>What a progress callback reports on.</summary>
    public enum Actions
    {
        Message,
        AdavActionFormatUpdate,
        AdavActionWriteData,
        AdavActionVerify,
        AdavActionErase
    }

    public enum Results
    {
        Ok,
        Canceled,
        NotInitialized,
        NotEnoughSpace,
        IoError
    }

    public enum MediumType
    {
        CdR,
        CdRw,
        DvdR,
        DvdRw,
        DvdPlusR,
        DvdPlusRw
    }

    public enum DriveSpeedUnits
    {
        Factor,
        KB_s
    }

    public enum WriteMode
    {
        TrackAtOnce,
        SessionAtOnce
    }

    public enum UDFVersion
    {
        Udf102,
        Udf150,
        Udf201
    }
}

namespace Adav2.Interop.Interfaces
{
    using Adav2.Interop.Types;

    /// <summary>Progress runs from 0 to 1; returning false cancels the running job.</summary>
    public delegate bool ProgressCallbackHandler(Actions action, double progress);
}
