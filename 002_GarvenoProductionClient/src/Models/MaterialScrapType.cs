namespace Garveno.ProductionClient.Models
{
    using System.Collections.Generic;
    using Garveno.Client.Models;

    /// <summary>
    /// A scrap type with its subtypes. Subtypes may be null when the server sends none.
    /// </summary>
    public class MaterialScrapType : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public List<MaterialScrapSubtype> Subtypes { get; set; }
    }
}
