/*
 * Two plain data holders for holidays. HolidayMap keeps a holiday ID, its day, month and year as
 * separate integers, and a description. HolidaySyncMap ties one holiday to one terminal with a
 * status string and a DateTime. Neither class checks that day, month and year form a real date.
 */
using System;

namespace AccessManagerCore
{
    public class HolidayMap
    {
        #region Member Variable

        private Int32 _holidayID;
        private Int32 _day;
        private Int32 _mon;
        private Int32 _year;
        private string _descriptions;

        #endregion

        public Int32 holidayID
        {
            get { return _holidayID; }
            set { _holidayID = value; }
        }

        public Int32 day
        {
            get { return _day; }

            set { _day = value; }
        }

        public Int32 mon
        {
            get { return _mon; }

            set { _mon = value; }
        }

        public Int32 year
        {
            get { return _year; }

            set { _year = value; }
        }

        public string descriptions
        {
            get { return _descriptions; }

            set { _descriptions = value; }
        }
    }

    public class HolidaySyncMap
    {
        #region Member Variable

        private Int32 _ID;
        private Int32 _holidayID;
        private string _TerminalID;
        private string _Status;
        private DateTime _tm;

        #endregion

        public Int32 ID
        {
            get { return _ID; }

            set { _ID = value; }
        }

        public Int32 holidayID
        {
            get { return _holidayID; }

            set { _holidayID = value; }
        }

        public string TerminalID
        {
            get { return _TerminalID; }

            set { _TerminalID = value; }
        }

        public string Status
        {
            get { return _Status; }

            set { _Status = value; }
        }

        public DateTime tm
        {
            get { return _tm; }
            set { _tm = value; }
        }

        public HolidaySyncMap() { }
        
        /// <summary>
        /// Sets ID to 0 and stores the other four values unchecked. The parameterless constructor
        /// instead leaves the strings null and tm at DateTime.MinValue.
        /// </summary>
        public HolidaySyncMap(Int32 h_id, string t_id, string stat, DateTime tm)
        {
            _ID = 0;
            _holidayID = h_id;
            _TerminalID = t_id;
            _Status = stat;
            _tm = tm;
        }
    }
}
