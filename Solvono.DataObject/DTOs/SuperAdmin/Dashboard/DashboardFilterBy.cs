/*
 * Preset period choices for filtering a dashboard.
 */
namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public enum DashboardFilterBy
    {
        /// <summary>
        /// These eight names take the values 0 to 7 in the order listed.
        /// </summary>
        Today, Yesterday, CurrentWeek, PreviousWeek, CurrentMonth, PreviousMonth, CurrentQuarter, PreviousQuarter,
        /// <summary>
        /// Each alias shares a value with one of the first eight, so ThisWeek equals CurrentWeek,
        /// which is 2; ToString on such a value can return either name.
        /// </summary>
        ThisDay = Today, LastDay = Yesterday, ThisWeek = CurrentWeek, LastWeek = PreviousWeek,
        ThisMonth = CurrentMonth, LastMonth = PreviousMonth, ThisQuarter = CurrentQuarter, LastQuarter = PreviousQuarter
    }
}
