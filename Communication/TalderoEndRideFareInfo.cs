/*
 * Builds the end-of-ride fare breakdown from a string dictionary, parsing each amount as a number
 * with invariant culture. Every key read must be present: a missing key throws
 * KeyNotFoundException from the indexer, and apart from distance a null or non-numeric value makes
 * double.Parse throw, so one bad entry fails the whole construction.
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace Communication
{
    public class TalderoEndRideFareInfo
    {

        /// <summary>
        /// Private and without a JsonProperty attribute, so Newtonsoft neither reads nor writes it;
        /// only the constructor sets it.
        /// </summary>
        private double? distance;

        [JsonProperty("free_ride_time")]
        private double? freeRideTime;

        [JsonProperty("ride_time",Required=Required.AllowNull)]
        public double? rideTime;

        [JsonProperty("wait_time",Required=Required.AllowNull)]
        private double? waitTime;

        [JsonProperty("fare")]
        public double? measuredFare;

        [JsonProperty("extras")]
        public  double? extrasFare;

        [JsonProperty("surcharges")]
        public double? fareSurcharges;

        [JsonProperty("toll")]
        public double? fareTolls;

        [JsonProperty("accessFee")]
        public double? fareAccessFee;

        [JsonProperty("service_tax")]
        public double? fareServiceTax;

        [JsonProperty("total_fare")]
        public double? totalFare;

        [JsonProperty("tip")]
        public double? tip;

        [JsonProperty("coupon_discount")]
        private double? fareCouponDiscount;

        [JsonProperty("grand_fare")]
        public double? grandFare;

        [JsonProperty("wallet_usage")]
        private double? walletUsage;

        /// <summary>
        /// Unlike the nullable amounts, paidAmount and toDriver cannot represent a missing value;
        /// they hold 0 until set.
        /// </summary>
        [JsonProperty("paid_amount")]
        public double paidAmount;

        [JsonProperty("to_driver")]          
        public double toDriver;
        
      
        public TalderoEndRideFareInfo(Dictionary<string, string> json)
        {
            // A null dictionary returns at once, leaving every nullable amount null and the two
            // plain doubles at 0.
            if (json == null) return;
                     
            double val;                   
                
            // A value that is not a number leaves distance null instead of throwing.
            if(double.TryParse(json["distance"], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                this.distance =  val;

            // InvariantCulture makes "12.50" parse as 12.5 on any device locale, and thousands
            // separators are accepted, so "1,250.5" gives 1250.5 and a comma decimal such as
            // "12,50" gives 1250.
            this.freeRideTime = double.Parse(json["free_ride_time"],CultureInfo.InvariantCulture);            

            this.rideTime = double.Parse(json["ride_time"],CultureInfo.InvariantCulture);

            this.waitTime = double.Parse(json["wait_time"],CultureInfo.InvariantCulture);
           
            this.measuredFare = double.Parse(json["fare"],CultureInfo.InvariantCulture);

            this.extrasFare = double.Parse(json["extras"],CultureInfo.InvariantCulture);

            this.fareSurcharges = double.Parse(json["surcharges"],CultureInfo.InvariantCulture);
           
            this.fareTolls = double.Parse(json["toll"],CultureInfo.InvariantCulture);
            
            this.fareAccessFee = double.Parse(json["accessFee"],CultureInfo.InvariantCulture);

            this.fareServiceTax = double.Parse(json["service_tax"],CultureInfo.InvariantCulture);

            this.totalFare = double.Parse(json["total_fare"],CultureInfo.InvariantCulture);

            this.tip = double.Parse(json["tip"],CultureInfo.InvariantCulture);

            this.fareCouponDiscount = double.Parse(json["coupon_discount"],CultureInfo.InvariantCulture);

            this.grandFare = double.Parse(json["grand_fare"],CultureInfo.InvariantCulture);

            this.walletUsage = double.Parse(json["wallet_usage"],CultureInfo.InvariantCulture);

            this.paidAmount = double.Parse(json["paid_amount"],CultureInfo.InvariantCulture);

            this.toDriver = double.Parse(json["to_driver"],CultureInfo.InvariantCulture);

        }

           
    }

}
