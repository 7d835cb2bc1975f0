using System;

namespace RenvoVo.Server
{
    /// <summary>
    /// This attribute is made to decorate WCF service classes for mobile requirements (ie Mobile Apps)
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class IxlaTraAttribute : Attribute
    {
        /// <summary>
        /// Marker attribute only; it applies to classes, is not inherited by subclasses and may
        /// appear once per class.
        /// </summary>
        public IxlaTraAttribute()
        {

        }
    }
}
