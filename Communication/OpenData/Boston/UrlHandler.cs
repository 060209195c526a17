/*
 * Builds Boston driver and vehicle lookup URLs from a license and fetches each as an untyped
 * object through JsonCacher.GetObj, handing the caller's failure callback on.
 */
using System;
using System.Threading.Tasks;
using Communication;
using Utilities;

namespace Communication.OpenData.Boston {

  public static class UrlHandler {
    public static readonly string appbaseV1Url = "https://pilot.service.example/api/v1/";

    /// <summary>
    /// The trailing "?" lets callers append one query pair, so license X123 yields
    /// "driver/info/boston?driver_license=X123".
    /// </summary>
    private static readonly string getTaxiDriverUrl = UrlHandler.appbaseV1Url + "driver/info/boston?";

    private static readonly string getYellowCabUrl = UrlHandler.appbaseV1Url + "driver/vehicle/boston?";

    public static async Task<Object> GetTaxiDriverInfo(string license, Action<FailureReason> onFailure) {
      return await JsonCacher.GetObj<object>((UrlHandler.getTaxiDriverUrl + "driver_license=" + license), onFailure).ConfigureAwait(false);
    }

    /// <summary>
    /// Same query as the driver lookup, against the vehicle path.
    /// </summary>
    public static async Task<Object> GetYellowCabInfo(string license, Action<FailureReason> onFailure) {
      return await JsonCacher.GetObj<object>((UrlHandler.getYellowCabUrl + "driver_license=" + license), onFailure).ConfigureAwait(false);
    }
  }
}
