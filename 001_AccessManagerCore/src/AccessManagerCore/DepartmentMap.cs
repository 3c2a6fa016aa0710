/*
 * Holds one department record (ID, name, description) as an NHibernate entity. Its properties are
 * virtual so NHibernate can proxy the class, and DepartmentID carries the key attribute.
 */
using NHibernate;

namespace AccessManagerCore
{
	/// <summary>
	/// department table
	/// </summary>
    public class DepartmentMap
    {
        private int _DepartmentID;
        private string _DepartmentName;
        private string _DepartmentDesc;

        public DepartmentMap()
        {
            // New instances start with ID -1 and empty strings, so the name and description read
            // as empty rather than null until set.
            _DepartmentID = -1;
            _DepartmentName = "";
            _DepartmentDesc = "";
        }

        [System.ComponentModel.DataAnnotations.Key()] 
        public virtual int DepartmentID
        {
            get { return _DepartmentID;  }
            set { _DepartmentID = value;  }
        }

        public virtual string DepartmentName
        {
            get { return _DepartmentName; }
            set { _DepartmentName = value; }
        }

        public virtual string DepartmentDesc
        {
            get { return _DepartmentDesc; }
            set { _DepartmentDesc = value; }
        }
    }
}
