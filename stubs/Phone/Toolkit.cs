// Stand-in for the phone toolkit's controls (Microsoft.Phone.Controls.Toolkit): only the members
// the app calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class ListPicker : Control
    {
        public static readonly DependencyProperty ItemCountThresholdProperty = new DependencyProperty("ItemCountThreshold");

        private IEnumerable _itemsSource;

        /// <summary>
        /// This value is stored but nothing here reads it; in the toolkit, the threshold decides
        /// whether the picker expands in place or opens a full-screen list.
        /// </summary>
        public int ItemCountThreshold { get; set; }

        // A new list selects its first item.
        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                _itemsSource = value;
                SelectedIndex = Items.Count > 0 ? 0 : -1;
            }
        }

        public int SelectedIndex { get; set; }

        public object SelectedItem
        {
            get { return SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null; }
        }

        internal List<object> Items
        {
            get { return _itemsSource == null ? new List<object>() : _itemsSource.Cast<object>().ToList(); }
        }
    }

    // Checked and Unchecked are raised only when the value changes.
    public class ToggleSwitch : ContentControl
    {
        private bool? _isChecked = false;

        public event EventHandler<RoutedEventArgs> Checked;

        public event EventHandler<RoutedEventArgs> Unchecked;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked)
                    return;
                _isChecked = value;
                // A null value raises Unchecked here, while the toolkit's ToggleSwitch raises its
                // Indeterminate event for null.
                var handler = value == true ? Checked : Unchecked;
                if (handler != null)
                    handler(this, new RoutedEventArgs());
            }
        }
    }

    public class ContextMenu : FrameworkElement
    {
        public ContextMenu()
        {
            Items = new ElementCollection<object>(this);
        }

        public ElementCollection<object> Items { get; private set; }
    }

    public class MenuItem : FrameworkElement
    {
        public object Header { get; set; }

        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    // The menu takes the element it is attached to as its parent, and so its DataContext.
    public static class ContextMenuService
    {
        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            var owner = (FrameworkElement)element;
            owner.AttachedContextMenu = value;
            owner.Adopt(value);
        }
    }
}
