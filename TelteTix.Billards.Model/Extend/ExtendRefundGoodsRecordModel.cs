namespace TelteTix.Billards.Model.Extend
{
    /// <summary>
    /// 退货记录列表行
    /// </summary>
    public class ExtendRefundGoodsRecordModel : RefundGoodsRecordModel
    {
    }
}
