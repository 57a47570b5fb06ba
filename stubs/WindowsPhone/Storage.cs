// Stand-in for the Windows Phone 8 platform (the app's isolated storage settings): the values are
// kept in a file in the app's folder, each with its own type, and saved when the app is closed or
// deactivated, as the phone does. See README.md.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";

        private static IsolatedStorageSettings _applicationSettings;

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = Load()); }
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

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        // One line a value: key, type, value.
        internal void Save()
        {
            File.WriteAllLines(FileName, _values.Select(pair => string.Join("\t", pair.Key,
                pair.Value.GetType().FullName + ", " + pair.Value.GetType().Assembly.GetName().Name,
                Convert.ToString(pair.Value, CultureInfo.InvariantCulture))));
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            if (File.Exists(FileName))
            {
                foreach (string[] line in File.ReadAllLines(FileName).Select(line => line.Split('\t')))
                {
                    Type type = Type.GetType(line[1], true);
                    settings._values[line[0]] = type.IsEnum ? Enum.Parse(type, line[2]) : Convert.ChangeType(line[2], type, CultureInfo.InvariantCulture);
                }
            }
            return settings;
        }
    }
}
