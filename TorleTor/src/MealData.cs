/*
 * Holds one meal's menu for a day upload: a name, start and end times, three food names and two
 * dessert names, all as strings that RestaurantClock later cuts or pads to fixed widths.
 */
namespace TorleTor
{
    public class MealData
    {
        public string MealName { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string Food1Name { get; set; }

        public string Food2Name { get; set; }

        public string Food3Name { get; set; }

        public string Dessert1Name { get; set; }

        public string Dessert2Name { get; set; }

        public MealData(string mealName, string startTime, string endTime, string food1Name, string food2Name, string food3Name, string dessert1Name, string dessert2Name)
        {
            MealName = mealName;
            StartTime = startTime;
            EndTime = endTime;
            Food1Name = food1Name;
            Food2Name = food2Name;
            Food3Name = food3Name;
            Dessert1Name = dessert1Name;
            Dessert2Name = dessert2Name;
        }

        /// <summary>
        /// When no times are given, both are set to "00:00". The upload uses the same value for
        /// empty times and reads each time as HH:MM by character position.
        /// </summary>
        public MealData(string mealName, string food1Name, string food2Name, string food3Name, string dessert1Name, string dessert2Name)
            : this(mealName, "00:00", "00:00", food1Name, food2Name, food3Name, dessert1Name, dessert2Name)
        {
        }

        /// <summary>
        /// Sets every name to an empty string and both times to "00:00", so no property starts out
        /// null.
        /// </summary>
        public MealData()
            : this(string.Empty, "00:00", "00:00", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty)
        {
        }
    }
}
