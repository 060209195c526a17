/*
 * Reads a ride cancellation from JSON: two required string ids and an optional fee that falls back
 * to zero.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Communication.PubSub
{
    public class TalderoRideCanceled
    {
        public string rideId { get; private set; }
        public string passengerId { get; private set; }
        public double cancellationFee { get; private set; }

        public TalderoRideCanceled(JObject json)
        {
            this.rideId = json["key1"].ToString();
            this.passengerId = json["key2"].ToString();
            
            // Both a missing fee key and an empty fee string leave the fee at zero instead of
            // failing.
            if (json["key3"] == null)
            {
                cancellationFee = 0;
                return;
            }

            var feeAmount = json["key3"].ToString();
            if (string.IsNullOrEmpty(feeAmount))
            {
                cancellationFee = 0;
                return;
            }

            // Invariant culture makes "2.50" parse as 2.5 on any machine; non-numeric text throws
            // FormatException.
            cancellationFee = double.Parse(feeAmount, CultureInfo.InvariantCulture);
        }
    }
}
