/*
 * Builds the login page's whole visual tree in code: a sign-in grid and a registration scroll view
 * that starts hidden, layered in one grid over a background image, with a hidden popup on top.
 * Entries, pickers and visibility bind to Login.* and Register.* paths on the binding context. The
 * sign-in, register and guest taps run the bound AccountCommand with a string parameter, while the
 * other taps call page handlers. While an InProgress flag is true, the matching form hides and its
 * busy indicator shows.
 */
using VelvaTra;
using RenveLix.Resources;
using RenveLix.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveLix.Pages
{
    public partial class LoginPage
    {
        private Grid LoginView;
        /// <summary>
        /// Starts hidden while LoginView shows; both sit in the same default cell of MainGrid, so
        /// they overlap.
        /// </summary>
        private ScrollView RegisterView;
        /// <summary>
        /// Kept as a field because its items are not filled here; only the SiteName display and the
        /// Register.FavClub selection are bound.
        /// </summary>
        private CustomPicker VenuePicker;
        private Grid MainGrid;
        /// <summary>
        /// Added last to the content grid, so it draws above the background and MainGrid.
        /// </summary>
        private JsonPopup Popup;

        /// <summary>
        /// Resources must be set before any FindResource call below, or the page-level converters
        /// would not be found.
        /// </summary>
        private void InitializeComponent()
        {
            var invertBoolConverter = new InvertBoolConverter();
            var resources = new ResourceDictionary();
            resources.Add("InvertBoolConverter", invertBoolConverter);
            resources.Add("CompareStringConverter", new CompareStringConverter());
            Resources = resources;

            var entryColour = Color.FromHex("#00376D");

            var background = new Image
            {
                Aspect = Aspect.Fill,
                Source = ProvideImage("RenveLix.Assets.BackgroundSwirls.jpg")
            };

            // Sign-in view
            var logo = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 20, 20, 0),
                Source = ProvideImage("RenveLix.Assets.Logo.png")
            };

            var usernameEntry = new CustomEntry
            {
                TextColor = Color.White,
                PlaceholderColor = Color.LightGray,
                Placeholder = "Membership Number / Email",
                Keyboard = Keyboard.Email
            };
            usernameEntry.SetBinding(Entry.TextProperty, "Login.Username");
            var usernameFrame = EntryFrame(usernameEntry);
            usernameFrame.BackgroundColor = entryColour;

            var passwordEntry = new CustomEntry
            {
                TextColor = Color.White,
                PlaceholderColor = Color.LightGray,
                Placeholder = "DDMMYYYY",
                Keyboard = Keyboard.Numeric
            };
            passwordEntry.SetBinding(Entry.TextProperty, "Login.Password");
            var passwordFrame = EntryFrame(passwordEntry);
            passwordFrame.BackgroundColor = entryColour;

            var signInTap = new TapGestureRecognizer { CommandParameter = "login" };
            signInTap.SetBinding(TapGestureRecognizer.CommandProperty, "AccountCommand");
            var signInFrame = ButtonFrame("Sign in", signInTap);
            signInFrame.HorizontalOptions = LayoutOptions.Center;
            signInFrame.WidthRequest = 200;

            var loginForm = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Children =
                {
                    EntryHeader("Username"),
                    usernameFrame,
                    EntryHeader("Password"),
                    passwordFrame,
                    new StackLayout
                    {
                        Padding = 20,
                        Children = { signInFrame }
                    }
                }
            };
            Grid.SetRow(loginForm, 1);
            loginForm.SetBinding(VisualElement.IsVisibleProperty, new Binding("Login.InProgress", converter: invertBoolConverter));

            var showRegisterTap = new TapGestureRecognizer { CommandParameter = "register" };
            showRegisterTap.Tapped += ChangeView_Tapped;

            var forgottenTap = new TapGestureRecognizer { CommandParameter = "forgotten" };
            forgottenTap.Tapped += Forgotten_Tapped;

            var guestTap = new TapGestureRecognizer { CommandParameter = "guest" };
            guestTap.SetBinding(TapGestureRecognizer.CommandProperty, "AccountCommand");

            var loginLinks = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Children =
                {
                    LinkLabel("Don't have an account?", showRegisterTap),
                    new Frame { HeightRequest = 10 },
                    LinkLabel("Forgotten password?", forgottenTap),
                    new Frame { HeightRequest = 10 },
                    LinkLabel("Continue as guest", guestTap),
                    new Frame { HeightRequest = 10 }
                }
            };
            Grid.SetRow(loginLinks, 2);
            loginLinks.SetBinding(VisualElement.IsVisibleProperty, new Binding("Login.InProgress", converter: invertBoolConverter));

            var loginBusy = new ActivityIndicator
            {
                Color = (Color)FindResource("ButtonColour"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 80,
                WidthRequest = 80
            };
            loginBusy.SetBinding(ActivityIndicator.IsRunningProperty, "Login.InProgress");

            var loginProgress = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    loginBusy,
                    new Label { Style = (Style)FindResource("PageHeaderText"), Text = "Please wait" }
                }
            };
            Grid.SetRow(loginProgress, 1);
            loginProgress.SetBinding(VisualElement.IsVisibleProperty, "Login.InProgress");

            LoginView = new Grid
            {
                Padding = 20,
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition { Height = new GridLength(1.3, GridUnitType.Star) },
                    new RowDefinition()
                },
                Children = { logo, loginForm, loginLinks, loginProgress }
            };

            // Registration view
            var titlePicker = new CustomPicker();
            titlePicker.SetBinding(Picker.SelectedItemProperty, "Register.Title");
            titlePicker.Items.Add("Mr");
            titlePicker.Items.Add("Mrs");
            titlePicker.Items.Add("Miss");
            titlePicker.Items.Add("Mx");

            var firstNameEntry = BoundEntry("Register.Firstname");
            firstNameEntry.MaxLength = 40;
            firstNameEntry.Keyboard = Keyboard.Plain;

            var surnameEntry = BoundEntry("Register.Surname");
            surnameEntry.MaxLength = 40;
            surnameEntry.Keyboard = Keyboard.Plain;

            var postcodeEntry = BoundEntry("Register.Postcode");
            postcodeEntry.MaxLength = 8;
            postcodeEntry.Keyboard = Keyboard.Plain;

            var emailEntry = BoundEntry("Register.Email");
            emailEntry.Keyboard = Keyboard.Email;
            emailEntry.MaxLength = 100;

            var dobPicker = new CustomDatePicker();
            dobPicker.SetBinding(DatePicker.DateProperty, "Register.Dob");

            VenuePicker = new CustomPicker { ItemDisplayBinding = new Binding("SiteName") };
            VenuePicker.SetBinding(Picker.SelectedItemProperty, "Register.FavClub");

            var membershipNote = EntryHeader("*Membership valid in all venues");
            membershipNote.HorizontalOptions = LayoutOptions.End;
            membershipNote.TextColor = Color.White;

            var promoCodeEntry = BoundEntry("Register.PromoCode");

            var termsTap = new TapGestureRecognizer();
            termsTap.Tapped += Terms_Tapped;

            var registerTap = new TapGestureRecognizer { CommandParameter = "register" };
            registerTap.SetBinding(TapGestureRecognizer.CommandProperty, "AccountCommand");

            var showLoginTap = new TapGestureRecognizer { CommandParameter = "login" };
            showLoginTap.Tapped += ChangeView_Tapped;

            var registerForm = new StackLayout
            {
                Children =
                {
                    EntryHeader("Title"),
                    EntryFrame(titlePicker),
                    EntryHeader("First Name"),
                    EntryFrame(firstNameEntry),
                    EntryHeader("Last Name"),
                    EntryFrame(surnameEntry),
                    EntryHeader("Postcode"),
                    EntryFrame(postcodeEntry),
                    EntryHeader("Email Address"),
                    EntryFrame(emailEntry),
                    EntryHeader("Date Of Birth"),
                    EntryFrame(dobPicker),
                    EntryHeader("Select Venue to Join"),
                    EntryFrame(VenuePicker),
                    membershipNote,
                    EntryHeader("Promo Code"),
                    EntryFrame(promoCodeEntry),
                    new StackLayout
                    {
                        Padding = new Thickness(0, 20),
                        Children =
                        {
                            ButtonFrame("Terms and Conditions", termsTap),
                            ButtonFrame("Register", registerTap)
                        }
                    },
                    LinkLabel("Already have an account?", showLoginTap)
                }
            };
            registerForm.SetBinding(VisualElement.IsVisibleProperty, new Binding("Register.InProgress", converter: invertBoolConverter));

            var registerBusy = new ActivityIndicator { Color = (Color)FindResource("ButtonColour") };
            registerBusy.SetBinding(VisualElement.IsVisibleProperty, "Register.InProgress");
            registerBusy.SetBinding(ActivityIndicator.IsRunningProperty, "Register.InProgress");

            RegisterView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false,
                Content = new StackLayout
                {
                    Padding = 20,
                    Children =
                    {
                        new StackLayout
                        {
                            Padding = new Thickness(0, 10),
                            Children =
                            {
                                new Label { Style = (Style)FindResource("PageHeaderText"), Text = "Register a new account" }
                            }
                        },
                        registerForm,
                        registerBusy
                    }
                }
            };

            MainGrid = new Grid
            {
                Children = { LoginView, RegisterView }
            };

            Popup = new JsonPopup { IsVisible = false };

            Content = new Grid
            {
                Children = { background, MainGrid, Popup }
            };
        }

        /// <summary>
        /// Looks in the page's own dictionary first, so keys like InvertBoolConverter resolve
        /// locally; any other key falls back to the application resources, whose indexer throws if
        /// the key is missing there too.
        /// </summary>
        private object FindResource(string key)
        {
            // Resources can be null before InitializeComponent assigns it, so the check skips
            // straight to the application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static ImageSource ProvideImage(string resource)
        {
            var extension = new ImageResourceExtension { Source = resource };
            // Runs the XAML image extension by hand, passing no service provider, so Source must
            // be an embedded resource name such as "RenveLix.Assets.Logo.png".
            return (ImageSource)extension.ProvideValue(null);
        }

        private static CustomEntry BoundEntry(string path)
        {
            var entry = new CustomEntry();
            entry.SetBinding(Entry.TextProperty, path);
            return entry;
        }

        private Label EntryHeader(string text)
        {
            return new Label { Style = (Style)FindResource("EntryHeader"), Text = text };
        }

        private Frame EntryFrame(View content)
        {
            return new Frame { Style = (Style)FindResource("EntryFrame"), Content = content };
        }

        private Frame ButtonFrame(string text, TapGestureRecognizer tap)
        {
            var frame = new Frame
            {
                Style = (Style)FindResource("ButtonFrame"),
                Content = new Label { Style = (Style)FindResource("ButtonText"), Text = text }
            };
            // Each call adds its own behavior and the given recognizer, so one
            // TapGestureRecognizer should not be shared between frames.
            frame.Behaviors.Add(new CustomButtonBehavior());
            frame.GestureRecognizers.Add(tap);
            return frame;
        }

        private Label LinkLabel(string text, TapGestureRecognizer tap)
        {
            var label = new Label
            {
                Style = (Style)FindResource("PageText"),
                TextDecorations = TextDecorations.Underline,
                Text = text
            };
            // Same pattern as ButtonFrame: the label gets its own behavior plus the given
            // recognizer.
            label.Behaviors.Add(new CustomButtonBehavior());
            label.GestureRecognizers.Add(tap);
            return label;
        }
    }
}
