using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Table hostesses (spectator stand) and their watch records on table orders.
    /// </summary>
    public class BillradsBabyBll
    {
        /// <summary>
        /// One page of the merchant's hostesses.
        /// </summary>
        public List<BilliardsBabyModel> GetBilliradBabyList(int merNumber, int pageSize, int pageIndex, out int total)
        {
            List<BilliardsBabyModel> list = DataStore.Table<BilliardsBabyModel>().FindAll()
                .Where(b => b.MerNumber == merNumber).OrderBy(b => b.Name).ToList();
            total = list.Count;
            return list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
        }

        /// <summary>
        /// Whether the hostess already has an open record on the order.
        /// </summary>
        public bool IsExist(Guid orId, Guid babyId)
        {
            return OpenRecord(orId, babyId) != null;
        }

        private static ExtendWatchBallRecordModel OpenRecord(Guid orId, Guid babyId)
        {
            return DataStore.Table<ExtendWatchBallRecordModel>().FindAll()
                .FirstOrDefault(r => r.OrId == orId && r.BabyId == babyId && r.EndTime == null);
        }

        /// <summary>
        /// Opens a record of the hostess on the order from now (watchType true: full-time watching, false: part-time play).
        /// </summary>
        public bool AddRecord(Guid orId, BilliardsBabyModel baby, bool watchType)
        {
            if (DataStore.Table<OrdersModel>().FindById(orId) == null)
            {
                return false;
            }
            DataStore.Table<ExtendWatchBallRecordModel>().Insert(new ExtendWatchBallRecordModel
            {
                Gid = Guid.NewGuid(),
                OrId = orId,
                BabyId = baby.BabyId,
                BabyName = baby.Name,
                WatchType = watchType,
                StartTime = CacheData.StampToDateTime()
            });
            return true;
        }

        /// <summary>
        /// One page of the records of these orders, oldest first; ended ones carry their final amount.
        /// </summary>
        public List<ExtendWatchBallRecordModel> GetUnEndWatchRecList(List<Guid> orIds, int pageSize, int pageIndex, ref int total)
        {
            List<ExtendWatchBallRecordModel> list = DataStore.Table<ExtendWatchBallRecordModel>().FindAll()
                .Where(r => orIds.Contains(r.OrId)).OrderBy(r => r.StartTime).ToList();
            total = list.Count;
            return list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
        }

        /// <summary>
        /// The charge for that many minutes at the hostess's hourly rate for the type.
        /// </summary>
        public double CalculateUnEndAttend(Guid babyId, bool watchType, double minutes)
        {
            BilliardsBabyModel baby = DataStore.Table<BilliardsBabyModel>().FindById(babyId);
            if (baby == null)
            {
                return 0;
            }
            return Math.Round((watchType ? baby.FullTimeRate : baby.PartTimeRate) * minutes / 60, 2);
        }

        /// <summary>
        /// Ends the hostess's open record on the order now, prices it (its time less the order's pauses) and adds it to the order's stand total.
        /// </summary>
        public bool EndWatchTable(Guid orId, Guid babyId)
        {
            ExtendWatchBallRecordModel rec = OpenRecord(orId, babyId);
            if (rec == null)
            {
                return false;
            }
            rec.EndTime = CacheData.StampToDateTime();
            rec.TempTotalTime = new DiscountBll().GetAllUsingTime(orId, rec.StartTime, rec.EndTime.Value);
            rec.WatchAmount = (decimal)CalculateUnEndAttend(babyId, rec.WatchType, rec.TempTotalTime);
            DataStore.Table<ExtendWatchBallRecordModel>().Update(rec);
            var orders = DataStore.Table<OrdersModel>();
            OrdersModel order = orders.FindById(orId);
            if (order != null)
            {
                order.StandAmount += (double)rec.WatchAmount;
                orders.Update(order);
            }
            return true;
        }
    }
}
