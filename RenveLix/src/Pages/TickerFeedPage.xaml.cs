/*
 * Page that applies the shared controller's grid margin to its layout and closes itself when the
 * back control is tapped.
 */
using System;
using VelvaTra;
using RenveLix.Controllers;
using RenveLix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TickerFeedPage : ContentPage
    {
        AppController AppController;

        public TickerFeedPage(AppController appController)
        {
            InitializeComponent();
            AppController = appController;
            MainGrid.Margin = AppController.MainGridThickness;
        }

        private async void Back_Tapped(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack and returns to the page beneath it.
            await Navigation.PopAsync();
        }

    }
}
