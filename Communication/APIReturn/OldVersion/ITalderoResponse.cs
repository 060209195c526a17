using Newtonsoft.Json;

namespace Communication.APIReturn.OldVersion
{
    public interface ITalderoResponse
    {
        /// <summary>
        /// This variable is immutable.
        /// this variable will be set by the constructor to true if json["status"] == "1"
        /// </summary>
        bool success { get; }
    }
}
