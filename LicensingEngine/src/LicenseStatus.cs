/*
 * Result types the engine reports to callers after license operations. Status is true only for
 * LicenseCheckStatusSuccess. Every other class derives from LicenseStatusError and sets Status to
 * false, and most preset a specific ErrorCode in their constructor, so callers can branch on
 * either the type or the code.
 */
namespace LicensingEngine
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Abstract, with a protected constructor and a protected Status setter, so only the subclasses
    /// decide success.
    /// </summary>
    public abstract class LicenseStatus
    {
        /// <summary>
        /// Status of the result
        /// </summary>
        public bool Status { get; protected set; }

        protected LicenseStatus()
        {
        }
    }

    public class LicenseStatusError : LicenseStatus
    {
        /// <summary>
        /// Public setter, so a code preset by a constructor can be overwritten after creation.
        /// </summary>
        public ErrorCode ErrorCode { get; set; }

        public LicenseStatusError()
        {
            this.Status = false;
        }
    }

    public class LicenseActivationStatusNoInternet : LicenseStatusError
    {
        public LicenseActivationStatusNoInternet()
        {
            this.ErrorCode = ErrorCode.NoInternet;
        }
    }

    public class LicenseStatusExpired : LicenseStatusError
    {
        public LicenseStatusExpired()
        {
            this.ErrorCode = ErrorCode.Expired;
        }
    }

    public class LicenseStatusTooManyActivations : LicenseStatusError
    {
        public LicenseStatusTooManyActivations()
        {
            this.ErrorCode = ErrorCode.TooManyActivations;
        }
    }

    /// <summary>
    /// Unlike most of its siblings, this constructor sets no code, so ErrorCode stays at the enum's
    /// default value unless the caller assigns one.
    /// </summary>
    public class LicenseStatusWrongSerialNumberFormat : LicenseStatusError
    {
        public LicenseStatusWrongSerialNumberFormat()
        {

        }
    }

    /// <summary>
    /// Also leaves ErrorCode at the enum's default value.
    /// </summary>
    public class LicenseStatusDeviceIdNotMatch : LicenseStatusError
    {
        public LicenseStatusDeviceIdNotMatch()
        {

        }
    }

    public class LicenseActivationStatusNotFound : LicenseStatusError
    {
        public LicenseActivationStatusNotFound()
        {
            this.ErrorCode = ErrorCode.NotFound;
        }
    }

    public class LicenseActivationStatusValidationError : LicenseStatusError
    {
        public LicenseActivationStatusValidationError()
        {
            this.ErrorCode = ErrorCode.ValidationError;
        }
    }

    public class LicenseActivationStatusAlreadyActivated : LicenseStatusError
    {
        public LicenseActivationStatusAlreadyActivated()
        {
            this.ErrorCode = ErrorCode.LicenseAlreadyActivated;
        }
    }

    public class LicenseCheckStatusNotActivated : LicenseStatusError
    {
        public LicenseCheckStatusNotActivated()
        {
            this.ErrorCode = ErrorCode.NotActivated;
        }
    }

    public class LicenseDeactivationFailed : LicenseStatusError
    {
        public LicenseDeactivationFailed()
        {
            this.ErrorCode = ErrorCode.DeactivationFailed;
        }
    }

    /// <summary>
    /// The only LicenseStatus subclass whose constructor sets Status to true; it carries the
    /// license data.
    /// </summary>
    public class LicenseCheckStatusSuccess : LicenseStatus
    {
        public List<string> Serials { get; set; }

        public FeatureType Features { get; set; }

        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Starts as null, so consumers must handle an expiry that was never assigned.
        /// </summary>
        public Nullable<DateTime> ExpireDate { get; set; } = null;

        /// <summary>
        /// How many licenses are allowed for the serial number
        /// Starts from "1"
        /// </summary>
        public Nullable<int> AllowedActivations { get; set; }

        /// <summary>
        /// How many activations has been made
        /// </summary>
        public int NumberOfActivations { get; set; }

        /// <summary>
        /// Token that has been used for the activation
        /// It should match
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Starts at DateTime.MinValue rather than null, so an unset value is found by comparing
        /// with MinValue.
        /// </summary>
        public DateTime LastActivationTimeStamp { get; set; } = DateTime.MinValue;

        public LicenseType LicenseType { get; set; }

        /// <summary>
        /// What is the last version available for this license
        /// </summary>
        public AppVersion AppVersion { get; set; }

        /// <summary>
        /// Product that has been licensed
        /// </summary>
        public LicensedProduct Product { get; set; }

        public LicenseCheckStatusSuccess()
        {
            this.Status = true;
        }
    }

    /// <summary>
    /// Carries the same code as LicenseActivationStatusNoInternet; the two differ only in type.
    /// </summary>
    public class LicenseCheckStatusNoInternet : LicenseStatusError
    {
        public LicenseCheckStatusNoInternet()
        {
            this.ErrorCode = ErrorCode.NoInternet;
        }
    }

    /// <summary>
    /// Sets no code either, leaving ErrorCode at the enum's default value.
    /// </summary>
    public class LicenseStatusGeneralError : LicenseStatusError
    {
        public LicenseStatusGeneralError()
        {

        }
    }
}
