/*
 * Wraps the reply to a cash-payment report, keeping only whether its status field equals the
 * string "1".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Communication.APIReturn.OldVersion
{
    public class TalderoRidePaidInCashResponse : ITalderoResponse
    {
        public bool success { get; private set; }

        public TalderoRidePaidInCashResponse(Dictionary<string, object> json)
        {
            success = (json["status"] as string).Equals("1");
        }
    }
}
