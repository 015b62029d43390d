/*
 * Exposes a nullable timestamp, latitude and longitude, and takes new values as a
 * Xamarin.Essentials Location.
 */
using System;
using Xamarin.Essentials;

namespace PelnoTra.Interfaces
{
    public interface IPositionTracked
    {
        DateTimeOffset? PositionTimestamp { get; }

        double? PositionLatitude { get; }
        double? PositionLongitude { get; }

        void SetLocation(Location position);
    }
}
