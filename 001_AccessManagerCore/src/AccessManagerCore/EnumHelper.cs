/*
 * Each class binds one enum to NHibernate's EnumStringType, so columns mapped with it hold the
 * member name, up to 255 characters, instead of its number. Renaming a member therefore changes
 * what is written and read.
 */
using NHibernate.Type;

namespace AccessManagerCore
{
    public class TRIGGERTYPE_EnumType : EnumStringType
    {
        public TRIGGERTYPE_EnumType() : base(typeof(TRIGGERTYPE), 255)
        {

        }
    }

    public class REPORTLOGSTATUS_EnumType : EnumStringType
    {
        public REPORTLOGSTATUS_EnumType()
            : base(typeof(REPORTLOGSTATUS), 255)
        {

        }
    }

    public class ROUNDINGTYPE_EnumType : EnumStringType
    {
        public ROUNDINGTYPE_EnumType()
            : base(typeof(ROUNDINGTYPE), 255)
        {

        }
    }

    public class APBTYPE_EnumType : EnumStringType
    {
        public APBTYPE_EnumType()
            : base(typeof(APBTYPE), 255)
        {

        }
    }
}
