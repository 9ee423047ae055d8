/*
 * Returns the text of documents embedded as manifest resources in the assembly that contains
 * ContentsLoader, with one public method per document. The language-aware methods lower-case a
 * two-letter code, map it to a resource name carrying that language suffix, and send every
 * unmatched code to the English file. All of them end in getString, which opens the named resource
 * and reads it to the end as one string. Each call reads the resource afresh; nothing is cached
 * between calls.
 */
using System;
using System.Reflection;
using System.IO;

namespace NordeRex.Resources
{
    /// <summary>
    /// テキストファイルからのStringへのロード処理。
    /// </summary>
    public static class ContentsLoader
    {
        internal static string[] Names { get; set; }
        internal static Assembly Assembly { get; set; }

        #region String に入れる

        /// <summary>
        /// LICENSE を取得する
        ///
        /// String に入れる
        /// </summary>
        /// <returns>LICENSE</returns>
        public static string GetLicenseString()
        {
            // The name must equal the embedded file's manifest resource name exactly; a wrong name
            // shows up in getString as an exception, not as an empty string.
            return getString("NordeRex.Resources.Document.Newtonsoft_Json.txt");
        }

        /// <summary>
        /// EULA を取得する
        ///
        /// String に入れる
        /// </summary>
        /// <param name="lang_code">言語コード</param>
        /// <returns>選択された言語の EULA</returns>
        public static string GetEULAString(string lang_code)
        {
            // lang_code must not be null, since ToLower is called on it directly. Matching is
            // exact after lower-casing: "DE" becomes "de" and selects EULA_de.txt, while a
            // regional tag such as "de-AT" or an empty string matches no case and falls to the
            // English default.
            switch (lang_code.ToLower())
            {
                // スペイン語
                case "es":
                    return getString("NordeRex.Resources.Document.EULA_es.txt");
                // フランス語
                case "fr":
                    return getString("NordeRex.Resources.Document.EULA_fr.txt");
                // ドイツ語
                case "de":
                    return getString("NordeRex.Resources.Document.EULA_de.txt");
                // イタリア語
                case "it":
                    return getString("NordeRex.Resources.Document.EULA_it.txt");
                // オランダ語
                case "nl":
                    return getString("NordeRex.Resources.Document.EULA_nl.txt");
                // ポルトガル語
                case "pt":
                    return getString("NordeRex.Resources.Document.EULA_pt.txt");
                // デンマーク語
                case "da":
                    return getString("NordeRex.Resources.Document.EULA_da.txt");
                // フィンランド語
                case "fi":
                    return getString("NordeRex.Resources.Document.EULA_fi.txt");
                // ノルウェー語
                case "no":
                    return getString("NordeRex.Resources.Document.EULA_no.txt");
                // スウェーデン語
                case "sv":
                    return getString("NordeRex.Resources.Document.EULA_sv.txt");

                // 以後は英語で対応する。
                // 英語
                default:
                    // Every code other than the ten listed, including "en" itself, ends here.
                    return getString("NordeRex.Resources.Document.EULA_en.txt");
            }
        }

        /// <summary>
        /// Privacy Policy を取得する
        ///
        /// String に入れる
        /// </summary>
        /// <param name="lang_code">言語コード</param>
        /// <returns>選択された言語の Privacy Policy</returns>
        public static string GetPrivacyPolicyString(string lang_code)
        {
            // Same mapping as GetEULAString but with the PP_ prefix; the switches are independent,
            // so a language added to one must be added to each of the others separately.
            switch (lang_code.ToLower())
            {
                // スペイン語
                case "es":
                    return getString("NordeRex.Resources.Document.PP_es.txt");
                // フランス語
                case "fr":
                    return getString("NordeRex.Resources.Document.PP_fr.txt");
                // ドイツ語
                case "de":
                    return getString("NordeRex.Resources.Document.PP_de.txt");
                // イタリア語
                case "it":
                    return getString("NordeRex.Resources.Document.PP_it.txt");
                // オランダ語
                case "nl":
                    return getString("NordeRex.Resources.Document.PP_nl.txt");
                // ポルトガル語
                case "pt":
                    return getString("NordeRex.Resources.Document.PP_pt.txt");
                // デンマーク語
                case "da":
                    return getString("NordeRex.Resources.Document.PP_da.txt");
                // フィンランド語
                case "fi":
                    return getString("NordeRex.Resources.Document.PP_fi.txt");
                // ノルウェー語
                case "no":
                    return getString("NordeRex.Resources.Document.PP_no.txt");
                // スウェーデン語
                case "sv":
                    return getString("NordeRex.Resources.Document.PP_sv.txt");

                // 以後は英語で対応する。
                // 英語
                default:
                    return getString("NordeRex.Resources.Document.PP_en.txt");
            }
        }

        /// <summary>
        /// ライセンス（iOS 向け）を取得する
        ///
        /// String に入れる
        /// </summary>
        /// <returns>ライセンス</returns>
        public static string GetLicenseStringForIOS()
        {
            // This license text has no language variant; the same resource is returned whatever
            // the UI language.
            return getString("NordeRex.Resources.Document.License_iOS.txt");
        }

        /// <summary>
        /// ライセンス（Android 向け）を取得する
        ///
        /// String に入れる
        /// </summary>
        /// <returns>ライセンス</returns>
        public static string GetLicenseStringForAndroid()
        {
            return getString("NordeRex.Resources.Document.License_Android.txt");
        }

        /// <summary>
        /// Offer 用 Privacy Policy を取得する
        ///
        /// String に入れる
        /// </summary>
        /// <param name="lang_code">言語コード</param>
        /// <returns>Offer 用 Privacy Policy</returns>
        public static string GetOfferPrivacyPolicyString(string lang_code)
        {
            // Offer_PP_ resources use the same ten codes and English fallback; for example "SV"
            // lower-cases to "sv" and loads Offer_PP_sv.txt.
            switch (lang_code.ToLower())
            {
                // スペイン語
                case "es":
                    return getString("NordeRex.Resources.Document.Offer_PP_es.txt");
                // フランス語
                case "fr":
                    return getString("NordeRex.Resources.Document.Offer_PP_fr.txt");
                // ドイツ語
                case "de":
                    return getString("NordeRex.Resources.Document.Offer_PP_de.txt");
                // イタリア語
                case "it":
                    return getString("NordeRex.Resources.Document.Offer_PP_it.txt");
                // オランダ語
                case "nl":
                    return getString("NordeRex.Resources.Document.Offer_PP_nl.txt");
                // ポルトガル語
                case "pt":
                    return getString("NordeRex.Resources.Document.Offer_PP_pt.txt");
                // デンマーク語
                case "da":
                    return getString("NordeRex.Resources.Document.Offer_PP_da.txt");
                // フィンランド語
                case "fi":
                    return getString("NordeRex.Resources.Document.Offer_PP_fi.txt");
                // ノルウェー語
                case "no":
                    return getString("NordeRex.Resources.Document.Offer_PP_no.txt");
                // スウェーデン語
                case "sv":
                    return getString("NordeRex.Resources.Document.Offer_PP_sv.txt");

                // 以後は英語で対応する。
                // 英語
                default:
                    return getString("NordeRex.Resources.Document.Offer_PP_en.txt");
            }
        }

        #endregion

        /// <summary>
        /// ファイル名からテキストを取得する
        /// </summary>
        /// <param name="resourceName">取得するファイル名</param>
        /// <returns>ファイルから記載情報</returns>
        private static string getString(string resourceName)
        {
            // The assembly is resolved from this type on every call, so resources are always read
            // from the assembly that contains ContentsLoader.
            var assembly = typeof(ContentsLoader).GetTypeInfo().Assembly;
            Stream stream = null;
            try
            {
                // GetManifestResourceStream returns null when no resource has this name; the
                // StreamReader constructor then throws ArgumentNullException, which propagates to
                // the caller.
                stream = assembly.GetManifestResourceStream(resourceName);
                using (var reader = new StreamReader(stream))
                {
                    // Once the reader exists it owns the stream and disposes it at the end of the
                    // using block, so the local is cleared to keep the finally block from
                    // disposing it a second time.
                    stream = null;
                    // The whole resource becomes one string; StreamReader honours a byte-order
                    // mark and otherwise decodes as UTF-8.
                    return reader.ReadToEnd();
                }
            }
            finally
            {
                // Non-null only if the StreamReader constructor threw after the stream was opened;
                // then nothing else owns the stream, so it is disposed here.
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }
    }
}
