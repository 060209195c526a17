namespace Utilities
{
    /// <summary>
    /// A latitude and longitude pair in degrees, as the polyline helpers read and write them.
    /// </summary>
    public class CoordinateEntity
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public CoordinateEntity()
        {
        }

        public CoordinateEntity(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
