using System;
using System.Threading.Tasks;
using Android.Net;
using NordeRexSharedProject;
using NordeRexSharedProject.Interfaces;
using NordeRexSharedProject.Models;
using Stubs.Printer;
using Xunit;

namespace NordeRex.Tests
{
    /// <summary>
    /// Linking a found printer to the app's account when the printer does not reach the
    /// registered status: its status polled every 20 ms here instead of the dialog's 3 s.
    /// </summary>
    [Collection(StandInsCollection.Name)]
    public class Test_BocRegisterUtil
    {
        private const string Serial = "E7X000001";
        private const string Address = "127.0.0.2";
        private const int CheckInterval = 20;

        private readonly StandIns mStandIns;

        public Test_BocRegisterUtil(StandIns standIns)
        {
            mStandIns = standIns;
            mStandIns.Reset();
        }

        private async Task<(ErrorCode Code, BOCRegisterUtil.ManagerState State)> Register(DeviceAccessUtil device)
        {
            var finished = new TaskCompletionSource<ErrorCode>(TaskCreationOptions.RunContinuationsAsynchronously);
            var util = new BOCRegisterUtil(code => finished.TrySetResult(code), mStandIns.Network, device, CheckInterval);
            util.Execute(Address, Serial);
            var code = await finished.Task.WaitAsync(TimeSpan.FromSeconds(30));
            return (code, util.CurrentState);
        }

        [Fact]
        public async Task APrinterThatStaysInAnErrorStatusEndsTheRegistrationWithItsCode()
        {
            var printers = new PrinterDataManager(mStandIns.Network, new DeviceAccessUtil(mStandIns.Network));
            await Test_PrinterDataManager.FindPrinters(mStandIns, printers);

            // Status 5: the printer is still installing its connection after it took the PIN.
            var printer = mStandIns.Printer(Serial);
            Assert.Equal((ErrorCode.E00007, BOCRegisterUtil.ManagerState.idleCheckError),
                await Register(new StatusAfterPin(mStandIns.Network, printer, 5)));

            Assert.NotNull(printer.ReceivedPin);
            Assert.Empty(mStandIns.Server.State.RegisteredDevices(StorageDataDao.GetAppId()));
        }

        [Fact]
        public async Task AConnectStatusThatCannotBeReadEndsInTheConnectError()
        {
            // The phone leaves Wi-Fi, so every status read fails until the retries run out.
            ConnectivityManager.WifiConnected = false;

            Assert.Equal((ErrorCode.E00003, BOCRegisterUtil.ManagerState.idleConnectError),
                await Register(new DeviceAccessUtil(mStandIns.Network)));
        }

        /// <summary>
        /// The real SNMP access, with the printer stand-in moved to a given status once it has
        /// taken the PIN (the stand-in itself always goes to "registered").
        /// </summary>
        private sealed class StatusAfterPin : DeviceAccessUtil
        {
            private readonly PrinterData mPrinter;
            private readonly int mStatus;

            public StatusAfterPin(INetworkReachability network, PrinterData printer, int status) : base(network)
            {
                mPrinter = printer;
                mStatus = status;
            }

            public override async Task<ErrorCode> SendPinCode(string ip, string pin)
            {
                var result = await base.SendPinCode(ip, pin);
                mPrinter.BocConnectStatus = mStatus;
                return result;
            }
        }
    }
}
