using System;
using System.Globalization;

namespace TorleTor
{
    /// <summary>
    /// کلاسی برای کار با مقیاس های زاویه
    /// </summary>
    public class Angel
    {
        #region Fields and Properties

        private double _realAngel;

        /// <summary>
        ///     مقدار واقعی زاویه
        /// </summary>
        public double RealAngel
        {
            get { return _realAngel; }
            set { _realAngel = value; }
        }

        public double DecimalPart
        {
            // Keeps the sign of the angle, e.g. -12.25 gives -0.25.
            get { return _realAngel - Math.Truncate(_realAngel); }
        }

        /// <summary>
        ///     درجه
        /// </summary>
        public int Degree
        {
            get { return (int)_realAngel; }
            // Replaces the whole-degree part while keeping the fraction.
            set { _realAngel = DecimalPart + value; }
        }

        /// <summary>
        ///     دقیقه درجه
        /// </summary>
        public int Minute
        {
            get { return (int)Math.Truncate(DecimalPart * 60); }
            // Shifts the angle by the minute difference, leaving degrees and seconds as they were.
            set { _realAngel += (value - Minute) / 60.0; }
        }

        /// <summary>
        ///     ثانیه درجه
        /// </summary>
        public double Second
        {
            get { return ((DecimalPart * 60.0 - Minute) * 60.0); }
            set { _realAngel += (value - Second) / 3600; }
        }

        #endregion

        #region Constructors

        public Angel()
        {
        }

        /// <summary>
        ///     <p>ایجاد نمونه جدید از کلاس با زاویه داده شده</p>
        /// </summary>
        /// <param name="angle">زاویه مورد نظر</param>
        public Angel(double angle)
        {
            _realAngel = angle;
        }

        /// <summary>
        ///     <p>ایجاد نمونه جدیدی از کلاس با درجه و دقیقه داده شده</p>
        /// </summary>
        /// <param name="degree">درجه زاویه</param>
        /// <param name="minute">دقیقه زاویه</param>
        public Angel(int degree, double minute)
        {
            _realAngel = degree + minute / 60.0;
        }

        /// <summary>
        ///     <p>ایجاد نمونه جدیدی از کلاس با درجه و دقیقه و ثانیه داده شده</p>
        /// </summary>
        /// <param name="degree">درجه زاویه</param>
        /// <param name="minute">دقیقه زاویه</param>
        /// <param name="second">ثانیه زاویه</param>
        public Angel(int degree, int minute, double second)
        {
            _realAngel = degree + minute / 60.0 + second / 3600.0;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return Degree + "*" + Minute + "'" + Second.ToString("F3", CultureInfo.InvariantCulture) + "\"";
        }

        /// <summary>
        /// Returns null for an unknown format; malformed text throws from the int and double
        /// parsers.
        /// </summary>
        public static Angel Parse(string s, string format)
        {
            switch (format)
            {
                case "*'\"":
                    var items = s.Split('*');
                    int degree = int.Parse(items[0]);
                    items = items[1].Split('\'');
                    int minute = int.Parse(items[0]);
                    if (items[1].Contains("\""))
                        items[1] = items[1].Remove(items[1].Length - 1);
                    double second = double.Parse(items[1], CultureInfo.InvariantCulture);
                    return new Angel(degree, minute, second);
                case "BRIRARIA":
                    // Last six digits are minutes as MMmmmm, e.g. "3541.2345" style input
                    // "35412345" gives 35 degrees 41.2345 minutes.
                    degree = int.Parse(s.Substring(0, s.Length - 6));
                    double decimalMinute = double.Parse(s.Substring(s.Length - 6, 2) + "." + s.Substring(s.Length - 4, 4), CultureInfo.InvariantCulture);
                    return new Angel(degree, decimalMinute);
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// کلاسی میانجی برای انجام عملیات جغرافیای ( با تاکید بر GPS )
    /// </summary>
    public class GeoLocation
    {
        #region Fields and Properties

        private Angel _north;

        private Angel _east;

        /// <summary>
        ///     جهت شمالی
        /// </summary>
        public Angel North
        {
            set { _north = value; }
            get { return _north; }
        }

        public Angel East
        {
            set { _east = value; }
            get { return _east; }
        }

        #endregion

        #region Constructors

        /// <summary>
        ///     <p>ایجاد نمونه جدیدی از کلاس</p>
        /// </summary>
        /// <param name="north">جهت شمالی</param>
        /// <param name="east">جهت شرقی</param>
        public GeoLocation(Angel north, Angel east)
        {
            _north = north;
            _east = east;
        }

        /// <summary>
        ///     <p>ایجاد نمونه جدیدی از کلاس با مشخصات داده شده</p>
        /// </summary>
        /// <param name="northDegree">درجه جهت شمالی</param>
        /// <param name="northMinute">دقیقه جهت شمالی</param>
        /// <param name="eastDegree">درجه جهت شرقی</param>
        /// <param name="eastMinute">دقیقه جهت شرقی</param>
        public GeoLocation(int northDegree, double northMinute, int eastDegree, double eastMinute)
        {
            _north = new Angel(northDegree, northMinute);
            _east = new Angel(eastDegree, eastMinute);
        }

        /// <summary>
        ///     <p>ایجاد نمونه جدیدی از کلاس با مشخصات داده شده</p>
        /// </summary>
        /// <param name="northDegree">درجه جهت شمالی</param>
        /// <param name="northMinute">دقیقه جهت شمالی</param>
        /// <param name="northSecond">ثانیه جهت شمالی</param>
        /// <param name="eastDegree">درجه جهت شرقی</param>
        /// <param name="eastMinute">دقیقه جهت شرقی</param>
        /// <param name="eastSecond">ثانیه جهت شرقی</param>
        public GeoLocation(int northDegree, int northMinute, double northSecond, int eastDegree, int eastMinute, double eastSecond)
        {
            _north = new Angel(northDegree, northMinute, northSecond);
            _east = new Angel(eastDegree, eastMinute, eastSecond);
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return _north.ToString() + "," + _east;
        }

        /// <summary>
        /// Defaults to the packed digit format: 8 characters of latitude then 9 of longitude.
        /// </summary>
        public static GeoLocation Parse(string s)
        {
            return Parse(s, "BRIRARIA");
        }

        public static GeoLocation Parse(string s, string format)
        {
            switch (format)
            {
                case "*'\"":
                    string[] items = s.Split(',');
                    return new GeoLocation(Angel.Parse(items[0], format), Angel.Parse(items[1], format));
                case "BRIRARIA":
                    return new GeoLocation(Angel.Parse(s.Substring(0, 8), format), Angel.Parse(s.Substring(8, 9), format));
            }
            return null;
        }

        public static bool TryParse(string s, out GeoLocation result)
        {
            return TryParse(s, "BRIRARIA", out result);
        }

        /// <summary>
        /// Any parse exception becomes false with a null result; an unknown format returns true
        /// with a null result.
        /// </summary>
        public static bool TryParse(string s, string format, out GeoLocation result)
        {
            try
            {
                result = Parse(s, format);
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
            return true;
        }

        /// <summary>
        ///     محاسبه فاصله بین دو نقطه
        /// </summary>
        /// <param name="location">مکان جغرافیایی نهایی</param>
        /// <returns>فاصله بین دو نقطه طول و عرض</returns>
        public GeoLocation DistanceWith(GeoLocation location)
        {
            // Plain component-wise difference in degrees, not a ground distance.
            return new GeoLocation(new Angel(North.RealAngel - location.North.RealAngel), new Angel(East.RealAngel - location.East.RealAngel));
        }

        /// <summary>
        /// Haversine distance in kilometres on a sphere of radius 6371 km, treating North and East
        /// as latitude and longitude in degrees.
        /// </summary>
        public static double GetSurfaceDistanceBetween(GeoLocation location1, GeoLocation location2)
        {
            double radius = 6371; // Radius of the earth in km
            double dLat = (location2.North.RealAngel - location1.North.RealAngel) * Math.PI / 180;
            double dLon = (location2.East.RealAngel - location1.East.RealAngel) * Math.PI / 180;
            double a =
              Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
              Math.Cos(location1.North.RealAngel * Math.PI / 180) * Math.Cos(location2.North.RealAngel * Math.PI / 180) *
              Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            double d = radius * c; // Distance in km
            return Math.Abs(d);
        }
        #endregion
    }
}
