using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Sparring partners and their sessions on table orders.
    /// </summary>
    public class MastBll
    {
        /// <summary>
        /// One page of the merchant's free partners (the page lists the ones that can be assigned).
        /// </summary>
        public List<BillardMastModel> GetMastList(int merId, int pageSize, int pageIndex, out int total)
        {
            List<BillardMastModel> list = DataStore.Table<BillardMastModel>().FindAll()
                .Where(m => m.MerId == merId && m.MastStatus == 0).OrderBy(m => m.Name).ToList();
            total = list.Count;
            return list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
        }

        /// <summary>
        /// Every partner whose name contains the filter (all of them for an empty filter).
        /// </summary>
        public List<BillardMastModel> GetMastList(string filter, ref int total)
        {
            List<BillardMastModel> list = DataStore.Table<BillardMastModel>().FindAll()
                .Where(m => string.IsNullOrEmpty(filter) || (m.Name ?? string.Empty).Contains(filter)).ToList();
            total = list.Count;
            return list;
        }

        /// <summary>
        /// Puts a free partner on the table's order as the caller filled it, and opens the sparring record.
        /// </summary>
        public bool AddMastOrder(BillardMastModel mast)
        {
            var masts = DataStore.Table<BillardMastModel>();
            BillardMastModel stored = masts.FindById(mast.MastId);
            if (stored == null || stored.MastStatus != 0 || DataStore.Table<OrdersModel>().FindById(mast.OrId.GetValueOrDefault()) == null)
            {
                return false;
            }
            stored.BtId = mast.BtId;
            stored.MerId = mast.MerId;
            stored.MastStatus = 1;
            stored.OrId = mast.OrId;
            stored.CreatedBy = mast.CreatedBy;
            masts.Update(stored);
            DateTime now = CacheData.StampToDateTime();
            DataStore.Table<SparringRecordModel>().Insert(new SparringRecordModel
            {
                Gid = Guid.NewGuid(),
                OrId = stored.OrId.Value,
                MastId = mast.MastId,
                MastName = stored.Name,
                StartTime = now,
                CreatedOn = now
            });
            return true;
        }

        /// <summary>
        /// All sparring records of these orders (the caller sorts and pages them).
        /// </summary>
        public List<SparringRecordModel> GetTableMastRec(List<Guid> orIds, int pageSize, int pageIndex, out int total)
        {
            List<SparringRecordModel> list = DataStore.Table<SparringRecordModel>().FindAll().Where(r => orIds.Contains(r.OrId)).ToList();
            total = list.Count;
            return list;
        }

        /// <summary>
        /// The partner's charge for that many minutes at the partner's hourly rate.
        /// </summary>
        public double? CalculateUnEndSparring(Guid mastId, double minutes)
        {
            BillardMastModel mast = DataStore.Table<BillardMastModel>().FindById(mastId);
            return mast == null ? (double?)null : Math.Round(mast.Rate * minutes / 60, 2);
        }

        /// <summary>
        /// Ends the open session now, prices it (its time less the order's pauses), adds it to the order's sparring total and frees the partner.
        /// </summary>
        public bool EndMastOrder(SparringRecordModel record)
        {
            var records = DataStore.Table<SparringRecordModel>();
            SparringRecordModel stored = records.FindById(record.Gid);
            if (stored == null || stored.EndTime.HasValue)
            {
                return false;
            }
            stored.EndTime = CacheData.StampToDateTime();
            stored.MastRate = CalculateUnEndSparring(stored.MastId, new DiscountBll().GetAllUsingTime(stored.OrId, stored.StartTime, stored.EndTime.Value)) ?? 0;
            records.Update(stored);
            var orders = DataStore.Table<OrdersModel>();
            OrdersModel order = orders.FindById(stored.OrId);
            if (order != null)
            {
                order.MasterAmmount = order.MasterAmmount.GetValueOrDefault() + stored.MastRate;
                orders.Update(order);
            }
            var masts = DataStore.Table<BillardMastModel>();
            BillardMastModel mast = masts.FindById(stored.MastId);
            if (mast != null)
            {
                mast.MastStatus = 0;
                mast.BtId = null;
                mast.OrId = null;
                masts.Update(mast);
            }
            return true;
        }
    }
}
