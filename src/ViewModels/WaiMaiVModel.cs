using System;
using System.Windows;
using TelteTix.Billards.Bll;
using static TelteTix.Billards.Bll.Cache;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.PC.ViewModels.SubViewModels;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// View model for entering a takeaway amount and charging it to the current table's order.
    /// </summary>
    public class WaiMaiVModel : SubViewBaseVModel
    {
        private string _bentoAmount;

        public string BentoAmount
        {
            get { return _bentoAmount; }
            set
            {
                _bentoAmount = value;
                OnPropertyChanged("BentoAmount");
            }
        }

        private WaiMaiBll _waiMainBll;

        private WaiMaiBll WaiMaiBll
        {
            get { return _waiMainBll ?? (_waiMainBll = new WaiMaiBll()); }
        }

        public override void InitializeData(BallTablesModel balltablemodel, RelayCommand BackCmd)
        {
            base.InitializeData(balltablemodel, BackCmd);
        }
        private RelayCommand _sureBtnCmd;

        public RelayCommand SureBtnCmd
        {
            get
            {
                return _sureBtnCmd ?? (_sureBtnCmd = new RelayCommand(Sure));
            }
        }

        private void Sure(object para)
        {
            // Only a null command parameter proceeds; any parameter makes this a no-op.
            if (para != null)
            {
                return;
            }
            //判断是否有球台信息
            if (CurrentBallTableModel == null)
            {
                Messages.ShowMessage("没有球台信息，无法添加外卖！");
                return;
            }
            //判断是否输入外卖金额
            if (string.IsNullOrEmpty(BentoAmount))
            {
                Messages.ShowMessage("请输入外卖金额！");
                return;
            }

            // Convert.ToDecimal throws on text that is not a number, such as "12a";
            // whitespace-only input passes the empty check and fails here too.
            decimal price = Convert.ToDecimal(BentoAmount.Trim());

            // Saving runs on a background delegate so the service call does not block the UI.
            Action<decimal> act = AddBentoRec;
            act.BeginInvoke(price,null,null);            
        }

        private void AddBentoRec(decimal BentoAccount)
        {
            var bentoModel = new BentoModel();
            bentoModel.BentoId = Guid.NewGuid();
            bentoModel.BentoAmount = BentoAccount;
            // Each record carries the operator, server-derived time and current transaction number
            // for later reconciliation.
            bentoModel.CreatedBy = UserInfo.UserName;
            bentoModel.CreatedOn = CacheData.StampToDateTime();
            bentoModel.TranNo = CacheData.TranNo;
            //加账
            bentoModel.OrId = CurrentBallTableModel.OrderId;

            var resualt = WaiMaiBll.AddRecord(bentoModel);
            // Result handling is marshalled back to the UI thread; on success the input is cleared
            // and the page navigates back.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (resualt)
                    {
                        Messages.ShowMessage("外卖添加成功！");
                        BentoAmount = string.Empty;
                        NavBackCmd.Execute(null);
                        return;
                    }
                    Messages.ShowMessage("外卖添加失败，请重试！");
                }));            
        }
    }
}
