/*
 * Helpers for reading device replies written as token="value" pairs. They find a token by name and
 * return the text between the opening quote and the next quote. They also convert date-time values
 * using fixed yyyy-MM-dd and HH:mm:ss patterns. ExtractTokenData throws when a token is absent,
 * while ExtractNextTokenData returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TorleTor
{
    internal class FaceIdUtilities
    {
        #region constants
        public const string DatePattern = "yyyy-MM-dd";
        public const string TimePattern = "HH:mm:ss";
        public const string DateTimeToken = "time";
        public const string IdToken = "id";
        public const string NameToken = "name";
        public const string CardNumberToken = "card_num";
        public const string CalculateIDToken = "calid";
        public const string AuthorityToken = "authority";
        public const string NoAuthorityToken = "prvg_none";
        public const string CommonUserToken = "prvg_user";
        public const string CommonAdministratorToken = "prvg_admin";
        public const string SeniorAdministratorToken = "prvg_adv_admin";
        public const string CheckTypeToken = "check_type";
        public const string OpenDoorTypeToken = "opendoor_type";
        public const string FaceDataToken = "face_data";
        public const string TypeToken = "type";
        public const string CardToken = "card";
        public const string FaceToken = "face";
        public const string PhotoToken = "photo";
        public const string DeviceIdToken = "dev_id";
        #endregion constants

        #region statics

        /// <summary>
        /// Parses with a format object built here rather than the current culture, so '-' and ':'
        /// are the separators whatever the machine's regional settings.
        /// </summary>
        public static DateTime ConvertToDateTime(string dateTime)
        {
            DateTimeFormatInfo dateInfo = new DateTimeFormatInfo();
            dateInfo.LongDatePattern = DatePattern;
            dateInfo.ShortDatePattern = DatePattern;
            dateInfo.LongTimePattern = TimePattern;
            dateInfo.ShortTimePattern = TimePattern;
            dateInfo.DateSeparator = "-";
            dateInfo.TimeSeparator = ":";

            return Convert.ToDateTime(dateTime, dateInfo);
        }

        /// <summary>
        /// Throws InvalidRecordException carrying the whole input when the token is missing.
        /// Example: for data id="42" name="a" and tokenName "id", the match is at 0, so valueIndex
        /// is 0 + 3 + 1 = 4. The next quote sits at 6, so the result is "42" and index reports 0.
        /// </summary>
        public static string ExtractTokenData(string data, string tokenName, out int index)
        {
            tokenName += "=";
            // The token must start a word: "id=" is not the end of "dev_id=" or "calid=".
            Match token = Regex.Match(data, @"\b" + tokenName);
            index = token.Success ? token.Index : -1;
            if (index == -1)
            {
                throw new InvalidRecordException(data);
            }
            int valueIndex = index + tokenName.Length + 1; // +1 for quotation mark
            return data.Substring(valueIndex, data.IndexOf("\"", valueIndex) - valueIndex);
        }

        public static string ExtractTokenData(string data, string tokenName)
        {
            int index;
            return ExtractTokenData(data, tokenName, out index);
        }

        /// <summary>
        /// Unlike ExtractTokenData, this uses a plain IndexOf from startIndex with no word-boundary
        /// check, so "id=" can match inside "dev_id=". When nothing is found after startIndex,
        /// index is -1 and the result is empty.
        /// </summary>
        public static string ExtractNextTokenData(string data, string tokenName, int startIndex, out int index)
        {
            tokenName += "=";
            index = data.IndexOf(tokenName, startIndex);
            if (index == -1)
            {
                return string.Empty;
            }
            int valueIndex = index + tokenName.Length + 1; // +1 for quotation mark
            return data.Substring(valueIndex, data.IndexOf("\"", valueIndex) - valueIndex);
        }

        /// <summary>
        /// Returns the value of each name="..." in order, cutting data past each value as it goes.
        /// For name="a" x name="b" the result is a, b; input without the prefix gives an empty
        /// list.
        /// </summary>
        public static List<string> ExtractAllPictureName(string data)
        {
            List<string> result = new List<string>();

            string prefix = "name=\"";
          
            while (data.IndexOf(prefix) != -1)
            {
                int index = data.IndexOf(prefix) + prefix.Length;
                  
                data = data.Substring(index);
                
                int index2 = data.IndexOf("\"");
                string name = data.Substring(0, index2);
                result.Add(name);
                data = data.Substring(index2);
            }
            return result;
        }
        #endregion statics
    }
}
