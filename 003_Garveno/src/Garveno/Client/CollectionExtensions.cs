/*
 * Extensions used across the client programs: adding and removing many items of a collection,
 * reading nullable text from a data record, and turning stored numbers into enum values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Garveno.Client
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Removes every item that matches and answers how many were removed.
        /// </summary>
        public static int RemoveIf<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            var matches = collection.Where(predicate).ToList();
            foreach (var item in matches)
            {
                collection.Remove(item);
            }
            return matches.Count;
        }

        public static string GetStringOrDefault(this IDataRecord record, int i, string defaultValue = null)
        {
            return record.IsDBNull(i) ? defaultValue : Convert.ToString(record.GetValue(i));
        }

        /// <summary>
        /// A stored enum number (or name) as the enum; null or unknown values give the default.
        /// </summary>
        public static T GetEnumValue<T>(this IDataRecord record, int i, T defaultValue) where T : struct
        {
            return record.IsDBNull(i) ? defaultValue : (Convert.ToString(record.GetValue(i)).GetEnumValue<T>() ?? defaultValue);
        }

        /// <summary>
        /// A stored enum number as the enum; a number that names no member gives the default,
        /// unless the enum is [Flags], whose combinations are taken as they are.
        /// </summary>
        public static T GetEnumValue<T>(this int value, T defaultValue) where T : struct
        {
            return Enum.IsDefined(typeof(T), value) || typeof(T).IsDefined(typeof(FlagsAttribute), false) ? (T)Enum.ToObject(typeof(T), value) : defaultValue;
        }
    }
}
