/*
 * Entity for one group, keyed by GroupID and tied to a DepartmentMap; a new instance starts with
 * ID -1 and an empty name.
 */
using System.ComponentModel.DataAnnotations;

namespace AccessManagerCore
{
	public class GroupMap
	{
		public GroupMap()
		{
			GroupID=-1;
			GroupName = "";
		}

		// Primary Key
        [Key]
		public virtual int GroupID{get;set;}
		public virtual string GroupName{ get; set; }
        public virtual DepartmentMap DepartmentMap { get; set; }
	}
}
