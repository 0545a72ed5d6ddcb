using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Receipt slips sent to the printer.
    /// </summary>
    public class PrintBll
    {
        public void PrintFillOrder(ExtendOrdersModel order, BallAccountModel account)
        {
            throw new NotImplementedException();
        }

        public void OrderListPrint(List<OrdersModel> orders)
        {
            throw new NotImplementedException();
        }

        public void PrintOrderQr(List<OrdersModel> orders)
        {
            throw new NotImplementedException();
        }

        public void PrintOrderAgin(List<OrdersModel> orders)
        {
            throw new NotImplementedException();
        }

        public void DrinkPrintAgain(OrdersModel order)
        {
            throw new NotImplementedException();
        }

        public void PrintOpen(ExtendRechargeRecordModel record)
        {
            throw new NotImplementedException();
        }

        public void PrintRefill(ExtendRechargeRecordModel record)
        {
            throw new NotImplementedException();
        }

        public void PrintAccountRecord(ExtendRecordAccountDetailModel record)
        {
            throw new NotImplementedException();
        }

        public void DealWithNumber(TransitionModel transition)
        {
            throw new NotImplementedException();
        }

        public void PrintTransition(TransitionModel transition)
        {
            throw new NotImplementedException();
        }

        public void PrintInventoryMess(List<ExtendWarehousingRecordModel> records)
        {
            throw new NotImplementedException();
        }

        public void PrintRefundMess(List<ExtendRefundGoodsRecordModel> records)
        {
            throw new NotImplementedException();
        }

        public void PrintBentoMess(List<ExtendBentoModel> records)
        {
            throw new NotImplementedException();
        }
    }
}
