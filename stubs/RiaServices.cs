// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.Server / .Hosting), which no
// registry serves: only the attributes that the mapped classes carry. They mark members for a
// RIA client and change nothing at run time here.
using System;

namespace System.ServiceModel.DomainServices.Hosting
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EnableClientAccessAttribute : Attribute { }
}

namespace System.ServiceModel.DomainServices.Server
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IncludeAttribute : Attribute { }
}

namespace System.ComponentModel.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class CompositionAttribute : Attribute { }
}
