using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Status of a table in use, by the way it was opened.
    /// </summary>
    public static class TableStatusManagement
    {
        public static int ReturnTableStatus(OpenTableTypeTemp openType)
        {
            switch (openType)
            {
                case OpenTableTypeTemp.套餐开台:
                    return (int)TableStatus.GroupSettlement;
                case OpenTableTypeTemp.练球开台:
                    return (int)TableStatus.WholeDay;
                default:
                    return (int)TableStatus.SettlementInProgress;
            }
        }
    }
}
