/*
 * Holds the string names of analytics events and parameters, plus the values some parameters take,
 * as static fields shared by every analytics implementation. Callers such as StorageDataDao pass
 * these event IDs to an IAnalyticsService. Derived services implement Init.
 * GetFirebaseSendDataAppVersion packs the app version into a parameter dictionary that can be sent
 * with an event.
 */
using System.Collections.Generic;

namespace NordeRexSharedProject.Services
{
	public abstract class AnalyticsServiceBase
	{
		// EventIds
		public static readonly string EventId_EulaAgree = "EULA_Agree";
        /// <summary>
        /// Like every ID here, this is static readonly rather than const, so it cannot be used as a
        /// switch case label or an attribute argument. The string value, not the field name, is
        /// what LogEvent receives.
        /// </summary>
        public static readonly string EventId_NotificationClick = "Notification_Click";
        public static readonly string EventId_BasketClick = "Basket_Click";
        public static readonly string EventId_CouponClick = "Coupon_Click";
        public static readonly string EventId_BOC_Registration_Start = "BOC_Registration_Start";
        public static readonly string EventId_BOC_Registration_Cancel = "BOC_Registration_Cancel";
        public static readonly string EventId_BOC_Registration_Success = "BOC_Registration_Success";
        public static readonly string EventId_BOC_Registration_Drop = "BOC_Registration_Drop";
        public static readonly string EventId_BOC_Registration_Error = "BOC_Registration_Error";
        public static readonly string EventId_Optional_Update_Open = "Optional_Update_Open";
        public static readonly string EventId_Optional_Update_OK = "Optional_Update_OK";
        public static readonly string EventId_Optional_Update_Cancel = "Optional_Update_Cancel";
        public static readonly string EventId_App_Launch = "App_Launch";
        public static readonly string EventId_Offering_Get_Discount_Click = "Offering_Get_Discount_Click";
        public static readonly string EventId_Offering_Not_Now_Click = "Offering_Not_Now_Click";
        public static readonly string EventId_Offering_Decline_Click = "Offering_Decline_Click";
        public static readonly string EventId_Offering_Agree_Click = "Offering_Agree_Click";
        public static readonly string EventId_NoDevice_Retry_Click = "NoDevice_Retry_Click";
        public static readonly string EventId_Connect_Search_Click = "Connect_Search_Click";
        public static readonly string EventId_MachineSearch_Failed = "MachineSearch_Failed";
        public static readonly string EventId_MachineSearch_SaveOnly = "MachineSearch_SaveOnly";
        public static readonly string EventId_MachineSearch_Success = "MachineSearch_Success";
        public static readonly string EventId_Searching_Cancel_Click = "Searching_Cancel_Click";

        // 以下共通（プロジェクトで１度のみ設定。NordeRex, EasyBOCで単独設定と同じ）

		// ParamIds
        public static readonly string ParamId_Model = "Param_Supply_Model";
        public static readonly string ParamId_SupplySource = "Param_Supply_Source";

        // NordeRexは。Unavailable, Local, Ebis
        public static readonly string SupplySource_Unavailable = "Unavailable";
        public static readonly string SupplySource_Local = "Local";
        public static readonly string SupplySource_Ebis = "Ebis";

        public static readonly string ParamId_Status_Magenta = "Param_Magenta_Status";
        public static readonly string ParamId_Status_Cyan = "Param_Cyan_Status";
		public static readonly string ParamId_Status_Yellow = "Param_Yellow_Status";
        public static readonly string ParamId_Status_Black = "Param_Black_Status";

        public static readonly int StatusColor_NotLow = 0;
        public static readonly int StatusColor_Low = 1;


		public static readonly string ParamId_CouponId = "Param_Coupon_Id";
        /// <summary>
        /// The four strings that follow are the candidate values for this parameter, each naming
        /// where a copy came from or that none happened.
        /// </summary>
        public static readonly string ParamId_CopyCoupon = "Param_Copy_Coupon";
        public static readonly string CopiedFromInkNotification = "Copy_From_Ink_Notification";
        public static readonly string CopiedFromCouponNotification = "Copy_From_Coupon_Notification";
        public static readonly string CopiedNormally = "Copy";
        public static readonly string NotCopied = "NotCopied";

        public static readonly string ParamId_Error_Code = "Param_Error_Code";
		public static readonly string StatusInvalid = "Invalid";

        public static readonly string ParamId_App_Version = "Param_App_Version";

        /// <summary>
        /// The field says Search_Number but the key actually sent is Param_Machine_Number, so
        /// search logged data by the string value.
        /// </summary>
        public static readonly string ParamId_Search_Number = "Param_Machine_Number";

        // アプリバージョンのパラメータを作成
        public static Dictionary<string, object> GetFirebaseSendDataAppVersion()
        {
            // Builds a fresh dictionary on each call, so a caller can add more parameters without
            // affecting anyone else. The result holds one entry: Param_App_Version mapped to
            // whatever CommonUtils.GetAppVersionString returns.
            var paramDictionary = new Dictionary<string, object>();
            paramDictionary.Add(ParamId_App_Version, CommonUtils.GetAppVersionString());
            return paramDictionary;
        }

		/// <summary>
		/// Each derived analytics service supplies its own startup here; nothing in this base class
		/// calls it.
		/// </summary>
		public abstract void Init();


	}
}
