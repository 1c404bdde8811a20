using System;
using System.Collections.Generic;

namespace VellevanX.Core.Objects.DTO
{
    /// <summary>An order or pre-order as the orders API shows it, and what a cancellation posts.</summary>
    public class OrderDTO
    {
        public string OrderNumber { get; set; }
        public bool IsPreOrder { get; set; }
        public DateTime CreationTimestamp { get; set; }
        public IEnumerable<OrderItemDTO> OrderItems { get; set; }
        public int? CancellationReasonID { get; set; }
        public string CancellationReason { get; set; }
    }

    public class OrderItemDTO
    {
        public string SKU { get; set; }
    }
}
