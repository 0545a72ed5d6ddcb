/*
 * Extends a refund record with the goods name, a nullable price and the table name for its list
 * row.
 */
namespace TelteTix.Billards.Model.Extend
{
    /// <summary>
    /// 退货记录列表行
    /// </summary>
    public class ExtendRefundGoodsRecordModel : RefundGoodsRecordModel
    {
        public string Name { get; set; }
        public double? Price { get; set; }
        public string TableName { get; set; }
    }
}
