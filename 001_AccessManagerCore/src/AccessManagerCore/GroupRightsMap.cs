/*
 * Per-day access rows for a group, each holding terminal, quick-access flag and a TimePattern
 * string, plus GroupAccessRights, which pairs one GroupMap with its rows so AccessRight can
 * rewrite them in place.
 */
namespace AccessManagerCore
{
    public class GroupRightsMap
    {
        public GroupRightsMap()
        {
        }

		public virtual int ID{get;set;}
		public virtual int AccessID{get;set;}
		public virtual int GroupID { get; set; }
		public virtual string TerminalSN { get; set; }
        public virtual bool QuickAccess { get; set; }
        /// <summary>
        /// Holds a DAY_OF_WEEK member name; AccessRight skips or rejects rows whose text is not
        /// one.
        /// </summary>
        public virtual string WeekDay { get; set; }
        public virtual string TimePattern { get; set; }
        public virtual bool bdefault { get; set; }
        public virtual string AccessRightName { get;set;}

        public virtual GroupMap GroupMap { get; set; }
    }

    public class GroupAccessRights
    {
        public GroupAccessRights(){}
        public GroupMap group { get; set; }
        public GroupRightsMap[] access_rights { get; set; }
    }
}
