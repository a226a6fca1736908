// Stand-in for Silverlight's element core (System.Windows): dependency objects, elements,
// data context, bindings and names; only the members the app calls, no layout or rendering.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class DependencyProperty
    {
        internal DependencyProperty(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Current; }
        }

        // Each dependency property stands for the CLR property of its name.
        public void SetValue(DependencyProperty dp, object value)
        {
            GetType().GetProperty(dp.Name).SetValue(this, value);
        }

        /// <summary>
        /// Sets the property to its type's zero or null, not to the default registered for it as
        /// Silverlight's ClearValue does; a cleared DataContext is null here and so is inherited
        /// from the parent.
        /// </summary>
        public void ClearValue(DependencyProperty dp)
        {
            var property = GetType().GetProperty(dp.Name);
            property.SetValue(this, property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null);
        }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<System.Windows.Input.GestureEventArgs> Tap;

        internal void RaiseTap()
        {
            if (Tap != null)
                Tap(this, new System.Windows.Input.GestureEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = new DependencyProperty("DataContext");

        private object _dataContext;
        private readonly List<Binding> _bindings = new List<Binding>();
        private INotifyPropertyChanged _boundSource;

        public string Name { get; set; }

        public FrameworkElement Parent { get; internal set; }

        // Names of the XAML that this element was loaded from as a component.
        internal Dictionary<string, object> NameScope { get; set; }

        internal object AttachedContextMenu { get; set; }

        public event RoutedEventHandler Unloaded;

        // Inherited from the parent unless set here.
        public object DataContext
        {
            get { return _dataContext ?? (Parent != null ? Parent.DataContext : null); }
            set
            {
                _dataContext = value;
                RefreshBindings();
            }
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        public object FindName(string name)
        {
            for (var element = this; element != null; element = element.Parent)
            {
                object found;
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out found))
                    return found;
            }
            return null;
        }

        internal void RaiseUnloaded()
        {
            if (Unloaded != null)
                Unloaded(this, new RoutedEventArgs());
        }

        internal void AddBinding(Binding binding)
        {
            _bindings.Add(binding);
        }

        internal static IEnumerable<FrameworkElement> Only(object child)
        {
            var element = child as FrameworkElement;
            return element != null ? new[] { element } : Enumerable.Empty<FrameworkElement>();
        }

        internal void Adopt(object child)
        {
            var element = child as FrameworkElement;
            if (element != null)
            {
                element.Parent = this;
                element.RefreshBindings();
            }
        }

        // Reads every binding of this element and its children from the current data context
        // again, and follows the source's change notices.
        internal void RefreshBindings()
        {
            if (_bindings.Count > 0)
            {
                var source = DataContext;
                if (_boundSource != null)
                    _boundSource.PropertyChanged -= Source_PropertyChanged;
                _boundSource = source as INotifyPropertyChanged;
                if (_boundSource != null)
                    _boundSource.PropertyChanged += Source_PropertyChanged;
                foreach (var binding in _bindings)
                    ApplyBinding(binding, source);
            }
            foreach (var child in LogicalChildren)
                child.RefreshBindings();
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var binding in _bindings.Where(b => string.IsNullOrEmpty(e.PropertyName) || b.Path == e.PropertyName))
                ApplyBinding(binding, sender);
        }

        private void ApplyBinding(Binding binding, object source)
        {
            if (source == null)
                return;
            var sourceProperty = source.GetType().GetProperty(binding.Path);
            if (sourceProperty == null)
                return;
            var value = sourceProperty.GetValue(source);
            if (binding.StringFormat != null)
                value = string.Format(CultureInfo.CurrentCulture, binding.StringFormat, value);
            var target = binding.Target;
            target.SetValue(this, target.PropertyType == typeof(string)
                ? Convert.ToString(value, CultureInfo.CurrentCulture)
                : Convert.ChangeType(value, target.PropertyType, CultureInfo.CurrentCulture));
        }
    }

    // Children added here get the owner as their parent.
    public class ElementCollection<T> : System.Collections.ObjectModel.Collection<T>
    {
        private readonly FrameworkElement _owner;

        internal ElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _owner.Adopt(item);
        }
    }

    // A one-way {Binding Path[, StringFormat=...]} from the inherited DataContext.
    internal class Binding
    {
        public PropertyInfo Target;
        public string Path;
        public string StringFormat;
    }

    public class DataTemplate : DependencyObject
    {
        internal System.Xml.Linq.XElement Content { get; set; }

        internal object Component { get; set; }

        internal FrameworkElement LoadContent()
        {
            return (FrameworkElement)PhoneStubs.XamlLoader.Create(Content, Component, new Dictionary<string, object>());
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }
}
