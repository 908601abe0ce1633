// Stand-in for the phone's screen and the Xamarin.Forms platform renderer: it starts the Application,
// shows its pages as text, and takes a person's taps and typing as lines of input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public sealed class Host : IDisposable
    {
        const string Help = "commands: tap N, type N TEXT, enter N, pick N ITEM, date N YYYY-MM-DD, back, sleep, resume, wait SECONDS, show, quit";

        readonly TextWriter output;
        readonly TextWriter console = Console.Out;
        readonly UiLoop loop = new UiLoop();
        readonly List<Element> targets = new List<Element>();
        readonly ConcurrentQueue<object> dialogs = new ConcurrentQueue<object>();
        readonly Dictionary<ItemsView, (List<object> Items, DataTemplate Template, List<View> Views)> realised = new Dictionary<ItemsView, (List<object>, DataTemplate, List<View>)>();
        readonly HashSet<ScrollView> scrollViews = new HashSet<ScrollView>();
        List<Page> shown = new List<Page>();
        StringBuilder capture;

        public Host(TextWriter output = null)
        {
            this.output = output ?? console;
            Console.SetOut(new ConsoleLines(this));
            loop.AfterWork = Track;
            loop.Error = e =>
            {
                Print("[error] " + e.GetType().Name + ": " + e.Message);
                Console.Error.WriteLine(e);
            };
            Device.PlatformServices = new PlatformServices(loop, this);
            Device.Info = new ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new HostTicker(loop));
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Raise(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Raise(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Raise(args));
            HttpWatch.Start();
        }

        public Application App { get; private set; }

        /// <summary>True once `quit` was given, the app quit, or the input ended.</summary>
        public bool Ended { get; private set; }

        /// <summary>How long the UI thread must stay idle before a command's result is printed.</summary>
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(300);

        /// <summary>The page on screen now, as it would be printed; its numbers are the ones commands use.</summary>
        public string Screen => loop.Invoke(Render);

        /// <summary>The dialog waiting for an answer, as printed, or null.</summary>
        public string Dialog => dialogs.TryPeek(out var dialog) ? Describe(dialog) : null;

        /// <summary>Creates the Application on the UI thread, starts it, shows its MainPage and prints it.</summary>
        public string Start(Func<Application> createApp)
        {
            var text = capture = new StringBuilder();
            loop.Invoke(() =>
            {
                App = createApp();
                Application.Current = App;
                App.SendStart();
                return 0;
            });
            Settle();
            if (dialogs.IsEmpty)
                Print(Screen);
            return Done(text);
        }

        /// <summary>Reads commands until the input ends or `quit`; echoes them when they come from a script.</summary>
        public void RunConsole(TextReader input, bool echo = false)
        {
            string line;
            while (!Ended && (line = input.ReadLine()) != null)
            {
                if (echo)
                    Print("> " + line);
                Run(line);
            }
            Ended = true;
        }

        /// <summary>Runs one line of input (a command, or the answer to the dialog shown) and returns what it printed.</summary>
        public string Run(string line)
        {
            var text = capture = new StringBuilder();
            line = (line ?? "").Trim();
            if (!dialogs.IsEmpty)
                loop.Invoke(() => Answer(line));
            else if (!Command(line))
                return Done(text);
            Settle();
            if (dialogs.IsEmpty && !Ended)
                Print(Screen);
            return Done(text);
        }

        public void Dispose()
        {
            Ended = true;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            loop.Stop();
            Console.SetOut(console);
        }

        public void Print(string text)
        {
            text = text.TrimEnd('\n');
            lock (output)
            {
                output.WriteLine(text);
                output.Flush();
                capture?.AppendLine(text);
            }
        }

        internal void End(string message)
        {
            Print(message);
            Ended = true;
        }

        string Done(StringBuilder text)
        {
            lock (output)
                return text.ToString();
        }

        void Settle()
        {
            long start = Stopwatch.GetTimestamp();
            do
                Thread.Sleep(25);
            while (!(loop.Idle(Quiet) && HttpWatch.Pending <= 0) && Stopwatch.GetElapsedTime(start) < TimeSpan.FromSeconds(15));
        }

        bool Command(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "";
            switch (verb)
            {
                case "":
                    return false;
                case "show":
                    return true;
                case "quit":
                    Ended = true;
                    return false;
                case "wait":
                    if (!double.TryParse(words.ElementAtOrDefault(1), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                        break;
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    return true;
                case "sleep":
                    loop.Invoke(() => { App.SendSleep(); return 0; });
                    return true;
                case "resume":
                    loop.Invoke(() => { App.SendResume(); return 0; });
                    return true;
                case "back":
                    loop.Invoke(Back);
                    return true;
                case "tap":
                case "type":
                case "enter":
                case "pick":
                case "date":
                    if (!int.TryParse(words.ElementAtOrDefault(1), out int number))
                        break;
                    return loop.Invoke(() => Act(verb, number, words.ElementAtOrDefault(2) ?? ""));
            }
            Print(Help);
            return false;
        }

        int Back()
        {
            var modals = App.MainPage.Navigation.ModalStack;
            Page top = modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage;
            if (top.SendBackButtonPressed())
                return 0;
            if (modals.Count > 0)
                App.MainPage.Navigation.PopModalAsync();
            else
            {
                Print("(the app goes to the background)");
                App.SendSleep();
            }
            return 0;
        }

        bool Act(string verb, int number, string argument)
        {
            var element = number >= 1 && number <= targets.Count ? targets[number - 1] : null;
            if (element == null)
            {
                Print("(nothing numbered " + number + " on the screen)");
                return false;
            }
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                Print("(" + number + " is disabled)");
                return false;
            }
            switch (verb)
            {
                case "tap" when element is Button button:
                    // Only Clicked is raised, with the button's command. The Pressed and Released
                    // events that a touch on a real Android button sends first are not sent.
                    button.SendClicked();
                    return true;
                case "tap" when element is ImageButton imageButton:
                    imageButton.SendClicked();
                    return true;
                case "tap" when element is Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return true;
                case "tap" when element is CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return true;
                case "tap" when element is Picker picker:
                    // Unlike a device, tapping a picker opens no list and changes nothing; it
                    // prints the items, and the pick command sets the choice.
                    Print("(choose: " + string.Join(" / ", picker.Items) + ")");
                    return false;
                case "tap" when element is View view && Taps(view).Any():
                    // Every tap recognizer on the view fires once, whatever its
                    // NumberOfTapsRequired. On a device, a recognizer that needs two taps fires
                    // only on a double tap.
                    foreach (var tap in Taps(view).ToList())
                        tap.SendTapped(view);
                    return true;
                case "type" when element is InputView input:
                    // The whole text is set in one assignment, so TextChanged fires once, not once
                    // per character as typing on a keyboard would.
                    input.Text = argument;
                    return true;
                case "enter" when element is Entry entry:
                    entry.SendCompleted();
                    return true;
                case "pick" when element is Picker picker:
                    int index = picker.Items.ToList().FindIndex(item => string.Equals(item, argument, StringComparison.OrdinalIgnoreCase));
                    if (index < 0)
                    {
                        Print("(no \"" + argument + "\"; choose: " + string.Join(" / ", picker.Items) + ")");
                        return false;
                    }
                    picker.SelectedIndex = index;
                    return true;
                case "date" when element is DatePicker datePicker:
                    if (!DateTime.TryParseExact(argument, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                        break;
                    datePicker.Date = date;
                    return true;
            }
            Print("(can't " + verb + " " + number + (argument.Length > 0 ? " " + argument : "") + ")");
            return false;
        }

        void Raise(object dialog)
        {
            dialogs.Enqueue(dialog);
            if (dialogs.Count == 1)
                Print(Describe(dialog));
        }

        static string Describe(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    return "[alert] " + Heading(alert.Title, alert.Message) + " [" + alert.Cancel + (alert.Accept != null ? "/" + alert.Accept : "") + "]";
                case PromptArguments prompt:
                    return "[prompt] " + Heading(prompt.Title, prompt.Message) + " [" + prompt.Cancel + "/" + prompt.Accept + "] (type the text; an empty line cancels)";
                case ActionSheetArguments sheet:
                    return "[choose] " + OneLine(sheet.Title) + ": " + string.Join(" / ", sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null));
            }
            return null;
        }

        static string Heading(string title, string message) => string.IsNullOrEmpty(title) ? OneLine(message) : OneLine(title) + ": " + OneLine(message);

        int Answer(string line)
        {
            dialogs.TryPeek(out var dialog);
            switch (dialog)
            {
                case AlertArguments alert when alert.Accept == null:
                    alert.SetResult(false);
                    break;
                case AlertArguments alert:
                    bool yes = new[] { "yes", "y", "ok", alert.Accept }.Contains(line, StringComparer.OrdinalIgnoreCase);
                    if (!yes && !new[] { "no", "n", "cancel", alert.Cancel }.Contains(line, StringComparer.OrdinalIgnoreCase))
                    {
                        Print("(answer yes or no) " + Describe(alert));
                        return 0;
                    }
                    alert.SetResult(yes);
                    break;
                case PromptArguments prompt:
                    // An empty line answers as Cancel and gives null, so an empty text cannot be
                    // accepted, unlike on a device, where accepting an empty field gives "".
                    // Longer text is cut to MaxLength, e.g. "abcdef" becomes "abc" when MaxLength
                    // is 3.
                    prompt.SetResult(line.Length == 0 ? null : prompt.MaxLength > 0 && line.Length > prompt.MaxLength ? line.Substring(0, prompt.MaxLength) : line);
                    break;
                case ActionSheetArguments sheet:
                    sheet.SetResult(sheet.Buttons.Concat(new[] { sheet.Destruction }).FirstOrDefault(b => string.Equals(b, line, StringComparison.OrdinalIgnoreCase)) ?? sheet.Cancel);
                    break;
            }
            dialogs.TryDequeue(out _);
            if (dialogs.TryPeek(out var next))
                Print(Describe(next));
            return 0;
        }

        /// <summary>
        /// After each piece of UI work: the page shown is the top modal page or MainPage, down through each
        /// NavigationPage's current page. Pages that left get Disappearing, new ones Appearing, as the
        /// renderer sends them; shown pages are platform-enabled so their dialogs are raised.
        /// </summary>
        void Track()
        {
            if (App?.MainPage == null)
                return;
            var modals = App.MainPage.Navigation.ModalStack;
            var chain = new List<Page>();
            for (Page page = modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            App.MainPage.IsPlatformEnabled = true;
            foreach (var page in chain)
            {
                page.IsPlatformEnabled = true;
                Attach(page);
            }
            var old = shown;
            shown = chain;
            foreach (var page in Enumerable.Reverse(old).Where(p => !chain.Contains(p)))
                page.SendDisappearing();
            foreach (var page in chain.Where(p => !old.Contains(p)))
                page.SendAppearing();
        }

        /// <summary>What a renderer does for every element, shown or not: realise item templates, finish scrolls.</summary>
        void Attach(Element element)
        {
            if (element is ScrollView scrollView && scrollViews.Add(scrollView))
                scrollView.ScrollToRequested += (sender, e) =>
                {
                    // The scroll jumps straight to ScrollX and ScrollY and reports itself finished
                    // at once, with none of the animated scrolling a device can show.
                    scrollView.SetScrolledPosition(e.ScrollX, e.ScrollY);
                    scrollView.SendScrollFinished();
                };
            if (element is ItemsView itemsView)
                Realise(itemsView);
            foreach (var child in element.LogicalChildren.ToList())
                Attach(child);
        }

        void Realise(ItemsView itemsView)
        {
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (realised.TryGetValue(itemsView, out var old) && old.Template == itemsView.ItemTemplate && old.Items.SequenceEqual(items))
                return;
            foreach (var view in old.Views ?? new List<View>())
                itemsView.RemoveLogicalChild(view);
            var views = new List<View>();
            // Every item gets a view at once, whereas the device's list builds views only for
            // items scrolled into sight. Code that runs when a cell is built therefore runs here
            // for the whole list.
            foreach (var item in items)
            {
                var template = itemsView.ItemTemplate;
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(item, itemsView);
                object content = template?.CreateContent() ?? new Label { Text = item?.ToString() };
                var view = content as View ?? (content as ViewCell)?.View;
                view.BindingContext = item;
                itemsView.AddLogicalChild(view);
                views.Add(view);
            }
            realised[itemsView] = (items, itemsView.ItemTemplate, views);
        }

        string Render()
        {
            Track();
            targets.Clear();
            var page = shown.LastOrDefault();
            if (page == null)
                return "(no page)";
            var text = new StringBuilder();
            text.AppendLine("== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==");
            Walk(page, text, false);
            return text.ToString();
        }

        /// <summary>One line for each visible element a person reads or acts on; those they act on are numbered.</summary>
        void Walk(Element element, StringBuilder text, bool inTap)
        {
            var visual = element as VisualElement;
            if (visual != null && (!visual.IsVisible || visual.Opacity <= 0))
                return;
            var tap = element is View view ? Taps(view).FirstOrDefault() : null;
            string line = null;
            bool act = true;
            switch (element)
            {
                case Button button:
                    line = OneLine(button.Text);
                    break;
                case Entry entry:
                    line = "entry: " + Field(entry.Text, entry.Placeholder, entry.IsPassword);
                    break;
                case Editor editor:
                    line = "editor: " + Field(editor.Text, editor.Placeholder, false);
                    break;
                case Picker picker:
                    line = "picker: " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : Field(null, picker.Title, false));
                    break;
                case DatePicker datePicker:
                    line = "date: " + datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case Switch toggle:
                    line = "switch: " + (toggle.IsToggled ? "on" : "off");
                    break;
                case CheckBox check:
                    line = check.IsChecked ? "[x]" : "[ ]";
                    break;
                default:
                    act = tap != null;
                    if (element is Label label && (!inTap || act))
                        line = LabelText(label);
                    else if (element.GetType().Name == "ZXingBarcodeImageView")
                        line = "[barcode " + element.GetType().GetProperty("BarcodeValue")?.GetValue(element) + "]";
                    else if (element is Image image && image.Source is UriImageSource source && !act)
                        line = "[image " + Path.GetFileName(source.Uri?.AbsolutePath) + "]";
                    else if (element is ActivityIndicator indicator && indicator.IsRunning)
                        line = "(working...)";
                    if (act)
                        line = TapName(element, tap);
                    break;
            }
            if (act)
            {
                targets.Add(element);
                line = "[" + targets.Count + "] " + line + (visual.IsEnabled ? "" : " (disabled)");
            }
            if (!string.IsNullOrEmpty(line))
                text.AppendLine(line);
            var children = element is Grid
                ? element.LogicalChildren.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c))
                : element.LogicalChildren.AsEnumerable();
            foreach (var child in children.ToList())
                Walk(child, text, inTap || tap != null);
        }

        static IEnumerable<TapGestureRecognizer> Taps(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>();

        /// <summary>A tap is named by the texts it holds, else its parameter, else its handler's name.</summary>
        static string TapName(Element element, TapGestureRecognizer tap)
        {
            string texts = string.Join(" ", Texts(element).Where(t => !string.IsNullOrEmpty(t)));
            if (texts.Length > 0)
                return texts;
            if (tap.CommandParameter is string parameter && parameter.Length > 0)
                return parameter;
            var handler = typeof(TapGestureRecognizer).GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(tap) as Delegate;
            return handler?.GetInvocationList()[0].Method.Name ?? (tap.Command != null ? "command" : element.GetType().Name);
        }

        static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return Enumerable.Empty<string>();
            var own = element is Label label ? LabelText(label) : (element as Button)?.Text;
            return new[] { OneLine(own) }.Concat(element.LogicalChildren.SelectMany(Texts));
        }

        static string LabelText(Label label) => OneLine(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);

        static string Field(string value, string placeholder, bool password)
        {
            if (string.IsNullOrEmpty(value))
                return "(" + (string.IsNullOrEmpty(placeholder) ? "empty" : placeholder) + ")";
            return password ? new string('*', value.Length) : OneLine(value);
        }

        /// <summary>What the app and the other stand-ins write to the console (a browser opening, a call) shows on the screen.</summary>
        sealed class ConsoleLines : TextWriter
        {
            readonly Host host;
            readonly StringBuilder line = new StringBuilder();

            public ConsoleLines(Host host)
            {
                this.host = host;
            }

            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(string value)
            {
                foreach (var part in (value ?? "").Split('\n'))
                {
                    line.Append(part.TrimEnd('\r'));
                    if (line.Length > 0)
                        host.Print(line.ToString());
                    line.Clear();
                }
            }

            public override void Write(char value)
            {
                if (value != '\n')
                    line.Append(value);
                else
                {
                    host.Print(line.ToString().TrimEnd('\r'));
                    line.Clear();
                }
            }
        }

        static string OneLine(string text) => text == null ? null : string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
    }
}
