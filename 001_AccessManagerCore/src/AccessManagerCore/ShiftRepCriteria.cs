/*
 * Holds the filters for shift report queries: a date range, a user id, a shift id and a
 * report-template switch, each paired with a has* flag that tells the query whether to apply it.
 * Assigning a value through its property sets the matching flag, and the flags can also be set
 * directly.
 */
using System;
namespace AccessManagerCore
{
    public class ShiftRepCriteria
    {
        DateTime _FromDate;
        DateTime _ToDate;
        string _UserID;


        bool _hasDate;
        bool _hasUserID;
        bool _allReportTemplates;

        int _ShiftID;
        bool _hasShiftID;

        public ShiftRepCriteria()
        {
            // The dates default to today from 00:00:00 to 23:59:59, but hasDate stays false. These
            // defaults apply only once hasDate is set true or a date property is assigned.
            DateTime nw = DateTime.Now;
            this._FromDate = new DateTime(nw.Year, nw.Month, nw.Day, 0, 0, 0);
            this._ToDate = new DateTime(nw.Year, nw.Month, nw.Day, 23, 59, 59);
            this._UserID = "";
            this._ShiftID = -1;

            this._hasDate = false;
            this._hasUserID = false;
            this._hasShiftID = false;
            // Starts true, while every filter flag starts false.
            this._allReportTemplates = true;
        }



        public DateTime FromDate
        {
            set { this._FromDate = value; this._hasDate = true; }
            get{return this._FromDate;}
        }

        public DateTime ToDate
        {
            set
            {
                this._ToDate = value; 
               this._hasDate = true;
            }
            get{return this._ToDate;}
        }

        public string UserID
        {
            set { 
                // The value is trimmed first, so it must not be null. An all-space id becomes
                // empty and leaves hasUserID false.
                this._UserID = value.Trim();

                if (string.IsNullOrEmpty(this._UserID))
                {
                    this._hasUserID = false;
                }
                else
                {
                    this._hasUserID = true;
                }

                
            
            }get{return this._UserID;}
        }


        public bool hasDate
        {
            set { this._hasDate = value;}
            get{return this._hasDate;}
        }

        public bool hasUserID
        {
            set{ this._hasUserID = value;}
            get{return this._hasUserID;}
        }


        public int ShiftID
        {
            set {
                this._ShiftID = value;

                // Only positive ids set the flag; 0 and the default -1 leave it off.
                if (this._ShiftID >0 )
                {
                    this._hasShiftID = true;
                }
                else
                {
                    this._hasShiftID = false;
                }
            }get{return this._ShiftID;}
        }

        public bool hasShiftID
        {
            set { this._hasShiftID = value; }
            get { return this._hasShiftID; }
        }
        public bool allReportTemplates
        {
            set { this._allReportTemplates = value; }
            get { return this._allReportTemplates; }
        }
    }
}
