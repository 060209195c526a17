// Stand-in for HERE's flexible polyline decoder (com.here.flexpolyline), which no registry here
// serves: only decode(string) and LatLngZ, as the app calls them. Written from the published
// format description: a header (version 1, then precision, third-dimension type and its
// precision), then per point the zig-zag encoded deltas of the scaled values, each as a varint of
// 5-bit chunks (low chunk first, 0x20 = more follows) in the URL-safe base64 alphabet.
using System;
using System.Collections.Generic;

namespace com.here.flexpolyline
{
	public static class HerePolylineDecoder
	{
		const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

		public class LatLngZ
		{
			public double lat;
			public double lng;
			public double z;

			public LatLngZ (double lat, double lng, double z)
			{
				this.lat = lat;
				this.lng = lng;
				this.z = z;
			}
		}

		public static List<LatLngZ> decode (string encoded)
		{
			if (string.IsNullOrEmpty (encoded))
				throw new ArgumentException ("Empty polyline", nameof (encoded));
			int index = 0;
			if (ReadUnsigned (encoded, ref index) != 1)
				throw new ArgumentException ("Unsupported polyline version", nameof (encoded));
			long header = ReadUnsigned (encoded, ref index);
			double factor = Math.Pow (10, header & 15);
			bool hasZ = ((header >> 4) & 7) != 0;
			double zFactor = Math.Pow (10, (header >> 7) & 15);

			var points = new List<LatLngZ> ();
			long lat = 0, lng = 0, z = 0;
			while (index < encoded.Length) {
				lat += ReadSigned (encoded, ref index);
				lng += ReadSigned (encoded, ref index);
				if (hasZ)
					z += ReadSigned (encoded, ref index);
				points.Add (new LatLngZ (lat / factor, lng / factor, z / zFactor));
			}
			return points;
		}

		static long ReadSigned (string encoded, ref int index)
		{
			long value = ReadUnsigned (encoded, ref index);
			return (value & 1) != 0 ? ~(value >> 1) : value >> 1;
		}

		static long ReadUnsigned (string encoded, ref int index)
		{
			long value = 0;
			int shift = 0;
			while (true) {
				if (index >= encoded.Length)
					throw new ArgumentException ("Polyline ends inside a value", nameof (encoded));
				int chunk = Alphabet.IndexOf (encoded [index++]);
				if (chunk < 0)
					throw new ArgumentException ("Invalid polyline character", nameof (encoded));
				value |= (long)(chunk & 0x1F) << shift;
				if ((chunk & 0x20) == 0)
					return value;
				shift += 5;
			}
		}
	}
}
