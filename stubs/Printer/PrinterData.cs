// Stand-in: the data of the printers that stubs/Printer plays on this machine, read from
// printers.json. Not a real device; the same file also feeds the vendor-server stand-in.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Stubs.Printer
{
    /// <summary>
    /// One printer of the data file. BocConnectStatus, ReceivedPin and ReceivedEnable change when
    /// the app sends its PIN; tests may read and set them while the stand-in runs.
    /// </summary>
    public sealed class PrinterData
    {
        public string SerialNumber { get; set; }

        public string ModelName { get; set; }

        /// <summary>
        /// Loopback address (127.0.0.x) the printer answers on, for SNMP and HTTP.
        /// </summary>
        public string Address { get; set; }

        public bool Mono { get; set; }

        /// <summary>
        /// Keyed by "black", "cyan", "magenta", "yellow"; a mono printer has only "black".
        /// </summary>
        public Dictionary<string, SupplyData> Supplies { get; set; } = new Dictionary<string, SupplyData>();

        public int BocFunctionVersion { get; set; }

        /// <summary>
        /// 2 means registered; a SET of the enable flag and the PIN makes it 2.
        /// </summary>
        public int BocConnectStatus { get; set; }

        /// <summary>
        /// Path of the icon on the printer's HTTP server, e.g. "/icons/printer-a.png"; the file is
        /// read relative to the data file's folder.
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// The last PIN set over SNMP, null until then.
        /// </summary>
        [JsonIgnore]
        public string ReceivedPin { get; set; }

        /// <summary>
        /// The last enable flag set over SNMP, null until then.
        /// </summary>
        [JsonIgnore]
        public int? ReceivedEnable { get; set; }
    }

    /// <summary>
    /// Level and status of one colour. Status as the app's InkStatus: 0 Normal, 1 Low, 2 Empty.
    /// </summary>
    public sealed class SupplyData
    {
        public int Level { get; set; }

        public int Status { get; set; }
    }

    internal sealed class PrinterFile
    {
        public List<PrinterData> Printers { get; set; } = new List<PrinterData>();

        public static List<PrinterData> Load(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            return JsonSerializer.Deserialize<PrinterFile>(File.ReadAllText(path), options).Printers;
        }
    }
}
