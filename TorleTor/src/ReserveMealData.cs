/*
 * Carries one meal-reservation setting: whether reserving is allowed, whether repeated card use is
 * limited, which food is reserved, and two dessert flags.
 */
namespace TorleTor
{
    public class ReserveMealData
    {
        public bool AllowReserve { get; set; }

        public bool LimitCardRepeat { get; set; }

        public ReservedFood ReservedFood { get; set; }

        public bool Dessert1Reserved { get; set; }

        public bool Dessert2Reserved { get; set; }

        public ReserveMealData(bool allowReserve, bool limitCardRepeat,
            ReservedFood reservedFood, bool dessert1Reserved, bool dessert2Reserved)
        {
            this.AllowReserve = allowReserve;
            this.LimitCardRepeat = limitCardRepeat;
            this.ReservedFood = reservedFood;
            this.Dessert1Reserved = dessert1Reserved;
            this.Dessert2Reserved = dessert2Reserved;
        }

        /// <summary>
        /// Defaults: reserving allowed, no repeat limit, and no food or desserts reserved.
        /// </summary>
        public ReserveMealData()
            : this(true, false, ReservedFood.None, false, false)
        {
        }
    }
}
