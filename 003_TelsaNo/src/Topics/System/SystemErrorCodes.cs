namespace TelsaNo.Topics.System
{
    /// <summary>
    /// The numeric values are not in order, so compare by name instead of by range.
    /// </summary>
    public enum SystemErrorCodes : int
    {
        //
        // Summary:
        //     Invalid argument
        InvalidParameter = 22,
        //
        // Summary:
        //     No such file or directory
        FileNotFound = 2,
        //
        // Summary:
        //     I/O error
        IoError = 5,
        //
        // Summary:
        //     No such device
        NoDeviceOrSensor = 19,
        //
        // Summary:
        //     Operation not permitted
        OperationNotPermitted = 1,
        //
        // Summary:
        //     File name too long
        FileNameTooLong = 63,
        //
        // Summary:
        //     Device or resource busy
        DeviceBusy = 16,
        //
        // Summary:
        //     Function not implemented
        FeatureNotImplemented = 78,
        //
        // Summary:
        //     Stale file handle
        FileOperationStale = 70,
        //
        // Summary:
        //     Connection timed out
        TimeoutError = 60,
        //
        // Summary:
        //     Operation not supported
        NotSupported = 91,
        //
        // Summary:
        //     No medium found
        NoMediumFound = 85,
        //
        // Summary:
        //     Read-only file system
        ReadOnlyFileSystem = 30
    }
}
