/*
 * Wraps a value with a display name that list controls show through ToString.
 */
namespace System.Windows.Forms
{
    using System.Collections.Generic;
    using System.Linq;
    using Garveno.Client;

    public class ListItem<T>
    {
        public string Name { get; set; }

        public T Value { get; set; }

        public static IEnumerable<ListItem<T>> GetEnumItems(bool translateName = true)
        {
            // Enum.GetValues throws unless T is an enumeration, and Select is deferred, so
            // Lang.Current is used only when the result is enumerated.
            return Enum.GetValues(typeof(T)).OfType<T>().Select(it => new ListItem<T>()
            {
                Name = translateName ? Lang.Current.GetText(it.ToString()) : it.ToString(),
                Value = it
            });
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
