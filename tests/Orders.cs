/*
 * Writes order fixtures straight into the database, so tests can give an account an order history
 * without placing orders through the site. Orders, pre-orders and pre-paid code order lines are
 * inserted together with their item or code rows, and each child row is keyed by the parent's
 * number and a line counted from 0. Payment details are written afterwards by an update keyed on
 * the number, so paying has to follow the insert for that number.
 */
using System;

namespace MyAccount.Tests
{
    /// <summary>Orders, pre-orders and pre-paid code orders put straight into the database for an account.</summary>
    public static class Orders
    {
        /// <summary>
        /// The prefix followed by the first ten hex digits of a new GUID in upper case, e.g. "W"
        /// gives something like W3F2A9C01B7; the random part keeps numbers apart between tests.
        /// </summary>
        public static string NewNumber(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();

        /// <summary>
        /// Reads the account id for an address, which the insert helpers below take as their owner.
        /// </summary>
        public static string AccountID(string email) => (string)Site.Sql("SELECT id FROM Account WHERE emailAddress = @e", ("@e", email));

        /// <summary>An order made minutesAgo, shipped shippedMinutesAgo (null: not shipped), with an item per SKU.</summary>
        public static void Add(string accountID, string orderNumber, int status, int minutesAgo, int? shippedMinutesAgo, params string[] skus)
        {
            // Times are offsets back from NOW(). A null shippedMinutesAgo binds DBNull, and NOW()
            // minus a NULL interval is NULL, so shipTimestamp stays empty. The cast to object lets
            // int? and DBNull share one ?? expression.
            Site.Sql("INSERT INTO VellevanOrder (orderNumber, accountID, status, creationTimestamp, modificationTimestamp, shipTimestamp, shippingVia, " +
                "shipToFirstName, shipToLastName, shipToAddress, shipToCity, shipToState, shipToZipCode, shipToCountry) VALUES " +
                "(@o, @a, @s, NOW() - INTERVAL @m MINUTE, NOW(), NOW() - INTERVAL @sh MINUTE, 'UPS Ground', 'Ann', 'Lee', '1 Main St', 'Eugene', 'OR', '97401', 'US')",
                ("@o", orderNumber), ("@a", accountID), ("@s", status), ("@m", minutesAgo), ("@sh", (object)shippedMinutesAgo ?? DBNull.Value));
            // orderLine counts from 0 in SKU order, and every item gets quantity 1, the same price
            // and the same result XML with a tracking number; an empty SKU list leaves the order
            // without any items.
            for (int line = 0; line < skus.Length; line++)
                Site.Sql("INSERT INTO VellevanOrderItem (orderNumber, orderLine, vellevanSku, productDescription, orderQuantity, itemPrice, projectTitle, clientID, orderItemResultXML) " +
                    "VALUES (@o, @l, @sku, CONCAT('Product ', @sku), 1, 20, 'My project', 'client-1', '<Result><Package TrackingNumber=\"1Z999AA10123456784\" /></Result>')",
                    ("@o", orderNumber), ("@l", line), ("@sku", skus[line]));
        }

        /// <summary>How the order or pre-order was paid: its gateway, the gateway's answer to the charge and the total.</summary>
        public static void Pay(string table, string number, string gateway, string paymentResult, double total, string email)
        {
            // Any table other than PreOrder is treated as an order table keyed on orderNumber with
            // an orderTotal column; the table name is put into the SQL text, while the values are
            // bound.
            string key = table == "PreOrder" ? "preOrderNumber" : "orderNumber", totalColumn = table == "PreOrder" ? "preOrderTotal" : "orderTotal";
            Site.Sql($"UPDATE {table} SET paymentGateway = @g, paymentResult = @r, {totalColumn} = @t, emailAddress = @e, billToFirstName = 'Ann' WHERE {key} = @n",
                ("@g", gateway), ("@r", paymentResult), ("@t", total), ("@e", email), ("@n", number));
        }

        public static void AddPreOrder(string accountID, string preOrderNumber, int items)
        {
            Site.Sql("INSERT INTO PreOrder (preOrderNumber, accountID, status, creationTimestamp, projectTitle) VALUES (@p, @a, 1, NOW(), 'Yearbook')",
                ("@p", preOrderNumber), ("@a", accountID));
            // Items are numbered from 0 and described as Item 0, Item 1 and so on; zero items
            // inserts the pre-order alone.
            for (int line = 0; line < items; line++)
                Site.Sql("INSERT INTO PreOrderItem (preOrderNumber, itemLine, productDescription, itemQuantity) VALUES (@p, @l, CONCAT('Item ', @l), 1)",
                    ("@p", preOrderNumber), ("@l", line));
        }

        /// <summary>A pre-paid code order line made daysAgo, with its codes.</summary>
        public static void AddIDD(string accountID, string orderNumber, int line, int orderStatus, int daysAgo, string expiration, params string[] codes)
        {
            // A null expiration binds DBNull, so expirationDate is NULL; creation is daysAgo days
            // before NOW(), while the modification time is a fixed value.
            Site.Sql("INSERT INTO IDDOrder (orderNumber, orderLine, accountID, productDescription, orderStatus, expirationDate, creationTimestamp, modificationTimestamp) " +
                "VALUES (@o, @l, @a, 'Gift codes', @s, @e, NOW() - INTERVAL @d DAY, '2026-11-20')",
                ("@o", orderNumber), ("@l", line), ("@a", accountID), ("@s", orderStatus), ("@e", (object)expiration ?? DBNull.Value), ("@d", daysAgo));
            // Each code becomes its own IDDCode row under the same order and line; passing no
            // codes leaves the line with none.
            foreach (string code in codes)
                Site.Sql("INSERT INTO IDDCode (orderNumber, orderLine, code) VALUES (@o, @l, @c)", ("@o", orderNumber), ("@l", line), ("@c", code));
        }
    }
}
