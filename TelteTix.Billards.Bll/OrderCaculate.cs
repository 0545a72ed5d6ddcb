using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Prices orders: table time, goods, sparring, spectators and takeaway.
    /// </summary>
    public class OrderCaculate
    {
        /// <summary>
        /// The order priced up to its EndTime (now when empty): Account = table time + goods at the normal
        /// price, paidTeRmb + paidTeBi = the same at the member price (money + coupons), Buy = goods; sparring,
        /// stand and takeaway are the totals the order holds. Writes nothing.
        /// </summary>
        public BallAccountModel GetOrderAccount(ExtendOrdersModel order, int mode)
        {
            DateTime end = order.EndTime ?? CacheData.StampToDateTime();
            double table = TableAmount(order, order.SwitchRecordList ?? new List<SwitchRecordModel>(), end);
            List<BuyModel> buys = order.BuyModelList ?? new List<BuyModel>();
            double buy = buys.Sum(b => (b.Price ?? 0) * (b.Number ?? 0));
            return new BallAccountModel
            {
                Account = Math.Round(table + buy, 2),
                paidTeRmb = Math.Round(table + buys.Sum(b => (b.Pay ?? b.Price ?? 0) * (b.Number ?? 0)), 2),
                paidTeBi = buys.Sum(b => (b.TeBi ?? 0) * (b.Number ?? 0)),
                Buy = Math.Round(buy, 2),
                MasterAmmount = order.MasterAmmount ?? 0,
                StandAmount = order.StandAmount,
                BentoAmount = order.BentoAmount
            };
        }

        /// <summary>
        /// Table time from the order's start to end less pauses. Hourly: each table's time after a switch
        /// (SwitchType 1) at the frozen rate, or at its type's hourly rate when that table is of another type;
        /// practice: the type's practice rate; package: the package price, time beyond it at the frozen rate.
        /// </summary>
        private static double TableAmount(OrdersModel order, List<SwitchRecordModel> records, DateTime end)
        {
            if (order.StartTime == null)
            {
                return 0;
            }
            List<BallTablesModel> tables = DataStore.Table<BallTablesModel>().FindAll().ToList();
            List<SwitchRecordModel> switches = records.Where(r => r.SwitchType == 1 && r.StartTime != null).OrderBy(r => r.StartTime).ToList();
            BallTablesModel first = switches.Count > 0 ? tables.FirstOrDefault(t => t.Name == switches[0].FromNo) : tables.FirstOrDefault(t => t.Gid == order.BtId);
            Guid batId = first != null ? first.BatId : Guid.Empty;
            BallTypeModel type = DataStore.Table<BallTypeModel>().FindById(batId);
            double frozen = order.OldRateByHouer ?? (type != null ? type.RateByHour : 0);
            DateTime from = order.StartTime.Value;
            double amount = 0;
            double minutes = 0;
            for (int i = 0; i <= switches.Count; i++)
            {
                DateTime to = i < switches.Count ? switches[i].StartTime.Value : end;
                double used = Math.Max(0, (to - from).TotalMinutes - PauseMinutes(records, from, to));
                BallTablesModel at = i == 0 ? first : tables.FirstOrDefault(t => t.Name == switches[i - 1].ToNo);
                BallTypeModel atType = at != null && at.BatId != batId ? DataStore.Table<BallTypeModel>().FindById(at.BatId) : null;
                amount += (atType != null ? atType.RateByHour : frozen) * used / 60;
                minutes += used;
                from = to;
            }
            if (order.OpenTableType == (int)OpenTableTypeTemp.练球开台)
            {
                amount = (type != null ? type.PracticeRateByHour : 0) * minutes / 60;
            }
            else if (order.OpenTableType == (int)OpenTableTypeTemp.套餐开台)
            {
                ComboModel combo = new ComboBll().GetComboModel(batId);
                amount = combo == null ? amount : combo.Price + Math.Max(0, minutes - combo.TotalHours * 60) * frozen / 60;
            }
            return Math.Round(amount, 2);
        }

        /// <summary>
        /// Minutes of the pauses (SwitchType 2) inside [from, to]; a pause still open counts up to to.
        /// </summary>
        internal static double PauseMinutes(IEnumerable<SwitchRecordModel> records, DateTime from, DateTime to)
        {
            double minutes = 0;
            foreach (SwitchRecordModel pause in records.Where(r => r.SwitchType == 2 && r.StartTime != null))
            {
                DateTime start = pause.StartTime.Value > from ? pause.StartTime.Value : from;
                DateTime stop = pause.EndTime.HasValue && pause.EndTime.Value < to ? pause.EndTime.Value : to;
                minutes += Math.Max(0, (stop - start).TotalMinutes);
            }
            return minutes;
        }

        public void GetOrderModelAccount(List<OrdersModel> orders, OrdersModel total)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The hourly rate in force for the table's type, frozen on the order at opening; null when the type is unknown.
        /// </summary>
        public double? OpenBallDiscount(BallTablesModel table)
        {
            BallTypeModel type = DataStore.Table<BallTypeModel>().FindById(table.BatId);
            return type == null ? (double?)null : type.RateByHour;
        }
    }
}
