/*
 * Maps each ErrorCode to a message and a title string taken from the localized resources. One
 * instance is created by the static initializer and shared through Instance; its constructor fills
 * both maps once, and GetMessage and GetTitle only read them. A code missing from a map yields an
 * empty string instead of an exception.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using NordeRex.Resources.Strings;


namespace NordeRexSharedProject.Models
{
    /// <summary>
    /// OSSサービスエラーメッセージ取得クラス
    /// </summary>
    public class ErrorService
    {
        /// <summary>
        /// エラーメッセージマップ
        /// </summary>
        private Dictionary<ErrorCode, string> error_message_map;
        /// <summary>
        /// Filled by createErrorInfo with the same keys as the message map and read only by
        /// GetTitle.
        /// </summary>
        private Dictionary<ErrorCode, string> error_title_map;
        /// <summary>
        /// Built by the static initializer, so both maps exist before Instance first returns.
        /// </summary>
        private static ErrorService instance = new ErrorService();
        public static ErrorService Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Private, so Instance is the only way to reach the maps.
        /// </summary>
        private ErrorService()
        {
            //エラーメッセージ情報定義
            createErrorInfo();
        }

        /// <summary>
        /// このサービスに関連するサービスエラーメッセージを取得します。
        /// </summary>
        /// <param name="code"></param>
        /// <returns>エラーコードに該当するメッセージ</returns>
        public string GetMessage(ErrorCode code)
        {
            string message;
            // TryGetValue avoids a KeyNotFoundException: E00000, for example, has no entry and
            // returns "".
            if (!this.error_message_map.TryGetValue(code, out message))
            {
                message = "";
            }

            return message;
        }

        /// <summary>
        /// Same lookup as GetMessage, on the title map; codes without an entry give an empty title,
        /// and Unknown maps to an empty title too.
        /// </summary>
        public string GetTitle(ErrorCode code)
        {
            string title;
            if (!this.error_title_map.TryGetValue(code, out title))
            {
                title = "";
            }

            return title;
        }

        /// <summary>
        /// エラーメッセージを定義します。
        /// </summary>
        private void createErrorInfo()
        {
            //エラーメッセージ情報設定
            this.error_message_map = new Dictionary<ErrorCode, string>()
            {
                { ErrorCode.E00001, Resources.RS_E00001},
                { ErrorCode.E00002, Resources.RS_E00002},
                { ErrorCode.E00003, Resources.RS_E00003},
                { ErrorCode.E00004, Resources.RS_E00004},
                { ErrorCode.E00005, Resources.RS_E00005},
                { ErrorCode.E00006, Resources.RS_E00006},
                { ErrorCode.E00007, Resources.RS_E00007},
                { ErrorCode.E00008, Resources.RS_E00008},
                { ErrorCode.E00009, Resources.RS_E00009},
                { ErrorCode.E00010, Resources.RS_E00010},
                { ErrorCode.E00011, Resources.RS_E00011},
                { ErrorCode.E00012, Resources.RS_E00012},
                { ErrorCode.E00013, Resources.RS_E00013},
                { ErrorCode.E00014, Resources.RS_E00014},
                { ErrorCode.E00015, Resources.RS_E00015},
                { ErrorCode.E00016, Resources.RS_ERROR},
                { ErrorCode.E00017, Resources.RS_E00017},
                { ErrorCode.E00018, Resources.RS_E00018},
                { ErrorCode.E00019, Resources.RS_E00019},
                { ErrorCode.E00020, Resources.RS_E00020},
                { ErrorCode.E00021, Resources.RS_E00021},
                { ErrorCode.E00022, Resources.RS_E00022},
                { ErrorCode.E00023, Resources.RS_E00023},
                { ErrorCode.E00024, Resources.RS_E00024},
                { ErrorCode.E00025, Resources.RS_E00025},
                { ErrorCode.E00026, Resources.RS_E00006},
                { ErrorCode.E00027, Resources.RS_E00027},
                { ErrorCode.E00028, Resources.RS_E00002},
                { ErrorCode.E00029, Resources.RS_E00002},//getCouponStatusは未対応なのでE00002
                { ErrorCode.E00030, Resources.RS_E00002},//最低文字数エラーは表示不要
                { ErrorCode.Unknown, ""}
            };
            // Mirrors the message map key for key, including its reuse: E00016 uses RS_ERROR for
            // both texts, E00026 shows the E00006 texts, and E00028 to E00030 show the E00002
            // texts. A new code must be added to both maps, or one of the two lookups returns an
            // empty string.
            this.error_title_map = new Dictionary<ErrorCode, string>()
            {
                { ErrorCode.E00001, Resources.RS_E00001_TITLE},
                { ErrorCode.E00002, Resources.RS_E00002_TITLE},
                { ErrorCode.E00003, Resources.RS_E00003_TITLE},
                { ErrorCode.E00004, Resources.RS_E00004_TITLE},
                { ErrorCode.E00005, Resources.RS_E00005_TITLE},
                { ErrorCode.E00006, Resources.RS_E00006_TITLE},
                { ErrorCode.E00007, Resources.RS_E00007_TITLE},
                { ErrorCode.E00008, Resources.RS_E00008_TITLE},
                { ErrorCode.E00009, Resources.RS_E00009_TITLE},
                { ErrorCode.E00010, Resources.RS_E00010_TITLE},
                { ErrorCode.E00011, Resources.RS_E00011_TITLE},
                { ErrorCode.E00012, Resources.RS_E00012_TITLE},
                { ErrorCode.E00013, Resources.RS_E00013_TITLE},
                { ErrorCode.E00014, Resources.RS_E00014_TITLE},
                { ErrorCode.E00015, Resources.RS_E00015_TITLE},
                { ErrorCode.E00016, Resources.RS_ERROR},
                { ErrorCode.E00017, Resources.RS_E00017_TITLE},
                { ErrorCode.E00018, Resources.RS_E00018_TITLE},
                { ErrorCode.E00019, Resources.RS_E00019_TITLE},
                { ErrorCode.E00020, Resources.RS_E00020_TITLE},
                { ErrorCode.E00021, Resources.RS_E00021_TITLE},
                { ErrorCode.E00022, Resources.RS_E00022_TITLE},
                { ErrorCode.E00023, Resources.RS_E00023_TITLE},
                { ErrorCode.E00024, Resources.RS_E00024_TITLE},
                { ErrorCode.E00025, Resources.RS_E00025_TITLE},
                { ErrorCode.E00026, Resources.RS_E00006_TITLE},
                { ErrorCode.E00027, Resources.RS_E00027_TITLE},
                { ErrorCode.E00028, Resources.RS_E00002_TITLE},
                { ErrorCode.E00029, Resources.RS_E00002_TITLE},//getCouponStatusは未対応なのでE00002
                { ErrorCode.E00030, Resources.RS_E00002_TITLE},//最低文字数エラーは表示不要
                { ErrorCode.Unknown, ""}
            };
        }
    }
}
