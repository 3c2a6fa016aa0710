/*
 * Turns each NHibernate query row into its first column value, and passes the resulting list
 * through unchanged.
 */
using System.Collections;
using NHibernate.Transform;
namespace AccessManagerCore
{
    public class FirstTupleResultTransformer : IResultTransformer
    {
        public IList TransformList(IList collection)
        {
            return collection;
        }

        public object TransformTuple(object[] tuple, string[] aliases)
        {
            return tuple[0];
        }
    }
}
