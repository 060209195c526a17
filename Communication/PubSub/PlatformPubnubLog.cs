using System;

using PubnubApi;

namespace Communication.PubSub
{
    /// <summary>
    /// Log sink handed to the SDK in TalderoPubNub; writes are discarded.
    /// </summary>
    public class PlatformPubnubLog : IPubnubLog
    {
        string logFilePath = "";

        public PlatformPubnubLog()
        {
            
        }
        public void WriteToLog(String log)
        {
           
        }
    }
}
