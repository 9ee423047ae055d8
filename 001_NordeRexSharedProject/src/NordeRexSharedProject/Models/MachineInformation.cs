/*
 * Holds what the app knows about one printer: identity, network address, BOC link state and
 * version, thumbnail, supplies and the time of the last update. ClearInfo blanks every field and
 * drops the supplies object, while ResetOnlineInfo keeps the printer's identity and discards only
 * what depends on it being online.
 */
using System;
using NordeRex.Resources.Strings;

namespace NordeRexSharedProject.Models
{
    /// <summary>
    /// プリンター情報クラス
    /// </summary>
    public class MachineInformation
    {
        /// <summary>
        /// デバイスシリアル番号。
        /// </summary>
        public string DeviceSerialNumber { get; set; }
        /// <summary>
        /// BOCから取得した機能バージョン
        /// </summary>
        public int BocFunctionVersion { get; set; }
        /// <summary>
        /// IPアドレス
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// 機種名。
        /// </summary>
        public string ModelName { get; set; }
        /// <summary>
        /// BOCとの接続状態
        /// 0: BOC未接続
        /// 1: BOC接続成功
        /// 2: BOC対応外
        /// -1: 使わない
        /// </summary>
        public int BocConnectStatus { get; set; }
        /// <summary>
        /// サムネイルパス
        /// </summary>
        public string Thumbnail { get; set; }
        /// <summary>
        /// サプライ情報を取得します。
        /// </summary>
        public SuppliesInformation Supplies { get; set; }
        /// <summary>
        /// 最終更新時刻
        /// </summary>
        public DateTime? LastUpdateTime { get; set; }
        /// <summary>
        /// BOC情報取得フラグ
        /// </summary>
        public bool BocInfoObtained { get;  set; }
        /// <summary>
        /// プリンター情報をクリアします。
        /// </summary>
        public void ClearInfo()
        {
            // Identity fields are blanked as well; Supplies becomes null here, unlike after the
            // constructor, so code reading Supplies after ClearInfo gets null.
            this.DeviceSerialNumber = string.Empty;
            this.BocFunctionVersion = -1;
            this.IPAddress = string.Empty;
            this.ModelName = string.Empty;
            this.BocConnectStatus = -1;
            this.Thumbnail = null;
            this.LastUpdateTime = null;
            this.BocInfoObtained = false;
            this.Supplies = null;
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public MachineInformation()
        {
            // A new instance starts with an empty supplies object whose four volumes are 0.
            this.Supplies = new SuppliesInformation();
        }

        /// <summary>
        /// Keeps DeviceSerialNumber, ModelName and Thumbnail, and resets link state, function
        /// version, address, obtained flag and update time; the -1 values match those set by
        /// ClearInfo.
        /// </summary>
        public void ResetOnlineInfo()
        {
            this.BocConnectStatus = -1;
            this.BocFunctionVersion = -1;
            this.IPAddress = string.Empty;
            this.BocInfoObtained = false;
            this.LastUpdateTime = null;
            // Supplies is null after ClearInfo; when present, each colour goes back to Normal with
            // 0 volume, while Mono and the BuyInk flags keep their values.
            if (this.Supplies != null)
            {
                this.Supplies.StatusBlack = InkStatus.Normal;
                this.Supplies.StatusMagenta = InkStatus.Normal;
                this.Supplies.StatusCyan = InkStatus.Normal;
                this.Supplies.StatusYellow = InkStatus.Normal;
                this.Supplies.VolumeBlack = 0;
                this.Supplies.VolumeMagenta = 0;
                this.Supplies.VolumeCyan = 0;
                this.Supplies.VolumeYellow = 0;
            }
        }
    }
}
