using System;
using System.Collections.Generic;

namespace DALMELIO.Model.Data
{
    /// <summary>
    /// 时间条件类型
    /// </summary>
    public enum DateUnitTypes
    {
        不指定,
        单天,
        每周
    }

    /// <summary>
    /// 时间条件
    /// </summary>
    public class MDateTimeAssist
    {
        public MDateTimeAssist()
        {
            this.OneDayA = new MOneDay();
            this.WeekDayA = new MWeekDay();
        }

        /// <summary>
        /// 时间条件类型
        /// </summary>
        public DateUnitTypes DateUnitType { get; set; }

        /// <summary>
        /// 开始时间（如 08:00:00）
        /// </summary>
        public string BeginTime { get; set; }

        /// <summary>
        /// 结束时间（如 18:00:00）
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// 单天条件
        /// </summary>
        public MOneDay OneDayA { get; set; }

        /// <summary>
        /// 每周条件
        /// </summary>
        public MWeekDay WeekDayA { get; set; }
    }

    /// <summary>
    /// 单天条件
    /// </summary>
    public class MOneDay
    {
        /// <summary>
        /// 指定日期
        /// </summary>
        public DateTime OneDay { get; set; }
    }

    /// <summary>
    /// 每周条件
    /// </summary>
    public class MWeekDay
    {
        public MWeekDay()
        {
            this.WeekDays = new List<DayOfWeek>();
        }

        /// <summary>
        /// 选中的星期
        /// </summary>
        public List<DayOfWeek> WeekDays { get; set; }

        /// <summary>
        /// 日期的星期是否被选中
        /// </summary>
        public bool CheckHitDay(DateTime date)
        {
            return this.WeekDays.Contains(date.DayOfWeek);
        }
    }
}
