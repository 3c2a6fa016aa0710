/*
 * Holds one session record: numeric ID, host, user, admin level as text, last session time and a
 * timeout value.
 */
using System;

namespace AccessManagerCore
{
    public class SessionMap
    {
        public long ID { get; set; }

        public string Host { get; set; }

        public string UserID { get; set; }

        public string AdminLevel { get; set; }

        public DateTime LastSession { get; set; }

        public int SessionTimout { get; set; }
    }
}
