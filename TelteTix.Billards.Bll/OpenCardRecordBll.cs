using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Common.Validates;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Member cards: look-up, opening, recharge and import.
    /// </summary>
    public class OpenCardRecordBll
    {
        public int ImportTotal { get; private set; }

        public int FailTotal { get; private set; }

        /// <summary>
        /// The merchant's card of that phone number, or null.
        /// </summary>
        public OpenCardRecordModel IsExitCardByPhone(string phone, int merId)
        {
            DataStore.Table<OpenCardRecordModel>().EnsureIndex(c => c.PhoneNum);
            return DataStore.Table<OpenCardRecordModel>().Find(c => c.PhoneNum == phone).FirstOrDefault(c => c.MerId == merId);
        }

        /// <summary>
        /// Looks up the member card of this phone for paying: 0 found (card filled in), 1 no answer from the
        /// platform, 2 coupon balance not given, 3 fewer coupons than couponsNeeded, 4 no card for this phone.
        /// The platform is asked only when coupons are needed; on failure card is left as it was.
        /// </summary>
        public int ValidateMobilenumber(ref OpenCardRecordModel card, string mobile, int merId, int couponsNeeded)
        {
            OpenCardRecordModel found = DataStore.Table<OpenCardRecordModel>().FindOne(c => c.PhoneNum == mobile && c.MerId == merId);
            if (found == null)
            {
                return 4;
            }
            if (couponsNeeded > 0)
            {
                TelteTix.Billards.Model.Api.TyResultModel result = TelteTix.Billards.Common.Util.ApiHelper.Post("GetTshTeBi", new { CardNum = found.CardNum, MerchantID = merId });
                if (result == null)
                {
                    return 1;
                }
                int coupons;
                if (result.code != "0" || result.data == null || !int.TryParse(result.data.ToString(), out coupons))
                {
                    return 2;
                }
                if (coupons < couponsNeeded)
                {
                    return 3;
                }
            }
            card = found;
            return 0;
        }

        /// <summary>
        /// One page (zero-based) of the current merchant's cards, newest first, filtered by a part of the phone
        /// number ("" = all); total is the number of matching cards.
        /// </summary>
        public List<OpenCardRecordModel> GetCardListPager(string phone, int pageSize, int pageIndex, ref int total)
        {
            int merId = CacheData.MerID;
            List<OpenCardRecordModel> list = DataStore.Table<OpenCardRecordModel>().FindAll()
                .Where(c => c.MerId == merId && (string.IsNullOrEmpty(phone) || (c.PhoneNum ?? "").Contains(phone)))
                .OrderByDescending(c => c.CreatedOn).ToList();
            total = list.Count;
            return list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
        }

        /// <summary>
        /// Stores a new card with its opening recharge record, which takes the card's id, phone, card number and
        /// name; false when the phone has a card already.
        /// </summary>
        public bool Add(OpenCardRecordModel card, RechargeRecordModel record)
        {
            if (IsExitCardByPhone(card.PhoneNum, card.MerId ?? CacheData.MerID) != null)
            {
                return false;
            }
            return DataStore.InTransaction("OpenCardRecordBll.Add", () =>
            {
                DataStore.Table<OpenCardRecordModel>().Insert(card);
                record.OcrId = card.OcrId;
                record.PhoneNum = card.PhoneNum;
                record.CardNum = card.CardNum;
                record.Name = card.Name;
                DataStore.Table<RechargeRecordModel>().Insert(record);
                return true;
            });
        }

        /// <summary>
        /// Takes amount off the card of this phone: from its principal first, then from its donated money (the
        /// split of CacheData.CheckCardPay); false when there is no such card or its balance is too small.
        /// </summary>
        internal static bool DebitCard(string phone, double amount)
        {
            if (amount <= 0)
            {
                return true;
            }
            OpenCardRecordModel card = DataStore.Table<OpenCardRecordModel>().FindOne(c => c.PhoneNum == phone);
            if (card == null || Math.Round((card.CardBalance ?? 0) + card.TotalDonateMoney - amount, 2) < 0)
            {
                return false;
            }
            double principal = Math.Min(Math.Max(card.CardBalance ?? 0, 0), amount);
            card.CardBalance = Math.Round((card.CardBalance ?? 0) - principal, 2);
            card.TotalDonateMoney = Math.Round(card.TotalDonateMoney - (amount - principal), 2);
            card.ModifiedOn = CacheData.StampToDateTime();
            return DataStore.Table<OpenCardRecordModel>().Update(card);
        }

        /// <summary>
        /// Stores a top-up and sets the card's balance and donation from card; the card keeps its opening fields.
        /// </summary>
        public bool AddRechargeRecord(RechargeRecordModel record, OpenCardRecordModel card)
        {
            OpenCardRecordModel stored = DataStore.Table<OpenCardRecordModel>().FindById(card.OcrId);
            if (stored == null)
            {
                return false;
            }
            stored.CardBalance = card.CardBalance;
            stored.TotalDonateMoney = card.TotalDonateMoney;
            stored.ModifiedOn = CacheData.StampToDateTime();
            return DataStore.InTransaction("OpenCardRecordBll.AddRechargeRecord", () =>
            {
                DataStore.Table<RechargeRecordModel>().Insert(record);
                DataStore.Table<OpenCardRecordModel>().Update(stored);
                return true;
            });
        }

        /// <summary>
        /// Opens the cards: each is stored, and a balance or donation it carries is stored as its opening
        /// recharge record. False with a message when a phone has a card already or the store fails.
        /// </summary>
        public bool MemberImport(List<OpenCardRecordModel> cards, TerminalType terminal, out string message)
        {
            message = "";
            HashSet<string> phones = new HashSet<string>();
            foreach (OpenCardRecordModel card in cards)
            {
                card.MerId = card.MerId ?? CacheData.MerID;
                if (!phones.Add(card.PhoneNum) || IsExitCardByPhone(card.PhoneNum, card.MerId.Value) != null)
                {
                    message = "手机号" + card.PhoneNum + "已开过卡";
                    return false;
                }
            }
            foreach (OpenCardRecordModel card in cards)
            {
                if (!RegisterPlatformMember(card, terminal, out message))
                {
                    return false;
                }
            }
            DateTime now = CacheData.StampToDateTime();
            bool saved = DataStore.InTransaction("OpenCardRecordBll.MemberImport", () =>
            {
                foreach (OpenCardRecordModel card in cards)
                {
                    card.OcrId = card.OcrId == Guid.Empty ? Guid.NewGuid() : card.OcrId;
                    card.CardBalance = Plug.DoubleFormatDount(card.CardBalance ?? 0.0);
                    card.CreatedOn = card.CreatedOn ?? now;
                    card.ModifiedOn = card.ModifiedOn ?? now;
                    card.CreatedBy = card.CreatedBy ?? CacheData.UserInfo?.UserName;
                    DataStore.Table<OpenCardRecordModel>().Insert(card);
                    if (card.CardBalance > 0 || card.TotalDonateMoney > 0)
                    {
                        DataStore.Table<RechargeRecordModel>().Insert(new RechargeRecordModel
                        {
                            RecId = Guid.NewGuid(),
                            OcrId = card.OcrId,
                            Name = card.Name,
                            PhoneNum = card.PhoneNum,
                            CardNum = card.CardNum,
                            RechargeMoney = card.CardBalance,
                            DonateMoney = card.TotalDonateMoney,
                            DonateBalance = card.TotalDonateMoney,
                            RecBalance = card.CardBalance,
                            RechargeTerminal = 1,
                            TranNo = card.TranNo,
                            CreatedBy = card.CreatedBy,
                            CreatedOn = card.CreatedOn,
                            ModifiedOn = card.ModifiedOn
                        });
                    }
                }
                return true;
            });
            if (!saved)
            {
                message = "会员卡保存失败";
            }
            return saved;
        }

        /// <summary>
        /// Imports the rows of a member sheet (the columns of NPOIHelper.Columns) one by one as MemberImport
        /// does; ImportTotal counts the cards opened, FailTotal the rows that are invalid or whose phone has a
        /// card. False with a message only when the file cannot be read.
        /// </summary>
        public bool OpenImportFile(string path, out string message)
        {
            ImportTotal = 0;
            FailTotal = 0;
            ISheet sheet;
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("OpenCardRecordBll.OpenImportFile", ex);
                message = "无法读取导入文件";
                return false;
            }
            List<IRow> rows = new List<IRow>();
            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                if (row != null && row.Cells.Any(c => CellText(c) != ""))
                {
                    rows.Add(row);
                }
            }
            for (int i = 0; i < rows.Count; i++)
            {
                OpenCardRecordModel card = ReadCard(rows[i]);
                string msg;
                if (card != null && MemberImport(new List<OpenCardRecordModel> { card }, TerminalType.PC, out msg))
                {
                    ImportTotal++;
                }
                else
                {
                    FailTotal++;
                }
                CacheData.ProgressMsgAction?.Invoke(i + 1, rows.Count);
            }
            message = "";
            return true;
        }

        /// <summary>
        /// The card of a sheet row, or null when its phone, name, amounts or birthday are not valid.
        /// </summary>
        private static OpenCardRecordModel ReadCard(IRow row)
        {
            string[] cells = Enumerable.Range(0, NPOIHelper.Columns.Length).Select(i => CellText(row.GetCell(i))).ToArray();
            double balance = 0.0;
            double donate = 0.0;
            DateTime birthday = DateTime.MinValue;
            if (!CaptchaLibrary.IsboolPhones(cells[0]) || cells[1].Length > 8
                || (cells[3] != "" && (!double.TryParse(cells[3], NumberStyles.Float, CultureInfo.InvariantCulture, out balance) || balance < 0))
                || (cells[4] != "" && (!double.TryParse(cells[4], NumberStyles.Float, CultureInfo.InvariantCulture, out donate) || donate < 0))
                || (cells[5] != "" && !DateTime.TryParse(cells[5], out birthday)))
            {
                return null;
            }
            return new OpenCardRecordModel
            {
                PhoneNum = cells[0],
                Name = cells[1] == "" ? "无名" : cells[1],
                CardNum = cells[2],
                CardBalance = balance,
                TotalDonateMoney = Plug.DoubleFormatDount(donate),
                Birthday = cells[5] == "" ? (DateTime?)null : birthday,
                MerId = CacheData.MerID,
                OpenCardTerminal = 1,
                DredgeStatus = 1
            };
        }

        private static string CellText(ICell cell)
        {
            if (cell == null)
            {
                return "";
            }
            if (cell.CellType == CellType.Numeric)
            {
                return DateUtil.IsCellDateFormatted(cell) ? cell.DateCellValue.Value.ToString("yyyy-MM-dd") : cell.NumericCellValue.ToString(CultureInfo.InvariantCulture);
            }
            return cell.ToString().Trim();
        }

        /// <summary>
        /// The platform part of MemberImport: registers the card's member on the platform; skipped (true) when offline,
        /// false with the platform's reason when it refuses.
        /// </summary>
        private bool RegisterPlatformMember(OpenCardRecordModel card, TerminalType terminal, out string message)
        {
            Model.Api.TyResultModel result = Common.Util.ApiHelper.Post("AddMember", new
            {
                merId = Common.Cache.CacheData.MerID,
                terminal = (int)terminal,
                card.PhoneNum,
                card.CardNum,
                card.Name,
                card.Birthday,
                card.CardBalance,
                card.TotalDonateMoney
            });
            message = result == null ? "" : result.msg;
            return result == null || result.code == "0";
        }
    }
}
