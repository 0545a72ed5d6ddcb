/*
 * Status-bar state for the main window. All four properties notify through ModelBase.SetProperty,
 * so each assignment updates bound views. NowTime is a string, so the clock text must be formatted
 * before it is set.
 */
namespace TelteTix.Billards.Model.MainWModel
{
    /// <summary>
    /// 主窗口状态栏
    /// </summary>
    public class MainNotifyModel : ModelBase
    {
        private string _companyName;
        private string _nowTime;
        private bool _isHeartbeatImage;
        private bool _isAlert;

        public string CompanyName { get { return _companyName; } set { SetProperty(ref _companyName, value); } }
        public string NowTime { get { return _nowTime; } set { SetProperty(ref _nowTime, value); } }
        public bool IsHeartbeatImage { get { return _isHeartbeatImage; } set { SetProperty(ref _isHeartbeatImage, value); } }
        public bool IsAlert { get { return _isAlert; } set { SetProperty(ref _isAlert, value); } }
    }
}
