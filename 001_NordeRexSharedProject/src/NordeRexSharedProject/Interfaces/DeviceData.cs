namespace NordeRexSharedProject.Interfaces
{
    /// <summary>
    /// デバイスデータクラスです。
    /// </summary>
    public class DeviceData
    {
        /// <summary>
        /// アドレス
        /// </summary>
        public string Address{ get; set; }
        /// <summary>
        /// プリンター名
        /// </summary>
        public string MachineName { get; set; }
        /// <summary>
        /// サービスの種類を取得します。
        /// </summary>
        /// <returns>サービスの種類</returns>
        public static string GetServiceType()
        {
            // A DNS-SD service type that, with the domain below, forms the name searched for to
            // find IPP printers.
            return "_ipp._tcp";
        }

        /// <summary>
        /// ドメインを取得します。
        /// </summary>
        /// <returns>ドメイン</returns>
        public static string GetDomain()
        {
            // The trailing dot marks a fully qualified name, as DNS-SD expects for the link-local
            // domain.
            return "local.";
        }
    }
}
