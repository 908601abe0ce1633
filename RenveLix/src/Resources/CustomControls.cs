using Xamarin.Forms;

namespace RenveLix.Resources
{
    // The app's own entry and pickers, drawn as the plain controls.
    public class CustomEntry : Entry
    {
    }

    public class CustomPicker : Picker
    {
    }

    public class CustomDatePicker : DatePicker
    {
    }
}
