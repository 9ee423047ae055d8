using System.Collections.Generic;
using System.Linq;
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
        private const string ColourSerial = "E7X000001";
        private const string ColourModel = "Brother XX-1000CDW";

        private readonly StandIns mStandIns;
        private readonly ServiceDataManager mService;

        public Test_ServiceDataManager(StandIns standIns)
        {
            mStandIns = standIns;
            mStandIns.Reset();
            mService = new ServiceDataManager(standIns.Network);
        }

        /// <summary>
        /// The colour printer as the phone keeps it between runs.
        /// </summary>
        private static MachineInformation ColourPrinter()
        {
            var printer = new MachineInformation { DeviceSerialNumber = ColourSerial, ModelName = ColourModel };
            printer.Supplies.Mono = false;
            return printer;
        }

        [Fact]
        public async Task InitialInformationRegistersTheAppAndLoadsWhatTheServerHas()
        {
            StorageDataDao.SetAgreementValue(AgreementTypes.push_notification, true);

            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());

            Assert.Equal(mStandIns.Server.BaseUrl + "api/v1/applications", ServiceDataManager.RegisterAppIdUrl);
            var appId = StorageDataDao.GetAppId();
            Assert.True(System.Guid.TryParse(appId, out _));
            Assert.True(mStandIns.Server.State.IsKnownApp(appId));
            Assert.True(ServiceDataManager.IsPurchasableModel(ColourModel));
            Assert.False(ServiceDataManager.IsPurchasableModel("Brother XX-9900UN"));
            Assert.True(PrinterDataManager.IsUserDevicesObtained);
            Assert.Equal("INK10", CouponManager.GetCouponCode("INK10GB"));
            // The pending agreement went to the server and is now in force.
            Assert.False(StorageDataDao.GetAgreementInformNeeded());
            Assert.True(StorageDataDao.GetAgreementValue(AgreementTypes.push_notification));
            Assert.Equal(true, mStandIns.Server.State.Agreements(appId).Single()["agreed"]);

            // A kept printer registered to this app id meanwhile shows the server's levels on the
            // next start.
            StorageDataDao.SetHoldDevices(new List<MachineInformation> { ColourPrinter() });
            PrinterDataManager.LoadHoldDevices();
            mStandIns.Server.State.NewPin(appId);
            mStandIns.Server.State.RegisterDevice(appId, ColourSerial);
            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());
            Assert.Equal(appId, StorageDataDao.GetAppId());
            Assert.True(PrinterDataManager.IsNotifiedDevice(ColourSerial));
            PrinterDataManager.UpdateRegisteredInfo();
            var levels = PrinterDataManager.GetMachineInformation(ColourSerial).Supplies;
            Assert.Equal(new[] { 80, 15, 0, 55 }, new[] { levels.VolumeBlack, levels.VolumeCyan, levels.VolumeMagenta, levels.VolumeYellow });
            Assert.Equal(new[] { InkStatus.Normal, InkStatus.Low, InkStatus.Empty, InkStatus.Normal },
                new[] { levels.StatusBlack, levels.StatusCyan, levels.StatusMagenta, levels.StatusYellow });
        }

        [Fact]
        public async Task AnAppIdTheServerDoesNotKnowIsRefused()
        {
            StorageDataDao.SetAppID("app-id-unknown-to-the-server");

            Assert.Equal(ErrorCode.E00005, await mService.GetInitialInformation());
            Assert.Equal(ErrorCode.E00005, await mService.SendNotificationId("token"));
        }

        [Fact]
        public async Task OfferAgreementsAreSentAndReadBack()
        {
            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());
            var appId = StorageDataDao.GetAppId();

            StorageDataDao.SetAgreementValue(AgreementTypes.push_notification, false);
            Assert.Equal(ErrorCode.E00000, await mService.RegisterOfferAgreements());
            Assert.Equal(false, mStandIns.Server.State.Agreements(appId).Single()["agreed"]);
            Assert.False(StorageDataDao.GetAgreementInformNeeded());

            // Agreed on another phone with the same app id.
            mStandIns.Server.State.SetAgreements(appId, new[] { new KeyValuePair<string, bool>("push_notification", true) });
            Assert.Equal(ErrorCode.E00000, await mService.GetOfferAgreements());
            Assert.True(StorageDataDao.GetAgreementValue(AgreementTypes.push_notification));
        }

        [Fact]
        public async Task CartUrlCarriesTheSkusOfTheColoursToBuy()
        {
            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());
            StorageDataDao.SetHoldDevices(new List<MachineInformation> { ColourPrinter() });
            PrinterDataManager.LoadHoldDevices();
            var shown = PrinterDataManager.GetMachineInformation(ColourSerial);
            shown.Supplies.BuyInkBlack = true;
            shown.Supplies.BuyInkCyan = true;

            var cart = await mService.GetAddCartUrl(ColourSerial);

            Assert.Equal(ErrorCode.E00000, cart.Item1);
            Assert.Equal("https://www.shop.example/api/sitecore/NordeRex/GetCart?model=Brother%20XX-1000CDW&country=GB&lang=en"
                + "&sn=E7X000001&utm_source=my-supplies&utm_medium=app&utm_campaign=no-event&utm_content=brother-xx-1000cdw"
                + "&sku=XX-100C&sku=XX-100BK", cart.Item2);

            // A model the server sells no supplies for in GB.
            var none = await mService.GetAddCartUrl(ColourSerial, "Brother XX-9900UN", new List<SupplyColorTypes> { SupplyColorTypes.Black });
            Assert.Equal((ErrorCode.E00005, (string)null), (none.Item1, none.Item2));
        }

        [Fact]
        public async Task CouponListHasTheRunningCouponsOfTheCountry()
        {
            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());

            var coupons = await new CouponManager().GetCouponList(mStandIns.Network);

            Assert.Equal(new[] { "INK10GB" }, coupons);
            Assert.Equal((10, "10% off ink"), (CouponManager.GetCouponRatio("INK10GB"), CouponManager.GetCouponTitle("INK10GB")));
        }

        [Fact]
        public async Task AppVersionIsCheckedAgainstTheServer()
        {
            Assert.Equal(ErrorCode.E00000, await new AppVersionManager(mStandIns.Network).CheckAppVersion());
            Assert.True(AppVersionManager.IsSupportedVersion);
            Assert.False(AppVersionManager.IsOptionalUpdateExists);
        }

        [Fact]
        public async Task NotificationIdIsRegisteredForTheAppId()
        {
            Assert.Equal(ErrorCode.E00000, await mService.GetInitialInformation());

            Assert.Equal(ErrorCode.E00000, await mService.SendNotificationId("push-token-1"));

            Assert.Equal("push-token-1", mStandIns.Server.State.PushToken(StorageDataDao.GetAppId()));
        }
    }
}
