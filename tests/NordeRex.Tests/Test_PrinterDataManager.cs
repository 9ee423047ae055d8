using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Net;
using NordeRex.LorveMex.Services;
using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using Xunit;

namespace NordeRex.Tests
{
    /// <summary>
    /// The app's printer jobs: search over the loopback broadcast, the printers' own data over
    /// SNMP and HTTP, and keeping them on the phone.
    /// </summary>
    [Collection(StandInsCollection.Name)]
    public class Test_PrinterDataManager
    {
        private const string ColourSerial = "E7X000001";
        private const string MonoSerial = "E7X000002";

        private readonly StandIns mStandIns;
        private readonly PrinterDataManager mPrinters;

        public Test_PrinterDataManager(StandIns standIns)
        {
            mStandIns = standIns;
            mStandIns.Reset();
            mPrinters = new PrinterDataManager(standIns.Network, new DeviceAccessUtil(standIns.Network));
        }

        /// <summary>
        /// Start-up and a search, as the home screen does them.
        /// </summary>
        internal static async Task FindPrinters(StandIns standIns, PrinterDataManager printers)
        {
            Assert.Equal(ErrorCode.E00000, await new ServiceDataManager(standIns.Network).GetInitialInformation());
            Assert.Equal(ErrorCode.E00000, await printers.SearchDevice(MachineSearchService.Instance));
            PrinterDataManager.UpdateSnmpDevice();
        }

        [Fact]
        public async Task SearchShowsTheSupportedPrintersWithTheirLevelsAndKeepsThem()
        {
            await FindPrinters(mStandIns, mPrinters);

            // The third printer's model is not sold by the service, so the search drops it.
            AssertFound(PrinterDataManager.GetDevices());

            // Kept on the phone without their levels; the next search's results fill them in.
            Assert.True(PrinterDataManager.SaveHoldDevices());
            Assert.True(PrinterDataManager.LoadHoldDevices());
            var loaded = PrinterDataManager.GetDevices().OrderBy(d => d.DeviceSerialNumber).ToList();
            Assert.Equal(new[] { (ColourSerial, "Brother XX-1000CDW", (bool?)false, 0), (MonoSerial, "Brother XX-200L", (bool?)true, 0) },
                loaded.Select(d => (d.DeviceSerialNumber, d.ModelName, d.Supplies.Mono, d.Supplies.VolumeBlack)));
            PrinterDataManager.UpdateSnmpDevice();
            AssertFound(loaded);
        }

        private static void AssertFound(List<MachineInformation> devices)
        {
            var found = devices.OrderBy(d => d.DeviceSerialNumber).ToList();
            Assert.Equal(new[] { ColourSerial, MonoSerial }, found.Select(d => d.DeviceSerialNumber));
            var colour = found[0].Supplies;
            Assert.Equal(("127.0.0.2", "Brother XX-1000CDW", (bool?)false), (found[0].IPAddress, found[0].ModelName, colour.Mono));
            Assert.Equal(new[] { 80, 15, 0, 55 }, new[] { colour.VolumeBlack, colour.VolumeCyan, colour.VolumeMagenta, colour.VolumeYellow });
            Assert.Equal(new[] { InkStatus.Normal, InkStatus.Low, InkStatus.Empty, InkStatus.Normal },
                new[] { colour.StatusBlack, colour.StatusCyan, colour.StatusMagenta, colour.StatusYellow });
            Assert.Equal(("127.0.0.3", "Brother XX-200L", (bool?)true, 40), (found[1].IPAddress, found[1].ModelName, found[1].Supplies.Mono, found[1].Supplies.VolumeBlack));
        }

        [Fact]
        public async Task IndividualInfoReadsTheBocStatusThatDecidesIfAPrinterCanBeRegistered()
        {
            // The mono printer is already registered to another phone's account.
            mStandIns.Printer(MonoSerial).BocConnectStatus = 2;
            await FindPrinters(mStandIns, mPrinters);
            Assert.Equal(ErrorCode.E00015, PrinterDataManager.IsDeviceRegisterable(ColourSerial));

            Assert.Equal(ErrorCode.E00000, await mPrinters.GetInidividualInfo(ColourSerial));
            Assert.Equal(ErrorCode.E00000, await mPrinters.GetInidividualInfo(MonoSerial));

            var colour = PrinterDataManager.GetMachineInformation(ColourSerial);
            Assert.Equal((2, 1), (colour.BocFunctionVersion, colour.BocConnectStatus));
            Assert.Equal(ErrorCode.E00000, PrinterDataManager.IsDeviceRegisterable(ColourSerial));
            Assert.Equal(ErrorCode.E00018, PrinterDataManager.IsDeviceRegisterable(MonoSerial));
            Assert.Equal(ErrorCode.E00016, await mPrinters.GetInidividualInfo("E7X000003"));
        }

        [Fact]
        public async Task PrinterImageIsFetchedOnceThenReadFromStorage()
        {
            await FindPrinters(mStandIns, mPrinters);
            var icon = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "icons", "printer-a.png")));

            Assert.Equal(ErrorCode.E00000, await mPrinters.GetPrinterImageOnline(ColourSerial));
            var colour = PrinterDataManager.GetMachineInformation(ColourSerial);
            Assert.Equal(icon, colour.Thumbnail);
            Assert.Equal(icon, StorageDataDao.LoadImageData(ColourSerial));

            // Out of reach now, and the image still comes.
            colour.IPAddress = null;
            colour.Thumbnail = null;
            Assert.Equal(ErrorCode.E00000, await mPrinters.GetPrinterImageOnline(ColourSerial));
            Assert.Equal(icon, colour.Thumbnail);
        }

        [Fact]
        public async Task RemovingARegisteredPrinterDeletesItOnTheServerThenOnThePhone()
        {
            await FindPrinters(mStandIns, mPrinters);
            var appId = StorageDataDao.GetAppId();
            mStandIns.Server.State.NewPin(appId);
            mStandIns.Server.State.RegisterDevice(appId, ColourSerial);
            Assert.Equal(ErrorCode.E00000, await new ServiceDataManager(mStandIns.Network).GetUserDevices());
            Assert.True(PrinterDataManager.SaveHoldDevices());

            Assert.Equal(ErrorCode.E00000, await mPrinters.RemoveMyDevice(ColourSerial));

            Assert.Empty(mStandIns.Server.State.RegisteredDevices(appId));
            Assert.False(PrinterDataManager.IsMyRegisteredDevice(ColourSerial));
            Assert.Null(PrinterDataManager.GetMachineInformation(ColourSerial));
            var stored = new List<MachineInformation>();
            StorageDataDao.GetHoldDevices(ref stored);
            Assert.Equal(MonoSerial, Assert.Single(stored).DeviceSerialNumber);
        }

        [Fact]
        public async Task WithoutWifiThePrintersAreNotSearched()
        {
            ConnectivityManager.WifiConnected = false;

            Assert.Equal(ErrorCode.E00003, await mPrinters.SearchDevice(MachineSearchService.Instance));
        }
    }
}
