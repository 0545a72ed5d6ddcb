/*
 * Builds and checks the .xls member import template. The sheet name is the prefix plus the current
 * MerchantID, which ties a template to one merchant. BuildEmptyExcel writes a header row under
 * that name, and SetSheetName re-stamps the first sheet of an existing file. VerificationMerid
 * checks the first sheet's name and header cells before an import. SheetName reads
 * CacheData.MerchantID on every call, so a change of merchant changes which files pass.
 */
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using TelteTix.Billards.Common.Cache;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 会员导入Excel模板
    /// </summary>
    public class NPOIHelper
    {
        /// <summary>
        /// 模板工作表名的前缀，其后为商户号
        /// </summary>
        public const string SheetPrefix = "会员导入_";

        /// <summary>
        /// 模板的列（OpenCardRecordBll.OpenImportFile 按此顺序读取）
        /// </summary>
        public static readonly string[] Columns = { "手机号", "姓名", "卡号", "余额", "赠送金额", "生日" };

        /// <summary>
        /// 本商户模板的工作表名
        /// </summary>
        public static string SheetName
        {
            // An empty MerchantID gives the bare prefix.
            get { return SheetPrefix + CacheData.MerchantID; }
        }

        /// <summary>
        /// 生成空白导入模板，返回文件路径
        /// </summary>
        public string BuildEmptyExcel()
        {
            try
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                // GetFolderPath returns "" when the Documents folder is not available, and the
                // temp folder is used instead.
                string path = Path.Combine(folder == "" ? Path.GetTempPath() : folder, "会员导入模板" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls");
                HSSFWorkbook workbook = new HSSFWorkbook();
                ISheet sheet = workbook.CreateSheet(SheetName);
                ICellStyle textStyle = workbook.CreateCellStyle();
                // The "@" text format keeps entries such as phone numbers and card numbers as
                // typed text, with leading zeros, instead of converting them to numbers.
                textStyle.DataFormat = workbook.CreateDataFormat().GetFormat("@");
                IRow header = sheet.CreateRow(0);
                for (int i = 0; i < Columns.Length; i++)
                {
                    header.CreateCell(i).SetCellValue(Columns[i]);
                    sheet.SetDefaultColumnStyle(i, textStyle);
                    // Width is counted in 1/256 of a character, so each column is 16 characters
                    // wide.
                    sheet.SetColumnWidth(i, 16 * 256);
                }
                using (FileStream stream = File.Create(path))
                {
                    workbook.Write(stream);
                }
                return path;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("NPOIHelper.BuildEmptyExcel", ex);
                // Errors are logged and "" is returned instead of a path, so callers must check
                // for it.
                return "";
            }
        }

        /// <summary>
        /// 把模板的工作表名设为本商户的标记
        /// </summary>
        public void SetSheetName(string path)
        {
            // The workbook is read fully into memory and its stream is closed before File.Create
            // truncates the same path; in the other order the file would be emptied before it was
            // read.
            HSSFWorkbook workbook;
            using (FileStream stream = File.OpenRead(path))
            {
                workbook = new HSSFWorkbook(stream);
            }
            // Only the first sheet is renamed.
            workbook.SetSheetName(0, SheetName);
            using (FileStream stream = File.Create(path))
            {
                workbook.Write(stream);
            }
        }

        /// <summary>
        /// 检查导入文件是否为本商户的模板
        /// </summary>
        public bool VerificationMerid(string path, out string msg)
        {
            ISheet sheet;
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    // Only the first sheet is checked. A file HSSF cannot parse, such as .xlsx,
                    // gets the cannot-read message.
                    sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("NPOIHelper.VerificationMerid", ex);
                msg = "无法读取该文件，请选择会员导入模板(.xls)！";
                return false;
            }
            // The checks run in order: a missing prefix means the file is not a template, a
            // different suffix means it belongs to another merchant, and only then is the header
            // checked.
            if (!sheet.SheetName.StartsWith(SheetPrefix))
            {
                msg = "该文件不是会员导入模板，请先下载模板！";
                return false;
            }
            if (sheet.SheetName != SheetName)
            {
                msg = "该模板不属于本商户，请重新下载模板！";
                return false;
            }
            IRow header = sheet.GetRow(0);
            for (int i = 0; i < Columns.Length; i++)
            {
                // A missing header row or cell counts as a mismatch. Cell text is trimmed, and
                // columns after the sixth are not checked.
                ICell cell = header == null ? null : header.GetCell(i);
                if (cell == null || cell.ToString().Trim() != Columns[i])
                {
                    msg = "模板格式不正确，请勿修改表头！";
                    return false;
                }
            }
            msg = "";
            return true;
        }
    }
}
