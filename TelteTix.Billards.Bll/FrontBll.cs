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
                    table.Status = 1;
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
        /// the reminders and lights follow. The new switch id, Guid.Empty when refused.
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
                List<NotifiesModel> notifies = DataStore.Table<NotifiesModel>().Find(n => n.BtId == fromBtId && (n.TypeId == 0 || n.TypeId == 12)).ToList();
                notifies.ForEach(n => n.BtId = toBtId);
                DataStore.Table<NotifiesModel>().Update(notifies);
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

        public List<ExtendOrdersModel> GetNonPaymentListByPager(int merId, int pageIndex, int pageSize, out int total)
        {
            throw new NotImplementedException();
        }

        public string GetPayNumByGid(List<Guid> orIds)
        {
            throw new NotImplementedException();
        }

        public bool SettleBall(OrdersModel pay, List<OrdersModel> orders, int status, int mode)
        {
            throw new NotImplementedException();
        }
    }
}
