using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace VelvaTra
{
    /// <summary>
    /// Describes one machine category in a list. Only CustomerSelected raises PropertyChanged, so
    /// toggling it updates bound views. Changes to StatusID, MachineID or MachineCategoryName are
    /// not announced.
    /// </summary>
    public class MachineCategories:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        void RaisePropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public string StatusID
        {
            get;
            set;
        }
        public string MachineID
        {
            get;
            set;
        }
        public string MachineCategoryName
        {
            get;
            set;
        }

        bool _customerSelected;
        public bool CustomerSelected
        {
            get => _customerSelected;
            set
            {
                // Raises on every assignment, even when the value is unchanged, and uses the
                // property name supplied by CallerMemberName.
                _customerSelected = value;
                RaisePropertyChanged();
            }
        }
    }
}
