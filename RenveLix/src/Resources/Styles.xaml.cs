/*
 * A resource dictionary whose entries come from its XAML, loaded when constructed.
 */
using Xamarin.Forms;

namespace RenveLix.Resources
{
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            InitializeComponent();
        }
    }
}
