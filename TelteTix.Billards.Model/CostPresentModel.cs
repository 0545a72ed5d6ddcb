/*
 * Backing state for the home-screen cost panel. Every property goes through ModelBase.SetProperty,
 * so each assignment raises PropertyChanged and the bound view redraws. Costs, times and switch
 * history are held as strings, so callers format numbers before assigning them; the panel does no
 * arithmetic.
 */
namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 首页当前球台消费显示
    /// </summary>
    public class CostPresentModel : ModelBase
    {
        /// <summary>
        /// Status is an int here, while BallTablesModel.Status is a byte.
        /// </summary>
        private int _status;
        private bool _isTiming;
        /// <summary>
        /// TimingTime is a string here, unlike the int TimingTime on BallTablesModel.
        /// </summary>
        private string _timingTime;
        private string _normalCost;
        private string _tshCost;
        private string _shangPin;
        private string _totalTimeStr;
        private string _startTimeStr;
        private string _switchHistory;
        private string _ballTableName;

        public int Status { get { return _status; } set { SetProperty(ref _status, value); } }
        public bool IsTiming { get { return _isTiming; } set { SetProperty(ref _isTiming, value); } }
        public string TimingTime { get { return _timingTime; } set { SetProperty(ref _timingTime, value); } }
        public string NormalCost { get { return _normalCost; } set { SetProperty(ref _normalCost, value); } }
        public string TSHCost { get { return _tshCost; } set { SetProperty(ref _tshCost, value); } }
        public string ShangPin { get { return _shangPin; } set { SetProperty(ref _shangPin, value); } }
        public string TotalTimeStr { get { return _totalTimeStr; } set { SetProperty(ref _totalTimeStr, value); } }
        public string StartTimeStr { get { return _startTimeStr; } set { SetProperty(ref _startTimeStr, value); } }
        public string SwitchHistory { get { return _switchHistory; } set { SetProperty(ref _switchHistory, value); } }
        public string BallTableName { get { return _ballTableName; } set { SetProperty(ref _ballTableName, value); } }
    }
}
