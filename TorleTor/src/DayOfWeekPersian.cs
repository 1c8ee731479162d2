/*
 * The week starts at Saturday = 1, so Friday is 7 and 0 has no member.
 */
namespace TorleTor
{
    public enum DayOfWeekPersian
    {
        Saturday = 1,
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday
    }
}
