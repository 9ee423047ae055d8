/*
 * Wraps Newtonsoft.Json serialization and deserialization so errors come back as values instead of
 * exceptions: each method returns a Tuple whose second item is null on success, or the caught
 * exception alongside an empty string or default(T).
 */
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
        public static Tuple<string, Exception> GetJsonStringFromObject(object obj)
        {
            try
            {
                return new Tuple<string, Exception>(JsonConvert.SerializeObject(obj), null);
            }
            catch (Exception ex)
            {
                return new Tuple<string, Exception>("", ex);
            }
        }

        public static Tuple<T, Exception> GetObjectFromJsonString<T>(string json)
        {
            try
            {
                return new Tuple<T, Exception>(JsonConvert.DeserializeObject<T>(json), null);
            }
            catch (Exception ex)
            {
                return new Tuple<T, Exception>(default(T), ex);
            }
        }

    }
}
