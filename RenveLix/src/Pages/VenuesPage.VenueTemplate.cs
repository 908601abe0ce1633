/*
 * Builds one venue row in code: a tappable stack holding a header line (favourite star and site
 * name), an italic address line and a divider. LoadDataTemplate creates a fresh element tree on
 * each call, binds it to the row's item and sends taps to the owning page's handler. FindResource
 * looks up styles, colours and converters, so root must be set before any row is built.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveLix.Resources;

namespace RenveLix.Pages
{
    public partial class VenuesPage : ContentPage
    {
        private sealed partial class VenueTemplate
        {
            /// <summary>
            /// The owning page, which supplies the tap handler, the favourite parameter and the
            /// first resource dictionary searched.
            /// </summary>
            internal VenuesPage root;

            internal object LoadDataTemplate()
            {
                StackLayout container = new StackLayout();
                container.Margin = new Thickness(6, 2, 6, 2);
                container.Behaviors.Add(new CustomButtonBehavior());

                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += root.VenueSelected_Tapped;
                // Binding "." passes the whole bound venue as the parameter, so the handler can
                // tell which row was tapped.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                container.GestureRecognizers.Add(tapGesture);

                StackLayout headerRow = new StackLayout();
                headerRow.Orientation = StackOrientation.Horizontal;
                headerRow.HorizontalOptions = LayoutOptions.Start;

                Image favouriteIcon = new Image();
                favouriteIcon.Style = (Style)FindResource("NavButton");
                ImageResourceExtension starImage = new ImageResourceExtension();
                starImage.Source = "RenveLix.Assets.Icons.Star.png";
                favouriteIcon.Source = (ImageSource)starImage.ProvideValue(null);
                // The star's visibility comes from running VenueID through the converter, with the
                // page's favourite label as parameter.
                favouriteIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("VenueID",
                    converter: (IValueConverter)FindResource("CompareStringConverterLabelText"),
                    converterParameter: root.FavVenueIDlabel));
                headerRow.Children.Add(favouriteIcon);

                Label nameLabel = new Label();
                nameLabel.Style = (Style)FindResource("VenueName");
                // Unboxing into Color needs the key to resolve; a null from FindResource throws
                // here, unlike the Style casts.
                nameLabel.TextColor = (Color)FindResource("ButtonColour");
                nameLabel.SetBinding(Label.TextProperty, new Binding("SiteName"));
                headerRow.Children.Add(nameLabel);

                container.Children.Add(headerRow);

                Label addressLabel = new Label();
                addressLabel.Style = (Style)FindResource("VenueName");
                addressLabel.FontAttributes = FontAttributes.Italic;
                addressLabel.FontSize = 12;
                // The negative top margin pulls the address up under the name.
                addressLabel.Margin = new Thickness(0, -4, 0, 0);
                addressLabel.SetBinding(Label.TextProperty, new Binding("SiteAddress"));
                container.Children.Add(addressLabel);

                Frame divider = new Frame();
                divider.Style = (Style)FindResource("PageDivider");
                container.Children.Add(divider);

                return container;
            }

            /// <summary>
            /// Returns the page entry if present, else the application entry, else null.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources.TryGetValue(key, out object value))
                {
                    return value;
                }
                Application.Current.Resources.TryGetValue(key, out value);
                return value;
            }
        }
    }
}
