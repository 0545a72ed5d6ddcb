/*
 * Backs a goods-picking screen that works either against an open table's order (WindowType 1) or
 * as a standalone sale. LoadData must run first. It wires the navigation commands, resets local
 * state and loads the first page of goods and the type list from Cache; for a table it also pulls
 * the lines already on its order into DicSelectedGoods. Clicking goods adds lines to
 * DicSelectedGoods, whose current page is mirrored in DicShowGoods, and each change adjusts the
 * displayed stock and recomputes CostModel through SetTotal. BuyGoods either saves the lines to
 * the table's order and then refreshes the calling view model by reflection, or hands them to the
 * settlement page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    public class SanDanVModel : BaseVModel
    {

        /// <summary>
        /// 1 means the screen is tied to an open table's order; any other value is a standalone
        /// sale. GetBuyList, ChangeGoodsModelToBuyModel, SetTotal and BuyGoods all branch on it.
        /// </summary>
        private int _windowType;
        /// <summary>
        /// The table being served. For a standalone sale LoadData puts an empty BallTablesModel
        /// here, so it is not null in that mode.
        /// </summary>
        private BallTablesModel _CurrentBallModel;
        private ObservableCollection<GoodsModel> _listGoodsModel;
        private BaseMultiPagerVModel _PagerVModel;
        private BaseMultiPagerVModel _PagerVModelBuyed;
        /// <summary>
        /// Guid.Empty means all types. GetGoodsList stores the type it last queried here, so paging
        /// and searching stay within that type.
        /// </summary>
        private Guid SelectedProductTypeId;
        /// <summary>
        /// Position in ProductTypeList reached with the next and previous buttons, from 0 (the
        /// all-types entry) up to ProductTypeCount.
        /// </summary>
        private int ProductTypeIndex;
        /// <summary>
        /// Number of real product types, not counting the all-types entry that GetProductTypeData
        /// puts at index 0.
        /// </summary>
        private int ProductTypeCount;

        /// <summary>
        /// Receives the figures SetTotal writes; ClearLocalData replaces it with a new instance on
        /// each load.
        /// </summary>
        CostPresentModel _CostModel;

        public CostPresentModel CostModel
        {
            get
            {
                return _CostModel;
            }
            set
            {
                _CostModel = value;
                OnPropertyChanged("CostModel");
            }
        }

         ProductTypeModel _ProductSelectedItem;

        public ObservableCollection<GoodsModel> ListGoodsModel
        {
            get { return _listGoodsModel; }
            set
            {
                _listGoodsModel = value;
                OnPropertyChanged("ListGoodsModel");
            }

        }
      

        private List<ProductTypeModel> _productTypeList = new List<ProductTypeModel>();
        public List<ProductTypeModel> ProductTypeList
        {
            get { return _productTypeList ?? (_productTypeList = new List<ProductTypeModel>()); }
            set
            {
                _productTypeList = value;
                OnPropertyChanged("ProductTypeList");
            }
        }

        public ProductTypeModel ProductSelectedItem
        {
            get
            {
                return _ProductSelectedItem;
            }
            set
            {
                _ProductSelectedItem = value;
                OnPropertyChanged("ProductSelectedItem");
            }
        }
        /// <summary>
        /// Holds the page most recently built by GetGoodsList before it is published through
        /// ListGoodsModel.
        /// </summary>
        private ObservableCollection<GoodsModel> ListSelctGoodsModel { get; set; }

        string _ProductTypeName;

        public string ProductTypeName
        {
            get { return _ProductTypeName; }
            set
            {
                _ProductTypeName = value;
                OnPropertyChanged("ProductTypeName");
            }
        }
        string _condition;

        public string Condition
        {
            get { return _condition; }
            set
            {
                _condition = value;
                OnPropertyChanged("Condition");
            }
        }
        /// <summary>
        /// Lines already on the table's order, loaded by GetBuyList. BuyGoods later refills it from
        /// DicSelectedGoods and sends it as the payload.
        /// </summary>
        private List<BuyModel> buyedList = new List<BuyModel>();

        /// <summary>
        /// Every picked line. New picks are keyed by product code, while lines loaded from the
        /// order are keyed by their saved Gid as a string.
        /// </summary>
        private TupleDictionary<string, BuyModel> _DicSelectedGoods = new TupleDictionary<string,BuyModel>();
        /// <summary>
        /// The slice of DicSelectedGoods shown on the current page of the picked-goods list, kept
        /// in step by DealShowGoods.
        /// </summary>
        private TupleDictionary<string, BuyModel> _DicShowGoods = new TupleDictionary<string, BuyModel>();

        public TupleDictionary<string,BuyModel> DicSelectedGoods
        {
            get { return _DicSelectedGoods; }
            set { _DicSelectedGoods = value; }
        }

        public TupleDictionary<string, BuyModel> DicShowGoods
        {
            get { return _DicShowGoods; }
            set { _DicShowGoods = value; }
        }


        public int WindowType
        {
            get { return _windowType; }
            set
            {
                _windowType = value;
                OnPropertyChanged("WindowType");
            }
        }

        /// <summary>
        /// Created lazily with PageIndex as its page-change callback. ClearLocalData touches it
        /// during LoadData, so it exists before any query runs.
        /// </summary>
        public BaseMultiPagerVModel PagerVModel
        {
            get
            {
                return _PagerVModel ?? (_PagerVModel = new BaseMultiPagerVModel(PageIndex));
            }
            set
            {
                _PagerVModel = value;
            }
        }

        /// <summary>
        /// Created lazily with PageIndexBuyed as its callback. DealShowGoods reads the backing
        /// field directly and relies on ClearLocalData having created the pager already.
        /// </summary>
        public BaseMultiPagerVModel PagerVModelBuyed
        {
            get
            {
                return _PagerVModelBuyed ?? (PagerVModelBuyed = new BaseMultiPagerVModel(PageIndexBuyed));
            }
            set
            {
                _PagerVModelBuyed = value;
            }
        }

        public RelayCommand NavBackCommand { get; set; }
        public RelayCommand NavSandCommand { get; set; }

        private RelayCommand _MouseDownCommand;
        public RelayCommand MouseDownCommand
        {
            get
            {
                return _MouseDownCommand ?? (_MouseDownCommand = new RelayCommand(DealMouseDown));
            }
        }


        private RelayCommand _SelectedMouseDownCommand;
        public RelayCommand SelectedMouseDownCommand
        {
            get
            {
                return _SelectedMouseDownCommand ?? (_SelectedMouseDownCommand = new RelayCommand(DealSelectedMouseDown));
            }
        }

        private RelayCommand _SearchGoodsCommand;
        public RelayCommand SearchGoodsCommand
        {
            get
            {
                return _SearchGoodsCommand ?? (_SearchGoodsCommand = new RelayCommand(SearchGoods));
            }
        }


        private RelayCommand _CancleGoodsCommand;
        public RelayCommand CancleGoodsCommand
        {
            get
            {
                return _CancleGoodsCommand ?? (_CancleGoodsCommand = new RelayCommand(CancleGoods));
            }
        }


        private RelayCommand _CancleSearchGoodsCommand;
        public RelayCommand CancleSearchGoodsCommand
        {
            get
            {
                return _CancleSearchGoodsCommand ?? (_CancleSearchGoodsCommand = new RelayCommand(CancleSearchGoods));
            }
        }

       
        private RelayCommand _BuyGoodsCommand;
        public RelayCommand BuyGoodsCommand
        {
            get
            {
                return _BuyGoodsCommand ?? (_BuyGoodsCommand = new RelayCommand(BuyGoods));
            }
        }

        private RelayCommand _AddGoodsCommand;
        public RelayCommand AddGoodsCommand
        {
            get
            {
                return _AddGoodsCommand ?? (_AddGoodsCommand = new RelayCommand(AddGoods));
            }
        }


        private RelayCommand _MinusGoodsCommand;
        public RelayCommand MinusGoodsCommand
        {
            get
            {
                return _MinusGoodsCommand ?? (_MinusGoodsCommand = new RelayCommand(MinusGoods));
            }
        }

        private RelayCommand _NextTypeCommand;

        public RelayCommand NextTypeCommand
        {
            get
            {
                return _NextTypeCommand ?? (_NextTypeCommand = new RelayCommand(OnNextTypeCommand));
            }
        }

        private RelayCommand _PrevTypeCommand;

        public RelayCommand PrevTypeCommand
        {
            get
            {
                return _PrevTypeCommand ?? (_PrevTypeCommand = new RelayCommand(OnPrevTypeCommand));
            }
        }

        private RelayCommand _SelectPrTypeCommand;

        public RelayCommand SelectPrTypeCommand
        {
            get
            {
                return _SelectPrTypeCommand ?? (_SelectPrTypeCommand = new RelayCommand(OnSelectPrTypeCommand));
            }
        }

        private RelayCommand _NavhomeCommand;
        public RelayCommand NavhomeCommand
        {
            get
            {
                return _NavhomeCommand ?? (_NavhomeCommand = new RelayCommand(OnNavhomeCommand));
            }
        }

        /// <summary>
        /// NavSandCommand is null until LoadData has run; the page id is passed under the key
        /// navid.
        /// </summary>
        private void OnNavhomeCommand(object parameter)
        {
            NavSandCommand.Execute(new Dictionary<string, object> { { "navid", "H001001" } });
        }

        /// <summary>
        /// Supplied through the LoadData parameter dictionary and used only by RefreshParent to
        /// call back the view model that opened this screen.
        /// </summary>
        BaseVModel parentVM;
        string methodName;

        /// <summary>
        /// The condition last applied by GetGoodsList. Paging reuses it instead of the live
        /// Condition text.
        /// </summary>
        private string searchCondition = string.Empty;
        public SanDanVModel()
        {
        }

        /// <summary>
        /// Prepares the screen each time it is shown. ClearLocalData runs before the first
        /// GetGoodsList, so the query starts on page 0 with SelectedProductTypeId at Empty and
        /// lists all goods. para must be null or a Dictionary&lt;string, object&gt;. Its optional
        /// parentVM and refreshName entries are needed later by RefreshParent after a table
        /// purchase.
        /// </summary>
        public  void LoadData(int winType, RelayCommand _navCommand, RelayCommand _navBack, object para)
        {
            NavSandCommand = _navCommand;
            NavBackCommand = _navBack;
            NavBackCmd = _navBack;
            ProductTypeCount = ProductTypeIndex = 0;
            Condition = string.Empty;
            ClearLocalData();
            // A table screen serves the table currently selected in the main window, which may be
            // null; GetBuyList reports that case to the user.
            if (winType == 1)
            {
                _CurrentBallModel = MainWindowVModel.CurrentModel;
            }
            else
            {
                _CurrentBallModel = new BallTablesModel();
            }
            Cache.IsRefreshGoods = true;
            GetGoodsList("", SelectedProductTypeId, 1);
            GetProductTypeData();
            this.WindowType = winType;


            //传过来的参数
            Dictionary<string, object> dic = (Dictionary<string, object>)para;
            // A null para leaves parentVM and methodName as they were from the previous load.
            if (dic != null)
            {
                if (dic.ContainsKey("parentVM"))
                {
                    parentVM = (BaseVModel)dic["parentVM"];
                }
                if (dic.ContainsKey("refreshName"))
                {
                    methodName = (string)dic["refreshName"];
                }
            }

             // Runs GetBuyList on the calling (UI) thread, so the table's existing purchases are
             // loaded and totalled before goods can be clicked. It runs after WindowType is set
             // because GetBuyList reads WindowType to decide whether to load the order.
             GetBuyList(this);
 
        }

        /// <summary>
        /// Resets everything kept between visits. The type filter goes back to all, both pagers go
        /// to page 0, the picked and shown lines are emptied, and SetTotal gets a fresh CostModel
        /// to write to.
        /// </summary>
        private void ClearLocalData()
        {
            SelectedProductTypeId = Guid.Empty;
            PagerVModel.PageIndex = 0;
            PagerVModelBuyed.PageIndex = 0;
            PagerVModelBuyed.PageDataCount = 0;
            DicSelectedGoods.Clear();
            DicShowGoods.Clear();
            CostModel=new CostPresentModel();
        }

        /// <summary>
        /// Rebuilds the type list with an all-types entry first, followed by the cached types
        /// ordered by TypeId descending, then OrderBy. The first entry's Gid is not set here. With
        /// 3 cached types the list has 4 entries and ProductTypeCount is 3.
        /// </summary>
        private void GetProductTypeData()
        {
            var list = Cache.ProductTypeList.OrderByDescending(o => o.TypeId).ThenBy(o => o.OrderBy).ToList();
            ProductTypeList.Clear();
            ProductTypeName = "全部";
            ProductTypeList.Add(new ProductTypeModel { TypeName = "全部" });
            ProductTypeList.AddRange(list);
            ProductTypeCount = list.Count;
        }

        /// <summary>
        /// 获取已购买的商品list
        /// </summary>
        /// <param name="vmodel"></param>
        private void GetBuyList(SanDanVModel vmodel)
        {
            // Only table mode can get here with a null model, when the main window has no current
            // table. Totals and the picked page are then not refreshed.
            if (_CurrentBallModel == null)
            {
                Messages.ShowMessage("没有球台信息时！请到散单页面购买商品！");
                return;
            }
            
            //开台时已存在商品列表
            if (this.WindowType == 1)
            {
                // The lines are reloaded from the server, so calling this again discards any
                // unsaved picks. BuyGoods depends on that after a failed save.
                vmodel.DicSelectedGoods.Clear();
                OrdersModel order = new ProductBll().GetOrderInfo(vmodel._CurrentBallModel.OrderModelInfo.OrId);
                if (order != null)
                {

                    // Keeps only lines with a positive quantity whose BuyType isn't 2, newest
                    // first, and by name within the same time.
                    vmodel.buyedList = order.BuyModelList.Where(b => b.Number > 0 && b.Number != null && b.BuyType!=2).OrderByDescending(r => r.CreatedOn).ThenBy(r => r.Name).ToList();    //名称和时间双重排序

                    vmodel.buyedList.ForEach(x =>
                    {
                        // OldNumber remembers the saved quantity, so BuyGoods can record a return
                        // when the quantity is lowered before saving.
                        x.OldNumber = x.Number;
                        vmodel.DicSelectedGoods.Add(x.Gid.ToString(), x);
                    });

                }
            }          
            // Totals and the first page of picked lines are refreshed in both modes.
            vmodel.SetTotal();
            vmodel.PageIndexBuyed(null);
        }

      
       

        /// <summary>
        /// Turns a catalogue item into a new, unsaved line of quantity 1. Gid stays Empty, which
        /// CancleGoods uses to tell new lines from saved ones. OrId is set only in table mode, and
        /// AddRefundGoodsRec skips lines whose OrId has no value.
        /// </summary>
        private BuyModel ChangeGoodsModelToBuyModel(GoodsModel product)
        {         
           
            DateTime dTime = CacheData.StampToDateTime();
            BuyModel buyModel = new BuyModel();
            buyModel.Number = 1;            
            buyModel.Code = product.Number;
            buyModel.Name = product.Name;            
            buyModel.Price = product.SellPrice;
            buyModel.BuyPrice = product.BuyPrice;
            buyModel.TranNo = Cache.TranNo;
            buyModel.TeBi = product.TeBi;
            buyModel.Pay = product.Rmb;
            buyModel.CreatedOn = dTime;
            buyModel.ModifiedOn = dTime;

            buyModel.CreatedBy = CacheData.UserInfo.UserName.ToString();
            buyModel.Gid = Guid.Empty;

            if (this.WindowType == 1)
            {
                buyModel.OrId = _CurrentBallModel.OrderModelInfo.OrId;
            }

            return buyModel;
        }

        /// <summary>
        /// 设置合计
        /// </summary>
        private void SetTotal()
        {
            // Recomputes the three CostModel figures from all picked lines, not just the shown
            // page. The price total uses each line's own Price, while TeBi and Rmb come from the
            // cached product. Lines whose code is missing from Cache.DicProductListByNotDelete
            // count for nothing. For example, lines of 2 × 15.0 and 1 × 8.0 store Amounts of 30
            // and 8 and give a NormalCost of ¥38.
            double? total = 0.00;
            int tempTeBi = 0;
            double tempPayAmount = 0.00;
            if (DicSelectedGoods.Count > 0)
            {
              
               
                foreach (var goods in DicSelectedGoods.Values)
                {
                    if (goods == null || !Cache.DicProductListByNotDelete.ContainsKey(goods.Code))
                    {
                        continue;
                    }
                   var pro = Cache.DicProductListByNotDelete[goods.Code];

                   goods.Amounts = goods.Number * goods.Price;
                   total = total + (goods.Amounts ?? 0);
                   tempTeBi = tempTeBi +(pro.TeBi ?? 0) * goods.Number.Value;
                   tempPayAmount = tempPayAmount + (pro.Rmb ?? 0) * goods.Number.Value;

                }
                
            }

            
            // In table mode without a table the method returns here, so the previous cost figures
            // stay in place.
            CostModel.BallTableName = string.Empty;
            if (this.WindowType ==1)
            {
                if (_CurrentBallModel == null) return;
                CostModel.BallTableName = _CurrentBallModel.Name;
            }
            CostModel.NormalCost = "¥"+total.Value.ToString();
            CostModel.TSHCost = tempTeBi.ToString();
            CostModel.ShangPin = tempPayAmount.ToString();
           
        }

        /// <summary>
        /// Adjusts Inventory only on matching items in the current goods page collection. Adding
        /// one unit passes -1; removing a line passes back its whole quantity.
        /// </summary>
        private void UpdateStock(string GoodCode, int increment)
        {
            foreach (GoodsModel item in ListGoodsModel)
            {                
                if (item.Number == GoodCode)
                {
                    item.Inventory += increment;
                }
            }
        }

        /// <summary>
        /// Handles a click on a goods tile. It highlights the tile and, on the first click for that
        /// code, adds a line of quantity 1. Clicking the same code again adds nothing, because the
        /// lookup is by code; quantities change only through AddGoods and MinusGoods.
        /// </summary>
        private void DealMouseDown(object para)
        {
            if (this.WindowType == 1 && _CurrentBallModel == null)
            {
                return;
            }           
            GoodsModel goods = para as GoodsModel;          

            string gdsNumber = goods.Number;
            ListGoodsModel.AsParallel().ForAll(x =>
            {
                x.IsGoodsSelected = false;
                if (x.Number == gdsNumber)
                {
                    x.IsGoodsSelected = true;
                }
            });

            if (DicSelectedGoods.ContainsKey(goods.Number)) 
            {
                return;
            }
            DicSelectedGoods.Insert(goods.Number, ChangeGoodsModelToBuyModel(goods));
            // The pager count is updated before DealShowGoods, which puts the new line at the top
            // of the current page.
            PagerVModelBuyed.PageDataCount = DicSelectedGoods.Count;

            DealShowGoods();           

            this.UpdateStock(goods.Number, -1);
            this.SetTotal();
        }

        /// <summary>
        /// Highlights one picked line by key; the key must exist in DicSelectedGoods.
        /// </summary>
        private void DealSelectedMouseDown(object para)
        {
            string code = (string)para;
            DicSelectedGoods.AsParallel().ForAll(x => x.Value.IsGoodsSelected = false);
            DicSelectedGoods[code].IsGoodsSelected = true;
        }

        /// <summary>
        /// Removes a picked line. A new line (Gid Empty) goes without a prompt. A saved line needs
        /// confirmation and a server-side return, and it goes back onto the list if that return
        /// fails. On success the stock display gets the line's whole quantity back.
        /// </summary>
        private void CancleGoods(object para)
        {
            KeyValuePair<string, BuyModel> kvp = (KeyValuePair<string, BuyModel>)para;
            BuyModel buy = kvp.Value;
            if (buy.Gid != Guid.Empty
                && !Messages.ShowMessageDialog("确定要退货吗"))
            {
                return;
            }

            
            
            //退货
           string key=kvp.Key;
               if (DicSelectedGoods.ContainsKey(key))
                {
                    
                        DicSelectedGoods.Remove(key);

                        DicShowGoods.Remove(key);
                        PagerVModelBuyed.AcPageIndex(null);
                        
                }

            
            if (buy.Gid != Guid.Empty)
            {
                var result = new ProductBll().GetReturnGoods(buy.Code, buy.Number.Value, buy.Gid, true, Cache.Merchant.MerId);
                if (!result)
                {
                    // The line stays on the order, so it goes back on the screen.
                    DicSelectedGoods.Insert(key, buy);
                    PagerVModelBuyed.AcPageIndex(null);
                    Messages.ShowMessage("退货失败！");
                    return;
                }
            }
            // Totals are recomputed after the removal, so the dropped line is no longer counted.
            this.SetTotal();
            this.UpdateStock(buy.Code, buy.Number.Value);
            // A saved line (with a Gid) gets a return record for the quantity saved on it.
            if (buy.Gid != Guid.Empty)
            {
                this.AddRefundGoodsRec(buy, buy.OldNumber ?? buy.Number.Value);
            }
        }

        /// <summary>
        /// An empty search box does nothing. Otherwise the search starts at the first page within
        /// the currently selected type.
        /// </summary>
        private void SearchGoods()
        {
            if (string.IsNullOrEmpty(Condition)) return;
            PagerVModel.PageIndex = 0;

            GetGoodsList(Condition, this.SelectedProductTypeId, 1);
        }

        /// <summary>
        /// 购买商品
        /// </summary>
        /// <param name="para"></param>
        private void BuyGoods(object para)
        {
            // Table mode saves all picked lines to the table's order; otherwise the lines are
            // passed to the settlement page. In table mode nothing is sent when no lines were
            // loaded or picked, or when every line has since been removed.
            MessageInfo messgeInfo = new MessageInfo();         
            if (this.WindowType == 1)
            {
                if (_CurrentBallModel == null)
                {
                    Messages.ShowMessage("没有球台信息时！请到散单页面购买商品！");
                    return;
                }
                if (_CurrentBallModel.OrderModelInfo == null)
                {
                    Messages.ShowMessage("获取已购买信息失败！");
                    return;
                }
                if (DicSelectedGoods.Count > 0 || buyedList.Count>0)
                {
                    //从选择的商品中获取商品
                    buyedList.Clear(); //开台后添加散单退货，必须清空。不然影响减去退货数量
                    buyedList.AddRange(this.DicSelectedGoods.Select(x => x.Value));
                    if (buyedList.Count == 0)
                    {
                        return;
                    }
                    // On failure the order is reloaded from the server, which discards unsaved
                    // picks, and the type list is rebuilt.
                    var result = new ProductBll().GetTableBuy(buyedList,Cache.Merchant.MerId);
                    if (!result)
                    {
                        Messages.ShowMessage("购买失败,请重试！");
                        this.GetBuyList(this);
                        this.GetProductTypeData();
                        return;
                    }
                    else
                    {
                        //退货时  当方案中商品数量小于方案购买的数量，加入退货记录
                        foreach (var buy in buyedList)
                        {
                            if(buy.OldNumber!=null && buy.OldNumber != buy.Number)
                            {
                                // Example: a line saved with 5 and lowered to 3 gives a difference
                                // of -2, so a return record for 2 is added. Raised quantities and
                                // new lines (OldNumber null) add no record.
                                int difference = (buy.Number - buy.OldNumber).Value;
                                if (difference < 0)
                                {
                                    AddRefundGoodsRec(buy, -difference);
                                }
                            }
                        }

                        Cache.IsRefreshGoods = true;
                        Messages.ShowMessage("购买成功！");
                        // The screen navigates back before RefreshParent, which needs parentVM and
                        // refreshName from LoadData.
                        this.NavBackCmd.Execute(null);
                        RefreshParent();
                        messgeInfo.MakeMessageInfo("[订单号]:" + _CurrentBallModel.OrderModelInfo.OrId);
                        LogHelper.UIOperLogAsync(new UILogModel()
                        {
                            Entity = this,
                            MethodName = "BuyGoods",
                            MethodFuction = "购买商品",
                            JsonParams = buyedList,
                            ClassName = "SanDanVModel",
                            ResInfo = "异步调用返回",
                            UserName = Cache.UserInfo.UserName,
                            UserID = Cache.UserInfo.UsId.ToString(),
                            Message = messgeInfo.theMessageInfo
                        }, false);
                    }
                    
                    
                } 
            }
            else
            {
                if (DicSelectedGoods.Count > 0 || buyedList.Count > 0)
                {
                    //从选择的商品中获取商品
                    buyedList.Clear(); //开台后添加散单退货，必须清空。不然影响减去退货数量
                    buyedList.AddRange(this.DicSelectedGoods.Select(x => x.Value));
                    // Nothing is saved in this mode. The lines are handed over under the key good,
                    // and nothing happens when no line is picked.
                    NavSandCommand.Execute(new Dictionary<string, object> { { "navid", "H002002" }, { "good", buyedList } });// 跳向结算页面               
                }                
            }
        }

        /// <summary>
        /// Looks up the public method named by refreshName on the runtime type of parentVM. It then
        /// calls it with the current table and parentVM itself, so that method must accept those
        /// two arguments.
        /// </summary>
        private void RefreshParent()
        {
            var refMethodInfo = parentVM.GetType().GetMethod(methodName);
            refMethodInfo.Invoke(parentVM, new object[] { _CurrentBallModel, parentVM });
        }

        /// <summary>
        /// Raises the quantity by one. When the pair comes from DicShowGoods, its value is the same
        /// object held in DicSelectedGoods, since DealShowGoods copies the references. SetTotal
        /// therefore sees the new quantity.
        /// </summary>
        private void AddGoods(object para)
        {
           KeyValuePair<string, BuyModel> kvp =(KeyValuePair<string, BuyModel>)para;
           BuyModel Buy = kvp.Value;
            Buy.Number = Buy.Number + 1;

            UpdateStock(kvp.Value.Code, -1);

            this.SetTotal();
        }

        private void MinusGoods(object para)
        {
            KeyValuePair<string, BuyModel> kvp = (KeyValuePair<string, BuyModel>)para;
            // The quantity never goes below 1 here; removing a line is left to CancleGoods.
            if (kvp.Value.Number == 1)
                return;
            BuyModel Buy = kvp.Value;
            Buy.Number = Buy.Number -1;

            UpdateStock(kvp.Value.Code, 1);

            this.SetTotal();
        }

        /// <summary>
        /// Clears the search and reloads page 0 of the current type.
        /// </summary>
        private void CancleSearchGoods()
        {
            PagerVModel.PageIndex = 0;
            Condition = string.Empty;
            GetGoodsList("", SelectedProductTypeId, 1);
        }

        /// <summary>
        /// Pager callback. It keeps the current page (index 1) and reuses searchCondition, the
        /// condition last applied, rather than whatever is typed in Condition now.
        /// </summary>
        private void PageIndex(object para)
        {
            GetGoodsList(searchCondition, this.SelectedProductTypeId, 1);
        }

        /// <summary>
        /// Pager callback for the picked list; it rebuilds the shown page from DicSelectedGoods.
        /// </summary>
        private void PageIndexBuyed(object para)
        {
            DealShowGoods("pageindex");
        }

        /// <summary>
        /// 左侧选择的商品中的数据更新时，右侧已选择的商品同时更新
        /// </summary>
        /// <param name="para"></param>
        private void DealShowGoods(string type="normal")
        {
            // With no picked lines the method returns without clearing DicShowGoods.
            if (DicSelectedGoods.Count == 0)
            {
                return;
            }
            if (_PagerVModelBuyed.PageDataCount != DicSelectedGoods.Count)
            {
                _PagerVModelBuyed.PageDataCount = DicSelectedGoods.Count;
            }
            var pageSize = _PagerVModelBuyed.PageSize;//每页多少行
            var pageIndex = _PagerVModelBuyed.PageIndex;//第几页

            if (type == "normal")
            {
                // In normal mode a newly picked line is put first on the visible page, as in
                // DicSelectedGoods. When the page is full, the last shown entry is dropped to keep
                // at most pageSize entries.
                if (DicShowGoods.Count == pageSize)
                {
                     DicShowGoods.Remove(DicShowGoods.Last().Key);
                }
                DicShowGoods.Insert(DicSelectedGoods.First().Key, DicSelectedGoods.First().Value);
            }
            else
            {
                var pageLines = DicSelectedGoods.Skip(pageSize * pageIndex).Take(pageSize);
                DicShowGoods.Clear();
                foreach (var keyvalue in pageLines)
                {

                    DicShowGoods.Add(keyvalue);
                }
            }
        }

        /// <summary>
        /// 获得商品list
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <param name="productTypeId">商品类型id</param>
        /// <param name="index">0不需要判断，1要判断</param>
        private void GetGoodsList(string condition, Guid productTypeId, int index)
        {
            // Stores the condition and type so later paging repeats the same query. An index of 0
            // moves back to page 0, as the type buttons do; an index of 1 keeps the pager's
            // current page.
            searchCondition = condition;
            SelectedProductTypeId = productTypeId;
            int pageSize = PagerVModel.PageSize;
            int pageIndex = PagerVModel.PageIndex;
            if (index == 0)
            {
                pageIndex = PagerVModel.PageIndex = 0;
            }
            //商品id为空并且查询条件不为空，查询所有商品名包含查询条件的商品
            if (productTypeId != Guid.Empty)
            {//商品ID不为空
                if (string.IsNullOrEmpty(condition))
                {
                    // Results are ordered by TypeOrderBy, then OrderBy, before slicing. Page index
                    // 1 with a page size of 12 yields items 13 to 24.
                    ListSelctGoodsModel =
                   new ObservableCollection<GoodsModel>(
                       Cache.ProductListByNotDelete.Where(t => t.TypeId == productTypeId)
                           .OrderBy(t => t.TypeOrderBy)
                           .ThenBy(t => t.OrderBy)
                           .Skip(pageIndex * pageSize)
                           .Take(pageSize).ToList());
                }
                else
                {
                    ListSelctGoodsModel =
                  new ObservableCollection<GoodsModel>(
                      Cache.ProductListByNotDelete.Where(t => ( !string.IsNullOrEmpty(t.ShortCode)
                              && t.ShortCode.ToLower().IndexOf(condition.ToLower()) >= 0)
                           && t.TypeId == productTypeId)
                           .OrderBy(t => t.TypeOrderBy)
                           .ThenBy(t => t.OrderBy)
                          .Skip(pageIndex * pageSize)
                          .Take(pageSize).ToList());
                }
                // PageDataCount counts every match, not just the page, so the pager can work out
                // how many pages there are.
                PagerVModel.PageDataCount = Cache.ProductListByNotDelete.Where(t => t.TypeId == productTypeId
                    && (string.IsNullOrEmpty(condition)
                        || !string.IsNullOrEmpty(t.ShortCode) && t.ShortCode.ToLower().IndexOf(condition.ToLower()) >= 0)).Count();
            }
            else
            {//商品ID为空
                if (string.IsNullOrEmpty(condition))
                {
                    ListSelctGoodsModel =
                   new ObservableCollection<GoodsModel>(
                       Cache.ProductListByNotDelete.OrderBy(t => t.TypeOrderBy)
                           .ThenBy(t => t.OrderBy)
                           .Skip(pageIndex * pageSize)
                           .Take(pageSize).ToList());
                    PagerVModel.PageDataCount = Cache.ProductListByNotDelete.Count();
                }
                else
                {
                    ListSelctGoodsModel =
                  new ObservableCollection<GoodsModel>(
                      Cache.ProductListByNotDelete.Where(t => t.Number.StartsWith(condition) 
                          || t.Number.EndsWith(condition) 
                          || t.Name.IndexOf(condition) >= 0 
                          || !string.IsNullOrEmpty(t.ShortCode)
                           && t.ShortCode.ToLower().IndexOf(condition.ToLower()) >= 0)
                               .OrderBy(t => t.TypeOrderBy)
                               .ThenBy(t => t.OrderBy)
                          .Skip(pageIndex * pageSize)
                          .Take(pageSize).ToList());
                    PagerVModel.PageDataCount = Cache.ProductListByNotDelete.Where(t => t.Number.StartsWith(condition)
                        || t.Number.EndsWith(condition) || t.Name.IndexOf(condition) >= 0 
                        || !string.IsNullOrEmpty(t.ShortCode)
                           && t.ShortCode.ToLower().IndexOf(condition.ToLower()) >= 0).Count();
                }

            }

            // Publishing the new collection raises the ListGoodsModel change notice. Every item's
            // highlight is then cleared, so an earlier selection is not carried over.
            ListGoodsModel = ListSelctGoodsModel;
            ListGoodsModel.AsParallel().ForAll(x => x.IsGoodsSelected = false);
        }

        /// <summary>
        /// 退货记录
        /// </summary>
        /// <param name="buy"></param>
        private void AddRefundGoodsRec(BuyModel buy, int decrement)
        {
           
            // Lines without an OrId get no record; ChangeGoodsModelToBuyModel sets OrId only in
            // table mode.
            if (buy == null || !buy.OrId.HasValue)
            {
                return;
            }

            Action addAct = delegate
            {
                // The product is looked up by code in the cache to get its Gid. If none is found,
                // no record is written, but IsRefreshGoods is still set.
                var goods = Cache.ProductListByNotDelete.Find(g => g.Number == buy.Code);
                if (goods != null)
                {
                    var rec = new RefundGoodsRecordModel();
                    rec.RgrId = Guid.NewGuid();
                    rec.OrId = buy.OrId.Value;
                    rec.MerId = Cache.UserInfo.MerId;
                    rec.Number = decrement;
                    rec.GoId = goods.Gid;
                    rec.CreatedOn = DateTime.Now;
                    rec.CreatedBy = Cache.UserInfo.UserName;
                    new RefundGoodsRecordBll().AddRefundGoodsRec(rec);
                }
                Cache.IsRefreshGoods = true;
            };
            // The work runs through the delegate's BeginInvoke, so the caller carries on without
            // waiting for the record to be saved.
            addAct.BeginInvoke(null,null);
            
        }

        /// <summary>
        /// Steps forward through ProductTypeList and wraps from the last type back to the all-types
        /// entry. With 3 types, ProductTypeIndex goes 0, 1, 2, 3, and the next press at 3 returns
        /// to 0. When the name shows the all-types entry, the index is reset to 0 first, so the
        /// step lands on the first real type. With no types, ProductTypeCount is 0 and every press
        /// stays on all goods.
        /// </summary>
        private void OnNextTypeCommand(object parameter)
        {
            if( ProductTypeIndex == ProductTypeCount)
            {
                GetGoodsList(null, ProductTypeList.First().Gid, 0);
                ProductTypeName = "全部";
                ProductTypeIndex = 0;
                return;
            }
           
            if (ProductTypeName == "全部")
                ProductTypeIndex = 0;
            ProductTypeName = ProductTypeList[ProductTypeIndex + 1].TypeName;
            GetGoodsList(null, ProductTypeList[ProductTypeIndex + 1].Gid, 0);
            ProductTypeIndex++;
        }

        /// <summary>
        /// Steps backward. From 0 it wraps to the last entry, and from 1 it goes to the all-types
        /// entry using Guid.Empty. With 3 types, presses starting from 0 give 3, 2, 1, 0. In the
        /// index-1 branch, the name set just before is overwritten.
        /// </summary>
        private void OnPrevTypeCommand(object parameter)
        {
            if (ProductTypeIndex == 0)
            {
                GetGoodsList(null, ProductTypeList.Last().Gid, 0);
                ProductTypeName = ProductTypeList.Last().TypeName;
                ProductTypeIndex = ProductTypeList.Count() - 1;
                return;
            }

            ProductTypeName = ProductTypeList[ProductTypeIndex - 1].TypeName;
            if (ProductTypeIndex == 1)
            {
                ProductTypeName = "全部";
                GetGoodsList(null, Guid.Empty, 0);
                ProductTypeIndex = 0;
                return;
            }
            GetGoodsList(null, ProductTypeList[ProductTypeIndex - 1].Gid, 0);
            ProductTypeIndex--;
        }

        /// <summary>
        /// Handles a direct pick from the type list. The entry with an Empty Gid queries
        /// everything, and any other type filters to that type, both starting from page 0.
        /// ProductTypeIndex and ProductTypeName are left as they were.
        /// </summary>
        private void OnSelectPrTypeCommand(object parameter)
        {
            if (parameter == null)
            {
                return;
            }

            var selectedType = parameter as ProductTypeModel;
            SelectedProductTypeId = selectedType.Gid;
           if (selectedType.Gid == Guid.Empty)/*如果是全部就查询全部*/
            {
                GetGoodsList(null, Guid.Empty, 0);
              
            }
            else
            {               
                GetGoodsList(null, selectedType.Gid, 0);
            }
           
        }

        /// <summary>
        /// The parameterless override from BaseVModel does nothing; setup happens in the
        /// four-argument LoadData.
        /// </summary>
        public override void LoadData()
        {
        }


    }
}
