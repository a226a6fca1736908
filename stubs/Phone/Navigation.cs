// Stand-in for the phone's pages and frame (Microsoft.Phone.Controls, System.Windows.Navigation):
// forward navigation makes a new page, back reuses the page instance; both run on the UI thread
// after the calling handler, as on the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }
    }

    /// <summary>
    /// Unlike the phone's class, this one has no Cancel property, so OnNavigatingFrom cannot stop a
    /// navigation.
    /// </summary>
    public class NavigatingCancelEventArgs : NavigationEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
            : base(uri, mode)
        {
        }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : UserControl
    {
        public PhoneApplicationPage()
        {
            CurrentOrientation = PageOrientation.Portrait;
        }

        public ApplicationBar ApplicationBar { get; set; }

        // Not a public Orientation property: the app's pages name the Orientation enum.
        internal PageOrientation CurrentOrientation { get; private set; }

        public NavigationService NavigationService { get; internal set; }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void Rotate(PageOrientation orientation)
        {
            CurrentOrientation = orientation;
            if (OrientationChanged != null)
                OrientationChanged(this, new OrientationChangedEventArgs(orientation));
        }

        internal void NavigatedTo(Uri uri, NavigationMode mode)
        {
            OnNavigatedTo(new NavigationEventArgs(uri, mode));
        }

        internal void NavigatedFrom(Uri uri, NavigationMode mode)
        {
            OnNavigatingFrom(new NavigatingCancelEventArgs(uri, mode));
            OnNavigatedFrom(new NavigationEventArgs(uri, mode));
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<KeyValuePair<Uri, PhoneApplicationPage>> _backStack = new Stack<KeyValuePair<Uri, PhoneApplicationPage>>();
        private Uri _currentUri;

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        internal PhoneApplicationPage CurrentPage
        {
            get { return Content as PhoneApplicationPage; }
        }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() =>
            {
                var page = (PhoneApplicationPage)Activator.CreateInstance(PageType(source));
                page.NavigationService = new NavigationService(this);
                if (CurrentPage != null)
                {
                    CurrentPage.NavigatedFrom(source, NavigationMode.New);
                    _backStack.Push(new KeyValuePair<Uri, PhoneApplicationPage>(_currentUri, CurrentPage));
                }
                _currentUri = source;
                Content = page;
                page.NavigatedTo(source, NavigationMode.New);
            });
            // The result is true even when no page exists at the URI. The lookup runs later on the
            // UI thread, so its exception reaches the dispatcher's UnhandledException event,
            // whereas the phone raises the frame's NavigationFailed event.
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
                throw new InvalidOperationException("No entries in the back stack.");
            Dispatcher.BeginInvoke(() =>
            {
                var previous = _backStack.Pop();
                CurrentPage.NavigatedFrom(previous.Key, NavigationMode.Back);
                _currentUri = previous.Key;
                Content = previous.Value;
                previous.Value.NavigatedTo(previous.Key, NavigationMode.Back);
            });
        }

        // Leaving the app, as the Start key does.
        internal void Close()
        {
            if (CurrentPage != null)
                CurrentPage.NavigatedFrom(new Uri("app://external/", UriKind.Absolute), NavigationMode.New);
        }

        // The page class is the x:Class of the XAML at that path in the app's assembly.
        private static Type PageType(Uri source)
        {
            var assembly = Application.Current.GetType().Assembly;
            using (var stream = assembly.GetManifestResourceStream(source.OriginalString.TrimStart('/')))
            {
                if (stream == null)
                    throw new InvalidOperationException("No XAML file at " + source.OriginalString);
                var xClass = (string)XElement.Load(stream).Attribute(XName.Get("Class", PhoneStubs.XamlLoader.XamlNamespace));
                return assembly.GetType(xClass, true);
            }
        }
    }
}
