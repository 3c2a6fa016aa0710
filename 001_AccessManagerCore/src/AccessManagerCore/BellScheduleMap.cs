/*
 * Holds one bell schedule entry for a terminal. Its Duration, Day and Time setters never reject a
 * value: anything outside the accepted set is stored as 0.
 */
namespace AccessManagerCore
{
    public class BellScheduleMap
    {
        public virtual int BellSchedID { get; set; }
        public virtual string TerminalID { get; set; }
        public virtual bool Bell { get; set; }
        public virtual bool Buzzer { get; set; }
        private int _Day;
        private int _Time;
        private int _Duration;


        /// <summary>
        /// Only 5, 10 or 15 are kept. Any other value, for example 7, stores 0.
        /// </summary>
        public virtual int Duration
        {
            get { return _Duration; }
            set {
                switch (value)
                {
                case 5:
                case 10:
                case 15:
                    _Duration = value;
                    break;
                default:
                    _Duration = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// The range is 0 through 7 inclusive. A value of 8 or -1 is stored as 0.
        /// </summary>
        public virtual int Day
        {
            get { return _Day; }
            set { if (value >= 0 && value <= 7) {
                _Day = value;
            } else {
                _Day = 0;
            }
            }
        }

        /// <summary>
        /// The range is 0 through 1440 inclusive. A value of 1500 is stored as 0.
        /// </summary>
        public virtual int Time
        {
            get { return _Time; }
            set { 
                if (value >= 0 && value <= 1440) {
                    _Time = value;
                } else {
                    _Time = 0;
                }
            }
        }
    }
}
