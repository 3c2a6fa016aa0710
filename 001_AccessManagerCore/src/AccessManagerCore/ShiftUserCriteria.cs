/*
 * Filters for listing user-shift assignments: a shift id and a user id, each with a read-only has*
 * flag that changes only when the value is assigned.
 */
namespace AccessManagerCore
{
    public class ShiftUserCriteria
    {
        int _ShiftID;
        string _UserID;


        bool _hasShiftID;
        bool _hasUserID;


        public ShiftUserCriteria()
        {
            this._hasShiftID = false;
            this._hasUserID = false;
        }


        public string UserID
        {
            set {
                 // The value is not trimmed, so a whitespace-only id still counts as present.
                 this._UserID =  value;

                 if (string.IsNullOrEmpty(value))
                 {
                     this._hasUserID = false;
                 }
                 else
                 {
                     this._hasUserID = true;
                 }
            
            }get{return this._UserID;}
        }


        public int ShiftID{
            set { 
                   this._ShiftID = value;

                // Unlike ShiftRepCriteria, 0 counts as a valid shift id here; any negative value
                // turns the filter off.
                if (this._ShiftID >= 0)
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
            get { return this._hasShiftID; }
        }

        public bool hasUserID
        {
            get { return this._hasUserID; }
        }
    }
}
