/*
 * Ties a named text entry to a language through its numeric LanguageId.
 */
namespace Garveno.Client.Models
{
    public class LanguageWord
    {
        public int LanguageId { get; set; }

        public string Name { get; set; }

        public string Text { get; set; }
    }
}
