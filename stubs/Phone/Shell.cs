// Stand-in for the phone's shell (Microsoft.Phone.Shell): the application service, idle
// detection and the application bar's menu.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
            State = new Dictionary<string, object>();
        }

        public static PhoneApplicationService Current { get; private set; }

        public IDictionary<string, object> State { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        /// <summary>
        /// Launching is raised only when this method is called; the real PhoneApplicationService
        /// raises it itself when the app is started fresh.
        /// </summary>
        internal void RaiseLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }
    }

    public enum ApplicationBarMode
    {
        Default,
        Minimized
    }

    public class ApplicationBar
    {
        public ApplicationBar()
        {
            MenuItems = new List<object>();
        }

        public ApplicationBarMode Mode { get; set; }

        public IList MenuItems { get; private set; }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }
}
