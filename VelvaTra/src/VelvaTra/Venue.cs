/*
 * Holds a venue's site, contact and location details for display. Favourite is the only property
 * that raises PropertyChanged, so a bound favourite marker follows each toggle. CompareTo orders
 * venues by SiteName with the culture-sensitive string.Compare, so a sort of List<Venue> puts
 * "Alpha" before "Beta". A null other venue counts as smaller, and a null SiteName sorts before
 * any non-null name.
 */
using System;
using VelvaTra;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace VelvaTra
{
    public class Venue:INotifyPropertyChanged, IComparable<Venue>
    {
         public string StatusID
        {
            get;
            set;
        }
        public string VenueID
        {
            get;
            set;
        }
        public string SiteName
        {
            get;
            set;
        }
        public string SiteAddress
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }
        public string SiteTelephone
        {
            get;
            set;
        }
        public string FaceBookURL
        {
            get;
            set;
        }

        /// <summary>
        /// The name is spelled Longtitude, and any binding or mapping must use that exact spelling.
        /// </summary>
        public double Longtitude
        {
            get;
            set;
        }

        public double Latitude
        {
            get;
            set;
        }
        public string InClubPrinting
        {
            get;
            set;
        }
        public string ImageURL
        {
            get;
            set;
        }
        /// <summary>
        /// Distance and DistanceInfo are plain properties with no notification, so values set after
        /// binding are not shown until the view rebinds.
        /// </summary>
        public double Distance
        {
            get;
            set;
        }
        public string DistanceInfo
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
        public string Manager
        {
            get;
            set;
        }

        bool _favourite;

        public bool Favourite
        {
            get
            {
                return _favourite;
            }
            set
            {
                // The new value is stored before the event is raised, so handlers that read
                // Favourite see the new value.
                _favourite =  value;
                   RaisePropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName passes "Favourite" when called from that setter. Nothing is raised
        /// while no handler is subscribed.
        /// </summary>
        void RaisePropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Venues sort by SiteName, the order Maxim.Venues_Get gives them.
        /// </summary>
        public int CompareTo(Venue other) => other == null ? 1 : string.Compare(SiteName, other.SiteName);

    }
}
