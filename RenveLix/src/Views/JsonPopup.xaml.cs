/*
 * Shows a popup with a header and a list of items that a controller builds from a given string,
 * and hides the popup and clears the list when closed.
 */
using VelvaTra;
using RenveLix.Controllers;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JsonPopup : ContentView
    {
        public JsonPopup()
        {
            InitializeComponent();
        }

        public async void ViewData(AppController appController, string header, string value)
        {
            try
            {
                HeaderLabel.Text = header;
                // The popup shows before the await, so the header appears while the items load;
                // any exception skips the binding and leaves the list unchanged.
                IsVisible = true;
                List<JsonDocumentItem> items = await appController.JsonDocument_Get(value);
                BindableLayout.SetItemsSource(this.JsonDocView, items);
            }
            catch (Exception) { }
        }
        private void ClosePopup_Tapped(object sender, EventArgs e)
        {
            this.IsVisible = false;
            // Clearing the source means the next ViewData never shows the previous items.
            BindableLayout.SetItemsSource(this.JsonDocView, null);
        }
    }
}
