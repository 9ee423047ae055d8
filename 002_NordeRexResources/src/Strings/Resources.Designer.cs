namespace NordeRex.Resources.Strings {
    using System.Reflection;
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラス。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが
    // ResGen または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NordeRex.Resources.Strings.Resources", typeof(Resources).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string BOC_REGISTERED_MESSAGE {
            get {
                return ResourceManager.GetString("BOC_REGISTERED_MESSAGE", resourceCulture);
            }
        }
        
        public static string BOC_REGISTERED_TITLE {
            get {
                return ResourceManager.GetString("BOC_REGISTERED_TITLE", resourceCulture);
            }
        }
        
        public static string BOC_REGISTERING_MESSAGE {
            get {
                return ResourceManager.GetString("BOC_REGISTERING_MESSAGE", resourceCulture);
            }
        }
        
        public static string BOC_REGISTERING_TITLE {
            get {
                return ResourceManager.GetString("BOC_REGISTERING_TITLE", resourceCulture);
            }
        }
        
        public static string BOC_REGISTRATION_CONFIRMATION_MESSAGE {
            get {
                return ResourceManager.GetString("BOC_REGISTRATION_CONFIRMATION_MESSAGE", resourceCulture);
            }
        }
        
        public static string BOC_REGISTRATION_CONFIRMATION_TITLE {
            get {
                return ResourceManager.GetString("BOC_REGISTRATION_CONFIRMATION_TITLE", resourceCulture);
            }
        }
        
        public static string BOC_UNREGISTRATION_CONFIRMATION_MESSAGE {
            get {
                return ResourceManager.GetString("BOC_UNREGISTRATION_CONFIRMATION_MESSAGE", resourceCulture);
            }
        }
        
        public static string BUTTON_TITLE_CONTINUE {
            get {
                return ResourceManager.GetString("BUTTON_TITLE_CONTINUE", resourceCulture);
            }
        }
        
        public static string BUTTON_TITLE_COPY_DISCOUNT {
            get {
                return ResourceManager.GetString("BUTTON_TITLE_COPY_DISCOUNT", resourceCulture);
            }
        }
        
        public static string BUTTON_TITLE_LATER {
            get {
                return ResourceManager.GetString("BUTTON_TITLE_LATER", resourceCulture);
            }
        }
        
        public static string BUTTON_TITLE_RESEARCH {
            get {
                return ResourceManager.GetString("BUTTON_TITLE_RESEARCH", resourceCulture);
            }
        }
        
        public static string BUTTON_TITLE_RETRY {
            get {
                return ResourceManager.GetString("BUTTON_TITLE_RETRY", resourceCulture);
            }
        }
        
        public static string BUTTON_TITLE_SUPPORT {
            get {
                return ResourceManager.GetString("BUTTON_TITLE_SUPPORT", resourceCulture);
            }
        }
        
        public static string BUTTON_TITLE_TAKE_TO_APP_STORE {
            get {
                return ResourceManager.GetString("BUTTON_TITLE_TAKE_TO_APP_STORE", resourceCulture);
            }
        }
        
        public static string BUTTON_TITLE_TRY_LATER {
            get {
                return ResourceManager.GetString("BUTTON_TITLE_TRY_LATER", resourceCulture);
            }
        }
        
        public static string BUTTON_TITLE_TURN_OFF {
            get {
                return ResourceManager.GetString("BUTTON_TITLE_TURN_OFF", resourceCulture);
            }
        }
        
        public static string BUTTON_TITLE_UPDATE {
            get {
                return ResourceManager.GetString("BUTTON_TITLE_UPDATE", resourceCulture);
            }
        }
        
        public static string BUTTON_TITLE_UPDATE_NOW {
            get {
                return ResourceManager.GetString("BUTTON_TITLE_UPDATE_NOW", resourceCulture);
            }
        }
        
        public static string NO_MOACHINE_MESSAGE {
            get {
                return ResourceManager.GetString("NO_MOACHINE_MESSAGE", resourceCulture);
            }
        }
        
        public static string NO_MOACHINE_TITLE {
            get {
                return ResourceManager.GetString("NO_MOACHINE_TITLE", resourceCulture);
            }
        }
        
        public static string RS_ABOUT {
            get {
                return ResourceManager.GetString("RS_ABOUT", resourceCulture);
            }
        }
        
        public static string RS_ADD_NEW_PRINTER_MESSAGE {
            get {
                return ResourceManager.GetString("RS_ADD_NEW_PRINTER_MESSAGE", resourceCulture);
            }
        }
        
        public static string RS_ADD_NEW_PRINTER_TITLE {
            get {
                return ResourceManager.GetString("RS_ADD_NEW_PRINTER_TITLE", resourceCulture);
            }
        }
        
        public static string RS_ADD_TO_BASKET {
            get {
                return ResourceManager.GetString("RS_ADD_TO_BASKET", resourceCulture);
            }
        }
        
        public static string RS_AGREE {
            get {
                return ResourceManager.GetString("RS_AGREE", resourceCulture);
            }
        }
        
        public static string RS_APPLICATION_NAME {
            get {
                return ResourceManager.GetString("RS_APPLICATION_NAME", resourceCulture);
            }
        }
        
        public static string RS_BLACK {
            get {
                return ResourceManager.GetString("RS_BLACK", resourceCulture);
            }
        }
        
        public static string RS_CANCEL {
            get {
                return ResourceManager.GetString("RS_CANCEL", resourceCulture);
            }
        }
        
        public static string RS_COMPATIBLE_MODEL_LINK {
            get {
                return ResourceManager.GetString("RS_COMPATIBLE_MODEL_LINK", resourceCulture);
            }
        }
        
        public static string RS_COMPATIBLE_MODEL_MESSAGE {
            get {
                return ResourceManager.GetString("RS_COMPATIBLE_MODEL_MESSAGE", resourceCulture);
            }
        }
        
        public static string RS_CONFIRMATION_STOP_REGISTERING {
            get {
                return ResourceManager.GetString("RS_CONFIRMATION_STOP_REGISTERING", resourceCulture);
            }
        }
        
        public static string RS_CONNECT_EXPLANATION_MESSAGE {
            get {
                return ResourceManager.GetString("RS_CONNECT_EXPLANATION_MESSAGE", resourceCulture);
            }
        }
        
        public static string RS_CONNECT_EXPLANATION_TITLE {
            get {
                return ResourceManager.GetString("RS_CONNECT_EXPLANATION_TITLE", resourceCulture);
            }
        }
        
        public static string RS_CONNECT_GUIDE_TITLE {
            get {
                return ResourceManager.GetString("RS_CONNECT_GUIDE_TITLE", resourceCulture);
            }
        }
        
        public static string RS_COPIED_DISCOUNT_TITLE {
            get {
                return ResourceManager.GetString("RS_COPIED_DISCOUNT_TITLE", resourceCulture);
            }
        }
        
        public static string RS_COPYRIGHT_MOBILE {
            get {
                return ResourceManager.GetString("RS_COPYRIGHT_MOBILE", resourceCulture);
            }
        }
        
        public static string RS_CYAN {
            get {
                return ResourceManager.GetString("RS_CYAN", resourceCulture);
            }
        }
        
        public static string RS_DECLINE {
            get {
                return ResourceManager.GetString("RS_DECLINE", resourceCulture);
            }
        }
        
        public static string RS_DISCOUNT_CODE {
            get {
                return ResourceManager.GetString("RS_DISCOUNT_CODE", resourceCulture);
            }
        }
        
        public static string RS_DISCOUNT_TITLE {
            get {
                return ResourceManager.GetString("RS_DISCOUNT_TITLE", resourceCulture);
            }
        }
        
        public static string RS_DISCOUNT_USAGE {
            get {
                return ResourceManager.GetString("RS_DISCOUNT_USAGE", resourceCulture);
            }
        }
        
        public static string RS_E00001 {
            get {
                return ResourceManager.GetString("RS_E00001", resourceCulture);
            }
        }
        
        public static string RS_E00001_TITLE {
            get {
                return ResourceManager.GetString("RS_E00001_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00002 {
            get {
                return ResourceManager.GetString("RS_E00002", resourceCulture);
            }
        }
        
        public static string RS_E00002_TITLE {
            get {
                return ResourceManager.GetString("RS_E00002_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00003 {
            get {
                return ResourceManager.GetString("RS_E00003", resourceCulture);
            }
        }
        
        public static string RS_E00003_TITLE {
            get {
                return ResourceManager.GetString("RS_E00003_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00004 {
            get {
                return ResourceManager.GetString("RS_E00004", resourceCulture);
            }
        }
        
        public static string RS_E00004_TITLE {
            get {
                return ResourceManager.GetString("RS_E00004_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00005 {
            get {
                return ResourceManager.GetString("RS_E00005", resourceCulture);
            }
        }
        
        public static string RS_E00005_TITLE {
            get {
                return ResourceManager.GetString("RS_E00005_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00006 {
            get {
                return ResourceManager.GetString("RS_E00006", resourceCulture);
            }
        }
        
        public static string RS_E00006_TITLE {
            get {
                return ResourceManager.GetString("RS_E00006_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00007 {
            get {
                return ResourceManager.GetString("RS_E00007", resourceCulture);
            }
        }
        
        public static string RS_E00007_TITLE {
            get {
                return ResourceManager.GetString("RS_E00007_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00008 {
            get {
                return ResourceManager.GetString("RS_E00008", resourceCulture);
            }
        }
        
        public static string RS_E00008_TITLE {
            get {
                return ResourceManager.GetString("RS_E00008_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00009 {
            get {
                return ResourceManager.GetString("RS_E00009", resourceCulture);
            }
        }
        
        public static string RS_E00009_TITLE {
            get {
                return ResourceManager.GetString("RS_E00009_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00010 {
            get {
                return ResourceManager.GetString("RS_E00010", resourceCulture);
            }
        }
        
        public static string RS_E00010_TITLE {
            get {
                return ResourceManager.GetString("RS_E00010_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00011 {
            get {
                return ResourceManager.GetString("RS_E00011", resourceCulture);
            }
        }
        
        public static string RS_E00011_TITLE {
            get {
                return ResourceManager.GetString("RS_E00011_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00012 {
            get {
                return ResourceManager.GetString("RS_E00012", resourceCulture);
            }
        }
        
        public static string RS_E00012_TITLE {
            get {
                return ResourceManager.GetString("RS_E00012_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00013 {
            get {
                return ResourceManager.GetString("RS_E00013", resourceCulture);
            }
        }
        
        public static string RS_E00013_TITLE {
            get {
                return ResourceManager.GetString("RS_E00013_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00014 {
            get {
                return ResourceManager.GetString("RS_E00014", resourceCulture);
            }
        }
        
        public static string RS_E00014_TITLE {
            get {
                return ResourceManager.GetString("RS_E00014_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00015 {
            get {
                return ResourceManager.GetString("RS_E00015", resourceCulture);
            }
        }
        
        public static string RS_E00015_TITLE {
            get {
                return ResourceManager.GetString("RS_E00015_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00017 {
            get {
                return ResourceManager.GetString("RS_E00017", resourceCulture);
            }
        }
        
        public static string RS_E00017_TITLE {
            get {
                return ResourceManager.GetString("RS_E00017_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00018 {
            get {
                return ResourceManager.GetString("RS_E00018", resourceCulture);
            }
        }
        
        public static string RS_E00018_TITLE {
            get {
                return ResourceManager.GetString("RS_E00018_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00019 {
            get {
                return ResourceManager.GetString("RS_E00019", resourceCulture);
            }
        }
        
        public static string RS_E00019_TITLE {
            get {
                return ResourceManager.GetString("RS_E00019_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00020 {
            get {
                return ResourceManager.GetString("RS_E00020", resourceCulture);
            }
        }
        
        public static string RS_E00020_TITLE {
            get {
                return ResourceManager.GetString("RS_E00020_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00021 {
            get {
                return ResourceManager.GetString("RS_E00021", resourceCulture);
            }
        }
        
        public static string RS_E00021_TITLE {
            get {
                return ResourceManager.GetString("RS_E00021_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00022 {
            get {
                return ResourceManager.GetString("RS_E00022", resourceCulture);
            }
        }
        
        public static string RS_E00022_TITLE {
            get {
                return ResourceManager.GetString("RS_E00022_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00023 {
            get {
                return ResourceManager.GetString("RS_E00023", resourceCulture);
            }
        }
        
        public static string RS_E00023_TITLE {
            get {
                return ResourceManager.GetString("RS_E00023_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00024 {
            get {
                return ResourceManager.GetString("RS_E00024", resourceCulture);
            }
        }
        
        public static string RS_E00024_TITLE {
            get {
                return ResourceManager.GetString("RS_E00024_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00025 {
            get {
                return ResourceManager.GetString("RS_E00025", resourceCulture);
            }
        }
        
        public static string RS_E00025_TITLE {
            get {
                return ResourceManager.GetString("RS_E00025_TITLE", resourceCulture);
            }
        }
        
        public static string RS_E00027 {
            get {
                return ResourceManager.GetString("RS_E00027", resourceCulture);
            }
        }
        
        public static string RS_E00027_TITLE {
            get {
                return ResourceManager.GetString("RS_E00027_TITLE", resourceCulture);
            }
        }
        
        public static string RS_ELL_MESSAGE {
            get {
                return ResourceManager.GetString("RS_ELL_MESSAGE", resourceCulture);
            }
        }
        
        public static string RS_ELL_TITLE {
            get {
                return ResourceManager.GetString("RS_ELL_TITLE", resourceCulture);
            }
        }
        
        public static string RS_ERROR {
            get {
                return ResourceManager.GetString("RS_ERROR", resourceCulture);
            }
        }
        
        public static string RS_EULA {
            get {
                return ResourceManager.GetString("RS_EULA", resourceCulture);
            }
        }
        
        public static string RS_GENERAL {
            get {
                return ResourceManager.GetString("RS_GENERAL", resourceCulture);
            }
        }
        
        public static string RS_GUIDANCE {
            get {
                return ResourceManager.GetString("RS_GUIDANCE", resourceCulture);
            }
        }
        
        public static string RS_GUIDANCE_MESSAGE {
            get {
                return ResourceManager.GetString("RS_GUIDANCE_MESSAGE", resourceCulture);
            }
        }
        
        public static string RS_GUIDANCE_MESSAGE_1 {
            get {
                return ResourceManager.GetString("RS_GUIDANCE_MESSAGE_1", resourceCulture);
            }
        }
        
        public static string RS_GUIDANCE_MESSAGE_2 {
            get {
                return ResourceManager.GetString("RS_GUIDANCE_MESSAGE_2", resourceCulture);
            }
        }
        
        public static string RS_GUIDANCE_MESSAGE_3 {
            get {
                return ResourceManager.GetString("RS_GUIDANCE_MESSAGE_3", resourceCulture);
            }
        }
        
        public static string RS_GUIDANCE_TITLE {
            get {
                return ResourceManager.GetString("RS_GUIDANCE_TITLE", resourceCulture);
            }
        }
        
        public static string RS_INFORMATION {
            get {
                return ResourceManager.GetString("RS_INFORMATION", resourceCulture);
            }
        }
        
        public static string RS_LAST_UPDATE {
            get {
                return ResourceManager.GetString("RS_LAST_UPDATE", resourceCulture);
            }
        }
        
        public static string RS_LICENSE {
            get {
                return ResourceManager.GetString("RS_LICENSE", resourceCulture);
            }
        }
        
        public static string RS_LICENSE_AGREEMENT {
            get {
                return ResourceManager.GetString("RS_LICENSE_AGREEMENT", resourceCulture);
            }
        }
        
        public static string RS_LICENSE_EXPLANATION {
            get {
                return ResourceManager.GetString("RS_LICENSE_EXPLANATION", resourceCulture);
            }
        }
        
        public static string RS_LOCAL_NETWORK_PRIVACY_FOR_IOS {
            get {
                return ResourceManager.GetString("RS_LOCAL_NETWORK_PRIVACY_FOR_IOS", resourceCulture);
            }
        }
        
        public static string RS_MAGENTA {
            get {
                return ResourceManager.GetString("RS_MAGENTA", resourceCulture);
            }
        }
        
        public static string RS_MANAGE_DEVICE_EXPLANATION {
            get {
                return ResourceManager.GetString("RS_MANAGE_DEVICE_EXPLANATION", resourceCulture);
            }
        }
        
        public static string RS_MANAGE_DEVICES {
            get {
                return ResourceManager.GetString("RS_MANAGE_DEVICES", resourceCulture);
            }
        }
        
        public static string RS_MANAGE_DEVICES_INFO {
            get {
                return ResourceManager.GetString("RS_MANAGE_DEVICES_INFO", resourceCulture);
            }
        }
        
        public static string RS_NEXT {
            get {
                return ResourceManager.GetString("RS_NEXT", resourceCulture);
            }
        }
        
        public static string RS_NO {
            get {
                return ResourceManager.GetString("RS_NO", resourceCulture);
            }
        }
        
        public static string RS_NO_DATA_AVAILABLE {
            get {
                return ResourceManager.GetString("RS_NO_DATA_AVAILABLE", resourceCulture);
            }
        }
        
        public static string RS_NOTIFICATION_BUBBLE {
            get {
                return ResourceManager.GetString("RS_NOTIFICATION_BUBBLE", resourceCulture);
            }
        }
        
        public static string RS_NOTIFICATION_CHANNEL_DISCOUNT {
            get {
                return ResourceManager.GetString("RS_NOTIFICATION_CHANNEL_DISCOUNT", resourceCulture);
            }
        }
        
        public static string RS_NOTIFICATION_CHANNEL_LOW_SUPPLY {
            get {
                return ResourceManager.GetString("RS_NOTIFICATION_CHANNEL_LOW_SUPPLY", resourceCulture);
            }
        }
        
        public static string RS_NOTIFICATION_TITLE {
            get {
                return ResourceManager.GetString("RS_NOTIFICATION_TITLE", resourceCulture);
            }
        }
        
        public static string RS_OFEER_NOT_NOW {
            get {
                return ResourceManager.GetString("RS_OFEER_NOT_NOW", resourceCulture);
            }
        }
        
        public static string RS_OFFER_EXPLANATION_MESSAGE {
            get {
                return ResourceManager.GetString("RS_OFFER_EXPLANATION_MESSAGE", resourceCulture);
            }
        }
        
        public static string RS_OFFER_EXPLANATION_TITLE {
            get {
                return ResourceManager.GetString("RS_OFFER_EXPLANATION_TITLE", resourceCulture);
            }
        }
        
        public static string RS_OFFER_GET_DISCOUNT {
            get {
                return ResourceManager.GetString("RS_OFFER_GET_DISCOUNT", resourceCulture);
            }
        }
        
        public static string RS_OFFER_PP_TITLE {
            get {
                return ResourceManager.GetString("RS_OFFER_PP_TITLE", resourceCulture);
            }
        }
        
        public static string RS_OK {
            get {
                return ResourceManager.GetString("RS_OK", resourceCulture);
            }
        }
        
        public static string RS_OS_SETTING {
            get {
                return ResourceManager.GetString("RS_OS_SETTING", resourceCulture);
            }
        }
        
        public static string RS_OTHER_BROTHER_APPS {
            get {
                return ResourceManager.GetString("RS_OTHER_BROTHER_APPS", resourceCulture);
            }
        }
        
        public static string RS_PRIVACY_POLICY {
            get {
                return ResourceManager.GetString("RS_PRIVACY_POLICY", resourceCulture);
            }
        }
        
        public static string RS_PRODUCT_REGISTRATION {
            get {
                return ResourceManager.GetString("RS_PRODUCT_REGISTRATION", resourceCulture);
            }
        }
        
        public static string RS_RECEIVE_OFFER {
            get {
                return ResourceManager.GetString("RS_RECEIVE_OFFER", resourceCulture);
            }
        }
        
        public static string RS_REGISTER {
            get {
                return ResourceManager.GetString("RS_REGISTER", resourceCulture);
            }
        }
        
        public static string RS_REQUEST_NOTIFICATION_PERMISSION {
            get {
                return ResourceManager.GetString("RS_REQUEST_NOTIFICATION_PERMISSION", resourceCulture);
            }
        }
        
        public static string RS_SEARCH {
            get {
                return ResourceManager.GetString("RS_SEARCH", resourceCulture);
            }
        }
        
        public static string RS_SEARCHING_PRINTER {
            get {
                return ResourceManager.GetString("RS_SEARCHING_PRINTER", resourceCulture);
            }
        }
        
        public static string RS_SEND_INFORMATION_TO_GA {
            get {
                return ResourceManager.GetString("RS_SEND_INFORMATION_TO_GA", resourceCulture);
            }
        }
        
        public static string RS_SPECIAL_OFFER {
            get {
                return ResourceManager.GetString("RS_SPECIAL_OFFER", resourceCulture);
            }
        }
        
        public static string RS_SUPPLY_BUTTON_EXPLANATION {
            get {
                return ResourceManager.GetString("RS_SUPPLY_BUTTON_EXPLANATION", resourceCulture);
            }
        }
        
        public static string RS_SUPPLY_LEVEL_IS_LOW {
            get {
                return ResourceManager.GetString("RS_SUPPLY_LEVEL_IS_LOW", resourceCulture);
            }
        }
        
        public static string RS_SUPPLY_NOTIFICATION {
            get {
                return ResourceManager.GetString("RS_SUPPLY_NOTIFICATION", resourceCulture);
            }
        }
        
        public static string RS_SUPPLY_STATUS {
            get {
                return ResourceManager.GetString("RS_SUPPLY_STATUS", resourceCulture);
            }
        }
        
        public static string RS_UNSUPPORTED_MODEL {
            get {
                return ResourceManager.GetString("RS_UNSUPPORTED_MODEL", resourceCulture);
            }
        }
        
        public static string RS_USAGE_INFO {
            get {
                return ResourceManager.GetString("RS_USAGE_INFO", resourceCulture);
            }
        }
        
        public static string RS_USAGE_INFO_EXPLANATION {
            get {
                return ResourceManager.GetString("RS_USAGE_INFO_EXPLANATION", resourceCulture);
            }
        }
        
        public static string RS_VALIDATED_DATE {
            get {
                return ResourceManager.GetString("RS_VALIDATED_DATE", resourceCulture);
            }
        }
        
        public static string RS_VERSION {
            get {
                return ResourceManager.GetString("RS_VERSION", resourceCulture);
            }
        }
        
        public static string RS_YELLOW {
            get {
                return ResourceManager.GetString("RS_YELLOW", resourceCulture);
            }
        }
        
        public static string RS_YES {
            get {
                return ResourceManager.GetString("RS_YES", resourceCulture);
            }
        }
    }
}
