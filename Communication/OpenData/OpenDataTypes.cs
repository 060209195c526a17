/*
 * Holds driver and vehicle licence records as public fields, with enums whose alias members share
 * numeric values.
 */
using System;

namespace Communication.OpenData
{
    public class TalderoDriverInfo
    {
        public string licenseNumber;
        public string name;
        public DriverCategory category;
        public bool isWheelchairTrained;
        /// <summary>
        /// Set at construction, so an unassigned expiration equals the local creation time.
        /// </summary>
        public DateTime expirationDate = DateTime.Now;
    }


    public class TalderoVehicleInfo
    {
        public string licensePlate;
        public string license;
        public VehicleLicenseType vehicleLicenseType;
        public VehicleType vehicleType;
        public string driverName;
        public string modelYear;
        public string VIN;
        public DateTime expirationDate = DateTime.Now;
        public string color = "yellow";
    }

    /// <summary>
    /// A driver with both categories is Taxi | ForHire, value 3.
    /// </summary>
    [Flags]
    public enum DriverCategory
    {
        None = 0,
        Taxi = 0x01,            //Taxi
        ForHire = 0x02,         //FHV
        medallion = Taxi,
        FHV = ForHire,
    }

    public enum VehicleLicenseType
    {
        None = 0,
        OwnerMustDrive = 0x1,
        NamedDriver = 0x2,
        /// <summary>
        /// Its own value 3, not OwnerMustDrive | NamedDriver, since this enum is not flags.
        /// </summary>
        ForHire = 0x3,
        medallion = OwnerMustDrive,
        medallionNamed = NamedDriver,
        standard = ForHire,
        For_Hire = ForHire,
    }

    [Flags]
    public enum VehicleType
    {
        /// <summary>
        /// Zero means neither flag; a hybrid wheelchair-accessible vehicle is 3.
        /// </summary>
        Regular = 0x0,
        Hybrid = 0x1,
        WheelchairAccessible = 0x2,
        standard = Regular,
        HYB = Hybrid,
        WAV = WheelchairAccessible
    }
}
