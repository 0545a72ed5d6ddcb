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

        /// <summary>
        /// Prices each (unpaid) order for its CustomerType as stored up to its EndTime: 1 the normal price; 2 the member
        /// price, goods at their cash part with their coupons in GoTebi; 3 the advanced-member discount named by its
        /// BaseDiscountRate off table time and goods. Sparring, stand and takeaway stay as the order holds them. The
        /// figures are summed into total, reset first (an order listed twice counts once), which takes the first
        /// order's open type and in BaseDiscountRate the package (for a package) or the discount ("0" for none).
        /// </summary>
        public void GetOrderModelAccount(List<OrdersModel> orders, OrdersModel total)
        {
            total.RateAmounts = total.DrinkAmounts = total.MasterAmmount = total.AccountsAmounts = 0;
            total.StandAmount = total.BentoAmount = 0;
            total.TeBi = total.GoTebi = total.TotalTime = 0;
            total.BaseDiscountRate = "0";
            HashSet<Guid> counted = new HashSet<Guid>();
            foreach (OrdersModel order in orders)
            {
                ExtendOrdersModel info = (ExtendOrdersModel)new ProductBll().GetOrderInfo(order.OrId);
                if (info == null)
                {
                    continue;
                }
                BallAccountModel account = GetOrderAccount(info, 1);
                double goods = account.Buy ?? 0;
                double table = Math.Round(account.Account - goods, 2);
                double rate = 1;
                order.TeBi = 0;
                order.GoTebi = 0;
                if (order.CustomerType == (byte)CustomerType.MemberPrice)
                {
                    goods = account.paidTeRmb - table;
                    order.GoTebi = account.paidTeBi;
                }
                else if (order.CustomerType == (byte)CustomerType.AdvancedMember)
                {
                    BaseDiscountModel discount = Cache.BaseDiscountInfo.FirstOrDefault(d => d.Name == order.BaseDiscountRate);
                    rate = discount == null ? 1 : discount.Rate ?? 1;
                    total.BaseDiscountRate = order.BaseDiscountRate;
                }
                order.RateAmounts = Math.Round(table * rate, 2);
                order.DrinkAmounts = Math.Round(goods * rate, 2);
                order.MasterAmmount = account.MasterAmmount ?? 0;
                order.StandAmount = account.StandAmount;
                order.BentoAmount = account.BentoAmount;
                order.AccountsAmounts = Math.Round(order.RateAmounts.Value + order.DrinkAmounts.Value + order.MasterAmmount.Value + order.StandAmount + order.BentoAmount, 2);
                order.TotalTime = info.TotalTime ?? 0;
                order.PaidAmounts = 0;
                order.Change = 0;
                if (counted.Add(order.OrId))
                {
                    total.RateAmounts = Math.Round(total.RateAmounts.Value + order.RateAmounts.Value, 2);
                    total.DrinkAmounts = Math.Round(total.DrinkAmounts.Value + order.DrinkAmounts.Value, 2);
                    total.MasterAmmount = Math.Round(total.MasterAmmount.Value + order.MasterAmmount.Value, 2);
                    total.StandAmount = Math.Round(total.StandAmount + order.StandAmount, 2);
                    total.BentoAmount = Math.Round(total.BentoAmount + order.BentoAmount, 2);
                    total.AccountsAmounts = Math.Round(total.AccountsAmounts.Value + order.AccountsAmounts.Value, 2);
                    total.GoTebi += order.GoTebi;
                    total.TotalTime += order.TotalTime;
                }
            }
            if (orders.Count > 0)
            {
                total.OpenTableType = orders[0].OpenTableType;
                ComboModel combo = total.OpenTableType == (int)OpenTableType.OpenMeal ? new ComboBll().GetComboModel(TableTypeId(orders[0].BtId)) : null;
                total.BaseDiscountRate = combo == null ? total.BaseDiscountRate : combo.TotalHours + "小时" + combo.Price + "元";
            }
        }

        /// <summary>
        /// The type of this table; Guid.Empty when it is unknown.
        /// </summary>
        private static Guid TableTypeId(Guid btId)
        {
            BallTablesModel table = DataStore.Table<BallTablesModel>().FindById(btId);
            return table == null ? Guid.Empty : table.BatId;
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
