/*
 * Reads an account's orders and pre-orders for the account pages through IDALOrder.
 * AcctMgmt_GetAllOrders turns the query's one-row-per-item result into one OrderDTO per order
 * number. GetPreOrder and GetOrder call the object's own load method and return null when that
 * method reports false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using VellevanX.Core.Helpers;
using VellevanX.Core.Objects;
using VellevanX.Core.Objects.DTO;

namespace VellevanX.Core.DataAccessServices
{
    public interface IDALOrder
    {
        IEnumerable<OrderDTO> AcctMgmt_GetAllOrders(string accountID);
        UserProjectStorePreOrder GetPreOrder(string orderNumber);
        VellevanOrder GetOrder(string orderNumber);
    }

    /// <summary>An account's orders and pre-orders.</summary>
    public class DALOrder : IDALOrder
    {
        private static readonly DBHelper db = new DBHelper("VellevanX", "default");

        public IEnumerable<OrderDTO> AcctMgmt_GetAllOrders(string accountID)
        {
            DataTable table = db.GetQueryDataTable("AcctMgmt_GetAllOrders", new List<SqlParameter> { DBHelper.NewParameter("@accountID", accountID) });
            // Rows are grouped by orderNumber, and the order-level fields come from each group's
            // first row. For example, rows (A, sku1), (A, sku2), (B, sku3) give A with two items
            // and B with one, in the order the numbers first appear. Convert.ToBoolean accepts
            // either a bit or a numeric value.
            return table.Rows.Cast<DataRow>().GroupBy(row => (string)row["orderNumber"]).Select(order => new OrderDTO
            {
                OrderNumber = order.Key,
                IsPreOrder = Convert.ToBoolean(order.First()["isPreOrder"]),
                CreationTimestamp = (DateTime)order.First()["creationTimestamp"],
                OrderItems = order.Select(row => new OrderItemDTO { SKU = (string)row["sku"] }).ToList()
            }).ToList();
        }

        public UserProjectStorePreOrder GetPreOrder(string orderNumber)
        {
            UserProjectStorePreOrder preOrder = new UserProjectStorePreOrder();
            // Returns null instead of an unfilled object, so callers must check for null.
            return preOrder.GetPreOrder(orderNumber) ? preOrder : null;
        }

        public VellevanOrder GetOrder(string orderNumber)
        {
            VellevanOrder order = new VellevanOrder();
            // Same pattern as GetPreOrder: the object is returned only when GetOrder reports that
            // it loaded.
            return order.GetOrder(orderNumber) ? order : null;
        }
    }
}
