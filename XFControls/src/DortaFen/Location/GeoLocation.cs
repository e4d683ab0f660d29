/*
 * Represents a point as a latitude/longitude pair of doubles with value equality. Two instances
 * are equal when both coordinates match under double.Equals, and the == and != operators reach
 * that same comparison after handling null references.
 */
using System;

namespace DortaFen.Location
{
    public sealed class GeoLocation
    {
        private double _latitude;
        public double Latitude 
        {
            get { return this._latitude; }
            set { this._latitude = value; }
        }

        private double _longitude;
        public double Longitude
        {
            get { return this._longitude; }
            set { this._longitude = value; }
        }

        /// <summary>
        /// Each read builds a new instance with both coordinates NaN; because double.Equals treats
        /// NaN as equal to NaN, two Empty instances still compare equal with Equals and ==.
        /// </summary>
        public static GeoLocation Empty
        {
            get
            {
                return new GeoLocation
                {
                    Latitude = double.NaN,
                    Longitude = double.NaN
                };
            }
        }

        public override bool Equals(object toCompare)
        {
            if (!(toCompare is GeoLocation))
            {
                return false;
            }
            return Equals((GeoLocation)toCompare);
        }

        public bool Equals(GeoLocation toCompare)
        {
            if (toCompare == null)
            {
                return false;
            }
            if (GetType() != toCompare.GetType())
            {
                return false;
            }
            var loc1 = this;
            var loc2 = toCompare;
            // double.Equals, not ==, is what lets NaN coordinates match each other here.
            if (!loc1.Latitude.Equals(loc2.Latitude))
            {
                return false;
            }
            if (!loc1.Longitude.Equals(toCompare.Longitude))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so swapped coordinates such as (10, 20) and (20, 10) hash alike;
            // equal locations always share a hash because both methods read the same two values.
            return Latitude.GetHashCode() ^ Longitude.GetHashCode();
        }

        public static bool operator ==(GeoLocation location1, GeoLocation location2)
        {
            // Two null references are equal and null never equals an instance; these checks run
            // first so Equals is never called on null.
            if (object.ReferenceEquals(location1, null))
            {
                return object.ReferenceEquals(location2, null);
            }
            if (object.ReferenceEquals(location2, null))
            {
                return false;
            }
            if (location1.GetType() != location2.GetType())
            {
                return false;
            }

            return location1.Equals(location2);
        }

        public static bool operator !=(GeoLocation location1, GeoLocation location2)
        {
            return !(location1 == location2);
        }
    }
}
