/*
 * Enumerations shared by the engine: feature bits, license types, server error codes cast from
 * response values, and the statuses reported to callers.
 */
using System;

namespace LicensingEngine
{
    [Flags]
    public enum FeatureType : uint
    {
        None = 0,
        Developer = 1 << 0,
        EBoosting = 1 << 1
    }
    public enum LicenseType
    {
        None = -1,
        SW1,
        SW2,       
    }

    public enum ErrorCode
    {
        None = 0,
        
        NoInternet = 10,
        ServerUnavailable = 11,

        Empty = 30,
        /// <summary>
        /// Values continue from Empty, so NotFound is 31 through ValidationError at 35; the values
        /// below run from 41 to 43.
        /// </summary>
        NotFound,
        UnknownType,
        Expired,
        NotActivated,
        ValidationError,

        LicenseAlreadyActivated = 41,
        TooManyActivations,
        DeactivationFailed,
        
        
    }

    public enum ELicenseStatus
    {
        LicenseNotFound,
        LicenseOk,
        ActivationNotValid,
        NoInternet,
        InvalidSerialNumberFormat,
        LicenseExpired,
        TooManyActivations,
        DeviceIDNotMatch,
        ProductNotMatch,
        ProductNotFound,
        ProductOk,
        /// <summary>
        /// Kept apart from the sequential values 0 to 10.
        /// </summary>
        GeneralError = 1024
    }
}
