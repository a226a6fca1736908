// Stand-in for Silverlight's Application, MessageBox and GridLength (System.Windows).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        internal bool IsTerminated { get; private set; }

        // Ends the app at once: the console closes, the test process goes on.
        public void Terminate()
        {
            IsTerminated = true;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            PhoneStubs.XamlLoader.LoadComponent(component, resourceLocator);
        }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    // Prints the box and answers OK, or the answer set for the next box.
    public static class MessageBox
    {
        internal static TextWriter Output = Console.Out;

        internal static MessageBoxResult? NextAnswer;

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        /// <summary>
        /// Returns at once without waiting for anyone, unlike the phone's MessageBox.Show, which
        /// blocks until the user closes the box.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var answer = button == MessageBoxButton.OKCancel ? NextAnswer ?? MessageBoxResult.OK : MessageBoxResult.OK;
            NextAnswer = null;
            Output.WriteLine("message box: [{0}] {1} ({2}) -> {3}", caption, messageBoxText, button, answer);
            return answer;
        }
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type)
            : this()
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; private set; }

        public GridUnitType GridUnitType { get; private set; }
    }
}
