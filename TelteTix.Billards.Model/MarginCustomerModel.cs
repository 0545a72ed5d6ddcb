/*
 * One signer record with a list position. Only IsSelected notifies, so selecting a row updates the
 * view while name or phone edits do not.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 签单人
    /// </summary>
    public class MarginCustomerModel : ModelBase
    {
        private bool _isSelected;

        public Guid Gid { get; set; }
        public string MarginName { get; set; }
        public string Phone { get; set; }
        public int ShowPageIndex { get; set; }
        public bool IsSelected { get { return _isSelected; } set { SetProperty(ref _isSelected, value); } }
    }
}
