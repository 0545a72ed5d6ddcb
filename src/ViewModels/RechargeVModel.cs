/*
 * Drives a member-card recharge screen: the operator enters a phone number, validates it to look
 * up a stored card, picks a recharge package from a paged list, then either opens a new card or
 * tops up the existing one. ValidateCommand sets IsRecharge to 1 or 0 depending on whether a card
 * was found, and the view's open and recharge actions both go through OnOpenRechargeCommand. Both
 * paths build fresh card and recharge records from CardRecordModel and SelectedRecharges, save
 * them through OpenCardRecordBll, print a receipt and leave through ClosePage. The three-argument
 * LoadData must run first, since it supplies the NavHomeCommand that ClosePage executes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Common.Validates;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Api;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.PC.ViewModels;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Register;

namespace TelteTix.Billards.PC.ViewModels
{
	public class RechargeVModel : BaseVModel
	{
		private ObservableCollection<RechargeSettingModel> _listRecordModels;

		private RechargeSettingModel _selectedRecharges;

		/// <summary>
		/// Scratch card record rebuilt by SetOpenCard for each open or recharge; the save, import
		/// and print steps read it right after it is built.
		/// </summary>
		private OpenCardRecordModel _openCardRecordModel;

		/// <summary>
		/// Scratch recharge record rebuilt by SetRecharge; OpenCard links it to the new card by
		/// copying the card's OcrId before saving.
		/// </summary>
		private RechargeRecordModel _rechargeRecordModel;

		private BaseMultiPagerVModel _PagerVModel;

		private string _InputPhoneNum;

		/// <summary>
		/// Lookup state for the typed phone number: -1 not yet validated or invalid, 0 validated
		/// with no card found, 1 a card exists or was just opened.
		/// </summary>
		private int _IsRecharge = -1;

		private OpenCardRecordModel _CardRecordModel;

		private OpenCardRecordBll _openCardBll = new OpenCardRecordBll();

		private RelayCommand _MouseDownCommand;

		private RelayCommand _ValidateCommand;

		private RelayCommand _OpenRechargeCommand;

		private RelayCommand _NavhomeCommand;

		public ObservableCollection<RechargeSettingModel> ListRecordModels
		{
			get
			{
				return _listRecordModels;
			}
			set
			{
				_listRecordModels = value;
				OnPropertyChanged("ListRecordModels");
			}
		}

		/// <summary>
		/// No change notification is raised here; the highlighted list item comes from each item's
		/// IsRechargeSelected flag, set in OnMouseDownCommand.
		/// </summary>
		public RechargeSettingModel SelectedRecharges
		{
			get
			{
				return _selectedRecharges;
			}
			set
			{
				_selectedRecharges = value;
			}
		}

		public OpenCardRecordModel CardRecordModel
		{
			get
			{
				// Created on first read, so SetRecharge and SetOpenCard can read its fields before
				// any lookup has run and get default values.
				return _CardRecordModel ?? (_CardRecordModel = new OpenCardRecordModel());
			}
			set
			{
				_CardRecordModel = value;
				OnPropertyChanged("CardRecordModel");
			}
		}

		public string InputPhoneNum
		{
			get
			{
				// Reading the number has a side effect: when the current text fails the phone
				// check, IsRecharge drops back to -1, so an earlier lookup result does not survive
				// an edit to an invalid number.
				if (!CaptchaLibrary.IsboolPhones(_InputPhoneNum))
				{
					IsRecharge = -1;
				}
				return _InputPhoneNum;
			}
			set
			{
				_InputPhoneNum = value;
				OnPropertyChanged("InputPhoneNum");
			}
		}

		public int IsRecharge
		{
			get
			{
				return _IsRecharge;
			}
			set
			{
				_IsRecharge = value;
				OnPropertyChanged("IsRecharge");
			}
		}

		public BaseMultiPagerVModel PagerVModel
		{
			get
			{
				// The pager gets PageIndex as its callback, so page changes in the pager reload
				// the list through GetRechargeSource.
				return _PagerVModel ?? (_PagerVModel = new BaseMultiPagerVModel(PageIndex));
			}
			set
			{
				_PagerVModel = value;
			}
		}

		public RelayCommand MouseDownCommand
		{
			get
			{
				return _MouseDownCommand ?? (_MouseDownCommand = new RelayCommand(OnMouseDownCommand));
			}
		}

		public RelayCommand ValidateCommand
		{
			get
			{
				return _ValidateCommand ?? (_ValidateCommand = new RelayCommand(OnValidateCommand));
			}
		}

		/// <summary>
		/// Set by the three-argument LoadData along with NavHomeCommand; ClosePage depends on
		/// NavHomeCommand being set.
		/// </summary>
		public RelayCommand BackHomeCommand { get; set; }

		public RelayCommand NavHomeCommand { get; set; }

		public RelayCommand OpenRechargeCommand
		{
			get
			{
				return _OpenRechargeCommand ?? (_OpenRechargeCommand = new RelayCommand(OnOpenRechargeCommand));
			}
		}

		public RelayCommand NavhomeCommand
		{
			get
			{
				// Distinct from NavHomeCommand: this wraps ClosePage, which in turn executes
				// NavHomeCommand with a fixed navigation id.
				return _NavhomeCommand ?? (_NavhomeCommand = new RelayCommand(ClosePage));
			}
		}

		public RechargeVModel()
		{
		}

		/// <summary>
		/// Resets the screen for a new session. The phone number is written to its field directly,
		/// so no change notification is raised for it.
		/// </summary>
		public void LoadData(RelayCommand _navCommand, int wintype, RelayCommand relayCommand)
		{
			BackHomeCommand = relayCommand;
			NavHomeCommand = _navCommand;
			IsRecharge = -1;
			_InputPhoneNum = "";
			SelectedRecharges = null;
			PagerVModel.PageIndex = 0;
		}

		/// <summary>
		/// Loads one page of recharge packages for the current merchant using the pager's own size
		/// and index. It stores the total count so the pager can compute pages, then numbers rows
		/// from the page offset: with PageSize 10 and PageIndex 2 the offset is 20.
		/// </summary>
		private void GetRechargeSource()
		{
			int recordCount = 0;
			int pageSize = PagerVModel.PageSize;
			int pageIndex = PagerVModel.PageIndex;
			ListRecordModels = new ObservableCollection<RechargeSettingModel>(new RechargeSettingBll().GetRechargeSettingByMerId(MerchantBll.MerModel.MerNumber.Value, pageSize, pageIndex, out recordCount));
			PagerVModel.PageDataCount = recordCount;
			this.AddRowNumbers(ListRecordModels, PagerVModel.PageSize * PagerVModel.PageIndex);
		}

		/// <summary>
		/// Pager callback; the dictionary must hold both "PageSize" and "PageIndex" keys or the
		/// indexer throws KeyNotFoundException. The reload reads the values back from PagerVModel.
		/// </summary>
		private void PageIndex(object para)
		{
			Dictionary<string, int> dictionary = (Dictionary<string, int>)para;
			int pageSize = dictionary["PageSize"];
			int pageIndex = dictionary["PageIndex"];
			GetRechargeSource();
		}

		/// <summary>
		/// Single selection: every item is cleared, the one whose ResId matches the clicked item is
		/// set, and that item becomes SelectedRecharges. ForAll runs the per-item writes in
		/// parallel, and each item is written only by its own call; items sharing a ResId would all
		/// be marked.
		/// </summary>
		private void OnMouseDownCommand(object parameter)
		{
			RechargeSettingModel model = parameter as RechargeSettingModel;
			Guid resId = model.ResId;
			ListRecordModels.AsParallel().ForAll(delegate(RechargeSettingModel x)
			{
				x.IsRechargeSelected = false;
				if (x.ResId == resId)
				{
					x.IsRechargeSelected = true;
				}
			});
			SelectedRecharges = model;
		}

		/// <summary>
		/// A non-null parameter stops validation at once; OpenCard calls this with null after an
		/// import to refresh the lookup.
		/// </summary>
		private void OnValidateCommand(object ErrorPara)
		{
			if (ErrorPara != null)
			{
				return;
			}
			if (string.IsNullOrEmpty(InputPhoneNum))
			{
				Messages.ShowMessage("请输入手机号！");
			}
			else if (!CaptchaLibrary.IsboolPhones(InputPhoneNum))
			{
				Messages.ShowMessage("输入手机号不正确!");
			}
			else
			{
				// Replaces CardRecordModel with the stored card for this phone; a card counts as
				// existing when its OcrId is not Guid.Empty, giving IsRecharge 1, else 0.
				CardRecordModel = _openCardBll.IsExitCardByPhone(InputPhoneNum, Convert.ToInt32(CacheData.MerchantID));
				IsRecharge = ((CardRecordModel.OcrId != Guid.Empty) ? 1 : 0);
			}
		}

		/// <summary>
		/// Dispatches on the parameter text: "open" runs OpenCard, and "recharge" runs Recharge
		/// only once a package is selected. Opening may proceed with no package.
		/// </summary>
		private void OnOpenRechargeCommand(object parameter)
		{
			if (SelectedRecharges == null && parameter.ToString() == "recharge")
			{
				Messages.ShowMessage("请选择充值选项！");
				return;
			}
			if (parameter.ToString() == "open")
			{
				OpenCard();
			}
			if (parameter.ToString() == "recharge")
			{
				Recharge();
			}
		}

		/// <summary>
		/// Opens a card after a chain of gates: network, confirmation when a package is picked, no
		/// stored card for the phone, a name of at most 8 characters, and an invitation code. The
		/// remote member lookup then picks one of three outcomes.
		/// </summary>
		private async void OpenCard()
		{
			if (!InternetState.IsConnectedInternet())
			{
				Messages.ShowMessage("网络异常，暂时无法进行开卡充值！");
				return;
			}
			if (SelectedRecharges != null && !Messages.ShowMessageDialog($"确定要为号码 {InputPhoneNum}开卡并充值 {SelectedRecharges.RechargeAmount}元?"))
			{
				return;
			}
			// Looks the phone up again by merchant id right before opening; a stored card with a
			// phone number blocks a second opening.
			OpenCardRecordModel existingCard = _openCardBll.IsExitCardByPhone(InputPhoneNum, CacheData.MerID);
			if (existingCard != null && existingCard.PhoneNum != null)
			{
				Messages.ShowMessage("此手机号已开过卡了,不能再开通!");
				return;
			}
			if ((CardRecordModel.Name ?? "").Length > 8)
			{
				Messages.ShowMessage("姓名不能超过8位！");
				return;
			}
			if (!(await VerificationInvited()))
			{
				return;
			}
			// A non-"0" code with no data shows the server's msg or a fallback text; code "0" with
			// null data imports a locally built card; any other response carries member data that
			// is merged into the card and saved with its recharge record.
			O2OResultModel tshUserInfo = await O2OConnect.GetTshUserInfo(InputPhoneNum);
			if (tshUserInfo.code != "0" && (tshUserInfo.data == null || string.IsNullOrEmpty(tshUserInfo.data.ToString())))
			{
				string errorMessage = "验证错误,请重试或者查看网络是否连接！";
				if (tshUserInfo != null && !string.IsNullOrEmpty(tshUserInfo.msg))
				{
					errorMessage = tshUserInfo.msg;
				}
				Messages.ShowMessage(errorMessage);
			}
			else if (tshUserInfo.code == "0" && tshUserInfo.data == null)
			{
				List<OpenCardRecordModel> list = new List<OpenCardRecordModel>();
				SetOpenCard(null);
				list.Add(_openCardRecordModel);
				string message = "";
				// The import runs on a thread-pool thread; MemberImport's out message is added to
				// the failure text when it is not empty.
				if (await Task.Run(() => _openCardBll.MemberImport(list, TerminalType.Yd, out message)))
				{
					if (_openCardRecordModel.CardBalance == 0.0)
					{
						Messages.ShowMessage("开卡成功！");
					}
					else
					{
						Messages.ShowMessage("开卡并充值成功！");
					}
					// Re-runs the lookup so CardRecordModel holds the stored card before the
					// receipt prints from it.
					OnValidateCommand(null);
					PrintReFill(CardRecordModel);
					ClosePage();
				}
				else
				{
					string failMessage = "开卡失败!";
					if (!string.IsNullOrEmpty(message))
					{
						failMessage = $"开卡失败,{message}！";
					}
					Messages.ShowMessage(failMessage);
				}
			}
			else
			{
				// Both builders read the current CardRecordModel and SelectedRecharges;
				// SetOpenCard then overlays card number, name and birthday from the remote data.
				SetRecharge();
				SetOpenCard(tshUserInfo);
				if (string.IsNullOrEmpty(_openCardRecordModel.PhoneNum))
				{
					Messages.ShowMessage("开卡信息创建失败，请联系管理员!");
				}
				else
				{
					if (Guid.Empty == _openCardRecordModel.OcrId)
					{
						_openCardRecordModel.OcrId = Guid.NewGuid();
					}
					// Gives the recharge record the card's id so both saved rows share one OcrId.
					_rechargeRecordModel.OcrId = _openCardRecordModel.OcrId;
					bool added = _openCardBll.Add(_openCardRecordModel, _rechargeRecordModel);
					// A zero resulting balance prints an opening receipt; any other balance prints
					// a refill receipt and clears the package selection.
					if (_openCardRecordModel.CardBalance == 0.0 && added)
					{
						CardRecordModel = _openCardRecordModel;
						IsRecharge = 1;
						Messages.ShowMessage("开卡成功!");
						PrintOpen(CardRecordModel);
						ClosePage();
					}
					else if (added)
					{
						CardRecordModel = _openCardRecordModel;
						IsRecharge = 1;
						SelectedRecharges.IsRechargeSelected = false;
						Messages.ShowMessage("开卡并充值成功!");
						PrintReFill(CardRecordModel);
						SelectedRecharges = null;
						ClosePage();
					}
					else
					{
						Messages.ShowMessage("开卡失败!");
					}
				}
			}
		}

		/// <summary>
		/// Tops up an existing card after confirmation. Both records are rebuilt from the current
		/// card and package, and the recharge record is stamped with the current time and terminal
		/// 1. AddRechargeRecord then saves them together, and any exception is logged rather than
		/// shown.
		/// </summary>
		private void Recharge()
		{
			try
			{
				if (!Messages.ShowMessageDialog($"确定要为号码 {InputPhoneNum}充值 {SelectedRecharges.RechargeAmount}元?"))
				{
					return;
				}
				SetRecharge();
				SetOpenCard(null);
				_rechargeRecordModel.CreatedOn = CacheData.StampToDateTime();
				_rechargeRecordModel.RechargeTerminal = 1;
				// The network check comes after the records are built; nothing is saved while
				// offline.
				if (!InternetState.IsConnectedInternet())
				{
					Messages.ShowMessage("网络异常，暂时无法进行充值！");
					return;
				}
				bool added = _openCardBll.AddRechargeRecord(_rechargeRecordModel, _openCardRecordModel);
				if (added)
				{
					PrintReFill(_openCardRecordModel);
					Messages.ShowMessage("充值成功!");
					SelectedRecharges.IsRechargeSelected = false;
					SelectedRecharges = null;
					IsRecharge = 1;
					ClosePage();
				}
				else
				{
					Messages.ShowMessage("充值失败!");
				}
			}
			catch (Exception ex)
			{
				LogHelper.ErrorLog("RechargeVModel->Recharge", ex, true);
			}
		}

		/// <summary>
		/// Builds the recharge record from CardRecordModel plus the selected package. Example: a
		/// 100 package with 20 donated, on a card holding 50 with 10 donated so far, gives
		/// RecBalance 150 (passed through Plug.DoubleFormatDount) and DonateBalance 30. With no
		/// package the money fields are 0 and both balances stay at the card's values.
		/// </summary>
		private void SetRecharge()
		{
			_rechargeRecordModel = new RechargeRecordModel();
			_rechargeRecordModel.OcrId = CardRecordModel.OcrId;
			_rechargeRecordModel.Name = CardRecordModel.Name;
			_rechargeRecordModel.PhoneNum = CardRecordModel.PhoneNum;
			_rechargeRecordModel.CardNum = CardRecordModel.CardNum;
			_rechargeRecordModel.RechargeMoney = ((SelectedRecharges != null) ? SelectedRecharges.RechargeAmount : ((double?)0.0));
			_rechargeRecordModel.DonateMoney = ((SelectedRecharges != null) ? SelectedRecharges.DonateAmount : ((double?)0.0));
			_rechargeRecordModel.DonateTeBi = 0;
			_rechargeRecordModel.RecId = Guid.NewGuid();
			_rechargeRecordModel.TranNo = Cache.TranNo;
			_rechargeRecordModel.DonateBalance = ((SelectedRecharges != null) ? (SelectedRecharges.DonateAmount + CardRecordModel.TotalDonateMoney) : CardRecordModel.TotalDonateMoney);
			_rechargeRecordModel.CreatedBy = CacheData.UserInfo.UserName;
			_rechargeRecordModel.RecBalance = ((SelectedRecharges != null) ? Plug.DoubleFormatDount((double)SelectedRecharges.RechargeAmount + Plug.DoubleFormatDount(CardRecordModel.CardBalance ?? 0.0)) : Plug.DoubleFormatDount(CardRecordModel.CardBalance ?? 0.0));
			_rechargeRecordModel.CreatedOn = CacheData.StampToDateTime();
		}

		/// <summary>
		/// Builds a new card record for the typed phone. Remote data, when given, supplies card
		/// number, user name and birthday. Otherwise the card number and name come from
		/// CardRecordModel, with a fixed placeholder name when both are empty. Balance and donated
		/// totals use the same sums as SetRecharge.
		/// </summary>
		private void SetOpenCard(O2OResultModel result)
		{
			string memberCardNo = "";
			string userName = "";
			string birthday = "";
			if (result != null)
			{
				var json = JsonHelper.JsonLinq(result.data.ToString());
				memberCardNo = json["memberCardNo"].ToString();
				userName = json["userName"].ToString();
				json["phoneMob"].ToString();
				birthday = json["birthday"].ToString();
			}
			_openCardRecordModel = new OpenCardRecordModel();
			_openCardRecordModel.PhoneNum = InputPhoneNum;
			_openCardRecordModel.CardNum = (string.IsNullOrEmpty(memberCardNo) ? CardRecordModel.CardNum : memberCardNo);
			if (string.IsNullOrEmpty(CardRecordModel.Name))
			{
				_openCardRecordModel.Name = (string.IsNullOrEmpty(userName) ? "无名" : userName);
			}
			else
			{
				_openCardRecordModel.Name = CardRecordModel.Name;
			}
			_openCardRecordModel.CardBalance = ((SelectedRecharges != null) ? Plug.DoubleFormatDount((double)SelectedRecharges.RechargeAmount + Plug.DoubleFormatDount(CardRecordModel.CardBalance ?? 0.0)) : Plug.DoubleFormatDount(CardRecordModel.CardBalance ?? 0.0));
			_openCardRecordModel.TotalDonateMoney = ((SelectedRecharges != null) ? (SelectedRecharges.DonateAmount + CardRecordModel.TotalDonateMoney) : CardRecordModel.TotalDonateMoney);
			_openCardRecordModel.MerId = CacheData.MerID;
			_openCardRecordModel.OpenCardTerminal = 1;
			_openCardRecordModel.DredgeStatus = 1;
			_openCardRecordModel.TranNo = CacheData.TranNo;
			_openCardRecordModel.CreatedOn = CacheData.StampToDateTime();
			_openCardRecordModel.ModifiedOn = CacheData.StampToDateTime();
			_openCardRecordModel.CreatedBy = Cache.UserInfo.UserName;
			_openCardRecordModel.OcrId = CardRecordModel.OcrId;
			// Keeps the existing card id when there is one, so the card's recharge records stay
			// linked; a new card gets a fresh Guid.
			if (_openCardRecordModel.OcrId == Guid.Empty)
			{
				_openCardRecordModel.OcrId = Guid.NewGuid();
			}
			if (!string.IsNullOrEmpty(birthday))
			{
				// Convert.ToDateTime throws on text it cannot parse.
				_openCardRecordModel.Birthday = Convert.ToDateTime(birthday);
			}
		}

		/// <summary>
		/// Prints a refill receipt from the card's balances and the selected package amounts, or 0
		/// when no package is selected. Exceptions are logged here, so a print failure does not
		/// stop the caller's flow.
		/// </summary>
		private void PrintReFill(OpenCardRecordModel card)
		{
			try
			{
				ExtendRechargeRecordModel extendRechargeRecordModel = new ExtendRechargeRecordModel();
				extendRechargeRecordModel.PhoneNum = card.PhoneNum;
				extendRechargeRecordModel.DonateMoney = ((SelectedRecharges == null) ? 0.0 : SelectedRecharges.DonateAmount);
				extendRechargeRecordModel.RechargeTerminal = 1;
				extendRechargeRecordModel.RecBalance = card.CardBalance;
				extendRechargeRecordModel.TotalDonateMoney = card.TotalDonateMoney;
				extendRechargeRecordModel.RechargeMoney = ((SelectedRecharges == null) ? 0.0 : SelectedRecharges.RechargeAmount);
				extendRechargeRecordModel.CreatedBy = card.CreatedBy;
				// Uses the card's creation time unless it is missing or DateTime.MinValue, in
				// which case the current stamp time is used.
				extendRechargeRecordModel.CreatedOn = ((card.CreatedOn.HasValue && card.CreatedOn != DateTime.MinValue) ? card.CreatedOn : CacheData.StampToDateTime());
				new PrintBll().PrintRefill(extendRechargeRecordModel);
			}
			catch (Exception ex)
			{
				LogHelper.ErrorLog("RechargeVModel->PrintReFill", ex, true);
			}
		}

		/// <summary>
		/// Fills the same receipt fields as PrintReFill but sends them to the opening-receipt print
		/// call.
		/// </summary>
		private void PrintOpen(OpenCardRecordModel card)
		{
			try
			{
				ExtendRechargeRecordModel extendRechargeRecordModel = new ExtendRechargeRecordModel();
				extendRechargeRecordModel.PhoneNum = card.PhoneNum;
				extendRechargeRecordModel.DonateMoney = ((SelectedRecharges == null) ? 0.0 : SelectedRecharges.DonateAmount);
				extendRechargeRecordModel.RechargeTerminal = 1;
				extendRechargeRecordModel.RecBalance = card.CardBalance;
				extendRechargeRecordModel.TotalDonateMoney = card.TotalDonateMoney;
				extendRechargeRecordModel.RechargeMoney = ((SelectedRecharges == null) ? 0.0 : SelectedRecharges.RechargeAmount);
				extendRechargeRecordModel.CreatedBy = card.CreatedBy;
				extendRechargeRecordModel.CreatedOn = ((card.CreatedOn.HasValue && card.CreatedOn != DateTime.MinValue) ? card.CreatedOn : CacheData.StampToDateTime());
				new PrintBll().PrintOpen(extendRechargeRecordModel);
			}
			catch (Exception ex)
			{
				LogHelper.ErrorLog("RechargeVModel->PrintOpen", ex, true);
			}
		}

		/// <summary>
		/// Leaves the screen by executing the host's NavHomeCommand with navid "H001001". If the
		/// three-argument LoadData has not supplied that command, this throws
		/// NullReferenceException.
		/// </summary>
		private void ClosePage()
		{
			NavHomeCommand.Execute(new Dictionary<string, object>
			{
				["navid"] = "H001001"
			});
		}

		/// <summary>
		/// The parameterless override does nothing; state is reset through the three-argument
		/// LoadData.
		/// </summary>
		public override void LoadData()
		{
		}

		/// <summary>
		/// Returns true only when an invitation code ends up cached. A missing code is fetched from
		/// the server first; if it is still absent, the modal InvitedCodeView opens, and the cache
		/// is checked again after it closes.
		/// </summary>
		private async Task<bool> VerificationInvited()
		{
			try
			{
				bool hasInvitedCode = true;
				if (string.IsNullOrEmpty(CacheData.InvitedCode) && !(await MerchantBll.GetInvitedCode()))
				{
					hasInvitedCode = false;
				}
				if (!hasInvitedCode || string.IsNullOrEmpty(CacheData.InvitedCode))
				{
					OpenInvitedFrom();
				}
				return !string.IsNullOrEmpty(CacheData.InvitedCode);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Shows InvitedCodeView modally with IsInvitedCode set, blocking until the dialog closes.
		/// </summary>
		private void OpenInvitedFrom()
		{
			new InvitedCodeView
			{
				IsInvitedCode = true
			}.ShowDialog();
		}
	}
}
