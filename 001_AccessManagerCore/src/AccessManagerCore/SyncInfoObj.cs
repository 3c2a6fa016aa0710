/*
 * Describes one sync job for a terminal: its SyncType, the terminal ID, and two lists that pair
 * each sync item ID with a data ID by position. A new object starts with SyncType.NONE, an empty
 * terminal ID and empty lists.
 */
using System;
using System.Collections.Generic;

namespace AccessManagerCore
{
    public class SyncInfoObj
    {
        #region member variables
        SyncType _syncType;
        String _terminalID;
        List<Int32> _syncItemIDs;
        List<String> _syncDataIDs;
        #endregion

        public SyncInfoObj()
        {
            _syncItemIDs = new List<int>();
            _syncDataIDs = new List<string>();
            _syncType = SyncType.NONE;
            _terminalID = "";
        }

        public SyncType syncType 
        {
            set {_syncType = value;}
            get { return _syncType; }
        }

        public String TerminalID
        {
            set { _terminalID = value; }
            get { return _terminalID; }
        }

        public List<Int32> syncItemIDList
        {
            get { return _syncItemIDs; }
        }

        public List<string> syncDataIDList
        {
            get { return _syncDataIDs; }
        }

        /// <summary>
        /// Rejects IDs of 0 or below before adding anything, so through this method both lists grow
        /// together and index i in one matches index i in the other. The getters return the live
        /// lists, so adding to them directly bypasses both the check and the pairing. pDataID is
        /// not checked and may be null.
        /// </summary>
        public void addSyncItemaIDandDataID(Int32 pSyncID, String pDataID)
        {
            if (pSyncID <= 0)
            {
                throw new Exception("Invalid Sync ID , must be greater than 0");
            }
            _syncItemIDs.Add(pSyncID);
            _syncDataIDs.Add(pDataID);
        }
    }
}
