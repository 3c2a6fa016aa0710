/*
 * Defines two persisted entities. ConfigMap is a numeric setting with a description, keyed by
 * ConfigID. APBConfigMap is the APB settings row: its type, nullable lunch-in, lunch-out and
 * auto-reset times, and a reset switch. Its three helper methods turn each stored time into a
 * concrete moment on a given day.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace AccessManagerCore
{
    public class ConfigMap
    {
        private int _ConfigID;
        private int _Value;
        private string _Descriptions;

        #region - Public Properties -

        /// <summary>
        /// ConfigDAO queries by id equal to a ConfigType value cast to int, so stored keys line up
        /// with those enum values.
        /// </summary>
        [Key]
        public virtual int ConfigID
        {
            get { return _ConfigID; }
            set { _ConfigID = value; }
        }

        public virtual int Value {
            get { return _Value; }
            set { _Value = value; }
        }


        public virtual string Descriptions {
            get { return _Descriptions; }
            set { _Descriptions = value; }
        }
        #endregion
    }

    public class APBConfigMap
    {
        private int _id;
        private APBTYPE _APB_Type;
        private Nullable<DateTime> _APB_LunchIN;
        private Nullable<DateTime> _APB_LunchOUT;
        private Nullable<DateTime> _APB_AutoResetTime;
        private bool _APB_AutoResetEnable;

        /// <summary>
        /// A new row starts with APB type DISABLE and auto reset off; the three time fields start
        /// null.
        /// </summary>
        public APBConfigMap()
        {
            this._APB_AutoResetEnable = false;
            this._APB_Type = APBTYPE.DISABLE;
        }

        #region - Public Properties -

        [Key]
        public virtual int id
        {
            get { return _id; }
            set { _id = value; }
        }

        public virtual APBTYPE APB_Type
        {
            get { return _APB_Type; }
            set { _APB_Type = value; }
        }

        public virtual Nullable<DateTime> APB_LunchIN
        {
            get { return _APB_LunchIN; }
            set { _APB_LunchIN = value; }
        }

        public virtual Nullable<DateTime> APB_LunchOUT
        {
            get { return _APB_LunchOUT; }
            set { _APB_LunchOUT = value; }
        }

        public virtual Nullable<DateTime> APB_AutoResetTime
        {
            get { return _APB_AutoResetTime; }
            set { _APB_AutoResetTime = value; }
        }

        public virtual bool APB_AutoResetEnable
        {
            get { return _APB_AutoResetEnable; }
            set { _APB_AutoResetEnable = value; }
        }

        #endregion


        #region -- public functions --

        /// <summary>
        /// Keeps the date of pTodaysDate and the hour and minute of the stored reset time, with
        /// seconds zeroed; the time part of pTodaysDate is ignored. For example, a stored 23:15:40
        /// gives that day at 23:15:00. With no stored time it returns that day at midnight. The
        /// DateTime constructor used here yields Kind Unspecified.
        /// </summary>
        public virtual DateTime getAutoResetDateTime(DateTime pTodaysDate)
        {
            DateTime retDate = new DateTime();
            if (this._APB_AutoResetTime.HasValue)
            {
                DateTime pRSTDate = this._APB_AutoResetTime.Value;
                retDate = new DateTime(pTodaysDate.Year, pTodaysDate.Month, pTodaysDate.Day, pRSTDate.Hour, pRSTDate.Minute, 0);
            }
            else
            {
                retDate = new DateTime(pTodaysDate.Year, pTodaysDate.Month, pTodaysDate.Day, 0, 0, 0);
            }
            return retDate;

        }

        /// <summary>
        /// Same rule as getAutoResetDateTime, applied to the lunch-in time.
        /// </summary>
        public virtual DateTime getLunchINDateTime(DateTime pTodaysDate)
        {
            DateTime retDate = new DateTime();
            if (this._APB_LunchIN.HasValue)
            {
                DateTime pRSTDate = this._APB_LunchIN.Value;
                retDate = new DateTime(pTodaysDate.Year, pTodaysDate.Month, pTodaysDate.Day, pRSTDate.Hour, pRSTDate.Minute, 0);
            }
            else
            {
                retDate = new DateTime(pTodaysDate.Year, pTodaysDate.Month, pTodaysDate.Day, 0, 0, 0);
            }
            return retDate;

        }

        /// <summary>
        /// Same rule applied to the lunch-out time; an unset time also gives midnight, so unset
        /// lunch-in and lunch-out produce equal results.
        /// </summary>
        public virtual DateTime getLunchOUTDateTime(DateTime pTodaysDate)
        {
            DateTime retDate = new DateTime();
            if (this._APB_LunchOUT.HasValue)
            {
                DateTime pRSTDate = this._APB_LunchOUT.Value;
                retDate = new DateTime(pTodaysDate.Year, pTodaysDate.Month, pTodaysDate.Day, pRSTDate.Hour, pRSTDate.Minute, 0);
            }
            else
            {
                retDate = new DateTime(pTodaysDate.Year, pTodaysDate.Month, pTodaysDate.Day, 0, 0, 0);
            }
            return retDate;

        }

        #endregion
    }
}
