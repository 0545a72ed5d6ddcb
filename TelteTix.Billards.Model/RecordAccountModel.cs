/*
 * Accounting entry with no logic of its own. Only IsSeletedItem has a backing field set through
 * the base class's SetProperty; every other member is a plain auto-property.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 记账类型（RecordType 1 借款，其它 还款）
    /// </summary>
    public class RecordAccountModel : ModelBase
    {
        private bool _isSeletedItem;

        public Guid ReaId { get; set; }
        public int RecordType { get; set; }
        public string RecordContent { get; set; }
        public int? MerNumber { get; set; }
        public int ShowPageIndex { get; set; }
        public bool IsSeletedItem { get { return _isSeletedItem; } set { SetProperty(ref _isSeletedItem, value); } }
    }
}
