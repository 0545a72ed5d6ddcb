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

        public int GetMergeToStatus(Guid orId)
        {
            throw new NotImplementedException();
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

        public bool CancelMergeRelation(IEnumerable<OrdersModel> orders)
        {
            throw new NotImplementedException();
        }

        public List<OrdersModel> GetExtendListFromId(Guid orId)
        {
            throw new NotImplementedException();
        }

        public List<OrdersModel> GetMergeLst(Guid orId)
        {
            throw new NotImplementedException();
        }

        public bool SaveO2ONo(Guid[] orIds, string payNumber, int status)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the online payment of the orders with this pay number (the amount on the one not merged into another).
        /// </summary>
        public bool SaveO2OPayType(string payNumber, double payAmount, int status)
        {
            LiteDB.ILiteCollection<OrdersModel> orders = DataStore.Table<OrdersModel>();
            List<OrdersModel> list = orders.Find(o => o.PayNumber == payNumber).ToList();
            foreach (OrdersModel order in list)
            {
                order.Status = status;
                order.PaidAmounts = order.MergeToOrder == null ? payAmount : order.PaidAmounts;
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
