/*
 * Order record for one table: identity and table link, open type and status codes, customer and
 * discount data, timing, the charge breakdown, payment results, merge links, and the goods lines
 * and switch records. It derives from ModelBase but declares only auto-properties, so changing it
 * raises no PropertyChanged. Notifying members come only from subclasses such as
 * ExtendOrdersModel.
 */
using System;
using System.Collections.Generic;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 订单
    /// </summary>
    public class OrdersModel : ModelBase
    {
        public Guid OrId { get; set; }
        public Guid BtId { get; set; }
        public int? MerId { get; set; }
        public string TableName { get; set; }
        public string OrderNumber { get; set; }
        public int Status { get; set; }
        public int OpenTableType { get; set; }
        public string OpenTablePhone { get; set; }
        public string MobileNum { get; set; }
        public long? TshUId { get; set; }
        public double? OldRateByHouer { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int? TotalTime { get; set; }
        public string Customer { get; set; }
        /// <summary>
        /// CustomerType is a byte, so CustomerType enum values need a cast on assignment.
        /// </summary>
        public byte CustomerType { get; set; }
        /// <summary>
        /// BaseDiscountRate is a string, while BaseDiscountModel.Rate is a nullable double, so
        /// moving a value between them needs a conversion.
        /// </summary>
        public string BaseDiscountRate { get; set; }
        public int PayTerminal { get; set; }
        public int? PayType { get; set; }
        public string PayTypeName { get; set; }
        public string PayNumber { get; set; }
        public string Qrfilepath { get; set; }
        /// <summary>
        /// The charge parts mix nullable doubles with the non-nullable StandAmount and BentoAmount.
        /// A total over them must handle null parts, since adding a null double? yields null.
        /// </summary>
        public double? RateAmounts { get; set; }
        public double? DrinkAmounts { get; set; }
        public double? MasterAmmount { get; set; }
        public double StandAmount { get; set; }
        public double BentoAmount { get; set; }
        public double? AccountsAmounts { get; set; }
        public double? PaidAmounts { get; set; }
        public double? Change { get; set; }
        public double? RecCardMoney { get; set; }
        public decimal? CardBalance { get; set; }
        public int? TeBi { get; set; }
        public int? GoTebi { get; set; }
        public double? Margin { get; set; }
        public Guid? MarginId { get; set; }
        public string MarginName { get; set; }
        /// <summary>
        /// MergeRole holds the int values of BallMergeRole or MergeRole. MergeToOrder holds the id
        /// of another order when set.
        /// </summary>
        public int MergeRole { get; set; }
        public Guid? MergeToOrder { get; set; }
        public string MergeMessage { get; set; }
        public int? TranNo { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        /// <summary>
        /// BuyModelList and SwitchRecordList have no initializer, so they are null until assigned
        /// and need a null check before iterating.
        /// </summary>
        public List<BuyModel> BuyModelList { get; set; }
        public List<SwitchRecordModel> SwitchRecordList { get; set; }
    }
}
