// Stand-in for Silverlight's controls (System.Windows.Controls and .Primitives): only the
// members the app calls, no layout, no styles, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }

        public Brush Background { get; set; }

        /// <summary>
        /// Only reports whether the control could take focus here (enabled and visible) and moves
        /// no focus, unlike Silverlight's Focus, which tries to give the control keyboard focus and
        /// returns whether it did.
        /// </summary>
        public bool Focus()
        {
            return IsEnabled && Visibility == Visibility.Visible;
        }
    }

    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Only(_content); }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class Button : System.Windows.Controls.Primitives.ButtonBase
    {
    }

    public class TextBox : Control
    {
        public TextBox()
        {
            Text = string.Empty;
        }

        public string Text { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            Text = string.Empty;
        }

        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new ElementCollection<UIElement>(this);
        }

        public ElementCollection<UIElement> Children { get; private set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Children.OfType<FrameworkElement>(); }
        }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Grid : Panel
    {
        public Grid()
        {
            ColumnDefinitions = new List<ColumnDefinition>();
            RowDefinitions = new List<RowDefinition>();
        }

        public List<ColumnDefinition> ColumnDefinitions { get; private set; }

        public List<RowDefinition> RowDefinitions { get; private set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; }
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; }
    }

    public class Border : FrameworkElement
    {
        private UIElement _child;

        public UIElement Child
        {
            get { return _child; }
            set
            {
                _child = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Only(_child); }
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    // Makes one element from the ItemTemplate for each item, with the item as its DataContext.
    public class ListBox : Control
    {
        private IEnumerable _itemsSource;
        private List<object> _items = new List<object>();
        private int _selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        public DataTemplate ItemTemplate { get; set; }

        internal List<FrameworkElement> ItemContainers { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                if (_itemsSource is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)_itemsSource).CollectionChanged -= Items_CollectionChanged;
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)_itemsSource).CollectionChanged += Items_CollectionChanged;
                _selectedIndex = -1;
                MakeItems();
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value == _selectedIndex)
                    return;
                _selectedIndex = value;
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get { return _selectedIndex >= 0 && _selectedIndex < _items.Count ? _items[_selectedIndex] : null; }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return ItemContainers ?? Enumerable.Empty<FrameworkElement>(); }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MakeItems();
        }

        private void MakeItems()
        {
            _items = _itemsSource == null ? new List<object>() : _itemsSource.Cast<object>().ToList();
            ItemContainers = new List<FrameworkElement>();
            foreach (var item in _items)
            {
                var container = ItemTemplate != null ? ItemTemplate.LoadContent() : new TextBlock { Text = Convert.ToString(item) };
                container.Parent = this;
                container.DataContext = item;
                ItemContainers.Add(container);
            }
        }
    }

    public class Slider : System.Windows.Controls.Primitives.RangeBase
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class RepeatButton : ButtonBase
    {
    }

    public class Popup : FrameworkElement
    {
        private UIElement _child;

        public bool IsOpen { get; set; }

        public UIElement Child
        {
            get { return _child; }
            set
            {
                _child = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Only(_child); }
        }
    }

    // Value is kept within Minimum..Maximum; a change raises ValueChanged.
    public class RangeBase : Control
    {
        private double _value;

        public RangeBase()
        {
            Maximum = 10;
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double Value
        {
            get { return _value; }
            set
            {
                var newValue = Math.Max(Minimum, Math.Min(Maximum, value));
                if (newValue == _value)
                    return;
                var oldValue = _value;
                _value = newValue;
                if (ValueChanged != null)
                    ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue));
            }
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}
