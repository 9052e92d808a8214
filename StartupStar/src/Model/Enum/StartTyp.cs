/*
 * Ways a startup entry is launched; Undefined is the default zero value.
 */
namespace StartupStar.Model.Enum
{
    public enum StartTyp
    {
        Undefined,
        AutoStart,
        Registry,
        TaskBoot,
        TaskLogon,
        TaskDayly,
        TaskWeekly,
        TaskMontly
    }
}
