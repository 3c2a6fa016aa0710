/*
 * Holds one queued sync package for a terminal (ID, terminal, sync type, raw package bytes and
 * timestamp) with virtual members for NHibernate mapping.
 */
using System;
namespace AccessManagerCore
{
    public class SyncDBMap
    {
        public SyncDBMap()
        {

        }

        public virtual Int32 ID
        { get; set; }

        public virtual string TerminalID
        { get; set; }

        public virtual SyncType SyncDBType
        { get; set; }

        public virtual Byte[] SyncPackage
        { get; set; }

        public virtual DateTime tm
        { get; set; }
    }
}
