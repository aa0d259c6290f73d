/*
 * Exposes the client settings store through three static indexers typed as int, string and bool,
 * each reading and writing a setting by name.
 */
namespace Garveno.ProductionClient
{
    public static class Setting
    {
        /// <summary>
        /// The nested indexer classes hold no state; all three go to the same Settings.Default
        /// store, keyed only by name.
        /// </summary>
        public static readonly IntSettings Ints = new IntSettings();

        public class IntSettings
        {
            public int this[string name]
            {
                get => Garveno.Client.Settings.Default.GetIntDefault(name);
                set => Garveno.Client.Settings.Default.Set(name, value);
            }
        }

        public static readonly StringSettings Strings = new StringSettings();

        public class StringSettings
        {
            public string this[string name]
            {
                get => Garveno.Client.Settings.Default.Get(name);
                set => Garveno.Client.Settings.Default.Set(name, value);
            }
        }

        public static readonly BoolSettings Bools = new BoolSettings();

        public class BoolSettings
        {
            public bool this[string name]
            {
                get => Garveno.Client.Settings.Default.GetBoolDefault(name);
                set => Garveno.Client.Settings.Default.Set(name, value);
            }
        }

    }
}
