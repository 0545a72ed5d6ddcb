using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Takeaway charges put on table orders.
    /// </summary>
    public class WaiMaiBll
    {
        /// <summary>
        /// Stores the takeaway and adds its amount to the order's takeaway total.
        /// </summary>
        public bool AddRecord(BentoModel bento)
        {
            if (!AddToOrder(bento.OrId, (double)bento.BentoAmount))
            {
                return false;
            }
            DataStore.Table<BentoModel>().Insert(bento);
            return true;
        }

        /// <summary>
        /// Adds the amount to the stored order's takeaway total; false when there is no such order.
        /// </summary>
        private static bool AddToOrder(Guid orId, double amount)
        {
            var orders = DataStore.Table<OrdersModel>();
            OrdersModel order = orders.FindById(orId);
            if (order == null)
            {
                return false;
            }
            order.BentoAmount += amount;
            return orders.Update(order);
        }

        /// <summary>
        /// Deletes the takeaway with that BentoId and takes its amount off the order's takeaway total.
        /// </summary>
        public bool DeleteRecord(BentoModel bento)
        {
            var bentos = DataStore.Table<BentoModel>();
            BentoModel stored = bentos.FindById(bento.BentoId);
            if (stored == null)
            {
                return false;
            }
            AddToOrder(stored.OrId, -(double)stored.BentoAmount);
            return bentos.Delete(stored.BentoId);
        }

        /// <summary>
        /// One page of the takeaways of these orders, newest first.
        /// </summary>
        public List<ExtendBentoModel> GetBentoList(List<Guid> orIds, int pageSize, int pageIndex, ref int total)
        {
            List<ExtendBentoModel> list = DataStore.Db.GetCollection<ExtendBentoModel>(nameof(BentoModel)).FindAll()
                .Where(b => orIds.Contains(b.OrId)).OrderByDescending(b => b.CreatedOn).ToList();
            total = list.Count;
            return list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
        }
    }
}
