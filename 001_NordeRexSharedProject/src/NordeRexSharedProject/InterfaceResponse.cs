namespace NordeRexSharedProject
{
    /// <summary>
    /// ユーザー登録機器の状態をJsonで取得した際の全体の構成
    /// </summary>
    public class JsonEbisUserDevices
    {
        /// <summary>
        /// EBISの機器状態情報
        /// </summary>
        public JsonEbisDeviceStatusInfo[] devices { get; set; }
    }
    /// <summary>
    /// EBIS用のJSON一機器分の情報リスト
    /// </summary>
    public class JsonEbisDeviceStatusInfo
    {
        /// <summary>
        /// シリアル番号
        /// </summary>
        public string serialNumber { get; set; }
        /// <summary>
        /// 機種名
        /// </summary>
        public string modelName { get; set; }
        /// <summary>
        /// デバイスID
        /// </summary>
        public string deviceId { get; set; }
        /// <summary>
        /// 通知登録中であれば"true"、それ以外は"false"
        /// </summary>
        public string isRegistered { get; set; }
        /// <summary>
        /// 消耗品情報
        /// </summary>
        public JsonEbisConsumables consumables { get; set; }

        /// <summary>
        /// Page counters from the server. The registered-device parsing in PrinterDataManager does
        /// not read them.
        /// </summary>
        public JsonEbisCounters counters { get; set; }
    }
    /// <summary>
    /// 消耗品情報
    /// </summary>
    public class JsonEbisConsumables
    {
        /// <summary>
        /// トナーブラック
        /// </summary>
        public JsonSupplyLevel black { get; set; }
        /// <summary>
        /// トナーシアン
        /// </summary>
        public JsonSupplyLevel cyan { get; set; }
        /// <summary>
        /// トナーマゼンタ
        /// </summary>
        public JsonSupplyLevel magenta { get; set; }
        /// <summary>
        /// トナーイエロー
        /// </summary>
        public JsonSupplyLevel yellow { get; set; }
        /// <summary>
        /// ドラムユニットブラック
        /// </summary>
        public JsonSupplyLevel drumBlack { get; set; }
        /// <summary>
        /// ドラムユニットシアン
        /// </summary>
        public JsonSupplyLevel drumCyan { get; set; }
        /// <summary>
        /// ドラムユニットマゼンタ
        /// </summary>
        public JsonSupplyLevel drumMagenta { get; set; }
        /// <summary> 
        /// ドラムユニットイエロー
        /// </summary>
        public JsonSupplyLevel drumYellow { get; set; }
        /// <summary>
        /// 廃トナー箱
        /// </summary>
        public int wasteTonerStatus { get; set; }
        /// <summary>
        /// ベルトユニット
        /// </summary>
        public int beltUnitStatus { get; set; }
        /// <summary>
        /// 消耗品情報の最終更新日時
        /// </summary>
        public long consumableConfirmationTime { get; set; }
    }
    /// <summary>
    /// 総印刷数
    /// </summary>
    public class JsonEbisCounters
    {
        /// <summary>
        /// 総印刷枚数
        /// </summary>
        public int pageCountTotal { get; set; }
        /// <summary>
        /// 総印刷枚数(モノクロ)
        /// </summary>
        public int pageCountMono { get; set; }
        /// <summary>
        /// 総印刷枚数(カラー)
        /// </summary>
        public int pageCountColor { get; set; }
        /// <summary>
        /// カウンタ情報の最終更新日時
        /// </summary>
        public long counterConfirmationTime { get; set; }
    }
    /// <summary>
    /// 消耗品の残量
    /// </summary>
    public class JsonSupplyLevel
    {
        /// <summary>
        /// 状態
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// パーセント
        /// </summary>
        public int percent { get; set; }
    }
}
