using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Orders: creation, merging, O2O pay numbers, records and clean-up.
    /// </summary>
    public class OrderBll
    {
        /// <summary>
        /// A new, not yet saved order for opening the table now (the first argument is unused).
        /// </summary>
        public static OrdersModel GenerateNewOrder(OrdersModel order, OpenTableTypeTemp openType, BallTablesModel table)
        {
            DateTime now = CacheData.StampToDateTime();
            return new OrdersModel
            {
                OrId = Guid.NewGuid(),
                BtId = table.Gid,
                MerId = table.MerId,
                TableName = table.Name,
                OpenTableType = (int)openType,
                StartTime = now,
                TranNo = Cache.TranNo,
                CreatedBy = Cache.UserInfo?.UserName,
                CreatedOn = now,
                ModifiedBy = Cache.UserInfo?.UserName,
                ModifiedOn = now,
                BuyModelList = new List<BuyModel>(),
                SwitchRecordList = new List<SwitchRecordModel>()
            };
        }

        /// <summary>
        /// The pay type of an order as the receipt names it; an order saved without a pay type was settled
        /// at the cash register (PayTerminal 0) or is waiting for its printed bill (PayTerminal 3).
        /// </summary>
        public static string GetPayTypeName(OrdersModel order)
        {
            switch (order.PayType)
            {
                case 0:
                    return order.PayTerminal == 0 ? "现金+收银台" : "现金";
                case 1:
                    return "签单";
                case 2:
                    return "充值卡";
                case 3:
                    return "充值卡+现金";
                case 4:
                    return "签单+现金";
                case 5:
                    return "APP充值卡";
                case 6:
                    return "扫码支付";
                case 7:
                    return "APP充值卡+现金";
                case 8:
                    return "扫码支付+现金";
                case 9:
                    return "二维码支付";
                case null:
                    return order.PayTerminal == 0 ? "收银台" : "未支付";
                default:
                    return "其他";
            }
        }

        public void ClearOldOrders()
        {
            throw new NotImplementedException();
        }

        public bool Update(OrdersModel order)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The lowest status among the orders of the merge this order belongs to (its main order and those merged
        /// into it); -1 when it is unknown.
        /// </summary>
        public int GetMergeToStatus(Guid orId)
        {
            OrdersModel order = DataStore.Table<OrdersModel>().FindById(orId);
            Guid mainId = order != null && order.MergeToOrder != null ? order.MergeToOrder.Value : orId;
            Guid? main = mainId;
            return DataStore.Table<OrdersModel>().Find(o => o.OrId == mainId || o.MergeToOrder == main)
                .Select(o => o.Status).DefaultIfEmpty(-1).Min();
        }

        public bool MergeOrder(List<Guid> sourceOrIds, Guid targetOrId, ref int count)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Undoes the merges of these orders: an order merged into another is detached from it, a main order from
        /// all merged into it. Each detached order is an unpaid order of its own again (Status 0), and a main order
        /// left with none loses its role and message. False when none of them was merged.
        /// </summary>
        public bool CancelMergeRelation(IEnumerable<OrdersModel> orders)
        {
            LiteDB.ILiteCollection<OrdersModel> table = DataStore.Table<OrdersModel>();
            List<OrdersModel> detached = new List<OrdersModel>();
            HashSet<Guid> mains = new HashSet<Guid>();
            foreach (OrdersModel order in orders)
            {
                Guid id = order.OrId;
                Guid? orId = id;
                detached.AddRange(table.Find(o => (o.OrId == id && o.MergeToOrder != null) || o.MergeToOrder == orId));
            }
            foreach (OrdersModel order in detached.GroupBy(o => o.OrId).Select(g => g.First()))
            {
                mains.Add(order.MergeToOrder.Value);
                order.MergeToOrder = null;
                order.MergeRole = 0;
                order.MergeMessage = null;
                order.Status = order.Status == 3 ? 0 : order.Status;
                order.ModifiedOn = CacheData.StampToDateTime();
                table.Update(order);
            }
            foreach (Guid mainId in mains)
            {
                OrdersModel main = table.FindById(mainId);
                Guid? id = mainId;
                if (main != null && !table.Exists(o => o.MergeToOrder == id))
                {
                    main.MergeRole = 0;
                    main.MergeMessage = null;
                    table.Update(main);
                }
            }
            return detached.Count > 0;
        }

        /// <summary>
        /// The orders merged into this one.
        /// </summary>
        public List<OrdersModel> GetExtendListFromId(Guid orId)
        {
            Guid? id = orId;
            return DataStore.Table<OrdersModel>().Find(o => o.MergeToOrder == id).ToList();
        }

        public List<OrdersModel> GetMergeLst(Guid orId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gives these orders, and those merged into them, the pay number and status of their online payment.
        /// </summary>
        public bool SaveO2ONo(Guid[] orIds, string payNumber, int status)
        {
            LiteDB.ILiteCollection<OrdersModel> table = DataStore.Table<OrdersModel>();
            List<OrdersModel> list = table.FindAll().Where(o => orIds.Contains(o.OrId) || (o.MergeToOrder != null && orIds.Contains(o.MergeToOrder.Value))).ToList();
            foreach (OrdersModel order in list)
            {
                order.PayNumber = payNumber;
                order.Status = status;
                order.ModifiedOn = CacheData.StampToDateTime();
            }
            return list.Count > 0 && table.Update(list) == list.Count;
        }

        /// <summary>
        /// Saves the online payment of the orders with this pay number: their status and, on a bill saved unpaid
        /// (a printed QR), the amount: each order merged in or paid with it its own, the main one the rest.
        /// </summary>
        public bool SaveO2OPayType(string payNumber, double payAmount, int status)
        {
            LiteDB.ILiteCollection<OrdersModel> orders = DataStore.Table<OrdersModel>();
            List<OrdersModel> list = orders.Find(o => o.PayNumber == payNumber).OrderBy(o => o.MergeToOrder != null).ToList();
            bool isUnpaid = list.All(o => (o.PaidAmounts ?? 0) == 0);
            for (int i = 0; i < list.Count; i++)
            {
                OrdersModel order = list[i];
                order.Status = status;
                if (isUnpaid)
                {
                    order.PaidAmounts = i == 0 ? Math.Round(payAmount - list.Skip(1).Sum(o => o.AccountsAmounts ?? 0), 2) : order.AccountsAmounts ?? 0;
                }
                order.ModifiedOn = CacheData.StampToDateTime();
            }
            return list.Count > 0 && orders.Update(list) == list.Count;
        }

        /// <summary>
        /// True while an order waits for its online payment (status 2, 支付中).
        /// </summary>
        public bool IsPaying()
        {
            return DataStore.Table<OrdersModel>().Exists(o => o.Status == 2);
        }

        public List<Guid> GetSettlementedOrdersByTime(DateTime day)
        {
            throw new NotImplementedException();
        }

        public List<ExtendOrdersModel> GetTodayPaidOrderList(int pageSize, int pageIndex, out int total)
        {
            throw new NotImplementedException();
        }

        public List<ExtendOrdersModel> GetTodaySanDanList(int pageSize, int pageIndex, out int total)
        {
            throw new NotImplementedException();
        }
    }
}
