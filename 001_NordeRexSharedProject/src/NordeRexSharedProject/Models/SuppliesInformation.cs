namespace NordeRexSharedProject.Models
{
    /// <summary>
    /// サプライ情報クラス
    /// </summary>
    public class SuppliesInformation
    {
        /// <summary>
        ///  白黒のみかどうか　TrueかFalse
        /// </summary>
        public bool? Mono { get; set; }
        /// <summary>
        /// マゼンタインク残量(%)
        /// </summary>
        public int VolumeMagenta { get; set; }
        /// <summary>
        /// シアンインク残量(%)
        /// </summary>
        public int VolumeCyan { get; set; }
        /// <summary>
        /// イエローインク残量(%)
        /// </summary>
        public int VolumeYellow { get; set; }
        /// <summary>
        /// ブラックインク残量(%)
        /// </summary>
        public int VolumeBlack { get; set; }
        /// <summary>
        /// マゼンタインク状態
        /// </summary>
        public InkStatus StatusMagenta { get; set; }
        /// <summary>
        /// シアンインク状態
        /// </summary>
        public InkStatus StatusCyan { get; set; }
        /// <summary>
        /// イエローインク状態
        /// </summary>
        public InkStatus StatusYellow { get; set; }
        /// <summary>
        /// ブラックインク状態
        /// </summary>
        public InkStatus StatusBlack { get; set; }
        /// <summary>
        /// マゼンタインク購入フラグ
        /// </summary>
        public bool BuyInkMagenta { get; set; }

        /// <summary>
        /// シアンインク購入フラグ
        /// </summary>
        public bool BuyInkCyan { get; set; }

        /// <summary>
        /// イエローインク購入フラグ
        /// </summary>
        public bool BuyInkYellow { get; set; }

        /// <summary>
        /// ブラックインク購入フラグ
        /// </summary>
        public bool BuyInkBlack { get; set; }

    }
}
