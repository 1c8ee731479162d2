/*
 * Holds one user's ID, name, card number, authority level, check and door-opening methods and face
 * data, and converts it to and from text made of name="value" tokens. Parse reads each token
 * through FaceIdUtilities and maps the text values to enums and flags. ToString writes the same
 * token names back, so a parsed user can be formatted again. TryParse wraps Parse so that any
 * failure gives false and a null result instead of an exception.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace TorleTor
{
    public class FaceIdUserInfo
    {
        /// <summary>
        /// Starts as an empty list, so Parse can add to it directly and ToString can loop over it
        /// without a null check.
        /// </summary>
        private List<string> _faceData = new List<string>();
        public long Id { get; set; }
        public string UserName { get; set; }
        public string CardNumber { get; set; }
        /// <summary>
        /// A value of -1 means the calid token was missing or empty; ToString writes -1 back as an
        /// empty value.
        /// </summary>
        public int CalculateID { get; set; }
        public FaceIdAuthority Authority { get; set; }
        public FaceIdCheckmethodType CheckmethodType { get; set; }
        public FaceIdCheckmethodType OpenDoorType { get; set; }
        public List<string> FaceData
        {
            get { return _faceData; }
            set { _faceData = value; }
        }
        /// <summary>
        /// Conversions throw on bad text, for example a non-numeric id, and the exception reaches
        /// the caller; TryParse is the variant that does not throw.
        /// </summary>
        public static FaceIdUserInfo Parse(string data)
        {
            FaceIdUserInfo userInfo = new FaceIdUserInfo();
            userInfo.Id = Convert.ToInt64(FaceIdUtilities.ExtractTokenData(data, "id"));
            userInfo.UserName = FaceIdUtilities.ExtractTokenData(data, "name");
            userInfo.CardNumber = FaceIdUtilities.ExtractTokenData(data, "card_num");
            string calid = FaceIdUtilities.ExtractTokenData(data, "calid");
            if (string.IsNullOrEmpty(calid)){
                userInfo.CalculateID = -1;
            }
            else{
                userInfo.CalculateID = Convert.ToInt32(calid);
            }
            // Only these four exact strings are recognised; any other value leaves Authority at
            // its default value.
            string auth = FaceIdUtilities.ExtractTokenData(data, "authority");
            if(auth == "prvg_none")
            {
                userInfo.Authority = FaceIdAuthority.NoAuthority;
            }
            else if(auth == "prvg_user")
            {
                userInfo.Authority = FaceIdAuthority.CommonUser;
            }
            else if(auth == "prvg_admin")
            {
                userInfo.Authority = FaceIdAuthority.CommonAdministrator;
            }
            else if(auth == "prvg_adv_admin")
            {
                userInfo.Authority = FaceIdAuthority.SeniorAdministrator;
            }
            
            // Flags start at None and are ORed in by substring match, so "card&face" sets Card and
            // Face in any order.
            userInfo.CheckmethodType = FaceIdCheckmethodType.None;
            string checkmethod = FaceIdUtilities.ExtractTokenData(data, "check_type");
            if (checkmethod.IndexOf("card") >= 0){
                userInfo.CheckmethodType |= FaceIdCheckmethodType.Card;
            }
            if (checkmethod.IndexOf("face") >= 0){
                userInfo.CheckmethodType |= FaceIdCheckmethodType.Face;
            }
            if (checkmethod.IndexOf("photo") >= 0){
                userInfo.CheckmethodType |= FaceIdCheckmethodType.Photo;
            }

            userInfo.OpenDoorType = FaceIdCheckmethodType.None;
            string opendoor = FaceIdUtilities.ExtractTokenData(data, "opendoor_type");
            if (opendoor.IndexOf("card") >= 0){
                userInfo.OpenDoorType |= FaceIdCheckmethodType.Card;
            }
            if (opendoor.IndexOf("face") >= 0){
                userInfo.OpenDoorType |= FaceIdCheckmethodType.Face;
            }
            if (opendoor.IndexOf("photo") >= 0){
                userInfo.OpenDoorType |= FaceIdCheckmethodType.Photo;
            }

            // The index from each call, plus one, is passed to the next call, so every search
            // starts after the previous match. The first search starts at 1. The loop ends at the
            // first null or empty result, and the variable opendoor is reused to hold each value.
            int index = 0;
            while (true){
                opendoor = FaceIdUtilities.ExtractNextTokenData(data, "face_data", index + 1, out index);
                if (string.IsNullOrEmpty(opendoor)) break;
                userInfo.FaceData.Add(opendoor);
            }
            return userInfo;
        }
        public static bool TryParse(string data, out FaceIdUserInfo result)
        {
            // The out parameter is assigned before the try, so it is set on every path; it ends as
            // null whenever Parse throws.
            result = new FaceIdUserInfo();
            try
            {
                result = FaceIdUserInfo.Parse(data);
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
            return true;
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("id=\"" + this.Id + "\" ");
            sb.Append("name=\"" + this.UserName + "\" ");
            // This mirrors Parse: -1 is written as an empty calid so that reading the text again
            // gives -1.
            sb.Append("calid=\"" + (this.CalculateID == -1 ? string.Empty : this.CalculateID.ToString()) + "\" ");
            sb.Append("card_num=\"" + this.CardNumber + "\" ");
            // The enum's integer value indexes this array, so the array order must match how Parse
            // maps the four strings to the enum values.
            sb.Append("authority=\"" + new[] { "prvg_none", "prvg_user", "prvg_admin", "prvg_adv_admin" }[(int)this.Authority] + "\" ");
            string check = string.Empty;
            // The checks append "name&" for each set flag and then trim the trailing '&'. For
            // example, Card|Photo builds "card&photo&", which becomes "card&photo".
            if ((this.CheckmethodType & FaceIdCheckmethodType.Card) == FaceIdCheckmethodType.Card)
            {
                check += "card&";
            }
            if ((this.CheckmethodType & FaceIdCheckmethodType.Face) == FaceIdCheckmethodType.Face)
            {
                check += "face&";
            }
            if ((this.CheckmethodType & FaceIdCheckmethodType.Photo) == FaceIdCheckmethodType.Photo)
            {
                check += "photo&";
            }
            // With no flags the string stays empty and is left as it is, because Substring with
            // length -1 would throw.
            if (check != string.Empty)
            {
                check = check.Substring(0, check.Length - 1);
            }
            sb.Append("check_type=\"" + check + "\" ");

            check = string.Empty;
            if ((this.OpenDoorType & FaceIdCheckmethodType.Card) == FaceIdCheckmethodType.Card)
            {
                check += "card&";
            }
            if ((this.OpenDoorType & FaceIdCheckmethodType.Face) == FaceIdCheckmethodType.Face)
            {
                check += "face&";
            }
            if ((this.OpenDoorType & FaceIdCheckmethodType.Photo) == FaceIdCheckmethodType.Photo)
            {
                check += "photo&";
            }
            if (check != string.Empty)
            {
                check = check.Substring(0, check.Length - 1);
            }
            sb.Append("opendoor_type=\"" + check + "\" ");

            // Each face_data token goes on its own line after CRLF, following the other tokens.
            for (int i = 0; i < this.FaceData.Count; i++)
            {
                sb.Append("\r\n");
                sb.Append("face_data=\"" + this.FaceData[i] + "\"");
            }
            return sb.ToString();
        }
    }
}
