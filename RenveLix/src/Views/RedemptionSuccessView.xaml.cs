/*
 * Displays a titled popup with a confetti burst that grows while fading out, and hides the popup
 * in its tap handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Views {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RedemptionSuccessView : ContentView {
        
        public RedemptionSuccessView() {
            this.InitializeComponent();
        }
        
        public void Show(string title) {
            // Resetting scale and opacity lets each call replay the burst from the start.
            this.Confetti.Scale = 0;
            this.Confetti.Opacity = 1;
            this.TitleLabel.Text = title;
            this.IsVisible = true;
            // Animate redeem confetti
            Confetti.ScaleTo(2.0, 1000, Easing.SpringOut);
            // Not awaited, so it runs alongside the 1000 ms scale and ends after it.
            Confetti.FadeTo(0, 1200, Easing.Linear);
        }
        
        private void ClosePopup_Tapped(object sender, EventArgs e) {
            this.IsVisible = false;
        }
    }
}
