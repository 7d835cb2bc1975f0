/*
 * Marker attribute with no data, allowed once per class and not inherited.
 */
using System;

namespace RenvoVo.Server
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class InProcServiceBehaviorAttribute : Attribute
    {
        public InProcServiceBehaviorAttribute()
        {
        }
    }
}
