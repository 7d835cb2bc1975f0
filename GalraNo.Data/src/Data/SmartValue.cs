using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using GalraNo.Core;

namespace GalraNo.Data
{
    /// <summary>
    /// A column or parameter value as the database gave it, with the typed getters of NGValue and
    /// those reads of database columns need. Plain getters throw on null; Safe ones give the default.
    /// </summary>
    public class SmartValue : NGValue
    {
        private static readonly MethodInfo ConvertToMethod = typeof(NGValue).GetMethod("ConvertTo");

        public SmartValue(object value)
            : base(value)
        {
        }

        public bool IsDBNull
        {
            get { return IsNull; }
        }

        /// <summary>True when the value is null or empty text.</summary>
        public bool IsNullOrEmpty
        {
            get { return string.IsNullOrEmpty(GetString()); }
        }

        /// <summary>True when the value is a Guid or Guid text.</summary>
        public bool IsGUID
        {
            get
            {
                Guid guid;
                return Value is Guid || Value is string && Guid.TryParse((string)Value, out guid);
            }
        }

        /// <summary>The first character; '\0' for null or empty, so a missing flag matches no letter.</summary>
        public new char GetChar()
        {
            return IsNull ? '\0' : base.GetChar();
        }

        /// <summary>The value as an int; 0 when null or not a number.</summary>
        public int GetInt32Safe()
        {
            int result;
            if (IsNull)
            {
                return 0;
            }
            if (Value is string)
            {
                return int.TryParse(((string)Value).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
            try
            {
                return Convert.ToInt32(Value, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is OverflowException || e is FormatException)
            {
                return 0;
            }
        }

        public short GetInt16()
        {
            return Convert.ToInt16(NotNull(), CultureInfo.InvariantCulture);
        }

        /// <summary>True/false from a bit, a number or a Y/N, T/F, Yes/No flag.</summary>
        public bool GetBoolean()
        {
            NotNull();
            return ConvertTo<bool>();
        }

        /// <summary>The flag; false when null or not a flag.</summary>
        public bool GetBooleanSafe()
        {
            try
            {
                return ConvertTo<bool>();
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>The number, or null when the column is null.</summary>
        public double? GetNullableDouble()
        {
            return IsNull ? (double?)null : Convert.ToDouble(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>The number; 0 when null or not a number.</summary>
        public decimal GetDecimalSafe()
        {
            try
            {
                return IsNull ? 0m : Convert.ToDecimal(Value, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is OverflowException || e is FormatException)
            {
                return 0m;
            }
        }

        public Guid GetSysGuid()
        {
            NotNull();
            return ConvertTo<Guid>();
        }

        /// <summary>The bytes of a binary column; null when null.</summary>
        public byte[] GetImage()
        {
            return IsNull ? null : (byte[])Value;
        }

        /// <summary>The value as the given type (ConvertTo&lt;T&gt; for a type known at run time).</summary>
        internal object ConvertTo(Type type)
        {
            if (type == typeof(string))
            {
                return GetString();
            }
            try
            {
                return ConvertToMethod.MakeGenericMethod(type).Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private object NotNull()
        {
            if (IsNull)
            {
                throw new InvalidCastException("The value is null.");
            }
            return Value;
        }
    }
}
