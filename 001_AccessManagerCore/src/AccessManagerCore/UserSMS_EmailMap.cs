/*
 * Holds a user's notification settings: a message, a phone number, an email address and three
 * flags for SMS, email and LCD use. A new record starts with ID 0, empty strings and all flags
 * false. UserMap creates or receives this record, sets UserMap to point back at itself and writes
 * its normalized UserID into UserID; this class never reads that back-reference. Setters store
 * values as given, so null can be assigned to any string. Members are virtual, which NHibernate
 * needs in order to proxy them.
 */
using System;

namespace AccessManagerCore
{
    public class UserSMS_EmailMap
    {
        /// <summary>
        /// Back-reference to the owning user; the constructor leaves it null, and UserMap's
        /// UserSMS_Email getter or setter fills it in.
        /// </summary>
        private UserMap _UserMap;
            private int _ID;
            private String _UserID;
            private String _UserMessage;
            private String _UserHp;
            private String _UserEmail;
            private bool _useSMS;
            private bool _useEmail;
            private bool _useLCD;

            public UserSMS_EmailMap()
            {
                _ID = 0;
                _UserID = "";
                _UserMessage = "";
                _UserHp = "";
                _UserEmail = "";
                _useSMS = false;
                _useEmail = false;
                _useLCD = false;
            }
         
            public virtual UserMap UserMap
            {
                get
                {
                    return _UserMap;
                }
                set
                {
                    _UserMap = value;
                }
            }

            public virtual int ID
            {
                get
                {
                    return _ID;
                }
                set
                {
                    _ID = value;
                    
                }
            }
            /// <summary>
            /// Normally overwritten by UserMap's UserID setter with the uppercased, trimmed ID, so
            /// a direct assignment here can be replaced later.
            /// </summary>
            public virtual String UserID
            {
                get
                { return _UserID; }
                set
                { _UserID = value; }
            }
            public virtual String UserMessage
            {
                get
                { return _UserMessage; }
                set
                { _UserMessage = value; }
            }
            public virtual String UserHp
            {
                get
                { return _UserHp; }
                set
                { _UserHp = value; }
            }
            public virtual String UserEmail
            {
                get
                { return _UserEmail; }
                set
                { _UserEmail = value; }
            }
            public virtual bool useSMS
            {
                get
                { return _useSMS; }
                set
                { _useSMS = value; }
            }
            public virtual bool useEmail
            {
                get
                { return _useEmail; }
                set
                { _useEmail = value; }
            }
            public virtual bool useLCD
            {
                get
                { return _useLCD; }
                set
                { _useLCD = value; }
            }

    }
}
