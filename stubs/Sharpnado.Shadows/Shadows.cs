// Stand-in for Sharpnado.Shadows (shadowed views): Shadows is a plain ContentView that draws no shadow.
using Xamarin.Forms;

namespace Sharpnado.Shades
{
    public class Shadows : ContentView
    {
    }
}
