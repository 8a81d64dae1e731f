/*
 * Holds a named circular map area (centre coordinates plus a radius) linked to a program id, and
 * raises property-change notifications for data binding. Position is stored apart from Latitude
 * and Longitude, and setting those does not rebuild it, so the constructor and CloneFrom each
 * build it from the coordinates.
 */
using System;
using MvvmCross.ViewModels;
using Xamarin.Forms.Maps;

namespace SmartApp.Core.Services.Locations
{
    public class Location : MvxNotifyPropertyChanged
    {
        public const float RadiusFixed = 50;

        private string name;
        private double longitude;
        private double latitude;
        private double radius;
        private string programId;

        private Position position;

        public static double ZoomDistance = 10;

        /// <summary>
        /// A fresh GUID string becomes the Id here; Clone and CloneFrom overwrite it so that copies
        /// keep the source's identity.
        /// </summary>
        public Location(string name, double latitude, double longitude, double radius)
        {
            Id = Guid.NewGuid().ToString();
            Name = name;
            Latitude = latitude;
            Longitude = longitude;
            Radius = radius;
            Position = new Position(latitude, longitude);
        }

        public string Id { get; set; }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public double Longitude
        {
            get => longitude;
            set
            {
                longitude = value;
                RaisePropertyChanged(() => Longitude);
            }
        }

        public Position Position
        {
            get => position;
            set
            {
                // Position is a value type, so Equals compares coordinates and an unchanged value
                // raises no notification. A new instance starts at the default (0, 0), so
                // constructing at exactly 0, 0 raises nothing here.
                if (!position.Equals(value))
                {
                    position = value;
                    RaisePropertyChanged(() => Position);
                }
            }
        }

        public double Latitude
        {
            get => latitude;
            set
            {
                latitude = value;
                RaisePropertyChanged(() => Latitude);
            }
        }

        public double Radius
        {
            get => radius;
            set
            {
                radius = value;
                RaisePropertyChanged(() => Radius);
            }
        }

        public string ProgramId
        {
            get => programId;
            set
            {
                programId = value;
                RaisePropertyChanged(() => ProgramId);
            }
        }

        /// <summary>
        /// Copies every value including Id through the setters, so each one raises its own
        /// notification; Position is rebuilt from the copied coordinates instead of being taken
        /// from the source.
        /// </summary>
        public void CloneFrom(Location location)
        {
            Id = location.Id;
            ProgramId = location.ProgramId;
            Name = location.Name;
            Latitude = location.Latitude;
            Longitude = location.Longitude;
            Radius = location.Radius;
            Position = new Position(Latitude, Longitude);
        }

        /// <summary>
        /// The constructor's new GUID is replaced by the source Id, and programId and position are
        /// written to the fields directly, so the copy keeps the source's Position as it is.
        /// </summary>
        public Location Clone()
        {
            return new Location(Name, Latitude, Longitude, Radius)
            {
                programId = programId,
                position = position,
                Id = Id
            };
        }
    }
}
