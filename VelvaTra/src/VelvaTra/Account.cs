/*
 * Data types for accounts: the sign-in form, the registration form, contact preferences, status
 * replies and the country list. Login and ContactPreferences raise PropertyChanged from every
 * setter, so bound views refresh. Register, Status, StatusInt and the country types are plain
 * property bags with no change events.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace VelvaTra
{
    /// <summary>
    /// The sign-in form. InProgress and StatusString notify, so the form and its busy view follow
    /// each attempt.
    /// </summary>
    public class Login : INotifyPropertyChanged
    {
        /// <summary>
        /// These two raise no change event, so a binding is not told when code sets them.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }

        bool _inProgress;
        public bool InProgress
        {
            get => _inProgress;
            set
            {
                // The event fires on every assignment, even when the value is unchanged.
                _inProgress = value;
                RaisePropertyChanged();
            }
        }

        string _statusString;
        public string StatusString
        {
            get => _statusString;
            set
            {
                _statusString = value;
                RaisePropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's name, e.g. "InProgress". The null check
        /// skips the call when nothing has subscribed.
        /// </summary>
        void RaisePropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Unlike Login, this class has no change notification, so a view bound to its InProgress or
    /// StatusString does not update when code sets them.
    /// </summary>
    public class Register
    {
        public string Title { get; set; }
        public string Firstname { get; set; }
        public string Surname { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Town { get; set; }
        public string County { get; set; }
        public string Postcode { get; set; }
        public string HomeTelephone { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// A DateTime, not text. Validators.IsOver18 takes a value like this and compares only its
        /// date part with today's date minus 18 years.
        /// </summary>
        public DateTime Dob { get; set; }
        public Venue FavClub { get; set; }
        public string NationalityID { get; set; }
        public string Occupation { get; set; }
        public string PromoCode { get; set; }
        public bool InProgress { get; set; }
        public string StatusString { get; set; }
    }

    /// <summary>
    /// The member's channels, as ChannelPreferencesPO sends them. Each toggle notifies, so a bound
    /// switch follows it.
    /// </summary>
    public class ContactPreferences : INotifyPropertyChanged
    {
        /// <summary>
        /// One backing field per toggle; each setter below stores its value and then raises
        /// PropertyChanged with its own name.
        /// </summary>
        bool _directMail, _email, _sms, _pushBroadcast, _other;

        public bool DirectMail { get => _directMail; set { _directMail = value; RaisePropertyChanged(); } }
        public bool Email { get => _email; set { _email = value; RaisePropertyChanged(); } }
        public bool SMS { get => _sms; set { _sms = value; RaisePropertyChanged(); } }
        public bool PushBroadcast { get => _pushBroadcast; set { _pushBroadcast = value; RaisePropertyChanged(); } }
        public bool Other { get => _other; set { _other = value; RaisePropertyChanged(); } }

        public event PropertyChangedEventHandler PropertyChanged;

        void RaisePropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class Status
    {
        public string StatusID { get; set; }
    }

    /// <summary>
    /// A status with a value, as DecimalPO and IntegerPO send it.
    /// </summary>
    public class StatusInt
    {
        public string StatusID { get; set; }
        /// <summary>
        /// Response is a string even for decimal or integer replies, so the reader must parse it.
        /// </summary>
        public string Response { get; set; }
    }

    public class CountryPO
    {
        public string CountryID { get; set; }
        public string CountryName { get; set; }
    }

    /// <summary>
    /// {"Countries":{"CountryPO":[...]}} once GetCountries has unwrapped CountriesPO.
    /// </summary>
    public class CountryList
    {
        public CountryArray Countries { get; set; }
    }

    public class CountryArray
    {
        public List<CountryPO> CountryPO { get; set; }
    }
}
