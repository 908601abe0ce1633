/*
 * Shows key/value rows fetched through the shared AppController under the key "online". Each time
 * the page appears it shows a placeholder row and then swaps in the fetched list.
 */
using VelvaTra;
using RenveLix.Controllers;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnlinePage : ContentPage
    {
        AppController AppController;

        public OnlinePage(AppController appController)
        {
            InitializeComponent();

            AppController = appController;

            // XAML bindings resolve against the controller passed in by the caller.
            BindingContext = AppController;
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

            // Runs on every appearance, so the data is fetched again whenever the page is shown.
            GetData();
        }

        private async void GetData()
        {
            try
            {
                List<JsonDocumentItem> items = new List<JsonDocumentItem>()
                {
                    new JsonDocumentItem() { key = "Loading..", value = "Please wait Retrieving data" }
                };
                // This single row stays visible until the awaited fetch returns.
                JsonDocView.ItemsSource = items;

                // If the fetch throws, the empty catch discards the exception and the placeholder
                // row stays shown.
                items = await AppController.JsonDocument_Get("online");
                JsonDocView.ItemsSource = items;

            }
            catch (Exception)
            { }
        }
    }
}
