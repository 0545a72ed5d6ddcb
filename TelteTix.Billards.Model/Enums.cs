namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 开台方式（订单 OpenTableType）：1 时租，2 套餐，3 练球
    /// </summary>
    public enum OpenTableTypeTemp
    {
        时租开台 = 1,
        套餐开台 = 2,
        练球开台 = 3,
        HalfHour = 4,
        TimeNormal = 1,
        TimeLeisure = 2,
        TimeHoliday = 3
    }

    /// <summary>
    /// 订单开台类型（套餐、练球）
    /// </summary>
    public enum OpenTableType
    {
        OpenMeal = 2,
        OpenProduct = 3
    }

    /// <summary>
    /// 球台状态（BallTablesModel.Status）：1 空闲；使用中按开台方式为 时租 2、套餐 7、练球 6，
    /// 与 TableStatusManagement.ReturnTableStatus 一致
    /// </summary>
    public enum TableStatus
    {
        STATUS_FREE = 1,
        TimeNormalTable = 2,
        SettlementInProgress = 2,
        TimeLeisureTable = 7,
        GroupSettlement = 7,
        TimeHolidayTable = 6,
        WholeDay = 6
    }

    /// <summary>
    /// 球台下架状态
    /// </summary>
    public enum BallStatus
    {
        Standby = 3
    }

    /// <summary>
    /// 提醒类型（NotifiesModel.TypeId，0..8 为界面显示的类型，12 为套餐开台定时）及提醒状态变更
    /// </summary>
    public enum NotifyType
    {
        定时 = 0,
        预约 = 1,
        定时到期提醒 = 8,
        启动台桌 = 9,
        挂起台桌 = 10,
        ChuLi = 11,
        NOTIFY_TIMING_TIME = 13,
        开台到期提醒 = 14
    }

    /// <summary>
    /// 操作终端
    /// </summary>
    public enum TerminalType
    {
        PC = 0,
        收银前台 = 1,
        Yd = 2
    }

    /// <summary>
    /// 顾客类型（订单 CustomerType）
    /// </summary>
    public enum CustomerType
    {
        GeneralCustomers = 1,
        MemberPrice = 2,
        AdvancedMember = 3,
        Retails = 4
    }

    /// <summary>
    /// 合台主订单角色（ExtendOrdersModel.MergeRole）
    /// </summary>
    public enum BallMergeRole
    {
        Parent = 2
    }

    /// <summary>
    /// 合台角色：Party1 为已并入其它订单的订单
    /// </summary>
    public enum MergeRole
    {
        Party1 = 1
    }

    /// <summary>
    /// 散单订单状态
    /// </summary>
    public enum WHS_Status
    {
        Saled = 1
    }
}
