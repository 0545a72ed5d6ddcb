using System;

namespace TelteTix.Billards.PC.ViewModels.SubViewModels
{
    /// <summary>
    /// Static hooks that other views assign. Invoking one while it is still unassigned throws.
    /// </summary>
    public class GengDuoVModel
    {
        /// <summary>
        /// 交班记录页面打开后执行的委托
        /// </summary>
        public static Action<object> OpenJiaoBanViewAction;
        /// <summary>
        /// 关于视图打开后要执行的委托
        /// </summary>
        public static Action OpenAboutViewAction;
        /// <summary>
        /// 联系我们页面打开后执行的委托
        /// </summary>
        public static Action LambControlAction;
        /// <summary>
        /// 数据同步
        /// </summary>
        public static Action DataSynchronousAction;
    }
}
