using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Android.Net;
using NordeRex.LorveMex;
using NordeRexSharedProject;
using NordeRexSharedProject.Interfaces;
using Stubs.EbisServer;
using Stubs.Printer;
using Xunit;

namespace NordeRex.Tests
{
    /// <summary>
    /// Both stand-ins, started once for every test class in the collection "Stand-ins": the
    /// printers of printers.json on 127.0.0.2-4 and the vendor server on a free loopback port.
    /// The app is pointed at them (NORDEREX_EBIS_URL, NORDEREX_SEARCH_ADDRESS) and its region is
    /// GB. Call Reset at the start of each test for a freshly installed app on Wi-Fi.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        public const string SearchAddress = "127.255.255.255";

        private readonly Dictionary<PrinterData, int> mStartStatus;
        private readonly CultureInfo mCulture = CultureInfo.CurrentCulture;

        public StandIns()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            Printers = PrinterStandIn.Start(Path.Combine(AppContext.BaseDirectory, "printers.json"));
            Server = EbisServerHost.Start();
            mStartStatus = Printers.Printers.ToDictionary(p => p, p => p.BocConnectStatus);
            Environment.SetEnvironmentVariable("NORDEREX_EBIS_URL", Server.BaseUrl);
            Environment.SetEnvironmentVariable("NORDEREX_SEARCH_ADDRESS", SearchAddress);
        }

        public PrinterStandIn Printers { get; }

        public EbisServerHost Server { get; }

        /// <summary>
        /// The phone's network check, as the app's screens pass it.
        /// </summary>
        public INetworkReachability Network
        {
            get { return NetworkReachabilityService.Instance; }
        }

        public PrinterData Printer(string serialNumber)
        {
            return Printers.Printers.Single(p => p.SerialNumber == serialNumber);
        }

        /// <summary>
        /// Wi-Fi on, not started from a notification; the app's URLs, models, devices, app id and
        /// every file it stored (the push token and the images too) gone; the printers back to their
        /// start status. The server keeps old app ids, which the app no longer has. Coupons and the
        /// app version check stay in memory (the app has no reset for them).
        /// </summary>
        public void Reset()
        {
            ConnectivityManager.WifiConnected = true;
            NotificationTimeManager.ClearNotificatedTime();
            var caller = new Test_ServiceDataManagerReset();
            ServiceDataManager.ClearObtainedInfo(caller);
            new PrinterDataManager(null, null).ClearDevicesForUnitTest(caller);
            StorageDataDao.ClearAppIdInApp(caller);
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (var folder in storage.GetDirectoryNames().Select(d => d + "/").Append(""))
            {
                foreach (var file in storage.GetFileNames(folder + "*"))
                {
                    storage.DeleteFile(folder + file);
                }
            }
            foreach (var printer in Printers.Printers)
            {
                printer.BocConnectStatus = mStartStatus[printer];
                printer.ReceivedPin = null;
                printer.ReceivedEnable = null;
            }
        }

        public void Dispose()
        {
            Reset();
            Environment.SetEnvironmentVariable("NORDEREX_EBIS_URL", null);
            Environment.SetEnvironmentVariable("NORDEREX_SEARCH_ADDRESS", null);
            CultureInfo.DefaultThreadCurrentCulture = null;
            CultureInfo.CurrentCulture = mCulture;
            Server.Dispose();
            Printers.Dispose();
        }

        /// <summary>
        /// The app's test-only clear methods act only for callers whose type name contains
        /// "Test_ServiceDataManager"; this one lets any test class reset through the fixture.
        /// </summary>
        private sealed class Test_ServiceDataManagerReset
        {
        }
    }

    [CollectionDefinition(Name)]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
        public const string Name = "Stand-ins";
    }
}
