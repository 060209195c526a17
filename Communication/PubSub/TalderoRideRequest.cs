/*
 * Parses a ride request JSON object into trip data: addresses, coordinates, estimates, yes/no
 * flags, optional extras and typed pickup and drop-off references. The constructor reads the keys
 * in one fixed pass. Required keys are dereferenced directly, so a missing one throws. Keys key28
 * to key31 are optional and fall back to defaults.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Utilities;
using Taldero.Common;

namespace Communication.PubSub
{
    public class TalderoRideRequest
    {
        public string rideId { get; private set; }
        public TalderoFareType fareType { get; private set; }
        public int durationSeconds { get; private set; }
        public string pickupAddress { get; private set; }
        public string dropoffAddress { get; private set; }

        public double pickupLatitude { get; private set; }
        public double pickupLongitude { get; private set; }

        public double dropOffLatitude { get; private set; }
        public double dropOffLongitude { get; private set; }

        public double costEstimate { get; private set; }
        public double bonus { get; private set; }
        public double metersEstimate { get; private set; }
        public double secondsEstimate { get; private set; }

        public bool wheelchairAcessible { get; private set; }
        public bool hasLapDog { get; private set; }
        public bool doorman { get; private set; }
        public bool toAirport { get; private set; }

        public string note { get; private set; }

        /// <summary>
        /// Only None, Invalid, Between, Corner and Unknown are ever assigned by the constructor.
        /// Unknown catches any text that does not match a case.
        /// </summary>
        public enum ReferenceType
        {
            None,
            Unknown,
            Invalid,
            Between,
            Corner,
            flightNumber,
            accomodationName
        }

        /// <summary>
        /// The pickup reference address and the two reference strings are set only for Between and
        /// Corner. For other types they stay null.
        /// </summary>
        public ReferenceType pickupReferenceType { get; private set; }
        public string pickupReferenceAddress { get; private set; }
        public string pickupReference1 { get; private set; }
        public string pickupReference2 { get; private set; }

        /// <summary>
        /// Drop-off fields follow the same rule as the pickup ones: they are filled only for
        /// Between and Corner.
        /// </summary>
        public ReferenceType dropOffReferenceType { get; private set; }
        public string dropOffReferenceAddress { get; private set; }
        public string dropOffReference1 { get; private set; }
        public string dropOffReference2 { get; private set; }

        public TalderoRideRequest(JObject json)
        {
            rideId = json["key1"].ToString();
            // int.Parse rejects decimal text, so "90" gives 90 but "90.0" throws FormatException.
            durationSeconds = int.Parse(json["key2"].ToString());
            pickupAddress = json["key3"].ToString();
            dropoffAddress = json["key4"].ToString();

            // Invariant culture parses "-34.6" as -34.6 whatever decimal separator the machine's
            // locale uses.
            pickupLatitude = double.Parse(json["key5"].ToString(), CultureInfo.InvariantCulture);
            pickupLongitude = double.Parse(json["key6"].ToString(), CultureInfo.InvariantCulture);

            dropOffLatitude = double.Parse(json["key7"].ToString(), CultureInfo.InvariantCulture);
            dropOffLongitude = double.Parse(json["key8"].ToString(), CultureInfo.InvariantCulture);

            costEstimate = double.Parse(json["key9"].ToString(), CultureInfo.InvariantCulture);

            metersEstimate = double.Parse(json["key10"].ToString(), CultureInfo.InvariantCulture);
            secondsEstimate = double.Parse(json["key11"].ToString(), CultureInfo.InvariantCulture);

            // The text is lowercased before it is compared with "yes", so "Yes" and "YES" give
            // true. Any other value, including "no" or an empty string, gives false.
            wheelchairAcessible = json["key12"].ToString().ToLower().Equals("yes");
            hasLapDog = json["key13"].ToString().ToLower().Equals("yes");
            note = json["key14"].ToString();

            // If key29 is present, only text equal to "doorman" after lowercasing sets the flag.
            // Any other present value also gives false.
            if (json.ContainsKey("key29"))
            {
                doorman = json["key29"].ToString().ToLower().Equals("doorman");
            } 
            else 
            {
                doorman = false;
            }

            if (json.ContainsKey("key30"))
            {
                toAirport = json["key30"].ToString().ToLower().Equals("airport");
            } 
            else 
            {
                toAirport = false;
            }

            // A present bonus must be numeric; an empty string throws instead of falling back to
            // zero.
            if (json.ContainsKey("key31"))
            {
                bonus = double.Parse(json["key31"].ToString(), CultureInfo.InvariantCulture);
            }
            else
            {
                bonus = 0;
            }

            // key20 is required. Matching is case sensitive, so "None" or "Corner" fall to Unknown
            // and leave the reference strings null.
            var pickupReferenceTypeString = json["key20"].ToString();
            switch (pickupReferenceTypeString)
            {
                case "none":
                    this.pickupReferenceType = ReferenceType.None;
                    break;
                case "invalid":
                    this.pickupReferenceType = ReferenceType.Invalid;
                    break;
                // Between and Corner read the same three keys; only the enum value they store
                // differs.
                case "between":
                    this.pickupReferenceType = ReferenceType.Between;
                    this.pickupReferenceAddress = json["key21"].ToString();
                    this.pickupReference1 = json["key22"].ToString();
                    this.pickupReference2 = json["key23"].ToString();
                    break;
                case "corner":
                    this.pickupReferenceType = ReferenceType.Corner;
                    this.pickupReferenceAddress = json["key21"].ToString();
                    this.pickupReference1 = json["key22"].ToString();
                    this.pickupReference2 = json["key23"].ToString();
                    break;
                default:
                    this.pickupReferenceType = ReferenceType.Unknown;
                    break;
            }

            // This mirrors the pickup mapping, using key24 for the type and key25 to key27 for the
            // details.
            var dropOffReferenceTypeString = json["key24"].ToString();
            switch (dropOffReferenceTypeString)
            {
                case "none":
                    this.dropOffReferenceType = ReferenceType.None;
                    break;
                case "invalid":
                    this.dropOffReferenceType = ReferenceType.Invalid;
                    break;
                case "between":
                    this.dropOffReferenceType = ReferenceType.Between;
                    this.dropOffReferenceAddress = json["key25"].ToString();
                    this.dropOffReference1 = json["key26"].ToString();
                    this.dropOffReference2 = json["key27"].ToString();
                    break;
                case "corner":
                    this.dropOffReferenceType = ReferenceType.Corner;
                    this.dropOffReferenceAddress = json["key25"].ToString();
                    this.dropOffReference1 = json["key26"].ToString();
                    this.dropOffReference2 = json["key27"].ToString();
                    break;
                default:
                    this.dropOffReferenceType = ReferenceType.Unknown;
                    break;
            }

            // The null-conditional read turns a missing key28 into null. A missing key, an empty
            // string or whitespace all fall back to Standard.
            var fareTypeString = json["key28"]?.ToString();

            if (!string.IsNullOrWhiteSpace(fareTypeString))
            {
                this.fareType = fareTypeString.FromString<TalderoFareType>();
            }
            else
            {
                this.fareType = TalderoFareType.Standard;
            }
        }
    }
}
