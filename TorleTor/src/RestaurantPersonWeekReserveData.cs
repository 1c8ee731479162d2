/*
 * Holds one card's weekly data: seven day entries addressed by DayOfWeek, plus the card number,
 * five meal-access flags and a repeat limit that the constructors fill.
 */
namespace TorleTor
{
    using System;
    using System.Collections.Generic;

    public class RestaurantPersonWeekReserveData
    {
        /// <summary>
        /// Seven entries are created once and are never replaced. Position n holds the day whose
        /// DayOfWeek value is n, Sunday = 0 through Saturday = 6.
        /// </summary>
        private readonly List<PersonDayReserveData> _personDayReserveList = new List<PersonDayReserveData>(7)
                                                                                {
                                                                                    new PersonDayReserveData(),
                                                                                    new PersonDayReserveData(),
                                                                                    new PersonDayReserveData(),
                                                                                    new PersonDayReserveData(),
                                                                                    new PersonDayReserveData(),
                                                                                    new PersonDayReserveData(),
                                                                                    new PersonDayReserveData()
                                                                                };
        /// <summary>
        /// Casts the enum to its integer, so DayOfWeek.Monday reads entry 1. A value outside 0–6
        /// makes List throw ArgumentOutOfRangeException.
        /// </summary>
        public PersonDayReserveData this[DayOfWeek index]
        {
            get { return _personDayReserveList[(int)index]; }
        }
        public string CardNo { get; set; }
        public bool HasMeal1Access { get; set; }
        public bool HasMeal2Access { get; set; }
        public bool HasMeal3Access { get; set; }
        public bool HasMeal4Access { get; set; }
        public bool HasMeal5Access { get; set; }
        public byte MaxRepeatCount { get; set; }

        public RestaurantPersonWeekReserveData(string cardNo, bool hasMeal1Access, bool hasMeal2Access, bool hasMeal3Access, bool hasMeal4Access, bool hasMeal5Access, byte maxRepeatCount)
        {
            CardNo = cardNo;
            HasMeal1Access = hasMeal1Access;
            HasMeal2Access = hasMeal2Access;
            HasMeal3Access = hasMeal3Access;
            HasMeal4Access = hasMeal4Access;
            HasMeal5Access = hasMeal5Access;
            MaxRepeatCount = maxRepeatCount;
        }
        /// <summary>
        /// Defaults to an empty card number, no meal access and a repeat limit of 1.
        /// </summary>
        public RestaurantPersonWeekReserveData()
            : this(string.Empty, false, false, false, false, false, 1)
        {
        }
    }
}
