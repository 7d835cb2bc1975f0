/*
 * An ApplicationException subclass whose constructors take trailing key/value arguments. Each pair
 * is stored raw in OriginalData and as strings in the inherited Data dictionary. Static and
 * instance helpers format an exception, or its chain of inner exceptions, as CRLF-separated text
 * that includes those Data entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace GalraNo.ImagingControl
{
    [Serializable()]
    public class ImagingException : ApplicationException
    {

        /// <summary>
        /// Holds each pair with its original key and value objects, while the inherited Data
        /// dictionary gets string forms of the same pairs.
        /// </summary>
        public Dictionary<object, object> OriginalData = new Dictionary<object, object>();

        public ImagingException(params object[] dataPairs)
        {
            LoadDataPairs(dataPairs);
        }

        public ImagingException(string message, params object[] dataPairs)
            : base(message)
        {
            LoadDataPairs(dataPairs);
        }

        public ImagingException(string message, Exception innerException, params object[] dataPairs)
            : base(message, innerException)
        {
            LoadDataPairs(dataPairs);
        }


        public ImagingException(SerializationInfo info, StreamingContext context, params object[] dataPairs)
            : base(info, context)
        {
            LoadDataPairs(dataPairs);
        }

        //Load key/value pairs passed into our object constructors..
        private void LoadDataPairs(object[] pairs)
        {
            try
            {
                if ((pairs == null) || (pairs.GetLength(0) == 0))
                {
                    return;
                }

                var pairArray = new List<object>(pairs);

                // An odd count gives the last key a null value, so ("id", 5, "name") stores id=5
                // and name=null.
                if ((pairArray.Count % 2) != 0)
                {
                    pairArray.Add(null);
                }

                object key = null;
                object value = null;
                string keyStr = string.Empty;
                string valueStr = string.Empty;

                for (int i = 0; i < pairArray.Count; i = (i + 2))
                {
                    key = pairArray[i];
                    value = pairArray[i + 1];

                    // A repeated key keeps its first value in both dictionaries. A null key makes
                    // ContainsKey throw, and the empty catch then ends the loop while keeping the
                    // earlier pairs, so no constructor fails because of its pairs.
                    if (!OriginalData.ContainsKey(key))
                    {
                        OriginalData.Add(key, value);
                    }

                    keyStr = key.ToString();
                    valueStr = (value != null) ? value.ToString() : null;

                    // Data is keyed by the string form of the key, so keys whose ToString results
                    // match collide here even when they are distinct in OriginalData.
                    if (!Data.Contains(keyStr))
                    {
                        Data.Add(keyStr, valueStr);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes one CRLF-terminated line each for the message, every Data entry with a non-null
        /// key (null values print as "null"), the target site, the type and the source. The stack
        /// trace comes last, with no trailing line break.
        /// </summary>
        static string FormatExceptionInfo(Exception ex)
        {
            string trace = string.Empty;

            trace += string.Format("MESSAGE: {0}\r\n", ex.Message);

            if (ex.Data != null)
            {
                object value;
                foreach (object key in ex.Data.Keys)
                {
                    if (key != null)
                    {
                        value = ex.Data[key];
                        if (value == null)
                        {
                            value = "null";
                        }
                        trace += string.Format("DATA:{0}={1}\r\n", key, value);
                    }
                }
            }

            trace += string.Format("TARGET:{0}\r\n", ex.TargetSite);
            trace += string.Format("TYPE:{0}\r\n", ex.GetType());
            trace += string.Format("SOURCE:{0}\r\n", ex.Source);
            trace += string.Format("TRACE: {0}", ex.StackTrace);

            return trace;

        }

        public static string GetDetailedExceptionInfo(Exception ex)
        {
            return FormatExceptionInfo(ex);
        }

        public string GetDetailedExceptionInfo()
        {
            return FormatExceptionInfo(this);
        }

        public string GetDetailedInnerExceptionInfo()
        {
            return GetDetailedInnerExceptionInfo(this);
        }

        /// <summary>
        /// Walks the InnerException chain without the outer exception, numbering sections from 1.
        /// For A wrapping B wrapping C, it yields #1 for B and #2 for C, and it returns an empty
        /// string when there is no inner exception.
        /// </summary>
        public static string GetDetailedInnerExceptionInfo(Exception ex)
        {
            string trace = string.Empty;

            Exception innerEx = ex.InnerException;
            int idx = 0;
            while (innerEx != null)
            {
                idx++;
                trace += string.Format("\r\n\r\nINNER EXCEPTION [#{0}]\r\n", idx);
                trace += FormatExceptionInfo(innerEx);
                innerEx = innerEx.InnerException;
            }

            return trace;
        }

    }
}
