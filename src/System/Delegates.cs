using System;

namespace System
{
    public delegate TOutput Converter<in TInput, out TOutput>(TInput input);
}
namespace System.Web.Caching
{
    /// <summary>
    /// These definitions exist for the runtime, which lacks them, so code written for System.Web
    /// keeps compiling.
    /// </summary>
    public delegate void CacheItemRemovedCallback(string key, object value, CacheItemRemovedReason reason);

    public enum CacheItemRemovedReason
    {
        /// <summary>Indicates CacheDependency changed.</summary>
        DependencyChanged,
        /// <summary>Indicates a cache expiration policy.</summary>
        Expired,
        /// <summary>Indicates the item was removed from the System.Web.Caching.Cache object by the System.Web.Caching.Cache.Insert method or the System.Web.Caching.Cache.Remove method.</summary>
        Removed,
        /// <summary>Indicates the system removed the object to free memory.</summary>
        Underused,
        Replaced
    }
}
