/*
 * Holds a customer's account, contact and loyalty details as plain auto-properties. Only Editing
 * and IsValidated raise PropertyChanged, so views bound to them follow each change. Assigning any
 * other property after a view has bound does not update that view by itself.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Xamarin.Forms;

namespace VelvaTra
{
    public class Customer : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain auto-property with no notification, so setting it does not refresh a bound busy
        /// indicator by itself.
        /// </summary>
        public bool IsBusy
        {
            get;
            set;
        }   
        public string StatusID
        {
            get;
            set;
        }
        public string MembershipNo
        {
            get;
            set;
        }
        public string Password
        {
            get;
            set;
        }        
        public string Title
        {
            get;
            set;
        }
         public string FirstName
        {
            get;
            set;
        }
        public string Surname
        {
            get;
            set;
        }
        public string PhoneNumber
        {
            get;
            set;
        }
        public string MobilePhone
        {
            get;
            set;
        }
        public string Address1
        {
            get;
            set;
        }
        public string Address2
        {
            get;
            set;
        }
        public string Address3
        {
            get;
            set;
        }
        public string Town
        {
            get;
            set;
        }
        public string County
        {
            get;
            set;
        }
        public string PostCode
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }
        public string FaceBookID
        {
            get;
            set;
        }
        public string FavVenueID
        {
            get;
            set;
        }
        /// <summary>
        /// Defaults to 0 until assigned, while each string property starts as null.
        /// </summary>
        public int Points
        {
            get;
            set;
        }
        public string MembershipBarcode
        {
            get;
            set;
        }
        public string FullName
        {
            get;
            set;
        }
        public string Langtag {get;set;}
        public string Occupation {get;set;}
        public string NationalityID {get;set;}
        public string DisplayName {get;set;}

        bool _editing;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value does not
        /// change, so bound views re-read it each time it is set.
        /// </summary>
        public bool Editing
        {
            get => _editing;
            set
            {
                _editing = value;
                RaisePropertyChanged();
            }
        }

        bool _isValidated;
        public bool IsValidated
        {
            get => _isValidated;
            set
            {
                _isValidated = value;
                RaisePropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, for example
        /// "Editing" when called from that setter. The null-conditional call skips raising when no
        /// handler is subscribed.
        /// </summary>
        void RaisePropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    }
}
