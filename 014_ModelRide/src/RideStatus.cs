namespace Model.Ride
{
    /// <summary>
    /// Members are listed in ride order; NoRide is 0 and the default.
    /// </summary>
    public enum RideStatus
    {
        NoRide,
        NewRide,
        DriverArrived,
        TripStarted,
        PaymentIsPending,
    }
}
