// Stand-in for Android.Locations and the Google Play services maps binding (Android.Gms.Maps, .Model):
// location fixes come from the host's `location` command; the map draws nothing but records its markers,
// lines and camera, which the host's `show` prints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Android.Host;
using Android.Locations;

namespace Android.Locations
{
	public enum Accuracy { Fine = 1, Coarse = 2 }
	public enum Power { NoRequirement = 0, Low = 1, Medium = 2, High = 3 }
	public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

	public class Criteria : Java.Lang.Object
	{
		public Accuracy Accuracy { get; set; }
		public Power PowerRequirement { get; set; }
		public bool BearingRequired { get; set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, OS.Bundle extras);
	}

	public class Location : Java.Lang.Object
	{
		const double EarthRadius = 6371008.8;
		float bearing, accuracy;

		public Location(string provider) { Provider = provider; }
		public string Provider { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public long Time { get; set; }
		public bool HasBearing { get; private set; }
		public bool HasAccuracy { get; private set; }
		public float Bearing { get => bearing; set { bearing = ((value % 360) + 360) % 360; HasBearing = true; } }
		public float Accuracy { get => accuracy; set { accuracy = value; HasAccuracy = true; } }

		static double Rad(double d) { return d * Math.PI / 180; }

		/// <summary>Great-circle distance in metres.</summary>
		public float DistanceTo(Location dest)
		{
			// This stub measures on a sphere of mean radius, while Android's distanceTo works on
			// the WGS84 ellipsoid, so the results differ slightly.
			double dLat = Rad(dest.Latitude - Latitude), dLng = Rad(dest.Longitude - Longitude);
			double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Rad(Latitude)) * Math.Cos(Rad(dest.Latitude)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
			return (float)(2 * EarthRadius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
		}

		/// <summary>Initial bearing in degrees east of true north, -180 to 180.</summary>
		public float BearingTo(Location dest)
		{
			double p1 = Rad(Latitude), p2 = Rad(dest.Latitude), dl = Rad(dest.Longitude - Longitude);
			double y = Math.Sin(dl) * Math.Cos(p2), x = Math.Cos(p1) * Math.Sin(p2) - Math.Sin(p1) * Math.Cos(p2) * Math.Cos(dl);
			return (float)(Math.Atan2(y, x) * 180 / Math.PI);
		}
	}

	/// <summary>One GPS provider whose fixes the host feeds; updates arrive on the UI thread.</summary>
	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";
		public const string PassiveProvider = "passive";

		/// <summary>
		/// The criteria and enabledOnly are ignored here and gps always comes back, whereas Android
		/// returns the provider that best meets the criteria.
		/// </summary>
		public string GetBestProvider(Criteria criteria, bool enabledOnly) { return GpsProvider; }

		/// <summary>
		/// The provider, minTime and minDistance are ignored here, so every fix reaches each
		/// listener, whereas Android throttles updates by the time and distance given.
		/// </summary>
		public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
		{
			lock (Device.LocationListeners)
				if (!Device.LocationListeners.Any(l => l.Value == listener))
					Device.LocationListeners.Add(new KeyValuePair<Context, ILocationListener>(null, listener));
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (Device.LocationListeners)
				Device.LocationListeners.RemoveAll(l => l.Value == listener);
		}

		/// <summary>
		/// The provider is ignored here, whereas Android keeps a separate last fix for each
		/// provider.
		/// </summary>
		public Location GetLastKnownLocation(string provider) { return Device.LastLocation; }
	}
}

namespace Android.Gms.Maps.Model
{
	public class LatLng : Java.Lang.Object
	{
		/// <summary>
		/// Latitude is clamped as in the Maps SDK, but longitude is kept as given, where the SDK
		/// wraps it into -180 to 180.
		/// </summary>
		public LatLng(double latitude, double longitude) { Latitude = Math.Clamp(latitude, -90, 90); Longitude = longitude; }
		public double Latitude { get; }
		public double Longitude { get; }
		public override string ToString() { return Latitude.ToString("F5", CultureInfo.InvariantCulture) + "," + Longitude.ToString("F5", CultureInfo.InvariantCulture); }
	}

	public class LatLngBounds : Java.Lang.Object
	{
		public LatLngBounds(LatLng southwest, LatLng northeast) { Southwest = southwest; Northeast = northeast; }
		public LatLng Southwest { get; }
		public LatLng Northeast { get; }
		/// <summary>
		/// This is a plain average of the corners, whereas the SDK's centre allows for bounds that
		/// cross the 180th meridian.
		/// </summary>
		public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);

		public class Builder : Java.Lang.Object
		{
			readonly List<LatLng> points = new List<LatLng>();
			public Builder Include(LatLng point) { points.Add(point); return this; }

			public LatLngBounds Build()
			{
				if (points.Count == 0)
					throw new Java.Lang.IllegalStateException("no included points");
				// The min and max of the points make the box, so points on both sides of the 180th
				// meridian span nearly the whole globe, whereas the SDK's builder picks the
				// narrower box across the meridian.
				return new LatLngBounds(new LatLng(points.Min(p => p.Latitude), points.Min(p => p.Longitude)),
					new LatLng(points.Max(p => p.Latitude), points.Max(p => p.Longitude)));
			}
		}
	}

	public class CameraPosition : Java.Lang.Object
	{
		public CameraPosition(LatLng target, float zoom, float tilt, float bearing) { Target = target; Zoom = zoom; Tilt = tilt; Bearing = bearing; }
		public LatLng Target { get; }
		public float Zoom { get; }
		public float Tilt { get; }
		public float Bearing { get; }
		public static Builder InvokeBuilder() { return new Builder(); }

		public class Builder : Java.Lang.Object
		{
			LatLng target;
			float zoom, bearing;
			public Builder Target(LatLng target) { this.target = target; return this; }
			public Builder Zoom(float zoom) { this.zoom = zoom; return this; }
			public Builder Bearing(float bearing) { this.bearing = bearing; return this; }
			public CameraPosition Build() { return new CameraPosition(target, zoom, 0, bearing); }
		}
	}

	public class BitmapDescriptor : Java.Lang.Object
	{
		internal BitmapDescriptor(string name) { Name = name; }
		internal string Name { get; }
	}

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor FromBitmap(Graphics.Bitmap image) { return new BitmapDescriptor(image.Name); }
	}

	public class MapStyleOptions : Java.Lang.Object
	{
		public MapStyleOptions(string json) { Json = json; }
		internal string Json { get; }
		public static MapStyleOptions LoadRawResourceStyle(Context context, int resourceId) { return new MapStyleOptions(File.ReadAllText(Res.File("raw", resourceId))); }
	}

	public class MarkerOptions : Java.Lang.Object
	{
		internal LatLng Position;
		internal BitmapDescriptor Icon;
		internal string Title;
		public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
		public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
		public MarkerOptions SetTitle(string title) { Title = title; return this; }
	}

	public class Marker : Java.Lang.Object
	{
		readonly Maps.GoogleMap map;
		LatLng position;
		internal BitmapDescriptor Icon;
		internal bool Removed;

		internal Marker(Maps.GoogleMap map, MarkerOptions o) { this.map = map; position = o.Position; Icon = o.Icon; Title = o.Title; }
		public string Title { get; set; }
		public float ZIndex { get; set; }
		public LatLng Position { get => position; set { position = value; map.Changed(this); } }
		public void SetIcon(BitmapDescriptor icon) { Icon = icon; map.Changed(this); }
		public void Remove() { Removed = true; map.Changed(this); }
	}

	public class PolylineOptions : Java.Lang.Object
	{
		internal readonly List<LatLng> Points = new List<LatLng>();
		internal int Color;
		internal float Width;
		public PolylineOptions Add(params LatLng[] points) { Points.AddRange(points); return this; }
		public PolylineOptions InvokeColor(int color) { Color = color; return this; }
		public PolylineOptions InvokeWidth(float width) { Width = width; return this; }
	}

	public class Polyline : Java.Lang.Object
	{
		readonly Maps.GoogleMap map;
		internal readonly List<LatLng> Points;
		internal bool Removed;
		internal Polyline(Maps.GoogleMap map, PolylineOptions o) { this.map = map; Points = o.Points.ToList(); }
		public void Remove() { Removed = true; map.Changed(this); }
	}
}

namespace Android.Gms.Maps
{
	using Android.Gms.Maps.Model;

	public interface IOnMapReadyCallback
	{
		void OnMapReady(GoogleMap googleMap);
	}

	public class MapFragment : App.Fragment
	{
		GoogleMap map;

		/// <summary>The map is handed over later on the UI thread, as Play services does.</summary>
		public void GetMapAsync(IOnMapReadyCallback callback)
		{
			if (map == null)
			{
				map = new GoogleMap();
				Device.Maps.Add(map);
			}
			Device.Post(() => callback.OnMapReady(map));
			map.Owner = Device.ActivityOf(callback as Context);
		}
	}

	public class UiSettings : Java.Lang.Object
	{
		public bool MyLocationButtonEnabled { get; set; } = true;
		public bool ZoomControlsEnabled { get; set; }
	}

	public class CameraUpdate : Java.Lang.Object
	{
		internal readonly Func<CameraPosition, CameraPosition> Apply;
		internal CameraUpdate(Func<CameraPosition, CameraPosition> apply) { Apply = apply; }
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewCameraPosition(CameraPosition position) { return new CameraUpdate(old => position); }
		public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) { return new CameraUpdate(old => new CameraPosition(latLng, zoom, old.Tilt, old.Bearing)); }
		public static CameraUpdate NewLatLng(LatLng latLng) { return new CameraUpdate(old => new CameraPosition(latLng, old.Zoom, old.Tilt, old.Bearing)); }

		/// <summary>The centre of the bounds, at the largest zoom that fits them on the 1080x1920 screen less the padding.</summary>
		public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
		{
			return new CameraUpdate(old =>
			{
				double MercY(double lat) { var s = Math.Sin(lat * Math.PI / 180); return Math.Log((1 + s) / (1 - s)) / 2; }
				double lngFrac = Math.Max(1e-9, (bounds.Northeast.Longitude - bounds.Southwest.Longitude) / 360);
				double latFrac = Math.Max(1e-9, (MercY(bounds.Northeast.Latitude) - MercY(bounds.Southwest.Latitude)) / (2 * Math.PI));
				double world = 256 * 3.0;
				double zoom = Math.Min(Math.Log2((1080 - 2 * padding) / (world * lngFrac)), Math.Log2((1920 - 2 * padding) / (world * latFrac)));
				return new CameraPosition(bounds.Center, (float)Math.Clamp(zoom, 2, 21), old.Tilt, old.Bearing);
			});
		}
	}

	public class GoogleMap : Java.Lang.Object
	{
		readonly List<Marker> markers = new List<Marker>();
		readonly List<object> changed = new List<object>();
		bool cameraChanged, cleared;
		internal App.Activity Owner;

		public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2, 0, 0);
		public UiSettings UiSettings { get; } = new UiSettings();
		public bool MyLocationEnabled { get; set; }
		public bool TrafficEnabled { get; set; }
		public event EventHandler CameraIdle;
		public event EventHandler CameraMove;
		public event EventHandler<MyLocationChangeEventArgs> MyLocationChange;

		/// <summary>False when the style is not a JSON array, as the real map refuses it.</summary>
		public bool SetMapStyle(MapStyleOptions style)
		{
			try { return JsonDocument.Parse(style.Json).RootElement.ValueKind == JsonValueKind.Array; }
			catch (JsonException) { return false; }
		}

		public Marker AddMarker(MarkerOptions options)
		{
			if (options.Position == null)
				throw new ArgumentException("no position");
			var m = new Marker(this, options);
			markers.Add(m);
			Changed(m);
			return m;
		}

		public Polyline AddPolyline(PolylineOptions options)
		{
			var p = new Polyline(this, options);
			Changed(p);
			return p;
		}

		public void Clear()
		{
			// Only markers are flagged removed here, and lines added earlier stay unflagged,
			// whereas the real clear removes every marker, line and overlay.
			markers.ForEach(m => m.Removed = true);
			markers.Clear();
			lock (changed) { changed.Clear(); cleared = true; }
		}

		/// <summary>
		/// Padding is ignored here, whereas the real map shifts its camera centre and controls by
		/// it.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom) { }

		/// <summary>Moves the camera; the moving and idle events follow on the UI thread.</summary>
		public void AnimateCamera(CameraUpdate update)
		{
			// The camera jumps at once and each event fires a single time here, whereas the real
			// map animates over time and raises move events repeatedly.
			CameraPosition = update.Apply(CameraPosition);
			cameraChanged = true;
			Device.Post(() => CameraMove?.Invoke(this, EventArgs.Empty));
			Device.Post(() => CameraIdle?.Invoke(this, EventArgs.Empty));
		}

		internal void OnMyLocation(Location location)
		{
			if (MyLocationEnabled)
				MyLocationChange?.Invoke(this, new MyLocationChangeEventArgs(location));
		}

		internal void Changed(object item)
		{
			lock (changed)
				if (!changed.Contains(item))
					changed.Add(item);
		}

		internal void Print(TextWriter w)
		{
			lock (changed)
			{
				if (cleared)
					w.WriteLine("map: cleared");
				foreach (var item in changed)
					if (item is Marker m)
						w.WriteLine(m.Removed ? "marker removed: " + m.Icon?.Name : "marker: " + m.Icon?.Name + " " + m.Position);
					else if (item is Polyline p)
						w.WriteLine(p.Removed ? "line removed: " + p.Points.Count + " points" : "line: " + p.Points.Count + " points");
				if (cameraChanged)
					w.WriteLine("camera: " + CameraPosition.Target + " zoom " + CameraPosition.Zoom.ToString("F1", CultureInfo.InvariantCulture));
				changed.Clear();
				cleared = cameraChanged = false;
			}
		}

		public class MyLocationChangeEventArgs : EventArgs
		{
			public MyLocationChangeEventArgs(Location location) { Location = location; }
			public Location Location { get; }
		}
	}
}
