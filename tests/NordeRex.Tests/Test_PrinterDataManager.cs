using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Library.Network.Snmp;
using NordeRex.LorveMex.Services;
using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using Xunit;

namespace NordeRex.Tests
{
    /// <summary>
    /// The printers' own data over SNMP and HTTP, after a search over the loopback broadcast.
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
            // Reset runs before the manager is built, so the new instance starts from an empty
            // device list and untouched printer statuses.
            mStandIns.Reset();
            mPrinters = new PrinterDataManager(standIns.Network, new DeviceAccessUtil(standIns.Network));
        }

        /// <summary>
        /// Start-up and a search, as the home screen does them.
        /// </summary>
        internal static async Task FindPrinters(StandIns standIns, PrinterDataManager printers)
        {
            // The initial information must succeed before the search, in the order the home screen
            // uses. UpdateSnmpDevice then works on the devices that the search has just found.
            Assert.Equal(ErrorCode.E00000, await new ServiceDataManager(standIns.Network).GetInitialInformation());
            Assert.Equal(ErrorCode.E00000, await printers.SearchDevice(MachineSearchService.Instance));
            PrinterDataManager.UpdateSnmpDevice();
        }

        [Fact]
        public async Task IndividualInfoReadsTheBocStatusThatDecidesIfAPrinterCanBeRegistered()
        {
            // The mono printer is already registered to another phone's account.
            mStandIns.Printer(MonoSerial).BocConnectStatus = 2;
            await FindPrinters(mStandIns, mPrinters);
            // Before GetIndividualInfo has read the status, the colour printer gives E00015, and
            // afterwards it gives E00000. So the registerable check rests on the status that the
            // individual read fills in.
            Assert.Equal(ErrorCode.E00015, PrinterDataManager.IsDeviceRegisterable(ColourSerial));

            Assert.Equal(ErrorCode.E00000, await mPrinters.GetIndividualInfo(ColourSerial));
            Assert.Equal(ErrorCode.E00000, await mPrinters.GetIndividualInfo(MonoSerial));

            var colour = PrinterDataManager.GetMachineInformation(ColourSerial);
            Assert.Equal((2, 1), (colour.BocFunctionVersion, colour.BocConnectStatus));
            Assert.Equal(ErrorCode.E00000, PrinterDataManager.IsDeviceRegisterable(ColourSerial));
            // The mono printer, set to status 2 before the search, gives E00018 instead.
            Assert.Equal(ErrorCode.E00018, PrinterDataManager.IsDeviceRegisterable(MonoSerial));
            // A third serial gives E00016 from the individual read.
            Assert.Equal(ErrorCode.E00016, await mPrinters.GetIndividualInfo("E7X000003"));
        }

        [Fact]
        public async Task PrinterImageIsFetchedOnceThenReadFromStorage()
        {
            await FindPrinters(mStandIns, mPrinters);
            var icon = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "icons", "printer-a.png")));

            Assert.Equal(ErrorCode.E00000, await mPrinters.GetPrinterImageOnline(ColourSerial));
            var colour = PrinterDataManager.GetMachineInformation(ColourSerial);
            Assert.Equal(icon, colour.Thumbnail);
            // The first online fetch both sets the thumbnail and saves the image to storage under
            // the serial.
            Assert.Equal(icon, StorageDataDao.LoadImageData(ColourSerial));

            // Out of reach now, and the image still comes.
            colour.IPAddress = null;
            // The address and thumbnail are cleared, so the second success can only come from the
            // stored copy. Reset deleting every stored file is what makes the first fetch go
            // online.
            colour.Thumbnail = null;
            Assert.Equal(ErrorCode.E00000, await mPrinters.GetPrinterImageOnline(ColourSerial));
            Assert.Equal(icon, colour.Thumbnail);
        }

        [Fact]
        public void BlockingGetOfAnOidThePrinterLacksGivesAnErrorCode()
        {
            // The printer answers noSuchName; both wrappers give the failed exchange's code.
            const string unknownOid = "1.3.6.1.2.1.99.1.0";
            var address = mStandIns.Printer(ColourSerial).Address;
            var result = new SnmpManagerWrapper(300, 1).GetSync(address, unknownOid);
            // An Item1 of 0 counts as success here. Each wrapper must return a non-zero code and
            // no value.
            Assert.Equal((false, null), (result.Item1 == 0, result.Item2));
            result = new SnmpManagerSingleWrapper(300, 1).GetSync(address, unknownOid);
            Assert.Equal((false, null), (result.Item1 == 0, result.Item2));
        }

        [Fact]
        public async Task SetOneByOneSendsEachValueInItsOwnRequest()
        {
            var printer = mStandIns.Printer(ColourSerial);
            // Syntax 2 and 4 are the SNMP INTEGER and OCTET STRING tags, which match the IntValue
            // and Ostring fields that each entry fills.
            var result = await new SnmpManagerWrapper(300, 1).SetOneByOne(printer.Address, new List<OidData>
            {
                new OidData { Oid = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.32.0", Syntax = 2, IntValue = 1 },
                new OidData { Oid = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.21.0", Syntax = 4, Ostring = "1234" },
            });
            Assert.Equal(0, result.Item1);
            Assert.Equal(new[] { 2, 4 }, result.Item2.ConvertAll(x => x.Syntax));
            Assert.Equal((1, "1234"), (printer.ReceivedEnable, printer.ReceivedPin));
        }
    }
}
