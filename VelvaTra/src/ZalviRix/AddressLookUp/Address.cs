/*
 * Holds one address from an address lookup. Its property names keep their lower-case underscore
 * form, and each is a plain auto-property. IsSelected is the only property that raises
 * PropertyChanged, so a bound list can show which entry is selected.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Xamarin.Forms;

namespace ZalviRix.AddressLookUp
{
public class Address : INotifyPropertyChanged
{
    bool _isSelected;

    public event PropertyChangedEventHandler PropertyChanged;

    void RaisePropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Stores the value, then notifies on every assignment, even when the value is
            // unchanged.
            _isSelected = value;
            RaisePropertyChanged();
        }
    }    
    /// <summary>
    /// Stays null until assigned, so code that reads it must handle a missing list.
    /// </summary>
    public List<string> formatted_address {get;set;}
    public string thoroughfare{get;set;}
    public string building_name{get;set;}
    public string sub_building_name{get;set;}
    public string sub_building_number{get;set;}
    public string building_number{get;set;}
    public string line_1{get;set;}
    public string line_2{get;set;}
    public string line_3{get;set;}
    public string line_4{get;set;}
    public string locality{get;set;}
    public string town_or_city{get;set;}
    public string county{get;set;}
    public string district{get;set;}
    public string country{get;set;}
    public string address_string{get;set;}
}
}
