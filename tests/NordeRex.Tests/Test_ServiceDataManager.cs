/*
 * Tests drive ServiceDataManager's server jobs through the network in the shared StandIns fixture,
 * then check the outcome on both sides: in the app's stored data and managers, and in the server's
 * state object. xUnit builds a new instance for each test, so the constructor resets the fixture
 * before each one. Most tests first call GetInitialInformation so that an app id exists before the
 * later calls that depend on it. The first test then registers a printer on the server side and
 * calls GetInitialInformation again to show that those levels flow into PrinterDataManager.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using Xunit;

namespace NordeRex.Tests
{
    /// <summary>
    /// The app's server jobs, from a fresh install in GB, against the vendor-server stand-in.
    /// </summary>
    [Collection(StandInsCollection.Name)]
    public class Test_ServiceDataManager
    {
        /// <summary>
        /// The same serial is used for the printer kept on the phone and for the server's
        /// RegisterDevice call, so the level checks find one printer on both sides.
        /// </summary>
        private const string ColourSerial = "E7X000001";
        private const string ColourModel = "Brother XX-1000CDW";

        private readonly StandIns mStandIns;
        private readonly ServiceDataManager mService;

        /// <summary>
        /// The Collection attribute makes xUnit share one StandIns across the collection, so Reset
        /// is needed here to stop state from one test leaking into the next.
        /// </summary>
        public Test_ServiceDataManager(StandIns standIns)
        {
            mStandIns = standIns;
            mStandIns.Reset();
            // The manager is built on the fixture's Network, so its requests reach
            // mStandIns.Server.
            mService = new ServiceDataManager(standIns.Network);
        }

        /// <summary>
        /// The colour printer as the phone keeps it between runs.
        /// </summary>
        internal static MachineInformation ColourPrinter()
        {
            var printer = new MachineInformation { DeviceSerialNumber = ColourSerial, ModelName = ColourModel };
            // Mono is cleared so the printer counts as colour, which matches the four colour
            // levels checked later.
            printer.Supplies.Mono = false;
            return printer;
        }

        [Fact]
        public async Task InitialInformationRegistersTheAppAndLoadsWhatTheServerHas()
        {
            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());

            // The registration URL is read after the call and must sit under the fixture server's
            // base URL, which shows the request went there.
            Assert.Equal(mStandIns.Server.BaseUrl + "api/v1/applications", ServiceDataManager.RegisterAppIdUrl);
            var appId = StorageDataDao.GetAppId();
            Assert.True(System.Guid.TryParse(appId, out _));
            Assert.True(mStandIns.Server.State.IsKnownApp(appId));
            // Only models in the list loaded from the server are purchasable, so an unknown model
            // gives false.
            Assert.True(ServiceDataManager.IsPurchasableModel(ColourModel));
            Assert.False(ServiceDataManager.IsPurchasableModel("Brother XX-9900UN"));
            Assert.True(PrinterDataManager.IsUserDevicesObtained);
            // The coupon key carries the country suffix, but the code returned for "INK10GB" is
            // "INK10".
            Assert.Equal("INK10", CouponManager.GetCouponCode("INK10GB"));

            // A kept printer registered to this app id meanwhile shows the server's levels on the
            // next start.
            StorageDataDao.SetHoldDevices(new List<MachineInformation> { ColourPrinter() });
            // The kept printer must be loaded into PrinterDataManager before the second call so
            // that it can be matched to the server's registration.
            PrinterDataManager.LoadHoldDevices();
            mStandIns.Server.State.NewPin(appId);
            mStandIns.Server.State.RegisterDevice(appId, ColourSerial);
            // The second start must reuse the stored app id rather than register a new one, as the
            // next assertion checks.
            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());
            Assert.Equal(appId, StorageDataDao.GetAppId());
            Assert.True(PrinterDataManager.IsNotifiedDevice(ColourSerial));
            // This is called before Supplies is read, because the levels are asserted after it.
            PrinterDataManager.UpdateRegisteredInfo();
            var levels = PrinterDataManager.GetMachineInformation(ColourSerial).Supplies;
            // Each position is one colour in the order black, cyan, magenta, yellow, and it pairs
            // with the status at the same position below: 80 is Normal, 15 is Low, 0 is Empty and
            // 55 is Normal.
            Assert.Equal(new[] { 80, 15, 0, 55 }, new[] { levels.VolumeBlack, levels.VolumeCyan, levels.VolumeMagenta, levels.VolumeYellow });
            Assert.Equal(new[] { InkStatus.Normal, InkStatus.Low, InkStatus.Empty, InkStatus.Normal },
                new[] { levels.StatusBlack, levels.StatusCyan, levels.StatusMagenta, levels.StatusYellow });
        }

        [Fact]
        public async Task AnAppIdTheServerDoesNotKnowIsRefused()
        {
            // The id is written straight to storage and never registered, so initial information
            // returns E00005 instead of E00000.
            StorageDataDao.SetAppID("app-id-unknown-to-the-server");

            Assert.Equal(ErrorCode.E00005, await mService.GetInitialInformation());
        }

        [Fact]
        public async Task OfferAgreementsAreReadBackFromTheServer()
        {
            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());
            var appId = StorageDataDao.GetAppId();

            // Agreed on another phone with the same app id.
            mStandIns.Server.State.SetAgreements(appId, new[] { new KeyValuePair<string, bool>("push_notification", true) });
            Assert.Equal(ErrorCode.E00000, await mService.GetOfferAgreements());
            Assert.True(StorageDataDao.GetAgreementValue(AgreementTypes.push_notification));
        }

        [Fact]
        public async Task CouponListHasTheRunningCouponsOfTheCountry()
        {
            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());

            // The coupon list is fetched after initial information, with the network passed in
            // directly.
            var coupons = await new CouponManager().GetCouponList(mStandIns.Network);

            // The server also sends SOON20, which has not started yet.
            Assert.Contains("INK10GB", coupons);
            Assert.DoesNotContain("SOON20GB", coupons);
            // The ratio and title come from the same coupon entry as the code.
            Assert.Equal((10, "10% off ink"), (CouponManager.GetCouponRatio("INK10GB"), CouponManager.GetCouponTitle("INK10GB")));
        }

        [Fact]
        public async Task AppVersionIsCheckedAgainstTheServer()
        {
            // The version check needs no registered app id, so this test skips
            // GetInitialInformation.
            Assert.Equal(ErrorCode.E00000, await new AppVersionManager(mStandIns.Network).CheckAppVersion());
            Assert.True(AppVersionManager.IsSupportedVersion);
        }

        [Fact]
        public async Task RequestsGoDirectAfterTheProxyIsCleared()
        {
            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());
            try
            {
                // HttpClientService is one shared Instance, so clearing its proxy affects every
                // later request.
                HttpClientService.Instance.ClearProxyInformation();

                Assert.Equal(ErrorCode.E00000, await mService.GetOfferAgreements());
            }
            finally
            {
                // The finally block installs a new ProxyInformation even when the assertion fails,
                // so later tests in the shared collection don't run with the proxy cleared.
                HttpClientService.Instance.SetProxyInformation(new ProxyInformation());
            }
        }

        [Fact]
        public async Task NotificationIdIsRegisteredForTheAppId()
        {
            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());

            Assert.Equal(ErrorCode.E00000, await mService.SendNotificationId("push-token-1"));

            // The server keeps the token under the app id that initial information stored.
            Assert.Equal("push-token-1", mStandIns.Server.State.PushToken(StorageDataDao.GetAppId()));
        }
    }
}
