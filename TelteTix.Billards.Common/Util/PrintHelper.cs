using System;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 小票打印
    /// </summary>
    public static class PrintHelper
    {
        /// <summary>
        /// 打印商品小票
        /// </summary>
        public static void PrintDrinks(PrintModel model, SysSettingModel settings)
        {
            throw new NotImplementedException();
        }
    }
}
