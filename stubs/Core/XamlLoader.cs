// Stand-in for Silverlight's XAML reader (Application.LoadComponent): makes the elements of a XAML
// file embedded in the app's assembly, sets names, the attributes the stand-in types have as
// properties, events, content, property elements and {Binding}s. Styles, resources, layout and
// attached layout properties are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;

namespace PhoneStubs
{
    internal static class XamlLoader
    {
        public const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows", "System.Windows.Media"
        };

        // "/Assembly;component/Path.xaml": the resource Path.xaml of that assembly.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            using (var stream = assembly.GetManifestResourceStream(parts[1]))
            {
                if (stream == null)
                    throw new IOException("No XAML resource " + resourceLocator);
                var nameScope = new Dictionary<string, object>();
                var element = component as FrameworkElement;
                if (element != null)
                    element.NameScope = nameScope;
                Fill(component, XElement.Load(stream), component, nameScope);
                if (element != null)
                    element.RefreshBindings();
            }
        }

        public static object Create(XElement xml, object component, Dictionary<string, object> nameScope)
        {
            var type = ResolveType(xml.Name);
            if (type == typeof(DataTemplate))
                return new DataTemplate { Content = xml.Elements().First(), Component = component };
            var target = Activator.CreateInstance(type);
            Fill(target, xml, component, nameScope);
            return target;
        }

        private static void Fill(object target, XElement xml, object component, Dictionary<string, object> nameScope)
        {
            var type = target.GetType();
            foreach (var attribute in xml.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XamlNamespace)
                {
                    if (name == "Name")
                    {
                        // A repeated x:Name replaces the earlier entry without an error, where
                        // Silverlight's parser throws.
                        nameScope[attribute.Value] = target;
                        if (target is FrameworkElement)
                            ((FrameworkElement)target).Name = attribute.Value;
                    }
                    continue;
                }
                if (attribute.Name.NamespaceName.Length > 0 || name.Contains('.'))
                    continue;
                var eventInfo = type.GetEvent(name);
                if (eventInfo != null)
                {
                    var handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, handler));
                    continue;
                }
                var property = type.GetProperty(name);
                if (property == null || property.SetMethod == null || !property.SetMethod.IsPublic)
                    continue;
                // Only {Binding Path} with an optional StringFormat is understood. Other binding
                // forms, and any binding on a target that is not a FrameworkElement, fall through
                // to the next step, which skips values starting with "{". As a result, they are
                // dropped silently.
                var binding = Regex.Match(attribute.Value, @"^\{Binding\s+(?:Path=)?([\w.]+)(?:\s*,\s*StringFormat='?(?:\{\})?(.*?)'?)?\s*\}$");
                if (binding.Success && target is FrameworkElement)
                {
                    ((FrameworkElement)target).AddBinding(new Binding
                    {
                        Target = property,
                        Path = binding.Groups[1].Value,
                        StringFormat = binding.Groups[2].Success && binding.Groups[2].Length > 0 ? binding.Groups[2].Value : null
                    });
                    continue;
                }
                object value;
                // If a value cannot be converted, the attribute is skipped, where Silverlight
                // raises a XamlParseException.
                if (!attribute.Value.StartsWith("{") && TryConvert(attribute.Value, property.PropertyType, out value))
                    property.SetValue(target, value);
            }

            foreach (var child in xml.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(target, Create(child, component, nameScope));
                    continue;
                }
                var propertyName = child.Name.LocalName.Substring(dot + 1);
                var property = type.GetProperty(propertyName);
                var values = child.Elements().Select(e => Create(e, component, nameScope)).ToList();
                if (property != null && typeof(IList).IsAssignableFrom(property.PropertyType) && property.GetValue(target) != null)
                {
                    var list = (IList)property.GetValue(target);
                    foreach (var value in values)
                        list.Add(value);
                }
                else if (property != null)
                {
                    property.SetValue(target, values.Single());
                }
                else
                {
                    // An attached property: Owner.SetProperty(target, value).
                    var owner = ResolveType(XName.Get(child.Name.LocalName.Substring(0, dot), child.Name.NamespaceName));
                    owner.GetMethod("Set" + propertyName).Invoke(null, new[] { target, values.Single() });
                }
            }
        }

        private static void AddContent(object target, object content)
        {
            // Content goes to the first of Children, Items, Content or Child found on the target
            // by name, not to the property named by a ContentPropertyAttribute as in Silverlight.
            foreach (var name in new[] { "Children", "Items" })
            {
                var list = target.GetType().GetProperty(name);
                if (list != null && typeof(IList).IsAssignableFrom(list.PropertyType))
                {
                    ((IList)list.GetValue(target)).Add(content);
                    return;
                }
            }
            var property = target.GetType().GetProperty("Content") ?? target.GetType().GetProperty("Child");
            if (property == null)
                throw new InvalidOperationException(target.GetType().Name + " takes no content");
            property.SetValue(target, content);
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            double number;
            // Conversion is narrower than XAML's. Booleans must be exactly "True" or "False", and
            // numbers other than double and int are not handled. An int passes through double and
            // Convert.ChangeType, so "2.5" becomes 2 (rounded to even) instead of failing.
            if (type == typeof(string) || type == typeof(object))
                value = text;
            else if (type.IsEnum && Enum.GetNames(type).Contains(text, StringComparer.OrdinalIgnoreCase))
                value = Enum.Parse(type, text, true);
            else if (type == typeof(bool) && (text == "True" || text == "False"))
                value = text == "True";
            else if (type == typeof(GridLength))
                value = text == "Auto" ? new GridLength(1, GridUnitType.Auto)
                    : text.EndsWith("*") ? new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star)
                    : new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
            else if ((type == typeof(double) || type == typeof(int)) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                value = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            return value != null;
        }

        // The presentation namespace is the stand-in's System.Windows namespaces;
        // "clr-namespace:X[;assembly=Y]" is the CLR namespace X in any loaded assembly.
        private static Type ResolveType(XName name)
        {
            var names = name.NamespaceName == PresentationNamespace
                ? PresentationClrNamespaces.Select(ns => ns + "." + name.LocalName)
                : new[] { name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName };
            foreach (var fullName in names)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var type = assembly.GetType(fullName);
                    if (type != null)
                        return type;
                }
            }
            throw new InvalidOperationException("No type for XAML element " + name);
        }
    }
}
