namespace Taldero.Common;
public partial class TalderoMakeAndModel
{
    /// <summary>
    /// Static fallback image names; the green one matches the initial value of
    /// TalderoModelGreenImage, so that property starts out as the unknown picture until assigned.
    /// </summary>
    public static string YellowUnknown => "Unknown_Unknown";
    public static string GreenUnknown => "GUnknown_Unknown";
    public string TalderoModelGreenImage { get; private set; } = "GUnknown_Unknown";

    /// <summary>
    /// Private constructor, so instances can only be created from inside this partial class.
    /// </summary>
    private TalderoMakeAndModel()
    {
    }

    public string Make { get; private set; }
    public string Model { get; private set; }
    public string TalderoModel { get; private set; }
    public string TalderoModelYellowImage { get; private set; }
    public bool VehicleIsEco { get; private set; }
    public bool VehicleIsMax { get; private set; }
    public bool VehicleIsSUV { get; private set; }
    public bool VehicleIsSedan { get; private set; }
}
