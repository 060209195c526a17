/*
 * Shared enumerations for rides, drivers, riders, payments, calls and messaging, mostly with a
 * DescriptionAttribute string from Utilities.EnumExtension on each member. Description strings
 * often differ from member names in case or wording. Some strings, such as "Yes" and "No", are
 * used by several enums, so text from one enum cannot be assumed to name a member of another.
 * Members without explicit values number from zero in declaration order, so the first member is
 * each enum's default value; FareType is the exception, because it has no zero member.
 */
using System;
using static Utilities.EnumExtension;

namespace Common
{
    public enum AccessibleType
    {
        [DescriptionAttribute(String = "Yes")]
        Yes,
        [DescriptionAttribute(String = "No")]
        No,
        [DescriptionAttribute(String = "DC")]
        DC,
        [DescriptionAttribute(String = "NoFirst")]
        NoFirst,
        [DescriptionAttribute(String = "YesFirst")]
        YesFirst

    }
    public enum ActiveStatus
    {
        [DescriptionAttribute(String = "Active")]
        Active,
        [DescriptionAttribute(String = "Inactive")]
        Inactive
    }

    public enum CallIdType
    {
        [DescriptionAttribute(String = "pstn")]
        PSTN,
        [DescriptionAttribute(String = "voip")]
        VoIP
    }
    /// <summary>
    /// The Rider member carries the text "User", the same word as the User member of
    /// CancellationReasonType, whose string is lowercase "user".
    /// </summary>
    public enum CanceledByType
    {
        [DescriptionAttribute(String = "User")]
        Rider,
        [DescriptionAttribute(String = "Driver")]
        Driver

    }
    public enum CancellationReasonType
    {
        [DescriptionAttribute(String = "user")]
        User,
        [DescriptionAttribute(String = "driver")]
        Driver
    }
    /// <summary>
    /// No members here carry description strings, and InternalError is 0, so it is the default
    /// value. Many names match ChargeStateEnum members, but the numbers differ: InvalidName is 2
    /// here and 7 there. A numeric cast between the two enums therefore lands on a different
    /// member.
    /// </summary>
    public enum CardValidationEnum
    {
        InternalError,
        Success,
        InvalidName,
        InvalidCardNumber,
        InvalidCardType,
        InvalidExpirationDate,
        InvalidCVV
    }
    /// <summary>
    /// Values run from InternalError (0) to None (13). Unknown (12) is the only member flagged
    /// IsDefault, while None is a separate member and InternalError is the numeric default.
    /// </summary>
    public enum ChargeStateEnum
    {
        [DescriptionAttribute(String = "Error")]
        InternalError,
        [DescriptionAttribute(String = "charge_success")]
        ChargeSuccess,
        [DescriptionAttribute(String = "authorization_success")]
        AuthorizationSuccess,
        [DescriptionAttribute(String = "void_success")]
        VoidSuccess,
        [DescriptionAttribute(String = "cannot_void_over_amount")]
        CannotVoidOverAmount,
        [DescriptionAttribute(String = "transaction_not_found")]
        TransactionNotFound,
        [DescriptionAttribute(String = "declined")]
        Declined,
        [DescriptionAttribute(String = "invalid_name")]
        InvalidName,
        [DescriptionAttribute(String = "invalid_card_number")]
        InvalidCardNumber,
        [DescriptionAttribute(String = "invalid_card_type")]
        InvalidCardType,
        [DescriptionAttribute(String = "invalid_expiration_date")]
        InvalidExpirationDate,
        [DescriptionAttribute(String = "invalid_cvv")]
        InvalidCVV,
        [DescriptionAttribute(String = "unknown", IsDefault = true)]
        Unknown,
        [DescriptionAttribute(String = "none")]
        None,

    }

    public enum CouponType
    {
        [DescriptionAttribute(String = "Flat")]
        Flat,
    }
    /// <summary>
    /// OnJob and OffJob carry the texts "Yes" and "No", the same strings used by AccessibleType and
    /// PairedStatus.
    /// </summary>
    public enum DriverAvailability
    {
        [DescriptionAttribute(String = "Yes")]
        OnJob,
        [DescriptionAttribute(String = "No")]
        OffJob

    }
    /// <summary>
    /// NYCForHireDriver is 0 and NYCTaxiDriver is 1 here, while TalderoExtraDriverLicenseType uses
    /// 200 and 100, so the two enums cannot be cast into each other. Unknown (2) is flagged
    /// IsDefault.
    /// </summary>
    public enum DriverLicenseType
    {
        [DescriptionAttribute(String = "NYC For Hire Driver")]
        NYCForHireDriver,
        [DescriptionAttribute(String = "NYC Taxi Driver")]
        NYCTaxiDriver,
        [DescriptionAttribute(String = "", IsDefault = true)]
        Unknown
    }
    public enum DriverMessagingStatus
    {
        [DescriptionAttribute(String = "available")]
        Available,
        [DescriptionAttribute(String = "unavailable")]
        Unavailable
    }
    public enum DriverMode
    {
        [DescriptionAttribute(String = "Available")]
        Available,
        [DescriptionAttribute(String = "Booked")]
        Booked

    }
    /// <summary>
    /// New through Error take values 0 to 4, and Unknown (5) is the member flagged IsDefault.
    /// </summary>
    public enum DriverPayoutStatusEnum
    {
        [DescriptionAttribute(String = "new")]
        New,
        [DescriptionAttribute(String = "requested")]
        Requested,
        [DescriptionAttribute(String = "processing")]
        Processing,
        [DescriptionAttribute(String = "done")]
        Done,
        [DescriptionAttribute(String = "error")]
        Error,
        [DescriptionAttribute(String = "", IsDefault = true)]
        Unknown
    }

    public enum DriverStatus
    {
        [DescriptionAttribute(String = "Active")]
        Active
    }

    /// <summary>
    /// Flag values: Metered is 1 and Fixed is 2, so MeteredAndFixed is 3. HasFlag(FareType.Metered)
    /// is therefore true for both Metered and MeteredAndFixed. No member is 0, so default(FareType)
    /// names none of them.
    /// </summary>
    [Flags]
    public enum FareType
    {
        [DescriptionAttribute(String = "metered", IsDefault = true)]
        Metered = 1,
        [DescriptionAttribute(String = "fixed")]
        Fixed = 2,
        [DescriptionAttribute(String = "fixed_and_metered")]
        MeteredAndFixed = Metered | Fixed
    }



    /// <summary>
    /// NotFound is 0 and so is default(LoginStatus). The member unknown is pinned at -999, which
    /// keeps it apart from the sequential 0 to 3, and it carries IsDefault.
    /// </summary>
    public enum LoginStatus
    {
        [DescriptionAttribute(String = "not found")]
        NotFound,
        [DescriptionAttribute(String = "logged")]
        Logged,
        [DescriptionAttribute(String = "deleted")]
        Deleted,
        [DescriptionAttribute(String = "inactivated")]
        Inactivated,
        [DescriptionAttribute(String = "unknown", IsDefault = true)]
        unknown = -999
    }
    public enum PaidStatusType
    {
        [DescriptionAttribute(String = "Paid")]
        Paid,
        [DescriptionAttribute(String = "Pending")]
        Pending,
        [DescriptionAttribute(String = "")]
        NotPaid
    }

    /// <summary>
    /// Each member's own value runs 0 to 5 in declaration order and is unrelated to the digits in
    /// its description. For example, (int)TripNotFound is 0 while its string is "441".
    /// </summary>
    public enum PairedErrorCode
    {
        [DescriptionAttribute(String = "441")]
        TripNotFound,
        [DescriptionAttribute(String = "101")]
        TokenNotFound,
        [DescriptionAttribute(String = "103")]
        TimeoutFailure,
        [DescriptionAttribute(String = "104")]
        CardDeclined,
        [DescriptionAttribute(String = "110")]
        CouldNotPreauthorize,
        [DescriptionAttribute(String = "111")]
        TokenWasUnpaired
    }
    /// <summary>
    /// Paired and NotPaired use the same "Yes"/"No" texts as AccessibleType, and Error (2) is the
    /// only lowercase string.
    /// </summary>
    public enum PairedStatus
    {
        [DescriptionAttribute(String = "Yes")]
        Paired,
        [DescriptionAttribute(String = "No")]
        NotPaired,
        [DescriptionAttribute(String = "error")]
        Error
    }
    public enum PaySumaryType
    {
        [DescriptionAttribute(String = "FREE")]
        Free,
        [DescriptionAttribute(String = "Cash")]
        Cash,
        [DescriptionAttribute(String = "Merchant")]
        Merchant,
        [DescriptionAttribute(String = "Gateway")]
        Gateway_WhatIsThis,
        [DescriptionAttribute(String = "Wallet_Gateway")]
        WalletGateway_WhatIsThis,
        [DescriptionAttribute(String = "Wallet")]
        Wallet,
        [DescriptionAttribute(String = "Wallet_Cash")]
        WalleCash

    }

    /// <summary>
    /// Here each description string equals the member's numeric value: "0" for Card (0) and "1" for
    /// Tip (1). PaymentOptionCardType below follows the same pattern with Personal and Business.
    /// </summary>
    public enum PaymentMethodType
    {
        [DescriptionAttribute(String = "0")]
        Card,
        [DescriptionAttribute(String = "1")]
        Tip,
    }
    public enum PaymentOptionCardType
    {
        [DescriptionAttribute(String = "0")]
        Personal,
        [DescriptionAttribute(String = "1")]
        Business,
    }

    public enum PhoneProvider
    {
        [DescriptionAttribute(String = "sinch")]
        Sinch,
    }

    /// <summary>
    /// Unknown (3), not NoType (2), is the member flagged IsDefault. The two are distinct values
    /// with different texts.
    /// </summary>
    public enum PushNotificationType
    {
        [DescriptionAttribute(String = "IOS")]
        IOS,
        [DescriptionAttribute(String = "ANDROID")]
        Android,
        [DescriptionAttribute(String = "")]
        NoType,
        [DescriptionAttribute(String = "Unknown", IsDefault = true)]
        Unknown
    }
    public enum ReferenceType
    {
        [DescriptionAttribute(String = "invalid")]
        Invalid,
        [DescriptionAttribute(String = "between")]
        Between,
        [DescriptionAttribute(String = "corner")]
        Corner,
        [DescriptionAttribute(String = "error")]
        Error,
        [DescriptionAttribute(String = "none")]
        None,
    }
    public enum RideStatusEnum
    {
        [DescriptionAttribute(String = "Confirmed")]
        Confirmed,
        [DescriptionAttribute(String = "Arrived")]
        Arrived,
        [DescriptionAttribute(String = "Onride")]
        Onride,
        [DescriptionAttribute(String = "Cancelled")]
        Cancelled,
        [DescriptionAttribute(String = "Booked")]
        Booked,
        [DescriptionAttribute(String = "Completed")]
        Completed,
        [DescriptionAttribute(String = "Finished")]
        Finished,
    }
    public enum RideType
    {
        [DescriptionAttribute(String = "Now")]
        Now,
    }
    public enum RiderMessagingStatus
    {
        [DescriptionAttribute(String = "available")]
        Available,
        [DescriptionAttribute(String = "unavailable")]
        Unavailable,
        [DescriptionAttribute(String = "")]
        Undefined
    }

    public enum RiderStatus
    {
        [DescriptionAttribute(String = "Active")]
        Active,
        [DescriptionAttribute(String = "Deleted")]
        Deleted,
    }


    public enum RiderType
    {
        [DescriptionAttribute(String = "Normal")]
        Normal,
    }

    /// <summary>
    /// NYCYellowTaxi is 0 and NYCGreenTaxi is 1 here, while TalderoExtraVehicleLicenseType uses 100
    /// and 200. Unknown (2) is flagged IsDefault.
    /// </summary>
    public enum VehicleLicenseType
    {
        [DescriptionAttribute(String = "NYC Yellow Taxi")]
        NYCYellowTaxi,
        [DescriptionAttribute(String = "NYC Green Taxi")]
        NYCGreenTaxi,
        [DescriptionAttribute(String = "", IsDefault = true)]
        Unknown,
    }

    public enum VehicleModelStatus
    {
        [DescriptionAttribute(String = "Active")]
        Active
    }


    public enum VoiceCallStatus
    {
        [DescriptionAttribute(String = "reserved")]
        Reserved,
        [DescriptionAttribute(String = "incoming")]
        Incoming,
        [DescriptionAttribute(String = "answered")]
        Answered,
        [DescriptionAttribute(String = "disconnected")]
        Disconnected,
        [DescriptionAttribute(String = "completed")]
        Completed
    }
}
