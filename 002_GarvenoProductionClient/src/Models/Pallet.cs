namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    /// <summary>
    /// A pallet of packed boxes from a line's packing history.
    /// </summary>
    public class Pallet : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public int BoxesCount { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
