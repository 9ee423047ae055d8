/*
 * Tests StorageDataDao's persistence of the EULA and guidance flags, the two-stage push agreement,
 * the app id and the saved printers. The constructor wipes storage, including the EULA flag, so
 * each test starts from defaults. The last test reads the raw files through DataSaveUtil to show
 * that the stored text differs from the values, then corrupts the devices file to check how a
 * failed read is reported.
 */
using System.Collections.Generic;
using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using Xunit;

namespace NordeRex.Tests
{
    /// <summary>
    /// The app's stored flags, agreements, app id and saved printers (the class name is one that
    /// StorageDataDao.ClearAppIdInApp accepts).
    /// </summary>
    public class Test_StorageDataDao
    {
        public Test_StorageDataDao()
        {
            // Passing true also clears the EULA agreement, which the flagless call later shown
            // leaves in place.
            StorageDataDao.DeleteStorageData(true);
        }

        [Fact]
        public void EulaAndGuidanceFlagsAreKeptUntilDeleted()
        {
            Assert.False(StorageDataDao.GetEulaAgree());
            Assert.False(StorageDataDao.GetGuidanceShown());

            StorageDataDao.SetEulaAgree();
            StorageDataDao.SetGuidanceShown();
            Assert.True(StorageDataDao.GetEulaAgree());
            Assert.True(StorageDataDao.GetGuidanceShown());

            // Without its flag, the EULA agreement survives a reset; the guide does not.
            StorageDataDao.DeleteStorageData();
            Assert.True(StorageDataDao.GetEulaAgree());
            Assert.False(StorageDataDao.GetGuidanceShown());
        }

        [Fact]
        public void AgreementWaitsForTheServerUnlessNoNoticeIsNeeded()
        {
            const AgreementTypes push = AgreementTypes.push_notification;

            // With the default need_informed, the value is held as a new, pending agreement, so
            // GetAgreementValue keeps the old false until the send is confirmed.
            StorageDataDao.SetAgreementValue(push, true);
            Assert.False(StorageDataDao.GetAgreementValue(push));
            Assert.True(StorageDataDao.GetNewAgreementValue(push));
            Assert.True(StorageDataDao.GetAgreementInformNeeded());

            // A failed send clears the pending flag but keeps the old agreement in force.
            StorageDataDao.SetAgreementInformed(false);
            Assert.False(StorageDataDao.GetAgreementInformNeeded());
            Assert.False(StorageDataDao.GetAgreementValue(push));

            StorageDataDao.SetAgreementValue(push, true);
            // Confirming a successful send makes the pending value the one in force.
            StorageDataDao.SetAgreementInformed(true);
            Assert.True(StorageDataDao.GetAgreementValue(push));

            // With need_informed false, the value goes straight into force and the inform-needed
            // flag stays clear.
            StorageDataDao.SetAgreementValue(push, false, need_informed: false);
            Assert.False(StorageDataDao.GetAgreementValue(push));
            Assert.False(StorageDataDao.GetAgreementInformNeeded());
        }

        [Fact]
        public void AppIdAndDevicesComeBackAndAreNotStoredAsPlainText()
        {
            StorageDataDao.SetAppID("app-id-4711");
            // Dropping the in-memory app id forces GetAppId to read it back from app_save.json,
            // which proves the round trip through the file.
            StorageDataDao.ClearAppIdInApp(this);
            Assert.Equal("app-id-4711", StorageDataDao.GetAppId());
            Assert.DoesNotContain("app-id-4711", DataSaveUtil.LoadFile("app_save.json"));

            var printer = new MachineInformation { DeviceSerialNumber = "T0000001", ModelName = "Brother TS-100" };
            printer.Supplies.Mono = true;
            Assert.True(StorageDataDao.SetHoldDevices(new List<MachineInformation> { printer }));
            Assert.DoesNotContain("T0000001", DataSaveUtil.LoadFile("devices_save.json"));

            var loaded = new List<MachineInformation>();
            // The ref list is filled from devices_save.json, and the call returns true on a
            // successful read.
            Assert.True(StorageDataDao.GetHoldDevices(ref loaded));
            var device = Assert.Single(loaded);
            Assert.Equal("T0000001", device.DeviceSerialNumber);
            Assert.Equal("Brother TS-100", device.ModelName);
            Assert.True(device.Supplies.Mono);

            // A file that does not decrypt counts as unreadable, not as a crash.
            DataSaveUtil.SaveFile("devices_save.json", "not encrypted");
            Assert.False(StorageDataDao.GetHoldDevices(ref loaded));
            // An empty list is written so that a readable devices file replaces the corrupt one.
            StorageDataDao.SetHoldDevices(new List<MachineInformation>());
        }
    }
}
