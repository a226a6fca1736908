// Stand-in for the phone's IsolatedStorageSettings: a dictionary that Save() writes as readable
// XML to IsolatedStore/__ApplicationSettings under the phone's storage folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            if (!File.Exists(FilePath))
                return;
            foreach (var setting in XElement.Load(FilePath).Elements("Setting"))
            {
                var type = Type.GetType((string)setting.Attribute("Type"));
                // Only values that Convert.ChangeType can rebuild from their invariant text come
                // back here. The phone's class serializes data-contract types instead.
                _values[(string)setting.Attribute("Key")] = Convert.ChangeType(setting.Value, type, CultureInfo.InvariantCulture);
            }
        }

        // Loaded on first use.
        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = new IsolatedStorageSettings()); }
        }

        private static string FilePath
        {
            get { return Path.Combine(PhoneStubs.PhoneStorage.IsolatedStore, "__ApplicationSettings"); }
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public void Save()
        {
            new XElement("ApplicationSettings", _values.Select(pair => new XElement("Setting",
                new XAttribute("Key", pair.Key),
                new XAttribute("Type", pair.Value.GetType().FullName),
                Convert.ToString(pair.Value, CultureInfo.InvariantCulture)))).Save(FilePath);
        }

        // A new start of the app reads the stored settings again.
        internal static void Reload()
        {
            _applicationSettings = null;
        }
    }
}
