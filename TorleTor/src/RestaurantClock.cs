/*
 * Drives a restaurant meal terminal over the inherited Clock connection by turning card, menu and
 * weekly reservation objects into fixed-width text commands. Card lists and reservation lists are
 * both flattened into hex-encoded strings and handed to the base SendValidCards, so they travel
 * the same upload path. Day menus go through a handshake: SendDayMealsData first enters receive
 * mode and sends the company name. It then retries a day-select plus SendMealsData sequence, in
 * which every line must be acknowledged with an increasing S-number. SetReservePcCheck packs a
 * reservation decision into one flag byte for the base SetPcCheck.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace TorleTor
{
    public class RestaurantClock : Clock
    {
        public RestaurantClock(Connection connection) : base(connection)
        {
        }

        public RestaurantClock(Connection connection, ProtocolType protocol, int trtNumber, ProtocolType sensorProtocolType)
            : base(connection, protocol, trtNumber, sensorProtocolType)
        {
        }

        #region Methods

        /// <summary>
        /// Forces a text field to exactly len characters: shorter text is right-padded with spaces
        /// and longer text is cut, so "ABC" at len 6 becomes "ABC   ". The padding or cutting
        /// happens before the two PCCheckFunctions conversions, so this length is the length of the
        /// unconverted text.
        /// </summary>
        private static string PrepareString(string data, int len)
        {
            string st = data.Length <= len ? data.PadRight(len, ' ') : data.Substring(0, len);
            st = PCCheckFunctions.HighLow(PCCheckFunctions.WinToIran(st), false);
            return st;
        }

        /// <summary>
        /// Maps DayOfWeek to the terminal's 1-based day number, with Sunday as 1 and Saturday as 7,
        /// one more than the enum's own value. A value outside the seven named days throws instead
        /// of producing an RD: command.
        /// </summary>
        private static int GetDayOfWeekId(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Sunday:
                    return 1;
                case DayOfWeek.Monday:
                    return 2;
                case DayOfWeek.Tuesday:
                    return 3;
                case DayOfWeek.Wednesday:
                    return 4;
                case DayOfWeek.Thursday:
                    return 5;
                case DayOfWeek.Friday:
                    return 6;
                case DayOfWeek.Saturday:
                    return 7;
            }
            throw new ArgumentOutOfRangeException("dayOfWeek");
        }

        /// <summary>
        /// Maps a 0-based index to a day, 0 for Sunday through 6 for Saturday, matching the
        /// DayOfWeek numbering, so the week loop below emits days from Sunday to Saturday. Any
        /// other index throws.
        /// </summary>
        private static DayOfWeek GetDayOfWeek(int i)
        {
            switch (i)
            {
                case 0:
                    return DayOfWeek.Sunday;
                case 1:
                    return DayOfWeek.Monday;
                case 2:
                    return DayOfWeek.Tuesday;
                case 3:
                    return DayOfWeek.Wednesday;
                case 4:
                    return DayOfWeek.Thursday;
                case 5:
                    return DayOfWeek.Friday;
                case 6:
                    return DayOfWeek.Saturday;
            }
            throw new ArgumentOutOfRangeException("dayOfWeek");
        }

        /// <summary>
        /// Builds one 40-character reservation record in this order: the card number zero-padded to
        /// 8 digits, a hex byte of meal access flags, a hex byte of the maximum repeat count, then
        /// 14 hex bytes. Those 14 bytes are two per day, meal 1 then meal 2, from Sunday to
        /// Saturday. The 40-character length holds only while CardNo has at most eight characters,
        /// because PadLeft never shortens.
        /// </summary>
        private static string ConvertPersonWeekReserveDataToString(RestaurantPersonWeekReserveData reserveData)
        {
            var data = new StringBuilder(40);
            // کد کارت
            data.Append(reserveData.CardNo.PadLeft(8, '0'));

            // انتخاب های روزهای هفته
            int t = 0;
            // Access bits run from meal 1 at 0x01 to meal 5 at 0x10. For example, meals 1 and 3
            // give 0x05, written as "05".
            t |= reserveData.HasMeal1Access ? 0x01 : 0x00;
            t |= reserveData.HasMeal2Access ? 0x02 : 0x00;
            t |= reserveData.HasMeal3Access ? 0x04 : 0x00;
            t |= reserveData.HasMeal4Access ? 0x08 : 0x00;
            t |= reserveData.HasMeal5Access ? 0x10 : 0x00;
            data.Append(string.Format("{0:X2}", t).ToUpper());

            // حداکثر دفعات تکرار
            data.Append(string.Format("{0:X2}", reserveData.MaxRepeatCount).ToUpper());

            for (int i = 0; i < 7; i++)
            {
                DayOfWeek dayOfWeek = GetDayOfWeek(i);
                t = 0;
                // Per-meal flag byte: 0x80 limits card repeats, 0x40 allows reserving, 0x20 and
                // 0x10 mark dessert 2 and dessert 1, and the low bits 0x01, 0x02 and 0x04 name the
                // food. For example, reserving allowed with dessert 1 and food 2 gives
                // 0x40|0x10|0x02 = 0x52, sent as "52".
                t |= reserveData[dayOfWeek].Meal1.LimitCardRepeat ? 0x80 : 0x00;
                t |= reserveData[dayOfWeek].Meal1.AllowReserve ? 0x40 : 0x00;
                t |= reserveData[dayOfWeek].Meal1.Dessert2Reserved ? 0x20 : 0x00;
                t |= reserveData[dayOfWeek].Meal1.Dessert1Reserved ? 0x10 : 0x00;
                // A ReservedFood value other than Food1, Food2 or Food3 adds no food bit.
                switch (reserveData[dayOfWeek].Meal1.ReservedFood)
                {
                    case ReservedFood.Food3:
                        t |= 0x04;
                        break;
                    case ReservedFood.Food2:
                        t |= 0x02;
                        break;
                    case ReservedFood.Food1:
                        t |= 0x01;
                        break;
                }
                data.Append(string.Format("{0:X2}", t).ToUpper());

                // Meal 2 uses the same layout. Only two meals per day are encoded here, although
                // the access byte carries five.
                t = 0;
                t |= reserveData[dayOfWeek].Meal2.LimitCardRepeat ? 0x80 : 0x00;
                t |= reserveData[dayOfWeek].Meal2.AllowReserve ? 0x40 : 0x00;
                t |= reserveData[dayOfWeek].Meal2.Dessert2Reserved ? 0x20 : 0x00;
                t |= reserveData[dayOfWeek].Meal2.Dessert1Reserved ? 0x10 : 0x00;
                switch (reserveData[dayOfWeek].Meal2.ReservedFood)
                {
                    case ReservedFood.Food3:
                        t |= 0x04;
                        break;
                    case ReservedFood.Food2:
                        t |= 0x02;
                        break;
                    case ReservedFood.Food1:
                        t |= 0x01;
                        break;
                }
                data.Append(string.Format("{0:X2}", t).ToUpper());
            }
            return data.ToString();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// ارسال لیست شماره کارت به ساعت
        /// </summary>
        /// <param name="validList">: لیست کارتهای مجاز</param>
        /// <returns></returns>
        public override bool SendValidCards(List<string> validList)
        {
            // A null list is a caller error. An empty list counts as success without any exchange
            // with the terminal.
            if (validList == null) throw new ArgumentNullException("validList");
            if (validList.Count == 0) return true;
            var tmp = new List<RestaurantValidList>();
            foreach (var item in validList)
            {
                // Each plain card number is wrapped so it goes through the same encoding as the
                // typed overload.
                tmp.Add(new RestaurantValidList(item));
            }
            return SendValidCards(tmp);
        }

        /// <summary>
        /// ارسال لیست شماره کارت و سهمیه ها به ساعت
        /// </summary>
        /// <param name="validList">: لیست کارتهای مجاز</param>
        /// <returns></returns>
        public bool SendValidCards(List<RestaurantValidList> validList)
        {
            if (validList == null) throw new ArgumentNullException("validList");
            if (validList.Count == 0) return true;
            var data = new List<string>(validList.Count);
            foreach (var item in validList)
            {
                // Each entry is the card number padded to eight digits plus a hex access byte. For
                // example, card "1234" with meals 1 and 3 allowed becomes "0000123405".
                int t = 0;
                t |= item.HasMeal1Access ? 0x01 : 0x00;
                t |= item.HasMeal2Access ? 0x02 : 0x00;
                t |= item.HasMeal3Access ? 0x04 : 0x00;
                t |= item.HasMeal4Access ? 0x08 : 0x00;
                t |= item.HasMeal5Access ? 0x10 : 0x00;
                data.Add(item.CardNo.PadLeft(8, '0') + string.Format("{0:X2}", t).ToUpper());
            }
            return base.SendValidCards(data);
        }

        /// <summary>
        /// ارسال وعده های روزانه به ساعت
        /// </summary>
        /// <param name="restaurantDayMealsData">: دیتای وعده های روزانه</param>
        public bool SendDayMealsData(RestaurantDayMealsData restaurantDayMealsData)
        {
            // The terminal must answer RSTW with OK before anything else is sent; a missing or
            // different reply ends the upload with false.
            if (!_connection.SendCommandAndCheckResult("RSTW", "OK")) return false;
            Logger.Log("Debug", TraceEventType.Information, 1,
                "Successfully transport clock to 'recieving Day Meals Data' in SendDayMealsData method,RestaurantClock class");

            //send company name data.
            var companyName = "RF:" + PrepareString(restaurantDayMealsData.CompanyName, 29);
            // The company name is cut or padded to 29 characters after the "RF:" prefix. It is
            // sent only once and is not part of the retry loop below.
            if (!_connection.SendCommandAndCheckResult(companyName, "OK")) return false;
            Logger.Log("Debug", TraceEventType.Information, 1,
                "Successfully Send CompanyName in SendDayMealsData method,RestaurantClock class");

            //Send meal data.
            for (int i = 0; i < _connection.RetryCount; i++)
            {
                // Each attempt restarts from RSTW, then sends the RD: day select (Sunday 1 to
                // Saturday 7), then resends every meal. The && chain stops at the first step that
                // fails, and the whole sequence repeats up to RetryCount times. With a RetryCount
                // of zero or less the loop never runs, and the method returns false.
                if (_connection.SendCommandAndCheckResult("RSTW", "OK") &&
                    _connection.SendCommandAndCheckResult("RD:" + GetDayOfWeekId(restaurantDayMealsData.DayOfWeek), "OK") &&
                    SendMealsData(restaurantDayMealsData))
                {
                    Logger.Log("Debug", TraceEventType.Information, 1,
                        "Successfully Send DayMealsData in SendDayMealsData method,RestaurantClock class");
                    return true;
                }
            }

            Logger.Log("Debug", TraceEventType.Error, 1,
                "SendDayMealsData completed with error");
            return false;
        }

        private bool SendMealsData(RestaurantDayMealsData restaurantDayMealsData)
        {
            // Each meal is sent as seven R-lines prefixed with its 1-based index. The terminal
            // must answer them with S1 OK through S7 OK in order. The first unexpected reply
            // returns false and leaves the upload partial, for the caller's retry to resend.
            for (int i = 0; i < restaurantDayMealsData.MealsData.Length; i++)
            {
                // The counter is reset to 1 for each meal, so acknowledgement numbering restarts
                // per meal instead of running across the whole day.
                int sequenceNumber = 1;

                var command = string.Format("S{0} OK", sequenceNumber);
                var data = string.Format("R{0};{1}", i + 1, PrepareString(restaurantDayMealsData.MealsData[i].MealName, 6));
                if (!_connection.SendCommandAndCheckResult(data, command))
                {
                    return false;
                }

                var dataContainer = string.Empty;

                // Steps 0 to 4 send foods 1 to 3 at 9 characters and desserts 1 and 2 at 6
                // characters, expecting S2 OK through S6 OK.
                for (int j = 0; j < 5; j++)
                {
                    switch (j)
                    {
                        case 0:
                            data = string.Format("R{0};{1}", i + 1, PrepareString(restaurantDayMealsData.MealsData[i].Food1Name, 9));
                            break;
                        case 1:
                            data = string.Format("R{0};{1}", i + 1, PrepareString(restaurantDayMealsData.MealsData[i].Food2Name, 9));
                            break;
                        case 2:
                            data = string.Format("R{0};{1}", i + 1, PrepareString(restaurantDayMealsData.MealsData[i].Food3Name, 9));
                            break;
                        case 3:
                            data = string.Format("R{0};{1}", i + 1, PrepareString(restaurantDayMealsData.MealsData[i].Dessert1Name, 6));
                            break;
                        case 4:
                            data = string.Format("R{0};{1}", i + 1, PrepareString(restaurantDayMealsData.MealsData[i].Dessert2Name, 6));
                            break;
                    }
                    sequenceNumber++;
                    command = string.Format("S{0} OK", sequenceNumber);
                    if (!_connection.SendCommandAndCheckResult(data, command))
                    {
                        return false;
                    }
                }

                // The timetable is the seventh line and expects S7 OK.
                sequenceNumber++;
                command = string.Format("S{0} OK", sequenceNumber);
                //Send timetable
                if (string.IsNullOrEmpty(restaurantDayMealsData.MealsData[i].StartTime))
                    restaurantDayMealsData.MealsData[i].StartTime = "00:00";
                if (string.IsNullOrEmpty(restaurantDayMealsData.MealsData[i].EndTime))
                    restaurantDayMealsData.MealsData[i].EndTime = "00:00";
                // Times are read as HH:MM by position, using characters 0-1 and 3-4, so "12:30"
                // and "14:00" become "1230-1400". Null or empty times were just replaced with
                // "00:00", and that value is written back into the caller's MealData. A non-empty
                // time shorter than five characters makes Substring throw.
                dataContainer = restaurantDayMealsData.MealsData[i].StartTime.Substring(0, 2) + restaurantDayMealsData.MealsData[i].StartTime.Substring(3, 2) + "-" +
                                restaurantDayMealsData.MealsData[i].EndTime.Substring(0, 2) +
                                restaurantDayMealsData.MealsData[i].EndTime.Substring(3, 2);
                data = string.Format("R{0};{1}", i + 1, dataContainer);
                if (!_connection.SendCommandAndCheckResult(data, command))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ارسال لیست قفسه های هفتگی به ساعت
        /// </summary>
        /// <param name="weekReserveList">لیست دیتاهای قفسه های هفتگی هر نفر</param>
        public bool SendWeekReserveList(List<RestaurantPersonWeekReserveData> weekReserveList)
        {
            // Each person's week is encoded as a 40-character record and uploaded through the base
            // SendValidCards, the same transfer used for valid card lists.
            var dataMessages = new List<string>(weekReserveList.Count);
            foreach (var item in weekReserveList)
            {
                dataMessages.Add(ConvertPersonWeekReserveDataToString(item));
            }

            return base.SendValidCards(dataMessages);
        }

        /// <summary>
        /// Packs the reservation decision into the flag byte passed to SetPcCheck. 0x40 is set in
        /// every case, so a refused check (isOk false) sends 0x40 alone.
        /// </summary>
        public bool SetReservePcCheck(bool isOk, string message1, string message2, ReserveData reserveData)
        {
            // بیت ۷ همیشه روشن است
            byte t = 0x40;

            if (isOk)
            {
                // When the diner may choose the food, all three food bits are set, giving 0x47,
                // and no dessert bits are added.
                if (reserveData.AllowSelectFood)
                {
                    t |= 0x07;
                }
                else
                {
                    // Otherwise the reserved food sets one bit, and each reserved dessert adds
                    // 0x10 or 0x20. For example, Food3 with dessert 2 gives 0x40|0x04|0x20 = 0x64.
                    // An unknown food value throws before anything is sent.
                    switch (reserveData.ReservedFood)
                    {
                        case ReservedFood.None:
                            break;
                        case ReservedFood.Food1:
                            t |= 0x01;
                            break;
                        case ReservedFood.Food2:
                            t |= 0x02;
                            break;
                        case ReservedFood.Food3:
                            t |= 0x04;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    if (reserveData.Dessert1Reserved)
                        t |= 0x10;
                    if (reserveData.Dessert2Reserved)
                        t |= 0x20;
                }
            }
            return SetPcCheck(isOk, message1, message2, true, t);
        }

        #endregion
    }
}
