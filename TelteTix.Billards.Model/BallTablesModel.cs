/*
 * One billiard table for the view: identity, type and merchant keys, the current order and its
 * switch records, and start and play times. Only Status, IsSelected, IsTiming, IsWaveClock and
 * TimingTime go through ModelBase.SetProperty, so only their changes reach bound views. The other
 * properties are plain auto-properties and raise no notification.
 */
using System;
using System.Collections.Generic;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 球台
    /// </summary>
    public class BallTablesModel : ModelBase
    {
        private byte _status;
        private bool _isSelected;
        private bool _isTiming;
        private bool _isWaveClock;
        private int _timingTime;

        public Guid Gid { get; set; }
        public string Name { get; set; }
        public Guid BatId { get; set; }
        public Guid ReId { get; set; }
        public int? MerId { get; set; }
        public bool IsAllowCombo { get; set; }
        public bool IsAllowPractice { get; set; }
        public Guid OrderId { get; set; }
        public OrdersModel OrderModelInfo { get; set; }
        public Guid LastSwitchId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? PlayTime { get; set; }
        /// <summary>
        /// ListSwitchRecord has no initializer, so it is null until it is assigned.
        /// </summary>
        public List<SwitchRecordModel> ListSwitchRecord { get; set; }
        /// <summary>
        /// Status is a byte, so TableStatus enum values need a cast when they are stored here.
        /// </summary>
        public byte Status { get { return _status; } set { SetProperty(ref _status, value); } }
        public bool IsSelected { get { return _isSelected; } set { SetProperty(ref _isSelected, value); } }
        public bool IsTiming { get { return _isTiming; } set { SetProperty(ref _isTiming, value); } }
        public bool IsWaveClock { get { return _isWaveClock; } set { SetProperty(ref _isWaveClock, value); } }
        public int TimingTime { get { return _timingTime; } set { SetProperty(ref _timingTime, value); } }
    }
}
