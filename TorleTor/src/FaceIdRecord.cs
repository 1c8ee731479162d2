/*
 * Builds a ClockRecord-compatible record from tagged text. Time, id, name and type are pulled out
 * through FaceIdUtilities, and a photo is decoded only for the photo type. The raw text is then
 * cut down, and the inherited clock fields get fixed neutral values. Parse catches nothing from
 * the helpers or conversions, so their exceptions reach the caller, while TryParse turns any of
 * them into false.
 */
using System;
using System.Drawing;
using System.IO;

namespace TorleTor
{
    public class FaceIdRecord : ClockRecord
    {
        public string UserName { get; set; }
        public FaceIdCheckmethodType FaceIdCheckmethodType { get; set; }
        public Bitmap Photo { get; set; }

        public static FaceIdRecord Parse(string data)
        {
            if (string.IsNullOrEmpty(data))
                throw new InvalidRecordException(data);

            FaceIdRecord outRec = new FaceIdRecord();
            
            //Process XML-like header token
            outRec.RawData = data;
            // Time
            outRec.DateTime = FaceIdUtilities.ConvertToDateTime(FaceIdUtilities.ExtractTokenData(data, "time"));
            // User id
            outRec.ID = System.Convert.ToInt64(FaceIdUtilities.ExtractTokenData(data, "id"));
            // User Name
            outRec.UserName = FaceIdUtilities.ExtractTokenData(data, "name");
            // Type of identification method
            string type = FaceIdUtilities.ExtractTokenData(data, "type");
            // A type other than card, face or photo leaves the property at its default value.
            if (type == "card")
            {
                outRec.FaceIdCheckmethodType = FaceIdCheckmethodType.Card;
            }
            else if (type == "face")
            {
                outRec.FaceIdCheckmethodType = FaceIdCheckmethodType.Face;
            }
            else if (type == "photo")
            {
                outRec.FaceIdCheckmethodType = FaceIdCheckmethodType.Photo;
            }
            // Decode recorded photo if there is any
            if (outRec.FaceIdCheckmethodType == FaceIdCheckmethodType.Photo)
            {
                // The photo token is Base64; bad Base64 or bad image bytes throw here.
                byte[] b = Convert.FromBase64String(FaceIdUtilities.ExtractTokenData(data, "photo"));
                MemoryStream ms = new MemoryStream(b);
                Bitmap photo = new Bitmap(ms);
                // The bitmap reads from its stream for as long as it lives, so the stream stays open.
                outRec.Photo = photo;
            }

            // Adjust raw data to avoid holding needless memory
            if (outRec.RawData.Length > 100)
            {
                // Only the first 100 characters are kept, so RawData cannot be reparsed in full
                // afterwards.
                outRec.RawData = outRec.RawData.Substring(0, 100);
            }

            // Blank values
            outRec.IOType = TorleTor.IOType.None;
            outRec.IsLeaveOfAbsence = false;
            outRec.IsMission = false;
            outRec.FingerPrint = false;
            outRec.AbsenceType = 0;
            outRec.RecType1 = "00";
            outRec.RecType2 = "00";
            outRec.Sequence = 'A';
            
            return outRec;
        }

        public static bool TryParse(string data, out FaceIdRecord result)
        {
            try
            {
                result = Parse(data);
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
            return true;
        }
    }
}
