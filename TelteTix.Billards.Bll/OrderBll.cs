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

        public static string GetPayTypeName(OrdersModel order)
        {
            throw new NotImplementedException();
        }

        public void ClearOldOrders()
        {
            throw new NotImplementedException();
        }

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

        public int GetMergeToStatus(Guid orId)
        {
            throw new NotImplementedException();
        }

        public bool MergeOrder(List<Guid> sourceOrIds, Guid targetOrId, ref int count)
        {
            throw new NotImplementedException();
        }

        public bool CancelMergeRelation(IEnumerable<OrdersModel> orders)
        {
            throw new NotImplementedException();
        }

        public List<OrdersModel> GetExtendListFromId(Guid orId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The orders merged into this one (not the order itself).
        /// </summary>
        public List<OrdersModel> GetMergeLst(Guid orId)
        {
            return DataStore.Table<OrdersModel>().FindAll().Where(o => o.MergeToOrder == orId).ToList();
        }

        public bool SaveO2ONo(Guid[] orIds, string payNumber, int status)
        {
            throw new NotImplementedException();
        }

        public bool SaveO2OPayType(string payNumber, double payAmount, int status)
        {
            throw new NotImplementedException();
        }

        public bool IsPaying()
        {
            throw new NotImplementedException();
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
            list.ForEach(o => o.BuyModelList = buyBll.GetBuyModelListByOrid(o.OrId));
            return list;
        }
    }
}
