using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Net;
using Android.Views;
using Android.Widget;
using NordeRex.LorveMex;
using NordeRex.LorveMex.Services;
using NordeRex.Resources;
using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using NordeRexSharedProject.Services;
using Xunit;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Id = NordeRex.LorveMex.Resource.Id;
using S = NordeRex.Resources.Strings.Resources;

namespace NordeRex.Tests
{
    /// <summary>
    /// The app on the phone stand-in, used as a person would: taps, Back and pushes, from a fresh
    /// install in GB, against the printer and server stand-ins. Each printer search takes the
    /// app's 5 s, so each test reaches the home screen at most once.
    /// </summary>
    [Collection(StandInsCollection.Name)]
    public class Test_Screens
    {
        private const string ColourSerial = "E7X000001";
        private const string MonoSerial = "E7X000002";
        private const string ColourModel = "Brother XX-1000CDW";

        private readonly StandIns mStandIns;

        public Test_Screens(StandIns standIns)
        {
            // The phone is reset before the fixture, and both must run for every test because the
            // app's state is static and shared across the collection.
            Phone.Reset();
            mStandIns = standIns;
            mStandIns.Reset();
        }

        #region helpers

        /// <summary>
        /// The view with the id in the front dialog, else on the current screen.
        /// </summary>
        private static View Find(int id)
        {
            // A message dialog has no custom view, so its lookup yields null and the search falls
            // back to the current activity. A dialog with its own layout is searched first. Null
            // is returned when neither holds the id.
            return Phone.Run(() => (Phone.Dialogs.LastOrDefault() as AlertDialog)?.View?.FindViewById(id) ?? Phone.CurrentActivity?.FindViewById(id));
        }

        private static string Text(int id, View parent = null)
        {
            // The view is cast to TextView, so an id of another view type throws rather than
            // giving null.
            return Phone.Run(() => ((TextView)(parent?.FindViewById(id) ?? Find(id))).Text);
        }

        private static bool Shown(int id)
        {
            // A missing view counts as not shown instead of failing.
            return Phone.Run(() => Find(id)?.IsShown == true);
        }

        private static void Tap(int id, View parent = null)
        {
            Tap(parent == null ? Find(id) : Phone.Run(() => parent.FindViewById(id)));
        }

        private static void Tap(View view)
        {
            // The view's id name is the assertion message, so a failed tap names its target.
            Assert.True(Phone.Tap(view), Phone.IdName(view.Id));
        }

        private static void Until(Func<bool> condition, int timeoutMilliseconds = 15000)
        {
            // The default wait is 15 s, enough for the app's 5 s search. A condition that never
            // holds fails the test instead of hanging.
            Assert.True(Phone.WaitFor(condition, timeoutMilliseconds));
        }

        private static T On<T>() where T : Activity
        {
            Until(() => Phone.CurrentActivity is T);
            return (T)Phone.CurrentActivity;
        }

        private static string Title()
        {
            return Phone.Run(() => Phone.CurrentActivity.Title);
        }

        /// <summary>
        /// The rows of a list on the current screen.
        /// </summary>
        private static List<View> Rows(int listId)
        {
            // Only the list's current child views are counted, which are the rows it has laid out.
            return Phone.Run(() =>
            {
                var list = (ViewGroup)Find(listId);
                return Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt).ToList();
            });
        }

        /// <summary>
        /// The row of the list that shows the text.
        /// </summary>
        private static View Row(int listId, string text)
        {
            // Single throws when no row or more than one row shows the text, so the text must pick
            // one row.
            return Rows(listId).Single(row => Phone.Run(() => Texts(row).Contains(text)));
        }

        private static IEnumerable<string> Texts(View view)
        {
            // The walk is depth first with a view's own text before its children's. Views under a
            // hidden parent report IsShown false, so hidden parts of a row add nothing.
            var own = view is TextView text && view.IsShown ? new[] { text.Text } : new string[0];
            var group = view as ViewGroup;
            return own.Concat(Enumerable.Range(0, group?.ChildCount ?? 0).SelectMany(i => Texts(group.GetChildAt(i))));
        }

        /// <summary>
        /// The front message dialog, once it shows.
        /// </summary>
        private static AlertDialog Message()
        {
            // The wait only ends on an AlertDialog without a custom view, which skips dialogs that
            // have their own layout, such as the registration dialog.
            Until(() => Phone.Dialogs.LastOrDefault() is AlertDialog { View: null });
            return (AlertDialog)Phone.Dialogs.Last();
        }

        /// <summary>
        /// The licence agreed and the guide seen on an earlier run.
        /// </summary>
        private static void Agreed()
        {
            // With both flags stored before launch, the app opens straight on the home screen, as
            // Searched expects.
            StorageDataDao.SetEulaAgree();
            StorageDataDao.SetGuidanceShown();
        }

        /// <summary>
        /// Waits on the home screen until the search is over, both printers are listed and their
        /// images are in.
        /// </summary>
        private static void Searched()
        {
            // Two rows with the searching layout gone mark the search's end. The thumbnails are
            // awaited as well because they arrive after the rows.
            On<MainActivity>();
            Until(() => !Shown(Id.Main_SearchingLayout) && Rows(Id.Main_ListView).Count == 2);
            Until(() => PrinterDataManager.GetDevices().All(d => d.Thumbnail != null));
        }

        private static View HomeRow(string model)
        {
            return Row(Id.Main_ListView, model);
        }

        #endregion

        [Fact]
        public void FirstLaunchGoesThroughTheLicenceAndTheGuideToBothPrintersWithTheirLevels()
        {
            Phone.Launch();

            On<LicenseAgreementActivity>();
            // The licence screen is the only one open on a first launch.
            Assert.Single(Phone.Activities);
            Assert.Equal(S.RS_LICENSE_AGREEMENT, Title());
            Assert.Equal(S.RS_LICENSE_EXPLANATION, Text(Id.LicenseAgreement_ExplanationText));
            Assert.Equal(CommonUtils.GetEULAWithPrivacyPolicy(), Text(Id.LicenseAgreement_LicenseText));
            Tap(Id.LicenseAgreement_AgreeButton);

            On<GuidanceActivity>();
            Assert.True(StorageDataDao.GetEulaAgree());
            // Next on the main page, Not now on the offer page, then Next on the connect page to
            // start the search.
            Tap(Id.buttonNextPage);
            Tap(Id.buttonNotNow);
            Tap(Id.buttonNextPage);

            On<MainActivity>();
            Until(() => Shown(Id.Main_SearchingLayout));
            Assert.Equal(S.RS_SEARCHING_PRINTER, Text(Id.Main_SearchingText));
            Searched();
            Assert.Single(Phone.Activities);
            var colour = HomeRow(ColourModel);
            // The first five texts are the model, then black, cyan, magenta and yellow with their
            // levels. The mono row is checked below with only three because it shows black only.
            Assert.Equal(new[] { ColourModel, S.RS_BLACK + " 80%", S.RS_CYAN + " 15%", S.RS_MAGENTA + " 0%", S.RS_YELLOW + " 55%" },
                Phone.Run(() => Texts(colour).Take(5)));
            Assert.StartsWith(S.RS_LAST_UPDATE + " : ", Text(Id.Main_LastUpdateText, colour));
            // The mono printer shows black only.
            Assert.Equal(new[] { "Brother XX-200L", S.RS_BLACK + " 40%", Text(Id.Main_LastUpdateText, HomeRow("Brother XX-200L")) },
                Phone.Run(() => Texts(HomeRow("Brother XX-200L")).Take(3)));
            // Not now went to the server with the app's registration.
            Assert.Equal(false, mStandIns.Server.State.Agreements(StorageDataDao.GetAppId()).Single()["agreed"]);
        }

        [Fact]
        public void HomeWithoutWifiShowsTheSavedPrintersAndTheWifiError()
        {
            // The printer and the app version were seen on an earlier run.
            Agreed();
            // The saved printer is the only device the app has without a search.
            StorageDataDao.SetHoldDevices(new List<MachineInformation> { Test_ServiceDataManager.ColourPrinter() });
            // The version check is completed while Wi-Fi is still on, so its result is already in
            // memory before the launch.
            Assert.Equal(ErrorCode.E00000, new AppVersionManager(mStandIns.Network).CheckAppVersion().GetAwaiter().GetResult());
            ConnectivityManager.WifiConnected = false;
            Phone.Launch();

            On<MainActivity>();
            var error = Message();
            Assert.Equal((ErrorCode.E00003.GetTitle(), ErrorCode.E00003.GetMessage()), (error.Title, error.Message));
            // The Wi-Fi error is the only dialog, and the home list still shows the saved printer.
            Assert.Single(Phone.Dialogs);
            Assert.Equal(ColourModel, Text(Id.Main_ModelNameText, Assert.Single(Rows(Id.Main_ListView))));
        }

        [Fact]
        public void GuideLeadsFromItsMainPageThroughTheOfferAndItsPolicyToTheWifiPage()
        {
            StorageDataDao.SetEulaAgree();
            Phone.Launch();

            On<GuidanceActivity>();
            Assert.Equal((S.RS_APPLICATION_NAME, S.RS_GUIDANCE_TITLE), (Title(), Text(Id.textviewGuideTitle)));
            Assert.Equal(S.RS_NEXT, Text(Id.buttonNextPage));
            Tap(Id.buttonNextPage);

            Assert.Equal((S.RS_SPECIAL_OFFER, S.RS_OFFER_EXPLANATION_TITLE), (Title(), Text(Id.textviewExplanationTitle)));
            Assert.Equal((S.RS_OFFER_GET_DISCOUNT, S.RS_OFEER_NOT_NOW), (Text(Id.buttonPP), Text(Id.buttonNotNow)));
            Tap(Id.buttonPP);

            On<OfferPPActivity>();
            Assert.Equal(S.RS_OFFER_PP_TITLE, Title());
            Assert.Equal(ContentsLoader.GetOfferPrivacyPolicyString("en"), Text(Id.OfferPP_OfferPPText));
            Tap(Id.OfferPP_AgreeButton);

            On<GuidanceActivity>();
            Until(() => Title() == S.RS_CONNECT_GUIDE_TITLE);
            Assert.Equal((S.RS_CONNECT_EXPLANATION_TITLE, S.RS_SEARCH), (Text(Id.textviewExplanationTitle), Text(Id.buttonNextPage)));
            // The guide counts as seen only once its last button is tapped.
            Assert.False(StorageDataDao.GetGuidanceShown());
            Tap(Id.buttonNextPage);

            Searched();
            Assert.True(StorageDataDao.GetGuidanceShown());
            Assert.Single(Phone.Activities);
            // The agreement went to the server with the app's registration.
            Assert.Equal(true, mStandIns.Server.State.Agreements(StorageDataDao.GetAppId()).Single()["agreed"]);
        }

        [Fact]
        public void BackOnlyLeavesTheOfferPageOfTheGuide()
        {
            StorageDataDao.SetEulaAgree();
            Phone.Launch();
            On<GuidanceActivity>();

            // On the guide's main page Back changes nothing: the same title and the same two
            // activities.
            Phone.Back();
            Assert.Equal((S.RS_APPLICATION_NAME, 2), (Title(), Phone.Activities.Count));
            Tap(Id.buttonNextPage);
            Phone.Back();
            // Back from the offer page returns to the guide's main page.
            Assert.Equal((S.RS_APPLICATION_NAME, S.RS_GUIDANCE_TITLE), (Title(), Text(Id.textviewGuideTitle)));

            // The policy screen takes no Back; its up arrow declines.
            Tap(Id.buttonNextPage);
            Tap(Id.buttonPP);
            On<OfferPPActivity>();
            Phone.Back();
            Assert.IsType<OfferPPActivity>(Phone.CurrentActivity);
            Assert.True(Phone.Up());
            On<GuidanceActivity>();
            Assert.Equal(S.RS_SPECIAL_OFFER, Title());
            // Declining through the up arrow leaves the offer page with its button still enabled.
            Assert.True(Phone.Run(() => Find(Id.buttonPP).Enabled));

            Tap(Id.buttonNotNow);
            Assert.Equal(S.RS_CONNECT_GUIDE_TITLE, Title());
            Phone.Back();
            // Back on the connect page stays there, and neither the guide flag nor the push
            // agreement has been stored.
            Assert.Equal((S.RS_CONNECT_GUIDE_TITLE, 2), (Title(), Phone.Activities.Count));
            Assert.False(StorageDataDao.GetGuidanceShown());
            Assert.False(StorageDataDao.GetNewAgreementValue(AgreementTypes.push_notification));
        }

        [Fact]
        public void InformationMenuOpensEachPage()
        {
            Agreed();
            Phone.Launch();
            Searched();
            Tap(Id.Main_InformationButton);

            On<InformationActivity>();
            Assert.Equal(S.RS_INFORMATION, Title());
            // The manage-devices row shows the count of the two found printers.
            Assert.Contains(string.Format(S.RS_MANAGE_DEVICES_INFO, 2), Phone.Run(() => Texts(Row(Id.InformationFragment_ListView, S.RS_MANAGE_DEVICES))));
            // Each page is titled as its row.
            var pages = new (string Row, int Id, string Text, Action Check)[]
            {
                (S.RS_MANAGE_DEVICES, Id.MachineList_ExplanationText, S.RS_MANAGE_DEVICE_EXPLANATION, () => Assert.Equal(2, Rows(Id.MachineList_ListView).Count)),
                (S.RS_GUIDANCE, Id.textviewGuideTitle, S.RS_GUIDANCE_TITLE, () => Assert.False(Shown(Id.buttonNextPage))),
                (S.RS_EULA, Id.EULA_EULAText, ContentsLoader.GetEULAString("en"), null),
                (S.RS_USAGE_INFO, Id.UsageInfo_ExplanationText, S.RS_USAGE_INFO_EXPLANATION, null),
                (S.RS_VERSION, Id.Version_VersionText, S.RS_APPLICATION_NAME + " 1.2.0", () => Assert.Equal(S.RS_COPYRIGHT_MOBILE, Text(Id.Version_CopyrightText))),
                (S.RS_LICENSE, Id.License_LicenseText, ContentsLoader.GetLicenseStringForAndroid(), null),
                (S.RS_SPECIAL_OFFER, Id.textviewRecieveOffer, S.RS_RECEIVE_OFFER, null),
            };
            foreach (var page in pages)
            {
                Tap(Row(Id.InformationFragment_ListView, page.Row));
                Assert.Equal((page.Row, page.Text), (Title(), Text(page.Id)));
                page.Check?.Invoke();
                // The special offer page is the last in the array and is not left, because the
                // steps that follow use its switch.
                if (page.Row != S.RS_SPECIAL_OFFER)
                {
                    Phone.Back();
                    Assert.Equal(S.RS_INFORMATION, Title());
                }
            }

            // The offer switch goes through the policy screen to the server.
            Until(() => !Shown(Id.layoutLoding));
            Tap(Id.switchOffer);
            On<OfferPPActivity>();
            Tap(Id.OfferPP_AgreeButton);
            On<InformationActivity>();
            // Back on the information screen the loading must end again before the switch shows
            // the server's answer.
            Until(() => !Shown(Id.layoutLoding));
            Assert.True(Phone.Run(() => ((Switch)Find(Id.switchOffer)).Checked));
            Assert.Equal(true, mStandIns.Server.State.Agreements(StorageDataDao.GetAppId()).Single()["agreed"]);
            Phone.Back();

            // Usage information is off on a fresh install; the switch turns it on and off again.
            Tap(Row(Id.InformationFragment_ListView, S.RS_USAGE_INFO));
            var usage = Find(Id.UsageInfo_SendInformationSwitch);
            Assert.Equal(S.RS_SEND_INFORMATION_TO_GA, Text(Id.UsageInfo_SendInformationText));
            // Each pass taps the same switch, first turning it on and then off, and checks both
            // the stored flag and whether a logged event reaches the record.
            foreach (var on in new[] { true, false })
            {
                Tap(usage);
                Assert.Equal(on, StorageDataDao.GetGAAgree());
                // An event the app logs reaches the phone's record only while the switch is on.
                int before = Phone.AnalyticsEvents.Count;
                AnalyticsService.Instance.LogEventWithVersion(AnalyticsServiceBase.EventId_App_Launch);
                Assert.Equal(on ? 1 : 0, Phone.AnalyticsEvents.Count - before);
            }
            Phone.Back();

            // The rows that leave the app go to the browser.
            Tap(Row(Id.InformationFragment_ListView, S.RS_PRODUCT_REGISTRATION));
            Tap(Row(Id.InformationFragment_ListView, OtherAppInfo.IPS.ApplicationName));
            // Both rows leave the app, so the phone keeps only their URLs, in tap order.
            Assert.Equal(new[] { CommonUtils.GetProductRegistrationUrl(), "market://details?id=" + OtherAppInfo.IPS.PackageName }, Phone.BrowserUrls);
        }

        [Fact]
        public void ManageDevicesRemovesARegisteredPrinterFromTheServerAfterAsking()
        {
            // Registered to this app id on an earlier run.
            var appId = Guid.NewGuid().ToString();
            // The app, its PIN and the colour printer are set up on the server under a fresh id,
            // and that id is stored in the app before launch, so the app treats the printer as
            // registered.
            mStandIns.Server.State.RegisterApp(appId, "GB");
            mStandIns.Server.State.NewPin(appId);
            mStandIns.Server.State.RegisterDevice(appId, ColourSerial);
            StorageDataDao.SetAppID(appId);
            Agreed();
            Phone.Launch();
            Searched();
            Tap(Id.Main_InformationButton);
            On<InformationActivity>();
            Tap(Row(Id.InformationFragment_ListView, S.RS_MANAGE_DEVICES));
            Assert.Equal((ColourModel, ColourSerial), Phone.Run(() =>
            {
                var row = Row(Id.MachineList_ListView, ColourSerial);
                return (Text(Id.MachineList_ModelNameText, row), Text(Id.MachineList_SerialNumberText, row));
            }));

            // The first pass answers No and keeps the printer, and the second answers Yes. Button
            // -1 is Android's positive button and -2 its negative.
            foreach (var yes in new[] { false, true })
            {
                Tap(Id.MachineList_DeleteButton, Row(Id.MachineList_ListView, ColourSerial));
                var ask = Message();
                Assert.Equal((S.BOC_UNREGISTRATION_CONFIRMATION_MESSAGE, S.RS_YES, S.RS_NO), (ask.Message, ask.GetButton(-1).Text, ask.GetButton(-2).Text));
                Tap(ask.GetButton(yes ? -1 : -2));
            }
            Until(() => Rows(Id.MachineList_ListView).Count == 1);
            Assert.Empty(mStandIns.Server.State.RegisteredDevices(appId));
            // After removal the printer is gone from the server, the list and the app's device
            // data.
            Assert.Null(PrinterDataManager.GetMachineInformation(ColourSerial));

            // A printer not registered goes without asking.
            Tap(Id.MachineList_DeleteButton, Row(Id.MachineList_ListView, MonoSerial));
            Until(() => Rows(Id.MachineList_ListView).Count == 0);
            // The mono printer has no server registration, so its delete shows no dialog.
            Assert.Empty(Phone.Dialogs);
        }

        [Fact]
        public void BasketOpensTheShopWithTheSkusOfTheTickedColours()
        {
            Agreed();
            Phone.Launch();
            Searched();
            var colour = HomeRow(ColourModel);

            // Cyan is ticked before black, and the expected cart URL carries the cyan SKU first.
            Tap(Id.Main_CyanCheckBox, colour);
            Tap(Id.Main_BlackCheckBox, colour);
            Tap(Id.Main_BasketButton, colour);

            Until(() => Phone.BrowserUrls.Count == 1);
            // Among the other query values the URL carries the model, GB, English and the serial.
            Assert.Equal("https://www.shop.example/api/sitecore/NordeRex/GetCart?model=Brother%20XX-1000CDW&country=GB&lang=en"
                + "&sn=E7X000001&utm_source=my-supplies&utm_medium=app&utm_campaign=no-event&utm_content=brother-xx-1000cdw"
                + "&sku=XX-100C&sku=XX-100BK", Phone.BrowserUrls.Single());
        }

        /// <summary>
        /// The supply notification button of the colour printer, up to the dialog's first page.
        /// </summary>
        private static void OpenBocDialog()
        {
            Agreed();
            Phone.Launch();
            Searched();
            Tap(Id.Main_SupplyNotificationButton, HomeRow(ColourModel));
            // The dialog has its own layout, so its title is found through Find and not through
            // Message.
            Until(() => Find(Id.textTitle) != null);
            Assert.Equal((S.BOC_REGISTRATION_CONFIRMATION_TITLE, S.BOC_REGISTRATION_CONFIRMATION_MESSAGE), (Text(Id.textTitle), Text(Id.textMessage)));
            Assert.Equal((S.RS_REGISTER, S.RS_CANCEL), (Text(Id.ButtonRegister), Text(Id.ButtonCancel)));
        }

        [Fact]
        public void BocDialogRegistersThePrinterForSupplyNotifications()
        {
            OpenBocDialog();

            Tap(Id.ButtonRegister);
            Until(() => Text(Id.textTitle) == S.BOC_REGISTERED_TITLE);
            Assert.Equal(S.BOC_REGISTERED_MESSAGE, Text(Id.textMessage));
            Tap(Id.ButtonContinue);

            Assert.Empty(Phone.Dialogs);
            var printer = mStandIns.Printer(ColourSerial);
            Assert.Equal((2, 8), (printer.BocConnectStatus, printer.ReceivedPin?.Length));
            Assert.Equal(ColourSerial, mStandIns.Server.State.RegisteredDevices(StorageDataDao.GetAppId()).Single()["serialNumber"]);
            Assert.True(PrinterDataManager.IsNotifiedDevice(ColourSerial));
        }

        [Fact]
        public void BocDialogOffersARetryWhenTheRegistrationFails()
        {
            OpenBocDialog();
            // Wi-Fi goes off after the dialog is open, so the registration itself fails with
            // E00003.
            ConnectivityManager.WifiConnected = false;

            Tap(Id.ButtonRegister);
            Until(() => Text(Id.textTitle) == ErrorCode.E00003.GetTitle());
            Assert.Equal(ErrorCode.E00003.GetMessage(), Text(Id.textMessage));
            Assert.True(Shown(Id.ButtonRetry) && Shown(Id.ButtonClose));
            Assert.Equal((S.BUTTON_TITLE_RETRY, S.BUTTON_TITLE_TRY_LATER), (Text(Id.ButtonRetry), Text(Id.ButtonClose)));

            // Trying later asks first.
            Tap(Id.ButtonClose);
            var ask = Message();
            Assert.Equal(S.RS_CONFIRMATION_STOP_REGISTERING, ask.Message);
            // Confirming the stop closes every dialog, and no PIN was sent.
            Tap(ask.GetButton(-1));
            Assert.Empty(Phone.Dialogs);
            Assert.Null(mStandIns.Printer(ColourSerial).ReceivedPin);
            Assert.Empty(mStandIns.Server.State.RegisteredDevices(StorageDataDao.GetAppId()));
        }

        /// <summary>
        /// The dialog as the phone brings it back from its saved state, which the stand-in never does.
        /// </summary>
        private class RestoredBocRegisterDialog : BocRegisterDialog
        {
            public override void OnCreate(Android.OS.Bundle savedInstanceState)
            {
                // A non-null bundle makes the base class take the saved-state path.
                base.OnCreate(new Android.OS.Bundle());
            }
        }

        [Fact]
        public void BocDialogRestoredAfterTheAppWasKilledCloses()
        {
            StorageDataDao.SetEulaAgree();
            Phone.Launch();
            var guide = On<GuidanceActivity>();
            // A new process: no screen has shown the dialog, so it has no action to run.
            typeof(BocRegisterDialog).GetField("finishAction", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            Phone.Run(() => new RestoredBocRegisterDialog().Show(guide.SupportFragmentManager, "boc.register.dialog.tag"));
            // The restored dialog shows nothing, and the guide below it stays as it was.
            Assert.Empty(Phone.Dialogs);
            Assert.Equal(S.RS_GUIDANCE_TITLE, Text(Id.textviewGuideTitle));
        }

        /// <summary>
        /// A coupon push as the vendor's messaging sends it.
        /// </summary>
        private static Dictionary<string, string> CouponPush(string code)
        {
            // The coupon starts a day before now and ends seven days after it, so it is valid on
            // delivery. The times go into the JSON as Unix seconds in strings.
            var now = DateTimeOffset.UtcNow;
            return new Dictionary<string, string>
            {
                ["pinpoint.notification.title"] = "20% off toner",
                ["pinpoint.notification.body"] = "Use your code this week.",
                ["pinpoint.jsonBody"] = "{\"type\":\"coupon\",\"couponCode\":\"" + code + "\",\"startTime\":\"" + now.AddDays(-1).ToUnixTimeSeconds()
                    + "\",\"endTime\":\"" + now.AddDays(7).ToUnixTimeSeconds() + "\",\"country\":\"GB\",\"ratio\":\"20\"}",
            };
        }

        [Fact]
        public void CouponPushOpensHomeWithTheCodeToCopy()
        {
            Agreed();
            Phone.DeliverPush(CouponPush("PUSH20"));

            // One notification is posted on the coupon channel, with the push's title and body.
            var notification = Assert.Single(Phone.Notifications);
            Assert.Equal(EBFirebaseMessagingService.COUPON_CHANNEL_ID, notification.ChannelId);
            Assert.Equal(("20% off toner", "Use your code this week."),
                (notification.Extras.GetString(Notification.ExtraTitle), notification.Extras.GetString(Notification.ExtraText)));
            Phone.TapNotification(0);

            On<MainActivity>();
            Until(() => Shown(Id.ButtonCopyDiscountCode));
            // Tapping the notification removes it and opens home with the coupon's texts.
            Assert.Empty(Phone.Notifications);
            Assert.Equal(("20% off toner", "Use your code this week."), (Text(Id.textCouponTitle), Text(Id.textCouponMessage)));
            Tap(Id.ButtonCopyDiscountCode);
            // Copying puts the code on the clipboard and shows a dialog that confirms the copy.
            Assert.Equal("PUSH20", Phone.ClipboardText);
            var copied = Message();
            Assert.Equal((S.RS_COPIED_DISCOUNT_TITLE, S.RS_DISCOUNT_CODE + " : PUSH20"), (copied.Title, copied.Message));
            Tap(copied.GetButton(-1));
            Assert.Empty(Phone.Dialogs);
            // The search still runs behind the coupon once its dialog is closed.
            Searched();
        }

        [Fact]
        public void PushBeforeTheLicenceIsAgreedShowsNothing()
        {
            // Without the licence agreed the push posts no notification and opens no screen.
            Phone.DeliverPush(CouponPush("EARLY5"));

            Assert.Empty(Phone.Notifications);
            Assert.Empty(Phone.Activities);
        }

        [Fact]
        public void DeepLinkOpensTheLicenceUntilItIsAgreedThenHome()
        {
            Phone.OpenLink("examplesupplies://open");
            On<LicenseAgreementActivity>();
            Assert.Single(Phone.Activities);
            Tap(Id.LicenseAgreement_DeclineButton);
            // Declining the licence closes every activity.
            Until(() => Phone.Activities.Count == 0);

            Agreed();
            Phone.OpenLink("examplesupplies://open");
            // With the licence and guide stored, the same link opens home and runs the search,
            // with no other screen open.
            Searched();
            Assert.Single(Phone.Activities);
        }
    }
}
