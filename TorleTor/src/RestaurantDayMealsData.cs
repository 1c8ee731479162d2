namespace TorleTor
{
    using System;

    /// <summary>
    /// A restaurant's meals (five slots) for one day of the week.
    /// </summary>
    public class RestaurantDayMealsData
    {
        private readonly MealDataCollection _mealsData = new MealDataCollection();

        public string CompanyName { get; set; }

        public DayOfWeek DayOfWeek { get; set; }

        public MealDataCollection MealsData
        {
            get { return _mealsData; }
        }

        public RestaurantDayMealsData(string companyName, DayOfWeek dayOfWeek)
        {
            CompanyName = companyName;
            DayOfWeek = dayOfWeek;
        }
    }
}
