/*
 * Plain data holder for one material box on a work card. It holds ids, the box code, quantity,
 * enabled flag and status, plus the quantity, time and person recorded when the box went online.
 */
using System;

namespace Garveno.ProductionClient.Models
{
    public class WorkCardMaterialBox
    {
        public int MaterialId { get; set; }

        public int MaterialBoxId { get; set; }

        public string MaterialBoxCode { get; set; }

        public double Quantity { get; set; }

        public bool IsEnabled { get; set; }

        public ProductionMaterialStatus Status { get; set; }

        public double OnlineQuantity { get; set; }

        public DateTime OnlineTime { get; set; }

        public string OnlineBy { get; set; }
    }
}
