/*
 * Serializable service reply carrying a message, a session ID and a status. Only the three
 * DataMember properties are serialized, under the contract namespace set on the class.
 */
using System.Runtime.Serialization;

using System.ComponentModel.DataAnnotations;
using AccessManagerCore;

namespace DRADEREX.API
{
    [DataContract(Namespace = "http://belsanix.com")]
    public class SvcRepsonse
    {

        private string _Message;
        private SVC_RESPONSE_STATUS _Status;
        private long _sessionID;

        [DataMember]
        public string Message {
           set { _Message = value; }
            get {return _Message;}
        }

        /// <summary>
        /// Stays 0 unless a value is assigned.
        /// </summary>
        [DataMember]
        public long SessionID
        {
            set { this._sessionID = value; }
            get { return this._sessionID; }
        }

        [DataMember]
        public SVC_RESPONSE_STATUS ResponseStatus
        {
            set { this._Status = value; }
            get { return this._Status;}
        }

    }
}
