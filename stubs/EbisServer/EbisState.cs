// Stand-in: the state of the vendor's web API that EBISAccessUtil calls (app ids, PINs, registered
// devices, push tokens, agreements), kept in memory, with its catalogue from ebis.json and the
// printers' consumables from the printer stand-in's printers.json. Not the real service.
using System.Security.Cryptography;
using System.Text.Json;

namespace Stubs.EbisServer
{
    /// <summary>
    /// Everything the server knows. All members lock, so requests may run at the same time.
    /// </summary>
    public sealed class EbisState
    {
        private static readonly JsonSerializerOptions ReadOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// The printer stand-in's colour keys, in the order the app reads them.
        /// </summary>
        private static readonly string[] Colours = { "black", "cyan", "magenta", "yellow" };

        private readonly object mLock = new object();
        private readonly EbisData mData;
        private readonly string mPrintersFile;
        private readonly Dictionary<string, AppRecord> mApps = new Dictionary<string, AppRecord>();

        public EbisState(string dataFile, string printersFile)
        {
            mData = JsonSerializer.Deserialize<EbisData>(File.ReadAllText(dataFile), ReadOptions);
            mData.Countries = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>(mData.Countries, StringComparer.OrdinalIgnoreCase);
            mPrintersFile = printersFile;
        }

        public JsonElement AppVersion
        {
            get { return mData.AppVersion; }
        }

        public bool IsKnownApp(string appId)
        {
            lock (mLock)
            {
                return mApps.ContainsKey(appId);
            }
        }

        /// <summary>
        /// False when the id is already registered.
        /// </summary>
        public bool RegisterApp(string appId, string country)
        {
            lock (mLock)
            {
                return mApps.TryAdd(appId, new AppRecord { Country = country });
            }
        }

        /// <summary>
        /// The models sold in a country; none for a country the data file does not list.
        /// </summary>
        public List<string> SupportedModels(string country)
        {
            return mData.Countries.TryGetValue(country, out var models) ? models.Keys.ToList() : new List<string>();
        }

        /// <summary>
        /// Product code per colour key, or null when the model is not sold in the country.
        /// </summary>
        public Dictionary<string, string> Skus(string model, string country)
        {
            if (mData.Countries.TryGetValue(country, out var models) && models.TryGetValue(model, out var skus))
            {
                return skus;
            }
            return null;
        }

        /// <summary>
        /// Issues a new 8-digit PIN for the app id, replacing the one issued before.
        /// </summary>
        public string NewPin(string appId)
        {
            lock (mLock)
            {
                var app = mApps[appId];
                string pin;
                do
                {
                    pin = RandomNumberGenerator.GetInt32(0, 100000000).ToString("D8");
                }
                while (pin == app.Pin);
                app.Pin = pin;
                return pin;
            }
        }

        /// <summary>
        /// The printer can't tell this server that it got the PIN, so a device counts as
        /// registered when the app activates it after a PIN was issued to that app id; the PIN
        /// is then used up. Activating a device already registered succeeds again.
        /// </summary>
        public RegisterResult RegisterDevice(string appId, string serialNumber)
        {
            var printer = ReadPrinters().FirstOrDefault(p => p.SerialNumber == serialNumber);
            lock (mLock)
            {
                var app = mApps[appId];
                if (app.Devices.ContainsKey(serialNumber))
                {
                    return RegisterResult.Registered;
                }
                if (printer == null)
                {
                    return RegisterResult.UnknownDevice;
                }
                if (app.Pin == null)
                {
                    return RegisterResult.NoPin;
                }
                app.Pin = null;
                app.Devices.Add(serialNumber, printer.ModelName);
                return RegisterResult.Registered;
            }
        }

        public bool DeleteDevice(string appId, string serialNumber)
        {
            lock (mLock)
            {
                return mApps[appId].Devices.Remove(serialNumber);
            }
        }

        /// <summary>
        /// The app's devices with the consumables their printer reports now; a device no longer
        /// in the printers file has none.
        /// </summary>
        public List<Dictionary<string, object>> RegisteredDevices(string appId)
        {
            var printers = ReadPrinters();
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var devices = new List<Dictionary<string, object>>();
            lock (mLock)
            {
                foreach (var device in mApps[appId].Devices)
                {
                    var entry = new Dictionary<string, object>
                    {
                        ["serialNumber"] = device.Key,
                        ["modelName"] = device.Value,
                        ["isRegistered"] = "true",
                    };
                    var printer = printers.FirstOrDefault(p => p.SerialNumber == device.Key);
                    if (printer != null)
                    {
                        var consumables = new Dictionary<string, object>();
                        foreach (var colour in Colours)
                        {
                            if (printer.Supplies != null && printer.Supplies.TryGetValue(colour, out var supply))
                            {
                                // The printer reports its raw status: the data file's 0 Normal,
                                // 1 Low, 2 Empty are Full (1), Low (2) and Empty (3).
                                consumables[colour] = new Dictionary<string, int> { ["status"] = supply.Status + 1, ["percent"] = supply.Level };
                            }
                        }
                        consumables["consumableConfirmationTime"] = now;
                        entry["consumables"] = consumables;
                    }
                    devices.Add(entry);
                }
            }
            return devices;
        }

        public void SetPushToken(string appId, string token)
        {
            lock (mLock)
            {
                mApps[appId].PushToken = token;
            }
        }

        /// <summary>
        /// The push token last registered for the app id, or null.
        /// </summary>
        public string PushToken(string appId)
        {
            lock (mLock)
            {
                return mApps.TryGetValue(appId, out var app) ? app.PushToken : null;
            }
        }

        /// <summary>
        /// The coupons of the app's country that have not ended, times in Unix seconds.
        /// </summary>
        public List<Dictionary<string, object>> Coupons(string appId)
        {
            string country;
            lock (mLock)
            {
                country = mApps[appId].Country;
            }
            return mData.Coupons
                .Where(c => string.Equals(c.Country, country, StringComparison.OrdinalIgnoreCase) && c.EndTime > DateTimeOffset.UtcNow)
                .Select(c => new Dictionary<string, object>
                {
                    ["couponCode"] = c.CouponCode,
                    ["title"] = c.Title,
                    ["body"] = c.Body,
                    ["startTime"] = c.StartTime.ToUnixTimeSeconds(),
                    ["endTime"] = c.EndTime.ToUnixTimeSeconds(),
                    ["country"] = c.Country,
                    ["ratio"] = c.Ratio,
                })
                .ToList();
        }

        public List<Dictionary<string, object>> Agreements(string appId)
        {
            lock (mLock)
            {
                return mApps[appId].Agreements
                    .Select(a => new Dictionary<string, object> { ["offer_type"] = a.Key, ["agreed"] = a.Value })
                    .ToList();
            }
        }

        public void SetAgreements(string appId, IEnumerable<KeyValuePair<string, bool>> agreements)
        {
            lock (mLock)
            {
                foreach (var agreement in agreements)
                {
                    mApps[appId].Agreements[agreement.Key] = agreement.Value;
                }
            }
        }

        /// <summary>
        /// Read on every call, so a printers file written after the start is seen; a missing file
        /// means no printers.
        /// </summary>
        private List<PrinterRecord> ReadPrinters()
        {
            if (string.IsNullOrEmpty(mPrintersFile) || !File.Exists(mPrintersFile))
            {
                return new List<PrinterRecord>();
            }
            return JsonSerializer.Deserialize<PrinterFile>(File.ReadAllText(mPrintersFile), ReadOptions).Printers ?? new List<PrinterRecord>();
        }

        public enum RegisterResult
        {
            Registered,
            UnknownDevice,
            NoPin,
        }

        private sealed class AppRecord
        {
            public string Country { get; set; }
            public string Pin { get; set; }
            public string PushToken { get; set; }

            /// <summary>
            /// Serial number to model name, in the order registered.
            /// </summary>
            public Dictionary<string, string> Devices { get; } = new Dictionary<string, string>();
            public Dictionary<string, bool> Agreements { get; } = new Dictionary<string, bool>();
        }

        private sealed class EbisData
        {
            public JsonElement AppVersion { get; set; }

            /// <summary>
            /// Country, then model, then colour key to product code.
            /// </summary>
            public Dictionary<string, Dictionary<string, Dictionary<string, string>>> Countries { get; set; }
            public List<CouponData> Coupons { get; set; } = new List<CouponData>();
        }

        private sealed class CouponData
        {
            public string CouponCode { get; set; }
            public string Title { get; set; }
            public string Body { get; set; }
            public DateTimeOffset StartTime { get; set; }
            public DateTimeOffset EndTime { get; set; }
            public string Country { get; set; }
            public int Ratio { get; set; }
        }

        private sealed class PrinterFile
        {
            public List<PrinterRecord> Printers { get; set; }
        }

        private sealed class PrinterRecord
        {
            public string SerialNumber { get; set; }
            public string ModelName { get; set; }
            public Dictionary<string, SupplyRecord> Supplies { get; set; }
        }

        private sealed class SupplyRecord
        {
            public int Level { get; set; }
            public int Status { get; set; }
        }
    }
}
