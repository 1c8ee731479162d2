/*
 * Plain holders for meal reservations. ReserveData keeps the four values given to its constructor.
 * PersonDayReserveData creates two ReserveMealData objects once and exposes them without setters,
 * so callers change their contents but never replace them.
 */
namespace TorleTor
{
    public class ReserveData
    {
        public bool AllowSelectFood { get; set; }
        public ReservedFood ReservedFood { get; set; }
        public bool Dessert1Reserved { get; set; }
        public bool Dessert2Reserved { get; set; }

        public ReserveData(bool allowSelectFood, ReservedFood reservedFood, bool dessert1Reserved, bool dessert2Reserved)
        {
            AllowSelectFood = allowSelectFood;
            this.ReservedFood = reservedFood;
            Dessert1Reserved = dessert1Reserved;
            Dessert2Reserved = dessert2Reserved;
        }
    }

    public class PersonDayReserveData
    {
        /// <summary>
        /// readonly fixes the reference, not the object's state.
        /// </summary>
        readonly ReserveMealData _meal1 = new ReserveMealData();
        readonly ReserveMealData _meal2 = new ReserveMealData();

        public ReserveMealData Meal1
        {
            get
            {
                return _meal1;
            }
        }

        public ReserveMealData Meal2
        {
            get
            {
                return _meal2;
            }
        }
    }
}
