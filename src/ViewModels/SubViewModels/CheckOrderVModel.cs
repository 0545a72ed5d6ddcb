/*
 * Takes an order from a navigation parameter dictionary and exposes it with its total time
 * formatted, along with the commands for going back and for navigating.
 */
using System;
using System.Collections.Generic;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.PC.ViewModels.SubViewModels
{
    public class CheckOrderVModel : BaseVModel
    {
        #region Properties
        public RelayCommand ReturnBack { get; set; }
        public RelayCommand NavCurrentCmd { get; set; }
        private OrdersModel _ExtendOrder;
        public OrdersModel ExtendOrder
        {
            get { return _ExtendOrder; }
            set 
            {
                _ExtendOrder = value;
                OnPropertyChanged("ExtendOrder"); 
            }
        }

        private string _totleTime;

        public string TotleTime
        {
            get { return _totleTime; }
            set { _totleTime = value; OnPropertyChanged("TotleTime"); }
        }
        public void LoadData(RelayCommand navCommand, RelayCommand backCommand,Object para) {
            NavCurrentCmd = navCommand;
            ReturnBack = backCommand;
            // para must be a Dictionary<string, object>; if it lacks "value1", ExtendOrder keeps
            // its earlier value, which must not be null because TotalTime is read next.
            Dictionary<string, object> dicPara = (Dictionary<string, object>)para;
            if (dicPara.ContainsKey("value1")) {
                ExtendOrder = (OrdersModel)dicPara["value1"];
            }
            // TotalTime is in minutes, with null as 0: 135 becomes a TimeSpan of 2 hours 15
            // minutes before formatting.
            TotleTime = Plug.TimeSpanFullFormat(new TimeSpan(0, ExtendOrder.TotalTime ?? 0, 0));  
        }

        public override void LoadData()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
