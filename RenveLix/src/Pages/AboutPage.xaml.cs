/*
 * Shows an about screen bound to the shared AppController; it pops back to the previous page on
 * back, and sends privacy and terms taps to Popup.ViewData with a title and a short key.
 */
using System;
using RenveLix.Controllers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        private AppController AppController;

        public AboutPage (AppController appController)
        {
            InitializeComponent ();
            AppController = appController;
            BindingContext = AppController;
            // The margin is read once here, so later changes to MainGridThickness won't move this
            // page.
            MainGrid.Margin = AppController.MainGridThickness;
        }

        private async void Back_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void Privacy_Tapped(object sender, EventArgs e)
        {
            Popup.ViewData(AppController, "Privacy Policy", "privacy");
        }

        private void Terms_Tapped(object sender, EventArgs e)
        {
            Popup.ViewData(AppController, "Terms and Conditions", "terms");
        }
    }
}
