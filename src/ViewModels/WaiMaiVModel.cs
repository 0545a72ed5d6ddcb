/*
 * Adds one takeaway charge to the current table's order from an amount typed by the user. Sure
 * checks the table and the amount, then starts AddBentoRec on a background delegate. AddBentoRec
 * builds the record, saves it through WaiMaiBll and returns to the UI thread to report, clear the
 * amount and navigate back. The _saving flag, reset by InitializeData, keeps saves from
 * overlapping.
 */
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

        private WaiMaiBll _waiMaiBll;
        /// <summary>
        /// Set by Sure before the background save starts and cleared on the UI thread when the save
        /// reports back.
        /// </summary>
        private bool _saving;

        private WaiMaiBll WaiMaiBll
        {
            get { return _waiMaiBll ?? (_waiMaiBll = new WaiMaiBll()); }
        }

        public override void InitializeData(BallTablesModel balltablemodel, RelayCommand BackCmd)
        {
            base.InitializeData(balltablemodel, BackCmd);
            // Reset here so a view reopened for another table starts out able to save.
            _saving = false;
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
            // The command acts only when invoked with a null parameter; any parameter makes it
            // return at once.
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

            // Text that is not a number, such as "12a" or only spaces, is refused with a message.
            decimal price;
            if (!decimal.TryParse(BentoAmount.Trim(), out price))
            {
                Messages.ShowMessage("请输入正确的外卖金额！");
                return;
            }
            // One save at a time: a press while a save runs does nothing.
            if (_saving)
            {
                return;
            }
            _saving = true;

            Action<decimal> act = AddBentoRec;
            // The parsed amount, e.g. " 12.50 " trimmed and read as 12.50, is passed to the
            // worker, so the save does not reread BentoAmount.
            act.BeginInvoke(price,null,null);            
        }

        /// <summary>
        /// Runs off the UI thread; the record gets a new Guid, the current user and timestamp, the
        /// cached TranNo and the table's OrderId, which ties the charge to that order.
        /// </summary>
        private void AddBentoRec(decimal amount)
        {
            var bentoModel = new BentoModel();
            bentoModel.BentoId = Guid.NewGuid();
            bentoModel.BentoAmount = amount;
            bentoModel.CreatedBy = UserInfo.UserName;
            bentoModel.CreatedOn = CacheData.StampToDateTime();
            bentoModel.TranNo = CacheData.TranNo;
            //加账
            bentoModel.OrId = CurrentBallTableModel.OrderId;

            var resualt = WaiMaiBll.AddRecord(bentoModel);
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The flag is cleared before the outcome is checked, so after a failure the
                    // amount stays in the box and the user can retry at once.
                    _saving = false;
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
