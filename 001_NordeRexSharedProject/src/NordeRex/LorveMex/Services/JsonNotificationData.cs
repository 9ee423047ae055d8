using System;

namespace NordeRex.LorveMex.Services
{
    /// <summary>
    /// Only the type field is read at first; it selects the channel before the body is parsed as
    /// ink or coupon data.
    /// </summary>
    public class JsonNotificationData
    {
        /// <summary>
        /// Expected values are the ink and coupon type constants of the messaging service; others
        /// are dropped.
        /// </summary>
        public String type { get; set; }
    }

    /// <summary>
    /// プリンターが保持しているインク残量不足通知の情報
    /// </summary>
    public class InkNotificationData
    {
        // シリアル番号
        public String serialNumber { get; set; }

        // モデル名 例：DCP-J152N
        public String modelName { get; set; }

        // 黒インクの残量 ※0..1の値
        public String black { get; set; }

        // 黄インクの残量 ※0..1の値
        public String yellow { get; set; }

        // マゼンダインクの残量 ※0..1の値
        public String magenta { get; set; }

        // シアンインクの残量 ※0..1の値
        public String cyan { get; set; }
    }

    /// <summary>
    /// プリンターが保持しているクーポン情報
    /// </summary>
    public class CouponNotificationData
    {
        // 割引クーポン情報の識別コード(文字列) 例：1
        // 未定義の値の場合：NULL
        public String couponCode { get; set; }

        // 割引クーポン情報の利用開始タイム 例：2016040315
        // 未定義の値の場合：NULL
        public String startTime { get; set; }

        // 割引クーポン情報の利用終了タイム 例：2016040315
        // 未定義の値の場合：NULL
        public String endTime { get; set; }

        // 割引クーポンの利用の有効国 例：jp
        // 未定義の値の場合：WW
        public String country { get; set; }

        // 割引クーポンの割引率 ※% 例：10
        // 未定義の値の場合：NULL
        public String ratio { get; set; }
    }
}
