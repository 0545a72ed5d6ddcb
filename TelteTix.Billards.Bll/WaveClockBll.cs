using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Quarter-hour segments (wave clock) of table orders.
    /// </summary>
    public class WaveClockBll
    {
        /// <summary>
        /// The order's segments, earliest first.
        /// </summary>
        public List<WaveClockModel> GetWaveClockLst(Guid orId)
        {
            return DataStore.Table<WaveClockModel>().Find(w => w.OrId == orId).OrderBy(w => w.StartTime).ToList();
        }

        /// <summary>
        /// Stores a segment of a running order and marks its table as on the wave clock.
        /// </summary>
        public bool AddClock(WaveClockModel clock)
        {
            OrdersModel order = DataStore.Table<OrdersModel>().FindById(clock.OrId);
            if (order == null || order.EndTime != null || clock.StartTime == null || clock.EndTime == null || clock.EndTime < clock.StartTime)
            {
                return false;
            }
            DataStore.Table<WaveClockModel>().Insert(clock);
            SetTableFlag(order.BtId, order.OrId, true);
            return true;
        }

        /// <summary>
        /// IsWaveClock of the table row while it holds the order.
        /// </summary>
        private static void SetTableFlag(Guid btId, Guid orId, bool on)
        {
            BallTablesModel table = DataStore.Table<BallTablesModel>().FindById(btId);
            if (table != null && table.OrderId == orId && table.IsWaveClock != on)
            {
                table.IsWaveClock = on;
                DataStore.Table<BallTablesModel>().Update(table);
            }
        }

        /// <summary>
        /// Every segment of the orders but the excluded ones, by start time (the caller counts and pages them;
        /// mode 1 is a running table, 2 a paid one).
        /// </summary>
        public List<WaveClockModel> GetDatas(List<OrdersModel> orders, int mode, int pageSize, int pageIndex, List<Guid> excludeGids)
        {
            HashSet<Guid> orIds = new HashSet<Guid>(orders.Select(o => o.OrId));
            HashSet<Guid> excluded = new HashSet<Guid>(excludeGids ?? new List<Guid>());
            return DataStore.Table<WaveClockModel>().FindAll()
                .Where(w => orIds.Contains(w.OrId) && !excluded.Contains(w.Gid))
                .OrderBy(w => w.StartTime).ToList();
        }

        /// <summary>
        /// Deletes a segment; a table still holding the order leaves the wave clock with its last segment.
        /// </summary>
        public bool DelClock(Guid gid)
        {
            WaveClockModel clock = DataStore.Table<WaveClockModel>().FindById(gid);
            if (clock == null || !DataStore.Table<WaveClockModel>().Delete(gid))
            {
                return false;
            }
            OrdersModel order = DataStore.Table<OrdersModel>().FindById(clock.OrId);
            if (order != null && !DataStore.Table<WaveClockModel>().Exists(w => w.OrId == clock.OrId))
            {
                SetTableFlag(order.BtId, order.OrId, false);
            }
            return true;
        }
    }
}
