/*
 * Its single member, XMLCONFIGFILE, has value 0, the enum default.
 */
namespace AccessManagerCore
{
    public enum nHibernateConfigType
    {
        XMLCONFIGFILE
    }
}
