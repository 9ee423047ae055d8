using Newtonsoft.Json;
using System;

namespace NordeRex.Resources
{
    /// <summary>
    /// JsonHelper クラスです。
    ///
    /// Json に関する操作をまとめた Helper クラスを提供します。
    /// </summary>
    public class JsonHelper
    {
        /// <summary>
        /// This never throws. On success the result is (json, null), and on failure it is ("",
        /// exception), so callers must check Item2 rather than test the string.
        /// </summary>
        public static System.Tuple<string, Exception> GetJsonStringFromObject(object obj)
        {
            try
            {
                var jsonString = JsonConvert.SerializeObject(obj);
                return new System.Tuple<string, Exception>(jsonString, null);
            }
            catch (Exception ex)
            {
                return new System.Tuple<string, Exception>("", ex);
            }
        }

        /// <summary>
        /// This never throws. On failure Item1 is default(T), which is null for reference types. A
        /// null or "null" input may also yield default(T) with no exception.
        /// </summary>
        public static System.Tuple<T, Exception> GetObjectFromJsonString<T>(string json)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject<T>(json);
                return new System.Tuple<T, Exception>(obj, null);
            }
            catch (Exception ex)
            {
                return new System.Tuple<T, Exception>(default(T), ex);
            }
        }

    }
}
