/*
 * Web API controller for the signed-in account's orders, relying on the inherited AccountID check.
 * Get lists the account's orders whose items are all yearbook SKUs, newest first. PostCancel
 * confirms the order number is among the account's orders, then cancels it as a pre-order or a
 * regular order.
 */
using VellevanX.Core.Objects;
using VellevanX.Core.Objects.DTO;
using System.Collections.Generic;
using System.Net;
using System.Web.Http;
using System.Linq;
using VellevanX.Core;
using VellevanX.Core.Helpers;

namespace MyAccount
{
		public class OrderController : AuthenticatedController
		{
				protected readonly VellevanX.Core.DataAccessServices.IDALOrder db;
				public OrderController() : base()
				{
						db = new VellevanX.Core.DataAccessServices.DALOrder();
				}

				public IEnumerable<OrderDTO> Get()
				{
						// All is true for an order with no items, so such orders are listed too.
						return db.AcctMgmt_GetAllOrders(AccountID)
										.Where(x => x.OrderItems.All(y => VellevanX.Core.Helpers.SKUUtil.IsYearbook(y.SKU)))
										.OrderByDescending(x => x.CreationTimestamp);
				}

				public string Get(int id)
				{
						return "value";
				}

				// [OrderDTO{OrderNumber, IsPreOrder, CancellationReasonID, CancellationReason}]
				public ServiceResult PostCancel(OrderDTO orderDTO)
				{
						// A null body and an order number outside the account's own list both
						// yield 404 before any cancel is tried.
						if (orderDTO == null || !db.AcctMgmt_GetAllOrders(AccountID).Any(x => x.OrderNumber == orderDTO.OrderNumber))
						{
								throw new HttpResponseException(HttpStatusCode.NotFound);
						}
						if (orderDTO.IsPreOrder)
            {
								UserProjectStorePreOrder preOrder = db.GetPreOrder(orderDTO.OrderNumber);
								// CancellationReasonID must be present, because Value on a null
								// reason ID throws.
								return preOrder.Cancel(orderDTO.CancellationReasonID.Value, orderDTO.CancellationReason);
						}
						else
						{
								VellevanOrder order = db.GetOrder(orderDTO.OrderNumber);
								return order.Cancel(orderDTO.CancellationReasonID.Value, orderDTO.CancellationReason);
						}
				}

				public void Delete(int id)
            {
				}
		}
}
