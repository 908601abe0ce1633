/*
 * A scrolling news-ticker view. GetFeed downloads JSON, takes the first message and hands its text
 * to SetText, which stops any running scroll, waits a second, shows the new text and starts the
 * animation loop. AnimateTickerTape repeatedly slides the label in from the right edge and across
 * to the left until the shared animating flag is cleared or the text is empty. The host sets
 * colours and optionally a width, and listens to OpenURL and OpenPage, which a tap raises
 * according to the stored message. Most methods catch and ignore exceptions.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace TickerFeed
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TickerFeed : ContentView
    {
        /// <summary>
        /// One client is shared by all instances, so requests time out after five seconds and
        /// GetFeed's catch then ignores them.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = new TimeSpan(0, 0, 5) };

        /// <summary>
        /// SetText and the animation loop share this flag, and the loop checks it after each pass.
        /// </summary>
        bool animating = false;
        uint animationDuration = 100;
      
        /// <summary>
        /// Zero means the loop uses the view's own Width.
        /// </summary>
        int screenWidth = 0;

        /// <summary>
        /// Stays null until a feed loads, so taps do nothing before then.
        /// </summary>
        Motd motd = null;

        public event EventHandler<string> OpenURL;
        public event EventHandler<Motd> OpenPage;

        public TickerFeed()
        {
            InitializeComponent();
            ScaleForTablet();
        }

        public async void GetFeed(string uri)
        {
            try
            {
                if (!string.IsNullOrEmpty(uri))
                {
                    // Appends the current time so each request URL differs.
                    uri = uri + "?timestamp" + DateTime.Now.ToString();
                    HttpResponseMessage response = await client.GetAsync(uri);
                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(json))
                        {
                            var tickerConfig = JsonConvert.DeserializeObject<MotdConfig>(json);                    
                            // An empty or missing motd list throws here and is swallowed, leaving
                            // the current text and stored message as they were.
                            SetText(tickerConfig.motd[0].ticker);
                            this.motd = tickerConfig.motd[0];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public async void SetText(string text)
        {
            // Clearing the flag and cancelling animations lets the awaited translation return, and
            // the loop's while check then fails.
            animating = false;
            TickerText.CancelAnimations();
            await Task.Delay(1000); 
            TickerText.Text = "";
            if (!string.IsNullOrEmpty(text))
            {                
                TickerText.Text = text;
                // If an overlapping SetText restarted the loop during the delay, the flag is
                // already true, and that loop shows this text instead of a second loop starting.
                if (animating == false)
                {
                    animating = true;
                    AnimateTickerTape();
                }
            }
        }

        public void SetWidth(int width)
        {           
            screenWidth = width;
        }

        public void SetBackgroundColour(Color color, double opacity = 1)
        {
            try
            {
                BackgroundFrame.BackgroundColor = color;
                BackgroundFrame.Opacity = opacity;
            }
            catch (Exception)
            {
            }
        }

        public void SetFontColour(Color color)
        {
            try
            {                
                TickerText.TextColor = color;
            }
            catch (Exception)
            {
            }
        }

        async void AnimateTickerTape()
        {
            try
            {
                // Text width is estimated at ten units per character and measured once, so
                // SetWidth calls made later don't affect a running loop. For example, 50
                // characters give 500, and on a 400-wide view the scroll is 500 and takes 7500 ms.
                var textWidth = (TickerText.Text.Length) * 10;
                double width = this.Width;
                if (screenWidth > 0)
                {
                    width = screenWidth;
                }
               
                double scrollDistance = 0;
                if (textWidth > width)
                {
                    scrollDistance = textWidth;
                }
                else
                {
                    scrollDistance = width;
                }
                animationDuration = (uint)scrollDistance * 15;
                // Loops until SetText clears the flag, or until the text is empty, which clears
                // it here so the next SetText starts the loop again.
                while (animating)
                {
                    if (!string.IsNullOrEmpty(TickerText.Text))
                    {

                        TickerText.Opacity = 0;
                        // The label stays hidden while it jumps back to the right edge over 250
                        // ms, then scrolls linearly until it is fully past the left edge.
                        await TickerText.TranslateTo(width, 0, 250, null);
                        TickerText.Opacity = 1;
                        await TickerText.TranslateTo(-scrollDistance, 0, animationDuration, Easing.Linear);
                    }
                    else
                    {
                        animating = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        void ScaleForTablet()
        {
           
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                TickerGrid.HeightRequest = 60;
                TickerText.FontSize = 20;
            }
          
        }

        private void TickerGrid_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (motd != null)
                {
                    // A URL opens only when showPage is false, and showPage true raises OpenPage
                    // even if a URL is set.
                    if (!motd.showPage && !string.IsNullOrEmpty(motd.url))
                    {
                        OpenURL?.Invoke(this, motd.url);
                    }
                    else if (motd.showPage)
                    {
                        OpenPage?.Invoke(this, motd);
                    }
                }


            }
            catch (Exception)
            {
            }
        }
    }
}
