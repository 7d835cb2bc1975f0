using System;
using System.Globalization;
using GalraNo.Core.Encode;

namespace GalraNo.Core
{
    /// <summary>
    /// A value read from or bound for the database, with typed getters. Null and DBNull are both
    /// null. The plain getters throw InvalidCastException on null; the Safe ones give the default.
    /// </summary>
    public class NGValue
    {
        public NGValue(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public bool IsNull
        {
            get { return Value == null || Value is DBNull; }
        }

        /// <summary>The value as text; null when null.</summary>
        public string GetString()
        {
            return IsNull ? null : Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        public int GetInt32()
        {
            return Convert.ToInt32(NotNull(), CultureInfo.InvariantCulture);
        }

        public char GetChar()
        {
            var text = NotNull() as string;
            if (text != null)
            {
                return text.Length == 0 ? '\0' : text[0];
            }
            return Convert.ToChar(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>The value as a Guid string ("D" form); null when null.</summary>
        public string GetGuid()
        {
            return IsNull ? null : ToGuid().ToString();
        }

        /// <summary>The value as a Guid; Guid.Empty when null or not a Guid.</summary>
        public Guid GetSysGuidSafe()
        {
            try
            {
                return IsNull ? Guid.Empty : ToGuid();
            }
            catch (FormatException)
            {
                return Guid.Empty;
            }
        }

        /// <summary>A date or its text; eight digits are read as yyyyMMdd.</summary>
        public DateTime GetDateTime()
        {
            var text = NotNull() as string;
            if (text == null)
            {
                return Convert.ToDateTime(Value, CultureInfo.InvariantCulture);
            }
            text = text.Trim();
            return text.Length == 8
                ? DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture)
                : DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>The date; DateTime.MinValue when null or not a date.</summary>
        public DateTime GetDateTimeSafe()
        {
            try
            {
                return IsNull ? DateTime.MinValue : GetDateTime();
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// The value as T (nullable types allowed); default(T) when null. Booleans also read
        /// 1/0, Y/N, T/F and Yes/No; enums read their names or numbers.
        /// </summary>
        public T ConvertTo<T>()
        {
            if (IsNull)
            {
                return default(T);
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsInstanceOfType(Value))
            {
                return (T)Value;
            }
            if (type == typeof(bool))
            {
                return (T)(object)ToBoolean();
            }
            if (type == typeof(Guid))
            {
                return (T)(object)ToGuid();
            }
            if (type == typeof(DateTime))
            {
                // Dates kept as text hold "" for no date (GetNGDate writes it): that reads as MinValue.
                var text = Value as string;
                return (T)(object)(text != null && text.Trim().Length == 0 ? DateTime.MinValue : GetDateTime());
            }
            if (type == typeof(char))
            {
                return (T)(object)GetChar();
            }
            if (type.IsEnum)
            {
                var text = Value as string;
                return (T)(text != null
                    ? Enum.Parse(type, text.Trim(), true)
                    : Enum.ToObject(type, Convert.ChangeType(Value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture)));
            }
            return (T)Convert.ChangeType(Value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>The date as stored: yyyyMMdd, "" for no date.</summary>
        public string GetNGDate()
        {
            return NGFormat.Date(Value);
        }

        public string GetNGPhone()
        {
            return NGFormat.Digits(Value);
        }

        public string GetNGPhoneExt()
        {
            return NGFormat.Digits(Value);
        }

        public string GetNGZip()
        {
            return NGFormat.Zip(Value);
        }

        public string GetNGSSN()
        {
            return NGFormat.Digits(Value);
        }

        public string GetNGEmail()
        {
            return NGFormat.Email(Value);
        }

        public override string ToString()
        {
            return GetString() ?? string.Empty;
        }

        private object NotNull()
        {
            if (IsNull)
            {
                throw new InvalidCastException("The value is null.");
            }
            return Value;
        }

        private Guid ToGuid()
        {
            if (Value is Guid)
            {
                return (Guid)Value;
            }
            var bytes = Value as byte[];
            return bytes != null ? new Guid(bytes) : new Guid(Convert.ToString(Value, CultureInfo.InvariantCulture).Trim());
        }

        private bool ToBoolean()
        {
            var text = Value as string;
            if (text == null)
            {
                return Convert.ToBoolean(Value, CultureInfo.InvariantCulture);
            }
            switch (text.Trim().ToUpperInvariant())
            {
                case "1": case "Y": case "YES": case "T": case "TRUE":
                    return true;
                case "0": case "N": case "NO": case "F": case "FALSE": case "":
                    return false;
                default:
                    throw new FormatException("Not a boolean: '" + text + "'");
            }
        }
    }
}
