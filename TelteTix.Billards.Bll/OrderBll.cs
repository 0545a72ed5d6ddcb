using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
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

        /// <summary>
        /// Deletes the closed orders (paid, zero fee or rated) that ended more than KeepOrderDays ago and are
        /// uploaded to the platform (OptRecordBll's SyncLogModel entry), with their goods, switch, sparring, take-away, return and wave-clock rows; logs instead of throwing.
        /// </summary>
        public void ClearOldOrders()
        {
            try
            {
                DateTime cutoff = CacheData.StampToDateTime().AddDays(-KeepOrderDays);
                var orders = DataStore.Table<OrdersModel>();
                var uploaded = DataStore.Table<SyncLogModel>();
                List<Guid> ids = orders.Find(o => (o.Status == 1 || o.Status == 3 || o.Status == 4) && o.EndTime != null && o.EndTime < cutoff)
                    .Select(o => o.OrId).Where(id => uploaded.FindById("OrdersModel:" + id) != null).ToList();
                foreach (Guid id in ids)
                {
                    DataStore.Table<BuyModel>().DeleteMany(b => b.OrId == id);
                    DataStore.Table<SwitchRecordModel>().DeleteMany(r => r.OrId == id);
                    DataStore.Table<SparringRecordModel>().DeleteMany(r => r.OrId == id);
                    DataStore.Table<BentoModel>().DeleteMany(r => r.OrId == id);
                    DataStore.Table<RefundGoodsRecordModel>().DeleteMany(r => r.OrId == id);
                    DataStore.Table<WaveClockModel>().DeleteMany(r => r.OrId == id);
                    orders.Delete(id);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("OrderBll->ClearOldOrders", ex);
            }
        }

        private const int KeepOrderDays = 90;

        public bool Update(OrdersModel order)
        {
            // Only the status and who changed it when: the caller's order may carry list-only fields.
            var table = DataStore.Table<OrdersModel>();
            OrdersModel stored = table.FindById(order.OrId);
            if (stored == null)
            {
                return false;
            }
            stored.Status = order.Status;
            stored.ModifiedBy = order.ModifiedBy;
            stored.ModifiedOn = order.ModifiedOn;
            return table.Update(stored);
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

        /// <summary>
        /// Attaches closed unpaid orders to a running order: each takes MergeRole Party1, MergeToOrder = the
        /// running order and a MergeMessage; the running order takes MergeRole Parent. count is the number of
        /// orders merged into it in all; more than five are refused (count then above five), as is any order
        /// not closed and unpaid or already in a merge (count then left as it was).
        /// </summary>
        public bool MergeOrder(List<Guid> sourceOrIds, Guid targetOrId, ref int count)
        {
            LiteDB.ILiteCollection<OrdersModel> orders = DataStore.Table<OrdersModel>();
            OrdersModel target = orders.FindById(targetOrId);
            List<OrdersModel> sources = (sourceOrIds ?? new List<Guid>()).Distinct().Select(id => orders.FindById(id)).ToList();
            if (target == null || target.Status != 0 || target.EndTime != null || target.MergeToOrder != null || sources.Count == 0
                || sources.Any(o => o == null || o.OrId == targetOrId || o.Status != 0 || o.EndTime == null || o.MergeToOrder != null
                    || orders.Exists(c => c.MergeToOrder == o.OrId)))
            {
                return false;
            }
            count = orders.Count(o => o.MergeToOrder == targetOrId) + sources.Count;
            if (count > 5)
            {
                return false;
            }
            DateTime now = CacheData.StampToDateTime();
            foreach (OrdersModel source in sources)
            {
                source.MergeRole = (int)MergeRole.Party1;
                source.MergeToOrder = targetOrId;
                source.MergeMessage = "并入" + target.TableName;
                source.ModifiedBy = Cache.UserInfo?.UserName;
                source.ModifiedOn = now;
            }
            target.MergeRole = (int)BallMergeRole.Parent;
            target.ModifiedOn = now;
            sources.Add(target);
            return orders.Update(sources) == sources.Count;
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

        /// <summary>
        /// The orders merged into this one (not the order itself).
        /// </summary>
        public List<OrdersModel> GetMergeLst(Guid orId)
        {
            return DataStore.Table<OrdersModel>().FindAll().Where(o => o.MergeToOrder == orId).ToList();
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

        /// <summary>
        /// The ids of the orders paid on that day.
        /// </summary>
        public List<Guid> GetSettlementedOrdersByTime(DateTime day)
        {
            return PaidOn(day).Select(o => o.OrId).ToList();
        }

        /// <summary>
        /// Orders paid (status 1, or 4 once rated) on the day of the given time, newest first; the paid time is ModifiedOn.
        /// </summary>
        private static List<ExtendOrdersModel> PaidOn(DateTime day)
        {
            return DataStore.Db.GetCollection<ExtendOrdersModel>(nameof(OrdersModel)).FindAll()
                .Where(o => (o.Status == 1 || o.Status == 4) && o.ModifiedOn.HasValue && o.ModifiedOn.Value.Date == day.Date)
                .OrderByDescending(o => o.ModifiedOn).ToList();
        }

        /// <summary>
        /// One page of today's settled table orders; orders merged into another are shown through that one.
        /// </summary>
        public List<ExtendOrdersModel> GetTodayPaidOrderList(int pageSize, int pageIndex, out int total)
        {
            List<ExtendOrdersModel> list = PaidOn(CacheData.StampToDateTime())
                .Where(o => o.BtId != Guid.Empty && o.MergeToOrder.GetValueOrDefault() == Guid.Empty).ToList();
            list.ForEach(o => o.PayTypeName = GetPayTypeName(o));
            total = list.Count;
            return list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
        }

        /// <summary>
        /// One page of today's paid walk-in sales (orders without a table), each with its goods lines.
        /// </summary>
        public List<ExtendOrdersModel> GetTodaySanDanList(int pageSize, int pageIndex, out int total)
        {
            List<ExtendOrdersModel> list = PaidOn(CacheData.StampToDateTime()).Where(o => o.BtId == Guid.Empty).ToList();
            total = list.Count;
            list = list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
            BuyBll buyBll = new BuyBll();
            list.ForEach(o => { o.BuyModelList = buyBll.GetBuyModelListByOrid(o.OrId); o.PayTypeName = GetPayTypeName(o); });
            return list;
        }
    }
}
