// Stand-in for the phone's screen and touch: reads one command a line and runs it on the UI
// thread; message boxes print as they show. See README.md for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneStubs
{
    public sealed class PhoneConsole
    {
        private readonly TextWriter _output;
        private Dispatcher _dispatcher;
        private Application _app;
        private volatile Exception _crash;

        public PhoneConsole(TextWriter output)
        {
            _output = output;
        }

        public bool IsClosed { get; private set; }

        // Starts the app as the phone does: the app object, Launching, then the first page.
        public static void Run(Func<Application> createApp, string startPage, TextReader input, TextWriter output)
        {
            var console = new PhoneConsole(output);
            console.Start(createApp, startPage);
            string line;
            while (!console.IsClosed && (line = input.ReadLine()) != null)
                console.Execute(line);
            if (!console.IsClosed)
                console.Execute("quit");
        }

        public void Start(Func<Application> createApp, string startPage)
        {
            MessageBox.Output = _output;
            MessageBox.NextAnswer = null;
            _dispatcher = new Dispatcher();
            _dispatcher.UnhandledException += ex => _crash = ex;
            Dispatcher.Current = _dispatcher;
            RunOnUiThread(() =>
            {
                IsolatedStorageSettings.Reload();
                _app = createApp();
                if (PhoneApplicationService.Current != null)
                    PhoneApplicationService.Current.RaiseLaunching();
                Frame.Navigate(new Uri(startPage, UriKind.Relative));
            });
        }

        // Runs one command line; false once the app has closed.
        public bool Execute(string line)
        {
            if (IsClosed)
                return false;
            var words = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            if (words[0] == "wait")
            {
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                Settle();
                return !IsClosed;
            }
            RunOnUiThread(() => Command(words[0], words.Skip(1).ToArray(), line));
            return !IsClosed;
        }

        private PhoneApplicationFrame Frame
        {
            get { return (PhoneApplicationFrame)_app.RootVisual; }
        }

        private void RunOnUiThread(Action action)
        {
            try
            {
                _dispatcher.Invoke(action);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                _crash = ex.InnerException;
            }
            Settle();
        }

        // Waits until the UI thread has nothing left to do, then reports a crash or an ending.
        private void Settle()
        {
            for (int idle = 0, tries = 0; idle < 3 && tries < 200; tries++)
            {
                Thread.Sleep(10);
                idle = _dispatcher.IsIdle ? idle + 1 : 0;
            }
            if (_crash != null)
            {
                _output.WriteLine("unhandled exception: " + _crash.GetType().Name + ": " + _crash.Message);
                _output.WriteLine(_crash.StackTrace);
                Close(false);
            }
            else if (_app != null && _app.IsTerminated)
            {
                _output.WriteLine("app terminated");
                Close(false);
            }
        }

        private void Close(bool leavePage)
        {
            if (leavePage)
            {
                _dispatcher.Invoke(() =>
                {
                    Frame.Close();
                    IsolatedStorageSettings.ApplicationSettings.Save();
                });
                _output.WriteLine("app closed");
            }
            _dispatcher.Shutdown();
            IsClosed = true;
        }

        private void Command(string verb, string[] args, string line)
        {
            var page = Frame.CurrentPage;
            switch (verb)
            {
                case "show":
                    _output.Write(Show(page));
                    return;
                case "quit":
                    Close(true);
                    return;
                case "back":
                    if (Frame.CanGoBack)
                        Frame.GoBack();
                    else
                        Close(true);
                    return;
                case "answer":
                    MessageBox.NextAnswer = args[0] == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK;
                    return;
                case "rotate":
                    page.Rotate((PageOrientation)Enum.Parse(typeof(PageOrientation), args[0], true));
                    return;
                case "menu":
                    var text = Rest(line, 1);
                    var menuItem = page.ApplicationBar == null ? null : page.ApplicationBar.MenuItems.OfType<ApplicationBarMenuItem>()
                        .FirstOrDefault(m => string.Equals(m.Text, text, StringComparison.OrdinalIgnoreCase));
                    if (menuItem == null)
                        _output.WriteLine("no menu item " + text);
                    else
                        menuItem.RaiseClick();
                    return;
            }
            if (args.Length == 0)
            {
                _output.WriteLine("unknown command: " + line);
                return;
            }
            var element = Find(page, args[0]);
            if (element == null)
            {
                _output.WriteLine(args[0] + " is not on the screen");
                return;
            }
            if (element is Control && !((Control)element).IsEnabled)
            {
                _output.WriteLine(args[0] + " is disabled");
                return;
            }
            switch (verb)
            {
                case "tap":
                    Tap(element, args);
                    break;
                case "type":
                    ((TextBox)element).Text = Rest(line, 2);
                    break;
                case "pick":
                    ((ListPicker)element).SelectedIndex = int.Parse(args[1]);
                    break;
                case "slide":
                    element.RaiseTap();
                    ((Slider)element).Value = double.Parse(args[1], CultureInfo.InvariantCulture);
                    break;
                case "hold":
                    Hold((ListBox)element, int.Parse(args[1]), args[2]);
                    break;
                default:
                    _output.WriteLine("unknown command: " + line);
                    break;
            }
        }

        // The line's text after its first count words.
        private static string Rest(string line, int count)
        {
            var parts = line.Trim().Split(new[] { ' ' }, count + 1, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > count ? parts[count] : string.Empty;
        }

        private void Tap(FrameworkElement element, string[] args)
        {
            if (element is ListBox)
                ((ListBox)element).SelectedIndex = int.Parse(args[1]);
            else if (element is ToggleSwitch)
                ((ToggleSwitch)element).IsChecked = ((ToggleSwitch)element).IsChecked != true;
            else if (element is ButtonBase)
                ((ButtonBase)element).RaiseClick();
            else
            {
                element.RaiseTap();
                // A touch on an element inside a button presses the button too, as on the phone.
                var button = element.Parent;
                while (button != null && !(button is ButtonBase))
                    button = button.Parent;
                if (button != null && ((ButtonBase)button).IsEnabled)
                    ((ButtonBase)button).RaiseClick();
            }
        }

        // Holds item N of a list, then chooses HEADER in its context menu; the menu then closes.
        private void Hold(ListBox list, int index, string header)
        {
            var menu = Walk(list.ItemContainers[index], false).Select(e => e.AttachedContextMenu).OfType<ContextMenu>().FirstOrDefault();
            var item = menu == null ? null : menu.Items.OfType<MenuItem>().FirstOrDefault(m => Convert.ToString(m.Header) == header);
            if (item == null)
            {
                _output.WriteLine("no menu item " + header);
                return;
            }
            item.RaiseClick();
            menu.RaiseUnloaded();
        }

        private static FrameworkElement Find(FrameworkElement root, string name)
        {
            return Walk(root, true).FirstOrDefault(e => e.Name == name);
        }

        // The element and its children; with onScreen, only what is visible.
        private static IEnumerable<FrameworkElement> Walk(FrameworkElement element, bool onScreen)
        {
            if (onScreen && (element.Visibility != Visibility.Visible || (element is Popup && !((Popup)element).IsOpen)))
                yield break;
            yield return element;
            foreach (var child in element.LogicalChildren)
                foreach (var descendant in Walk(child, onScreen))
                    yield return descendant;
        }

        private static string Show(PhoneApplicationPage page)
        {
            var text = new StringBuilder();
            text.AppendFormat("page: {0} ({1})", page.GetType().Name, page.CurrentOrientation).AppendLine();
            foreach (var element in Walk(page, true).Where(e => !string.IsNullOrEmpty(e.Name) && e != page))
            {
                text.AppendFormat("  {0} [{1}]{2}", element.Name, element.GetType().Name, Describe(element));
                if (element is Control && !((Control)element).IsEnabled)
                    text.Append(" (disabled)");
                text.AppendLine();
                var list = element as ListBox;
                if (list != null)
                {
                    for (int i = 0; i < list.ItemContainers.Count; i++)
                    {
                        var texts = Walk(list.ItemContainers[i], true).OfType<TextBlock>().Select(t => t.Text);
                        text.AppendFormat("    [{0}] {1}", i, string.Join(" | ", texts)).AppendLine();
                    }
                }
            }
            if (page.ApplicationBar != null)
            {
                var items = page.ApplicationBar.MenuItems.OfType<ApplicationBarMenuItem>().Select(m => m.Text);
                text.AppendLine("  app bar menu: " + string.Join(" | ", items));
            }
            var service = PhoneApplicationService.Current;
            text.AppendFormat("  idle detection: user {0}, application {1}", service.UserIdleDetectionMode, service.ApplicationIdleDetectionMode).AppendLine();
            return text.ToString();
        }

        private static string Describe(FrameworkElement element)
        {
            if (element is TextBox)
                return " \"" + ((TextBox)element).Text + "\"";
            if (element is TextBlock)
                return " \"" + ((TextBlock)element).Text + "\"";
            if (element is ToggleSwitch)
                return ((ToggleSwitch)element).IsChecked == true ? " on" : " off";
            if (element is ListPicker)
            {
                var picker = (ListPicker)element;
                return " \"" + picker.SelectedItem + "\" of (" + string.Join(", ", picker.Items) + ")";
            }
            if (element is ListBox)
                return " " + ((ListBox)element).ItemContainers.Count + " items";
            if (element is Slider)
                return " " + ((Slider)element).Value + " of " + ((Slider)element).Maximum;
            if (element is StackPanel)
                return " " + ((StackPanel)element).Orientation;
            if (element is Popup)
                return " open";
            var control = element as Control;
            var description = element is ContentControl && ((ContentControl)element).Content is string ? " \"" + ((ContentControl)element).Content + "\"" : string.Empty;
            if (control != null && control.Background is SolidColorBrush && ((SolidColorBrush)control.Background).Color.A > 0)
                description += " background " + ((SolidColorBrush)control.Background).Color;
            return description;
        }
    }
}
