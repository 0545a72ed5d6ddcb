using System;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 会员导入Excel模板
    /// </summary>
    public class NPOIHelper
    {
        /// <summary>
        /// 生成空白导入模板，返回文件路径
        /// </summary>
        public string BuildEmptyExcel()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 把模板的工作表名设为本商户的标记
        /// </summary>
        public void SetSheetName(string path)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 检查导入文件是否为本商户的模板
        /// </summary>
        public bool VerificationMerid(string path, out string msg)
        {
            throw new NotImplementedException();
        }
    }
}
