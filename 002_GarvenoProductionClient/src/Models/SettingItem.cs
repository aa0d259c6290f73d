/*
 * Holds one setting as a name and value pair of strings.
 */
namespace Garveno.ProductionClient.Models
{
    public class SettingItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
