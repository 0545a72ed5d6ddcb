using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Devices;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Table operations at the counter: open, pause, switch, close, settle, and the table lights.
    /// </summary>
    public class FrontBll
    {
        public Guid OpenBall(Guid btId, OrdersModel order, OpenTableTypeTemp openType)
        {
            lock (_tableLock)
            {
                BallTablesModel table = DataStore.Table<BallTablesModel>().FindById(btId);
                if (table == null || table.OrderId != Guid.Empty || DataStore.Table<OrdersModel>().Exists(o => o.BtId == btId && o.EndTime == null))
                {
                    return Guid.Empty;
                }
                order.BtId = btId;
                order.OpenTableType = (int)openType;
                DataStore.Table<OrdersModel>().Insert(order);
                table.Status = (byte)TableStatusManagement.ReturnTableStatus(openType);
                table.OrderId = order.OrId;
                table.OrderModelInfo = order;
                table.StartTime = order.StartTime;
                table.LastSwitchId = Guid.Empty;
                DataStore.Table<BallTablesModel>().Update(table);
                LightRelay.Switch(btId, true);
                return order.OrId;
            }
        }

        private static readonly object _tableLock = new object();

        /// <summary>
        /// Ends billing now: the amounts go on the order, which is closed and unpaid (Status 0, PaidAmounts 0);
        /// the table is freed, its light goes off and its timer/package reminders end. 1 on success, 0 when
        /// the order is missing or already closed.
        /// </summary>
        public int CollectTable(Guid btId, Guid orId, int merId, ref OrdersModel order, TerminalType terminal, string closePhone)
        {
            lock (_tableLock)
            {
                OrdersModel stored = DataStore.Table<OrdersModel>().FindById(orId);
                if (stored == null || stored.EndTime != null || stored.StartTime == null)
                {
                    return 0;
                }
                DateTime now = CacheData.StampToDateTime();
                foreach (SwitchRecordModel pause in DataStore.Table<SwitchRecordModel>().Find(r => r.OrId == orId && r.SwitchType == 2 && r.EndTime == null))
                {
                    pause.EndTime = now;
                    DataStore.Table<SwitchRecordModel>().Update(pause);
                }
                ExtendOrdersModel info = (ExtendOrdersModel)new ProductBll().GetOrderInfo(orId);
                info.EndTime = now;
                BallAccountModel account = new OrderCaculate().GetOrderAccount(info, 1);
                double minutes = (now - stored.StartTime.Value).TotalMinutes - OrderCaculate.PauseMinutes(info.SwitchRecordList, stored.StartTime.Value, now);
                stored.EndTime = now;
                stored.TotalTime = (int)Math.Round(minutes);
                stored.RateAmounts = Math.Round(account.Account - (account.Buy ?? 0), 2);
                stored.TeBi = 0;
                stored.DrinkAmounts = account.Buy;
                stored.GoTebi = account.paidTeBi;
                stored.MasterAmmount = account.MasterAmmount;
                stored.StandAmount = account.StandAmount;
                stored.BentoAmount = account.BentoAmount;
                stored.AccountsAmounts = Math.Round(account.Account + (account.MasterAmmount ?? 0) + account.StandAmount + account.BentoAmount, 2);
                stored.PaidAmounts = 0;
                stored.Status = 0;
                stored.ModifiedBy = Cache.UserInfo?.UserName;
                stored.ModifiedOn = now;
                DataStore.Table<OrdersModel>().Update(stored);
                BallTablesModel table = DataStore.Table<BallTablesModel>().FindById(btId);
                if (table != null)
                {
                    table.Status = (byte)TableStatus.STATUS_FREE;
                    table.OrderId = Guid.Empty;
                    table.OrderModelInfo = null;
                    table.StartTime = null;
                    table.LastSwitchId = Guid.Empty;
                    table.TimingTime = 0;
                    table.IsTiming = false;
                    table.IsWaveClock = false;
                    DataStore.Table<BallTablesModel>().Update(table);
                }
                LightRelay.Switch(btId, false);
                new NotifiesBll().DeleteNotifies(DataStore.Table<NotifiesModel>().Find(n => n.BtId == btId).AsQueryable().Where(NotifiesBll.NotifiesOfClosedTableCondition).ToList());
                order = stored;
                return 1;
            }
        }

        public bool IsOrderVeriable(Guid orId)
        {
            return DataStore.Table<OrdersModel>().Find(o => o.OrId == orId || o.MergeToOrder == orId).Any(o => o.AccountsAmounts > 0);
        }

        public bool SuspendBall(Guid orId, Guid btId)
        {
            lock (_tableLock)
            {
                OrdersModel order = DataStore.Table<OrdersModel>().FindById(orId);
                BallTablesModel table = DataStore.Table<BallTablesModel>().FindById(btId);
                if (order == null || order.EndTime != null || table == null
                    || DataStore.Table<SwitchRecordModel>().Exists(r => r.OrId == orId && r.SwitchType == 2 && r.EndTime == null))
                {
                    return false;
                }
                DataStore.Table<SwitchRecordModel>().Insert(new SwitchRecordModel
                {
                    Gid = Guid.NewGuid(),
                    OrId = orId,
                    SwitchType = 2,
                    FromNo = table.Name,
                    StartTime = CacheData.StampToDateTime()
                });
                table.Status = 5;
                DataStore.Table<BallTablesModel>().Update(table);
                return true;
            }
        }

        public bool RestartBall(BallTablesModel table)
        {
            lock (_tableLock)
            {
                OrdersModel order = DataStore.Table<OrdersModel>().FindById(table.OrderId);
                SwitchRecordModel pause = DataStore.Table<SwitchRecordModel>().FindOne(r => r.OrId == table.OrderId && r.SwitchType == 2 && r.EndTime == null);
                if (order == null || pause == null)
                {
                    return false;
                }
                pause.EndTime = CacheData.StampToDateTime();
                DataStore.Table<SwitchRecordModel>().Update(pause);
                BallTablesModel row = DataStore.Table<BallTablesModel>().FindById(table.Gid);
                if (row != null)
                {
                    row.Status = (byte)TableStatusManagement.ReturnTableStatus((OpenTableTypeTemp)order.OpenTableType);
                    DataStore.Table<BallTablesModel>().Update(row);
                }
                return true;
            }
        }

        public double GetTotalPauseTime(Guid orId, DateTime from, DateTime to)
        {
            return OrderCaculate.PauseMinutes(DataStore.Table<SwitchRecordModel>().Find(r => r.OrId == orId), from, to);
        }

        /// <summary>
        /// Moves the running order to a free table: a switch record (SwitchType 1) from the old table's name to
        /// the new one's at switchTime, ending the previous switch and an open pause; the order takes the new
        /// table and its name, the new table the status of the open type from switchTime, the old one is freed;
        /// the reminders (a paused one runs again, moved by the pause) and lights follow. The new switch id,
        /// Guid.Empty when refused.
        /// </summary>
        public Guid SwitchBallTable(Guid fromBtId, Guid toBtId, Guid lastSwitchId, DateTime switchTime, Guid orId)
        {
            lock (_tableLock)
            {
                OrdersModel order = DataStore.Table<OrdersModel>().FindById(orId);
                BallTablesModel from = DataStore.Table<BallTablesModel>().FindById(fromBtId);
                BallTablesModel to = DataStore.Table<BallTablesModel>().FindById(toBtId);
                if (order == null || order.EndTime != null || order.BtId != fromBtId || from == null || to == null
                    || fromBtId == toBtId || to.OrderId != Guid.Empty || to.Status != (byte)TableStatus.STATUS_FREE)
                {
                    return Guid.Empty;
                }
                LiteDB.ILiteCollection<SwitchRecordModel> records = DataStore.Table<SwitchRecordModel>();
                foreach (SwitchRecordModel open in records.Find(r => r.OrId == orId && r.EndTime == null && (r.SwitchType == 2 || r.Gid == lastSwitchId)))
                {
                    open.EndTime = switchTime;
                    records.Update(open);
                }
                SwitchRecordModel record = new SwitchRecordModel
                {
                    Gid = Guid.NewGuid(),
                    OrId = orId,
                    SwitchType = 1,
                    FromNo = from.Name,
                    ToNo = to.Name,
                    StartTime = switchTime
                };
                records.Insert(record);
                order.BtId = toBtId;
                order.TableName = to.Name;
                order.ModifiedBy = Cache.UserInfo?.UserName;
                order.ModifiedOn = switchTime;
                DataStore.Table<OrdersModel>().Update(order);
                to.Status = (byte)TableStatusManagement.ReturnTableStatus((OpenTableTypeTemp)order.OpenTableType);
                to.OrderId = orId;
                to.OrderModelInfo = order;
                to.StartTime = switchTime;
                to.LastSwitchId = record.Gid;
                to.IsWaveClock = from.IsWaveClock;
                to.TimingTime = from.TimingTime;
                to.IsTiming = from.IsTiming;
                from.Status = (byte)TableStatus.STATUS_FREE;
                from.OrderId = Guid.Empty;
                from.OrderModelInfo = null;
                from.StartTime = null;
                from.LastSwitchId = Guid.Empty;
                from.IsWaveClock = false;
                from.TimingTime = 0;
                from.IsTiming = false;
                DataStore.Table<BallTablesModel>().Update(new[] { to, from });
                List<NotifiesModel> notifies = DataStore.Table<NotifiesModel>().Find(n => n.BtId == fromBtId && (n.TypeId == (int)NotifyType.定时 || n.TypeId == 12)).ToList();
                notifies.ForEach(n => n.BtId = toBtId);
                DataStore.Table<NotifiesModel>().Update(notifies);
                notifies.Where(n => n.NotifyStatus == 2).ToList().ForEach(n => new NotifiesBll().ChangeNotifyStatus(n.Gid, NotifyType.启动台桌, GetTotalPauseTime(orId, n.CreatedOn.Value, switchTime)));
                Cache.IsRefreshNotifies = true;
                LightRelay.Switch(fromBtId, false);
                LightRelay.Switch(toBtId, true);
                return record.Gid;
            }
        }

        public bool LinShiOpenLight(Guid reId)
        {
            return SwitchTempLight(reId, true);
        }

        public bool LinShiCloseLight(Guid reId)
        {
            return SwitchTempLight(reId, false);
        }

        /// <summary>
        /// The light of the table wired to relay reId, for an idle table (status 4 while it is on).
        /// </summary>
        private static bool SwitchTempLight(Guid reId, bool on)
        {
            lock (_tableLock)
            {
                BallTablesModel table = DataStore.Table<BallTablesModel>().FindOne(t => t.ReId == reId);
                if (table == null || table.OrderId != Guid.Empty)
                {
                    return false;
                }
                LightRelay.Switch(table.Gid, on);
                table.Status = (byte)(on ? 4 : 1);
                DataStore.Table<BallTablesModel>().Update(table);
                return true;
            }
        }

        /// <summary>
        /// Sends each table's light the state its status calls for: on while the table is in use,
        /// paused or lit without an order, off when it is free, paying or closed by card.
        /// </summary>
        public void OpenbreakoffLights(List<BallTablesModel> tables)
        {
            try
            {
                foreach (BallTablesModel table in tables)
                {
                    TelteTix.Billards.Devices.LightRelay.Switch(table.Gid, IsLit(table.Status));
                }
            }
            catch (Exception ex)
            {
                TelteTix.Billards.Common.Util.LogHelper.ErrorLog("FrontBll->OpenbreakoffLights", ex);
            }
        }

        private static bool IsLit(byte status)
        {
            return status != (byte)TableStatus.STATUS_FREE
                && status != (byte)TelteTix.Billards.Common.Enum.EnBallTable.Paying
                && status != (byte)TelteTix.Billards.Common.Enum.EnBallTable.CardClose;
        }

        /// <summary>
        /// Switches these tables' lights off.
        /// </summary>
        public void ClosebreakoffLights(List<BallTablesModel> tables)
        {
            try
            {
                foreach (BallTablesModel table in tables)
                {
                    TelteTix.Billards.Devices.LightRelay.Switch(table.Gid, false);
                }
            }
            catch (Exception ex)
            {
                TelteTix.Billards.Common.Util.LogHelper.ErrorLog("FrontBll->ClosebreakoffLights", ex);
            }
        }

        /// <summary>
        /// Pay numbers of the merchant's orders whose online payment is not confirmed yet (status 0 or 2).
        /// </summary>
        public List<string> GetNoSettlementOrder(int merId)
        {
            return DataStore.Table<OrdersModel>().Find(o => o.MerId == merId && (o.Status == 0 || o.Status == 2) && o.PayNumber != null && o.PayNumber != "")
                .Select(o => o.PayNumber).Distinct().ToList();
        }

        /// <summary>
        /// One page (zero-based) of the merchant's closed table orders not paid yet (Status 0, or 2 while an online
        /// payment is open), last closed first, each with its goods lines; total is their count.
        /// </summary>
        public List<ExtendOrdersModel> GetNonPaymentListByPager(int merId, int pageIndex, int pageSize, out int total)
        {
            List<ExtendOrdersModel> list = DataStore.Db.GetCollection<ExtendOrdersModel>(typeof(OrdersModel).Name)
                .Find(o => o.MerId == merId && o.EndTime != null && (o.Status == 0 || o.Status == 2))
                .OrderByDescending(o => o.EndTime).ToList();
            total = list.Count;
            list = list.Skip(pageIndex * pageSize).Take(pageSize).ToList();
            foreach (ExtendOrdersModel order in list)
            {
                Guid? orId = order.OrId;
                order.BuyModelList = DataStore.Table<BuyModel>().Find(b => b.OrId == orId).ToList();
            }
            return list;
        }

        /// <summary>
        /// The pay number of an online payment already begun for one of these orders, else null.
        /// </summary>
        public string GetPayNumByGid(List<Guid> orIds)
        {
            return orIds.Select(id => DataStore.Table<OrdersModel>().FindById(id))
                .Where(o => o != null && !string.IsNullOrEmpty(o.PayNumber)).Select(o => o.PayNumber).FirstOrDefault();
        }

        /// <summary>
        /// Settles the orders (the chosen ones and those merged into them) as pay gives: each takes its pay type,
        /// terminal, customer, discount, shift, pay number, phone and signer, the status given and the amounts it
        /// was priced at. The first order takes pay's paid amount less the others' (each paid its own amount) and
        /// the change; the card and signed parts are spread over them in turn. Paid now (status 1, mode 0) by store
        /// card (PayType 2, 3), RecCardMoney comes off the card of MobileNum, principal first, then donated money,
        /// as CacheData.CheckCardPay splits it; a printed-QR bill (mode 1) is saved unpaid. The orders passed take
        /// the same values (for the receipt). False, and nothing saved, when an order is missing or paid already,
        /// or the card is missing or too small. Coupons are not touched here.
        /// </summary>
        public bool SettleBall(OrdersModel pay, List<OrdersModel> orders, int status, int mode)
        {
            return DataStore.InTransaction("FrontBll->SettleBall", () =>
            {
                List<OrdersModel> group = orders.GroupBy(o => o.OrId).Select(g => g.First()).ToList();
                double others = group.Skip(1).Sum(o => o.AccountsAmounts ?? 0);
                double card = mode == 1 ? 0 : pay.RecCardMoney ?? 0;
                double margin = mode == 1 ? 0 : pay.Margin ?? 0;
                DateTime now = CacheData.StampToDateTime();
                bool isOk = group.Count > 0;
                for (int i = 0; i < group.Count && isOk; i++)
                {
                    OrdersModel order = group[i];
                    OrdersModel stored = DataStore.Table<OrdersModel>().FindById(order.OrId);
                    if (stored == null || stored.Status == 1 || stored.Status == 4)
                    {
                        isOk = false;
                        break;
                    }
                    stored.RateAmounts = order.RateAmounts;
                    stored.DrinkAmounts = order.DrinkAmounts;
                    stored.MasterAmmount = order.MasterAmmount;
                    stored.StandAmount = order.StandAmount;
                    stored.BentoAmount = order.BentoAmount;
                    stored.AccountsAmounts = order.AccountsAmounts;
                    stored.TeBi = order.TeBi;
                    stored.GoTebi = order.GoTebi;
                    stored.PaidAmounts = mode == 1 ? 0 : i == 0 ? Math.Round((pay.PaidAmounts ?? 0) - others, 2) : order.AccountsAmounts ?? 0;
                    stored.Change = mode == 1 || i > 0 ? 0 : pay.Change ?? 0;
                    double net = stored.PaidAmounts.Value - stored.Change.Value;
                    stored.RecCardMoney = Math.Round(i == group.Count - 1 ? card : Math.Min(card, net), 2);
                    stored.Margin = Math.Round(i == group.Count - 1 ? margin : Math.Min(margin, Math.Max(net - stored.RecCardMoney.Value, 0)), 2);
                    card -= stored.RecCardMoney.Value;
                    margin -= stored.Margin.Value;
                    TakePayment(stored, pay, status, now);
                    isOk = DataStore.Table<OrdersModel>().Update(stored);
                    order.PaidAmounts = stored.PaidAmounts;
                    order.Change = stored.Change;
                    order.RecCardMoney = stored.RecCardMoney;
                    order.Margin = stored.Margin;
                    TakePayment(order, pay, status, now);
                }
                if (isOk && status == 1 && mode == 0 && (pay.PayType == 2 || pay.PayType == 3))
                {
                    isOk = OpenCardRecordBll.DebitCard(pay.MobileNum, pay.RecCardMoney ?? 0);
                }
                return isOk;
            });
        }

        /// <summary>
        /// The pay details of pay on the order, with the status.
        /// </summary>
        private static void TakePayment(OrdersModel order, OrdersModel pay, int status, DateTime now)
        {
            order.PayType = pay.PayType;
            order.PayTerminal = pay.PayTerminal;
            order.Customer = pay.Customer;
            order.CustomerType = pay.CustomerType;
            order.BaseDiscountRate = pay.BaseDiscountRate;
            order.TranNo = pay.TranNo;
            order.ModifiedBy = pay.ModifiedBy;
            order.ModifiedOn = now;
            order.PayNumber = pay.PayNumber;
            order.MobileNum = pay.MobileNum;
            order.MarginId = pay.MarginId;
            order.MarginName = pay.MarginName;
            order.CardBalance = pay.CardBalance;
            order.Status = status;
        }
    }
}
