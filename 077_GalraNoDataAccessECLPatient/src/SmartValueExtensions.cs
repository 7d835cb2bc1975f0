/*
 * Lets any object be wrapped as a SmartValue for SmartRow field assignment.
 */
using GalraNo.Data;

namespace GalraNo.DataAccess.ECLPatient
{
    public static class SmartValueExtensions
    {
        public static SmartValue ToSmartValue(this object value)
        {
            return new SmartValue(value);
        }
    }
}
