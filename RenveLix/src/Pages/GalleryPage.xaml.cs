/*
 * Shows the gallery for a chosen view, using the shared controller as both the data source and the
 * binding context. When the page appears it opens the venues view, and a tapped control can switch
 * to another view. Each switch sets the controller's current view, calls Gallery_Get, waits one
 * second, then hides the loading overlay and fades the gallery in.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryPage : ContentPage
    {
        private Controllers.AppController AppController;

        public GalleryPage(Controllers.AppController appController)
        {
            InitializeComponent();

            AppController = appController;
            BindingContext = AppController;

            MainGrid.Margin = AppController.MainGridThickness;
        }

        private async void Back_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetGallery("gallery_venues");
        }

        private void ChangeView_Tapped(object sender, EventArgs e)
        {
            try
            {
                // A parameter that is not a string becomes null here, and GetGallery then does
                // nothing.
                string value = ((TappedEventArgs)e).Parameter as string;
                GetGallery(value);
            }
            catch (Exception)
            {
            }
        }

        private async void GetGallery(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // The view is set before Gallery_Get so that the call sees the new selection.
                AppController.CurrentView = value;
                AppController.Gallery_Get();
                // The one-second wait runs for a fixed time and does not track Gallery_Get.
                await Task.Delay(1000);
                LoadingView.IsVisible = false;
                // The fade to full opacity takes one second and is not awaited.
                _ = GalleryView.FadeTo(1, 1000, Easing.Linear);
            }
        }
    }
}
