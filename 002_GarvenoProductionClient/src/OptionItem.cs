using System.Collections.Generic;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// One choice of a selection list: a name (kept in settings), the text shown and its value.
    /// </summary>
    public class OptionItem
    {
        public OptionItem() { }

        public OptionItem(string title, object value = null)
        {
            Name = title;
            Title = title;
            Value = value;
        }

        public string Name { get; set; }

        public string Title { get; set; }

        public object Value { get; set; }

        public bool EqualsValue(object value) => Equals(Value, value);

        public bool EqualsValue<T>(T value, IEqualityComparer<T> comparer) => Value is T v && comparer.Equals(v, value);

        public override string ToString() => Title;
    }
}
