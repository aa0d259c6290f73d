    /*
     * Pairs a key with an error text for one validation failure; the key may be a member name or a
     * number, which Id exposes.
     */
    namespace Garveno.Client.Models
    {
        public class MemberError
        {
            public MemberError() { }

            public MemberError(string key, string value)
            {
                this.Key = key;
                this.Value = value;
            }

            public string Key { get; set; }

            public string Value { get; set; }

            /// <summary>
            /// Parses Key on every read, e.g. Key "42" gives 42, while "Name", null or an empty key
            /// gives null.
            /// </summary>
            public int? Id
            {
                get {
                    if (int.TryParse(this.Key, out int id))
                        return id;
                    else
                        return null;
                }
            }

            public override string ToString()
            {
                return Key + ":" + Value;
            }
        }
}
