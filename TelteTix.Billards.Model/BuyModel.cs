/*
 * One line of goods bought. OrId is nullable, so a line need not belong to an order. Price, pay
 * and TeBi fields are plain properties. Number, Amounts and IsGoodsSelected go through
 * ModelBase.SetProperty, so quantity, line-total and selection edits reach bound views at once.
 * OldNumber is stored separately beside Number and is not linked to it here.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 商品购买记录
    /// </summary>
    public class BuyModel : ModelBase
    {
        private int? _number;
        private double? _amounts;
        private bool _isGoodsSelected;

        public Guid Gid { get; set; }
        public Guid? OrId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int? OldNumber { get; set; }
        public double? Price { get; set; }
        public double? BuyPrice { get; set; }
        public double? Pay { get; set; }
        public int? TeBi { get; set; }
        public int? BuyType { get; set; }
        public int? TranNo { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public int ShowPageIndex { get; set; }
        public int? Number { get { return _number; } set { SetProperty(ref _number, value); } }
        public double? Amounts { get { return _amounts; } set { SetProperty(ref _amounts, value); } }
        public bool IsGoodsSelected { get { return _isGoodsSelected; } set { SetProperty(ref _isGoodsSelected, value); } }
    }
}
