using System;
using System.Collections.Generic;
using System.Linq;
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
            throw new NotImplementedException();
        }

        public int CollectTable(Guid btId, Guid orId, int merId, ref OrdersModel order, TerminalType terminal, string closePhone)
        {
            throw new NotImplementedException();
        }

        public bool IsOrderVeriable(Guid orId)
        {
            throw new NotImplementedException();
        }

        public bool SuspendBall(Guid orId, Guid btId)
        {
            throw new NotImplementedException();
        }

        public bool RestartBall(BallTablesModel table)
        {
            throw new NotImplementedException();
        }

        public double GetTotalPauseTime(Guid orId, DateTime from, DateTime to)
        {
            throw new NotImplementedException();
        }

        public Guid SwitchBallTable(Guid fromBtId, Guid toBtId, Guid lastSwitchId, DateTime switchTime, Guid orId)
        {
            throw new NotImplementedException();
        }

        public bool LinShiOpenLight(Guid reId)
        {
            throw new NotImplementedException();
        }

        public bool LinShiCloseLight(Guid reId)
        {
            throw new NotImplementedException();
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
