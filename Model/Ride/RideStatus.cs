/*
 * Lists ride stages in order from 0 to 4. The aliases map other stage names onto them.
 */
namespace Model.Ride
{
    public enum RideStatus
    {
        NoRide,
        NewRide,
        DriverArrived,
        TripStarted,
        PaymentIsPending,
        OnDemand = NoRide, Assigned = NewRide, Picked = DriverArrived, Arrived = TripStarted, PendingPayment = PaymentIsPending,
        /// <summary>
        /// heading equals Assigned and inProgress equals Picked, so each pair compares equal.
        /// </summary>
        heading = NewRide, inProgress = DriverArrived,
    }
}
