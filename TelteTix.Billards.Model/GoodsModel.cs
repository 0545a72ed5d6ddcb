/*
 * One product with codes, prices, sort keys and stock. Inventory and IsGoodsSelected go through
 * ModelBase.SetProperty, so stock and selection changes show in bound lists; the other members are
 * plain properties. SellPrice, BuyPrice, Rmb and TeBi are nullable, so readers must handle a
 * product that has none of them.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 商品
    /// </summary>
    public class GoodsModel : ModelBase
    {
        private int _inventory;
        private bool _isGoodsSelected;

        public Guid Gid { get; set; }
        public Guid TypeId { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string ShortCode { get; set; }
        public double? SellPrice { get; set; }
        public double? BuyPrice { get; set; }
        public double? Rmb { get; set; }
        public int? TeBi { get; set; }
        public int? TypeOrderBy { get; set; }
        public int? OrderBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public int Inventory { get { return _inventory; } set { SetProperty(ref _inventory, value); } }
        public bool IsGoodsSelected { get { return _isGoodsSelected; } set { SetProperty(ref _isGoodsSelected, value); } }
    }
}
