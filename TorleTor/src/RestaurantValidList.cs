/*
 * Holds one card number and five per-meal access flags, which the full constructor sets together.
 * Nothing here checks the card number, so null or empty values are kept as given.
 */
namespace TorleTor
{
    public class RestaurantValidList
    {
        public string CardNo { get; set; }  
        public bool HasMeal1Access { get; set; }
        public bool HasMeal2Access { get; set; }
        public bool HasMeal3Access { get; set; }
        public bool HasMeal4Access { get; set; }
        public bool HasMeal5Access { get; set; }

        public RestaurantValidList(string cardNo, bool hasMeal1Access, bool hasMeal2Access, bool hasMeal3Access, bool hasMeal4Access, bool hasMeal5Access)
        {
            this.CardNo = cardNo;
            this.HasMeal1Access = hasMeal1Access;
            this.HasMeal2Access = hasMeal2Access;
            this.HasMeal3Access = hasMeal3Access;
            this.HasMeal4Access = hasMeal4Access;
            this.HasMeal5Access = hasMeal5Access;
        }
        
        /// <summary>
        /// Given only a card number, all five meals are allowed.
        /// </summary>
        public RestaurantValidList(string cardNo) : this(cardNo,true,true,true,true,true) { }
    }
}
