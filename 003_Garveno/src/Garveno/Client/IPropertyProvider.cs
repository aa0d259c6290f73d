/*
 * A named set of text values with typed accessors: SettingGroup (and so Settings) is one. A
 * missing or unreadable value gives the default; Set stores a value's text (enums by name), and a
 * null value removes the entry.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Garveno.Client
{
    public interface IPropertyProvider
    {
    }

    public partial class SettingGroup
    {
        public string Get(string name, string defaultValue = null)
        {
            return this.Properties.TryGetValue(name, out var value) ? value : defaultValue;
        }

        public T Get<T>(string name, T defaultValue = default)
        {
            if (!this.Properties.TryGetValue(name, out var value) || value == null)
            {
                return defaultValue;
            }
            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsEnum)
                {
                    return (T)Enum.Parse(type, value, true);
                }
                return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public int? GetInt(string name)
        {
            return int.TryParse(this.Get(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : (int?)null;
        }

        public int GetInt(string name, int defaultValue)
        {
            return this.GetInt(name) ?? defaultValue;
        }

        public int GetIntDefault(string name, int defaultValue = 0)
        {
            return this.GetInt(name) ?? defaultValue;
        }

        public bool GetBoolDefault(string name, bool defaultValue = false)
        {
            return StringHelper.GetBool(this.Get(name), defaultValue);
        }

        public T? GetEnum<T>(string name) where T : struct
        {
            return StringHelper.GetEnumValue<T>(this.Get(name));
        }

        public void Set(string name, object value)
        {
            if (value == null)
            {
                this.Properties.Remove(name);
            }
            else
            {
                this.Properties[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
