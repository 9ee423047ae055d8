/*
 * Talks to a remote REST service for the app and turns every outcome into an ErrorCode. The base
 * URL, API key and fallback credentials are picked per build flavor. GetServiceUrls and
 * GetAppVersion call fixed paths under that base, and GetServiceUrls hands its response to
 * ServiceDataManager.SetAllUrls. The other request methods read endpoint templates from
 * ServiceDataManager and return E00010 while a template is empty. Each method fills and
 * percent-encodes a URL, adds the API-key header, and sends through a private helper that retries
 * once with basic credentials after an unauthorized reply. Failures are mapped by
 * getErrorCodeWithServerErrorCode, where a JSON error code in the body can refine the result only
 * for the HTTP kinds the calling method lists.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime;
using System.Threading.Tasks;
using Android.Content;
using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using NordeRex.Resources;

namespace NordeRexSharedProject
{
    /// <summary>
    /// Holds no instance state of its own, so every public method can be called on any instance in
    /// any order. The methods that read ServiceDataManager templates return E00010 until those
    /// templates are set.
    /// </summary>
    public class EBISAccessUtil
    {
        /// <summary>
        /// Passed as the timeout argument to every HttpClientService call made here; the unit is
        /// whatever that service expects.
        /// </summary>
        private const int DEFAULT_API_TIMEOUT = 40;

        /// <summary>
        /// Relative paths appended straight onto EbisApiUrl with no separator, so the base must end
        /// in a slash, as every built-in base does; for example, a base ending in "/application/"
        /// becomes ".../application/api/v1/urls".
        /// </summary>
        private static readonly string EbisServiceUrlApi = "api/v1/urls";
        private static readonly string EbisServiceMinVersionApi = "api/v1/app-version";

        /// <summary>
        /// Shape of a server error body; only code is read, by getApiErrorCodeFromJson, and it
        /// drives the override table in getErrorCodeWithServerErrorCode.
        /// </summary>
        public class ApiErrorJson
        {
            /// <summary>
            /// Lower-case property names here are the names read back from the parsed error body.
            /// </summary>
            public string code { get; set; }
            public string message { get; set; }
        }

        /// <summary>
        /// One value per flavor; EbisXApiKey picks one and every request sends it under the
        /// KEY_API_KEY header name.
        /// </summary>
        private static readonly string VALUE_API_KEY_DEVELOP = "Bearer YOUR_DEVELOP_API_KEY";
        private static readonly string VALUE_API_KEY_QA = "Bearer YOUR_QA_API_KEY";
        private static readonly string VALUE_API_KEY_PRODUCT = "Bearer YOUR_PRODUCT_API_KEY";
        /// <summary>
        /// Header name paired with the flavor's key value in each request's header dictionary.
        /// </summary>
        private static readonly string KEY_API_KEY = "X-API-Key";

        /// <summary>
        /// Base URLs per flavor; EbisApiUrl chooses among them unless the environment override is
        /// set.
        /// </summary>
        private static readonly string ebis_server_url_product = "https://ebis.vendor.example/application/";
        private static readonly string ebis_server_url_develop = "https://dev-ebis.vendor.example/application/";
        private static readonly string ebis_server_url_qa = "https://qas-ebis.vendor.example/application/";

        /// <summary>
        /// Basic-auth identity per flavor, read through EBISAuthID and EBISAuthPass only when a
        /// first request comes back unauthorized.
        /// </summary>
        private static readonly string ebis_id_develop = "";
        private static readonly string ebis_pass_develop = "";
        private static readonly string ebis_id_qa = "";
        private static readonly string ebis_pass_qa = "";
        private static readonly string ebis_id_product = "";
        private static readonly string ebis_pass_product = "";

        /// <summary>
        /// Release is tested before QA, so a release build takes the product value even if the QA
        /// check would also be true; anything that is neither falls to develop.
        /// </summary>
        private string EBISAuthID
        {
            get
            {
                if (CommonUtils.IsReleaseVersion())
                {
                    return ebis_id_product;
                }
                else if (CommonUtils.IsEbisVersionQA())
                {
                    return ebis_id_qa;
                }
                else
                {
                    return ebis_id_develop;
                }
            }
        }

        /// <summary>
        /// Same flavor order as EBISAuthID, so the ID and password sent together always come from
        /// the same flavor.
        /// </summary>
        private string EBISAuthPass
        {
            get
            {
                if (CommonUtils.IsReleaseVersion())
                {
                    return ebis_pass_product;
                }
                else if (CommonUtils.IsEbisVersionQA())
                {
                    return ebis_pass_qa;
                }
                else
                {
                    return ebis_pass_develop;
                }
            }
        }

        /// <summary>
        /// A non-empty NORDEREX_EBIS_URL process environment variable wins over the flavor choice.
        /// Because the API paths are appended directly, a value without a trailing slash would run
        /// into them.
        /// </summary>
        private string EbisApiUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("NORDEREX_EBIS_URL");
                // An empty variable is treated the same as an unset one, so the flavor URL is
                // used.
                if (!string.IsNullOrEmpty(url))
                {
                    return url;
                }
                if (CommonUtils.IsReleaseVersion())
                {
                    return ebis_server_url_product;
                }
                else if (CommonUtils.IsEbisVersionQA())
                {
                    return ebis_server_url_qa;
                }
                else
                {
                    return ebis_server_url_develop;
                }
            }
        }

        /// <summary>
        /// Uses the same release-then-QA-then-develop order as the URL and credential properties,
        /// so key and server always match unless the URL is overridden by the environment.
        /// </summary>
        private string EbisXApiKey
        {
            get
            {
                if (CommonUtils.IsReleaseVersion())
                {
                    return VALUE_API_KEY_PRODUCT;
                }
                else if (CommonUtils.IsEbisVersionQA())
                {
                    return VALUE_API_KEY_QA;
                }
                else
                {
                    return VALUE_API_KEY_DEVELOP;
                }
            }
        }
        
        /// <summary>
        /// Fetches the service's URL catalog and hands the raw body to
        /// ServiceDataManager.SetAllUrls, which the template-based methods below read from.
        /// </summary>
        public async Task<ErrorCode> GetServiceUrls()
        {
            // An empty result from GetEncodedUrl is treated as a URL building failure and returned
            // as E00010 without any request.
            string strUrl = CommonUtils.GetEncodedUrl(this.EbisApiUrl + EbisServiceUrlApi);
            if (string.IsNullOrEmpty(strUrl))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }
            
            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            
            // Goes through the GET helper, which first sends without credentials and retries with
            // basic auth only on an unauthorized reply.
            var resGetString = await doGetStringWithBasicAuthentication(strUrl, header, DEFAULT_API_TIMEOUT);
            if (resGetString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                // With an empty target list, a JSON error code in the body never overrides the
                // result, so only the plain HTTP-kind mapping applies.
                return getErrorCodeWithServerErrorCode(resGetString.Item1, new List<HttpErrorKind>(), resGetString.Item2);
            }

            //Request successfully finished case
            if (ServiceDataManager.SetAllUrls(resGetString.Item2) == false)
            {
                // A parse failure in SetAllUrls returns the same E00010 as a URL failure, so
                // callers cannot tell the two apart by code.
                return ErrorCode.E00010;     //JSON_ANALYZE_ERROR
            }
            return ErrorCode.E00000;         //SUCCESS
        }

        /// <summary>
        /// Returns the response body unparsed as Item2 on success; on any failure Item2 is null and
        /// only Item1 carries the reason.
        /// </summary>
        public async Task<Tuple<ErrorCode, string>> GetAppVersion()
        {
            string strUrl = CommonUtils.GetEncodedUrl(this.EbisApiUrl + EbisServiceMinVersionApi);
            if (string.IsNullOrEmpty(strUrl))
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);     //API_URL_INIT_ERROR
            }
            
            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            
            var resGetString = await this.doGetStringWithBasicAuthentication(strUrl, header, DEFAULT_API_TIMEOUT);
            if (resGetString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                // Empty target list again, so the error comes only from getErrorCode.
                return new Tuple<ErrorCode, string>(getErrorCodeWithServerErrorCode(resGetString.Item1, new List<HttpErrorKind>(), resGetString.Item2), null);
            }
            return new Tuple<ErrorCode, string>(ErrorCode.E00000, resGetString.Item2);          //SUCCESS
        }

        /// <summary>
        /// Registers this app ID with the service, sending it together with the device's current
        /// region and language as a JSON body.
        /// </summary>
        public async Task<ErrorCode> RegisterAppId(string registerid)
        {
            // Unlike the later methods, there is no separate emptiness check on the template here;
            // only the encoded result is checked.
            string strUrl = CommonUtils.GetEncodedUrl(ServiceDataManager.RegisterAppIdUrl);
            if (string.IsNullOrEmpty(strUrl))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }
            
            var registerIdJson = new JsonRegisterId();
            registerIdJson.id = registerid;
            registerIdJson.country = CommonUtils.GetCurrentRegion();
            registerIdJson.language = CommonUtils.GetCurrentLanguage();
            
            var objectToJsonRes = JsonHelper.GetJsonStringFromObject(registerIdJson);
            // JsonHelper reports failure through a non-null Item2, so any serialization error
            // stops here before a request is sent.
            if (objectToJsonRes.Item2 != null)
            {
                return ErrorCode.E00010;     //JSON_CREATE_ERROR
            }

            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);

            var resPostString = await doPostStringWithBasicAuthentication(strUrl, objectToJsonRes.Item1, header, DEFAULT_API_TIMEOUT);
            if (resPostString.Item1 != HttpErrorKind.HEK_SUCCESS)
            { 
                // Only a 400 response may be refined by the body's error code; other failures keep
                // their generic mapping.
                return getErrorCodeWithServerErrorCode(resPostString.Item1, new List<HttpErrorKind>{HttpErrorKind.HEK_BAD_REQUEST}, resPostString.Item2);
            }

            return ErrorCode.E00000;         //SUCCESS
        }

        /// <summary>
        /// Fetches the model list for the current region and hands the body to
        /// ServiceDataManager.SetSupportModel.
        /// </summary>
        public async Task<ErrorCode> GetSupportedModels()
        {
            // The raw template is checked before building, so a missing catalog entry fails fast
            // without encoding.
            if (string.IsNullOrEmpty(ServiceDataManager.SupportedDeviceListUrl))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }

            // The query is appended before encoding; with region "DE" the URL becomes template +
            // "?country=DE" and is then passed through GetEncodedUrl.
            string tempUrl = ServiceDataManager.SupportedDeviceListUrl + "?country=" + CommonUtils.GetCurrentRegion();
            string strUrl = CommonUtils.GetEncodedUrl(tempUrl);
            if (string.IsNullOrEmpty(strUrl))
            {
                return ErrorCode.E00010;         //API_URL_INIT_ERROR
            }

            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            var resGetString = await doGetStringWithBasicAuthentication(strUrl, header, DEFAULT_API_TIMEOUT);
            if (resGetString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                return getErrorCodeWithServerErrorCode(resGetString.Item1, new List<HttpErrorKind>(), resGetString.Item2);
            }
            
            //Request successfully finished case
            if (ServiceDataManager.SetSupportModel(resGetString.Item2) == false)
            {
                // SetSupportModel returning false means the body could not be used, reported as
                // E00010 like a URL failure.
                return ErrorCode.E00010;         //JSON_ANALYZE_ERROR
            }
            return ErrorCode.E00000;             //SUCCESS
        }

        /// <summary>
        /// Fetches the SKU list for one model in the current region. URL failures return null as
        /// Item2, while request failures return an empty string so the UI can show an empty list.
        /// </summary>
        public async Task<Tuple<ErrorCode, string>> GetModelSKUList(string model)
        {
            if (string.IsNullOrEmpty(ServiceDataManager.GetModelSkuUrl))
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);     //API_URL_INIT_ERROR
            }
            
            // The named placeholder is turned into a positional one so string.Format can fill it;
            // for example "models/{model}/skus" with model "X1" becomes "models/X1/skus". Any
            // other brace left in the template would make string.Format throw a FormatException.
            string tempUrl = ServiceDataManager.GetModelSkuUrl.Replace("{model}", "{0}");
            tempUrl = string.Format(tempUrl, model);
            // The region query goes after the filled path, giving "models/X1/skus?country=DE" in
            // the example above.
            tempUrl = tempUrl + "?country=" + CommonUtils.GetCurrentRegion();
            
            string strUrl = CommonUtils.GetEncodedUrl(tempUrl);
            if (string.IsNullOrEmpty(strUrl))
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);     //API_URL_INIT_ERROR
            }

            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            var resGetString = await doGetStringWithBasicAuthentication(strUrl, header, DEFAULT_API_TIMEOUT);
            if (resGetString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                // A 404 whose body carries a known server code maps to that code's ErrorCode;
                // other kinds use the generic mapping.
                ErrorCode errorCode = getErrorCodeWithServerErrorCode(resGetString.Item1, new List<HttpErrorKind>{HttpErrorKind.HEK_NOT_FOUND}, resGetString.Item2);
                // An empty string, not null, on request failure, which differs from the null
                // returned on URL errors above.
                return new Tuple<ErrorCode, string>(errorCode, ""); //set empty skulist for UI operation
            }
            
            return new Tuple<ErrorCode, string>(ErrorCode.E00000, resGetString.Item2);   //SUCCESS
        }
        
        /// <summary>
        /// Requests a PIN for the app. On success Item2 is the pin field parsed from the body, and
        /// it can be null while Item1 is still E00000 if the body does not parse.
        /// </summary>
        public async Task<Tuple<ErrorCode, string>> GetPINCode(string appid)
        {
            if (string.IsNullOrEmpty(ServiceDataManager.GetPinCodeUrl))
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);     //API_URL_INIT_ERROR
            }
            
            // Fills the single application_id placeholder the same way as the model placeholder in
            // GetModelSKUList.
            var tempUrl = ServiceDataManager.GetPinCodeUrl.Replace("{application_id}", "{0}");
            tempUrl = string.Format(tempUrl, appid);
            
            var urlString = CommonUtils.GetEncodedUrl(tempUrl);
            if (string.IsNullOrEmpty(urlString))
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);     //API_URL_INIT_ERROR
            }

            // The body carries only region and language; the app is identified by the URL path.
            var requestPincodeJson = new JsonRequestPincode();
            requestPincodeJson.country = CommonUtils.GetCurrentRegion();
            requestPincodeJson.language = CommonUtils.GetCurrentLanguage();

            var createJsonRes = JsonHelper.GetJsonStringFromObject(requestPincodeJson);
            if (createJsonRes.Item2 != null)
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);     //JSON_CREATE_ERROR
            }
            
            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            var resPostString = await doPostStringWithBasicAuthentication(urlString, createJsonRes.Item1, header, DEFAULT_API_TIMEOUT);
            if (resPostString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                // Body error codes may refine 400, 404 and 500 replies; any other failure kind
                // keeps its generic code.
                var errorKindList = new List<HttpErrorKind>();
                errorKindList.Add(HttpErrorKind.HEK_BAD_REQUEST);
                errorKindList.Add(HttpErrorKind.HEK_NOT_FOUND);
                errorKindList.Add(HttpErrorKind.HEK_INTERNAL_SERVER);
                
                var errorCode = getErrorCodeWithServerErrorCode(resPostString.Item1, errorKindList, resPostString.Item2);
                // An empty string rather than null on request failure, matching GetModelSKUList.
                return new Tuple<ErrorCode, string>(errorCode, "");   //empty response case for UI operation
            }
            
            //Request successfully finished case
            return new Tuple<ErrorCode, string>(ErrorCode.E00000, getPINFromJson(resPostString.Item2));         //SUCCESS
        }

        /// <summary>
        /// Fetches the devices registered to the app and hands the raw body to
        /// PrinterDataManager.SetUserRegisteredDevices. Any successful HTTP response yields E00000,
        /// because that call's outcome is not checked.
        /// </summary>
        public async Task<ErrorCode> GetUserDevices(string appid)
        {
            if (string.IsNullOrEmpty(ServiceDataManager.GetRegisteredDevicesUrl))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }
            
            var tempUrl = ServiceDataManager.GetRegisteredDevicesUrl.Replace("{application_id}", "{0}");
            tempUrl = string.Format(tempUrl, appid);
            
            string strUrl = CommonUtils.GetEncodedUrl(tempUrl);
            if (string.IsNullOrEmpty(strUrl))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }

            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            var resGetString = await doGetStringWithBasicAuthentication(strUrl, header, DEFAULT_API_TIMEOUT);
            if (resGetString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                // Only a 404 may be refined by the body's error code.
                return getErrorCodeWithServerErrorCode(resGetString.Item1, new List<HttpErrorKind>{HttpErrorKind.HEK_NOT_FOUND}, resGetString.Item2);
            }
            
            PrinterDataManager.SetUserRegisteredDevices(resGetString.Item2);
            return ErrorCode.E00000;         //SUCCESS
        }

        /// <summary>
        /// Registers a device serial number under the app, sending a JSON body that holds only sn.
        /// </summary>
        public async Task<ErrorCode> RegisterDevice(string appid, string serialNumber)
        {
            if (string.IsNullOrEmpty(ServiceDataManager.RegisterDeviceUrl))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }
            
            var tempUrl = ServiceDataManager.RegisterDeviceUrl.Replace("{application_id}", "{0}");
            tempUrl = string.Format(tempUrl, appid);
            
            var urlString = CommonUtils.GetEncodedUrl(tempUrl);
            if (string.IsNullOrEmpty(urlString))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }

            // The serial number goes in the body rather than the URL, unlike DeleteDevice.
            var activateNotifyJson = new JsonActivateNotify();
            activateNotifyJson.sn = serialNumber;

            var activateNotify = JsonHelper.GetJsonStringFromObject(activateNotifyJson);
            if (activateNotify.Item2 != null)
            {
                return ErrorCode.E00010;     //JSON_CREATE_ERROR
            }
            
            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            var resPostString = await doPostStringWithBasicAuthentication(urlString, activateNotify.Item1, header, DEFAULT_API_TIMEOUT);
            if (resPostString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                // Same three refinable kinds as GetPINCode: 400, 404 and 500.
                var errorKindList = new List<HttpErrorKind>();
                errorKindList.Add(HttpErrorKind.HEK_BAD_REQUEST);
                errorKindList.Add(HttpErrorKind.HEK_NOT_FOUND);
                errorKindList.Add(HttpErrorKind.HEK_INTERNAL_SERVER);
                
                return getErrorCodeWithServerErrorCode(resPostString.Item1, errorKindList, resPostString.Item2);
            }
            
            return ErrorCode.E00000;         //SUCCESS
        }

        /// <summary>
        /// Removes a device from the app by filling both the application_id and sn placeholders,
        /// then sending a DELETE with no body.
        /// </summary>
        public async Task<ErrorCode> DeleteDevice(string appid, string serialNumber)
        {
            var tempUrl = ServiceDataManager.DeleteDeviceUrl;
            if (string.IsNullOrEmpty(tempUrl))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }
            
            // Each named placeholder is given its own index, so their order in the template does
            // not matter. For example, "apps/{application_id}/devices/{sn}" with "A1" and "123"
            // becomes "apps/A1/devices/123".
            tempUrl = tempUrl.Replace("{application_id}", "{0}");
            tempUrl = tempUrl.Replace("{sn}", "{1}");
            tempUrl = string.Format(tempUrl, appid, serialNumber);
            
            string strUrl = CommonUtils.GetEncodedUrl(tempUrl);
            if (string.IsNullOrEmpty(strUrl))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }

            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            // Uses the DELETE helper, which retries with basic auth on an unauthorized reply just
            // like GET and POST.
            var resDeleteString = await doDeleteWithBasicAuthentication(strUrl, header, DEFAULT_API_TIMEOUT);
            if (resDeleteString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                // Here only 404 and 500 may be refined by the body's error code; a 400 keeps the
                // generic E00002.
                var errorKindList = new List<HttpErrorKind>();
                errorKindList.Add(HttpErrorKind.HEK_NOT_FOUND);
                errorKindList.Add(HttpErrorKind.HEK_INTERNAL_SERVER);
                
                return getErrorCodeWithServerErrorCode(resDeleteString.Item1, errorKindList, resDeleteString.Item2);
            }
            
            return ErrorCode.E00000;         //SUCCESS
        }
        
        /// <summary>
        /// Registers a push token for the app. The body also holds a fixed os_type of "android" and
        /// the current region and language.
        /// </summary>
        public async Task<ErrorCode> RegisterPushService(string appid, string tokenStr)
        {
            if (string.IsNullOrEmpty(ServiceDataManager.RegisterNotificationIdUrl))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }
            
            var tempUrl = ServiceDataManager.RegisterNotificationIdUrl.Replace("{application_id}", "{0}");
            tempUrl = string.Format(tempUrl, appid);
            
            string urlString = CommonUtils.GetEncodedUrl(tempUrl);
            if (string.IsNullOrEmpty(urlString))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }
            
            var registerPush = new JsonRegisterPush();
					
            registerPush.token = tokenStr;
            registerPush.os_type = "android";
            registerPush.country = CommonUtils.GetCurrentRegion();
            registerPush.language = CommonUtils.GetCurrentLanguage();
            
            var json = JsonHelper.GetJsonStringFromObject(registerPush);
            if (json.Item2 != null)
            {
                return ErrorCode.E00010;     //JSON_CREATE_ERROR
            }
            
            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            var resPostString = await doPostStringWithBasicAuthentication(urlString, json.Item1, header, DEFAULT_API_TIMEOUT);
            if (resPostString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                // Body error codes may refine 400 and 404 replies.
                var errorKindList = new List<HttpErrorKind>();
                errorKindList.Add(HttpErrorKind.HEK_BAD_REQUEST);
                errorKindList.Add(HttpErrorKind.HEK_NOT_FOUND);
                return getErrorCodeWithServerErrorCode(resPostString.Item1, errorKindList, resPostString.Item2);
            }
            return ErrorCode.E00000;         //SUCCESS
        }

        /// <summary>
        /// Fetches the coupons for the app and returns the raw body as Item2 on success. Item2 is
        /// null on both URL and request failure, unlike the empty string in GetModelSKUList and
        /// GetPINCode.
        /// </summary>
        public async Task<Tuple<ErrorCode, string>> GetAvailableCoupons(string appid)
        {
            if (string.IsNullOrEmpty(ServiceDataManager.GetAvailableCouponsUrl))
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);     //API_URL_INIT_ERROR
            }
            
            var tempUrl = ServiceDataManager.GetAvailableCouponsUrl.Replace("{application_id}", "{0}");
            tempUrl = string.Format(tempUrl, appid);
            
            string strUrl = CommonUtils.GetEncodedUrl(tempUrl);
            if (string.IsNullOrEmpty(strUrl))
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);     //API_URL_INIT_ERROR
            }
            
            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            var resGetString = await doGetStringWithBasicAuthentication(strUrl, header, DEFAULT_API_TIMEOUT);
            if (resGetString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                // Only a 404 may be refined by the body's error code.
                var errorKindList = new List<HttpErrorKind>();
                errorKindList.Add(HttpErrorKind.HEK_NOT_FOUND);
                var errorCode = getErrorCodeWithServerErrorCode(resGetString.Item1, errorKindList, resGetString.Item2);
                return new Tuple<ErrorCode, string>(errorCode, null);     //empty response for UI
            }

            return new Tuple<ErrorCode, string>(ErrorCode.E00000, resGetString.Item2);   //SUCCESS
        }

        /// <summary>
        /// Fetches the app's offer-agreement data as a raw body. Failures follow the same
        /// null-Item2 and 404-only refinement rules as GetAvailableCoupons.
        /// </summary>
        public async Task<Tuple<ErrorCode, string>> GetOfferAgree(string appid)
        {
            if (string.IsNullOrEmpty(ServiceDataManager.GetOfferAgreeUrl))
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);     //API_URL_INIT_ERROR
            }
            
            var tempUrl = ServiceDataManager.GetOfferAgreeUrl.Replace("{application_id}", "{0}");
            tempUrl = string.Format(tempUrl, appid);

            string strUrl = CommonUtils.GetEncodedUrl(tempUrl);
            if (string.IsNullOrEmpty(strUrl))
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);     //API_URL_INIT_ERROR
            }
            
            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            var resGetString = await doGetStringWithBasicAuthentication(strUrl, header, DEFAULT_API_TIMEOUT);
            if (resGetString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                var errorKindList = new List<HttpErrorKind>();
                errorKindList.Add(HttpErrorKind.HEK_NOT_FOUND);
                var errorCode = getErrorCodeWithServerErrorCode(resGetString.Item1, errorKindList, resGetString.Item2);
                return new Tuple<ErrorCode, string>(errorCode, null);     //empty response for UI
            }
            return new Tuple<ErrorCode, string>(ErrorCode.E00000, resGetString.Item2);   //SUCCESS
        }

        /// <summary>
        /// Posts caller-supplied JSON as the body unchanged. Unlike the other POST methods, nothing
        /// is serialized here, so no JSON creation error can occur.
        /// </summary>
        public async Task<ErrorCode> RegisterOfferAgree(string appid, string json)
        {
            if (string.IsNullOrEmpty(ServiceDataManager.RegisterOfferAgreeUrl))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }
            
            var tempUrl = ServiceDataManager.RegisterOfferAgreeUrl.Replace("{application_id}", "{0}");
            tempUrl = string.Format(tempUrl, appid);

            string strUrl = CommonUtils.GetEncodedUrl(tempUrl);
            if (string.IsNullOrEmpty(strUrl))
            {
                return ErrorCode.E00010;     //API_URL_INIT_ERROR
            }
            
            var header = new Dictionary<string, string>();
            header.Add(EBISAccessUtil.KEY_API_KEY, this.EbisXApiKey);
            var resPostString = await doPostStringWithBasicAuthentication(strUrl, json, header, DEFAULT_API_TIMEOUT);
            if (resPostString.Item1 != HttpErrorKind.HEK_SUCCESS)
            {
                // Only a 404 may be refined by the body's error code.
                var errorKindList = new List<HttpErrorKind>();
                errorKindList.Add(HttpErrorKind.HEK_NOT_FOUND);
                return getErrorCodeWithServerErrorCode(resPostString.Item1, errorKindList, resPostString.Item2);
            }

            return ErrorCode.E00000;         //SUCCESS
        }

        //private methods
        private async Task<Tuple<HttpErrorKind, string>> doGetStringWithBasicAuthentication(string url, Dictionary<string, string> header, int timeout = DEFAULT_API_TIMEOUT)
        {
            // First attempt carries only the API-key header. Only HEK_UNAUTHORIZED triggers a
            // single retry with the flavor's basic credentials, and every other kind, success or
            // failure, is returned as is. A second unauthorized reply is returned too and later
            // maps to E00014.
            var res = await HttpClientService.Instance.GetString(url, header, timeout);
            if (res.Item1 == HttpErrorKind.HEK_UNAUTHORIZED)
            {
                res = await HttpClientService.Instance.GetStringWithAuthorize(url, header, this.EBISAuthID, this.EBISAuthPass, timeout);
            }
            return res;
        }

        private async Task<Tuple<HttpErrorKind, string>> doDeleteWithBasicAuthentication(string url, Dictionary<string, string> header, int timeout = DEFAULT_API_TIMEOUT)
        {
            // Same one-retry rule as the GET helper, using the DELETE calls of HttpClientService.
            var res = await HttpClientService.Instance.Delete(url, header, timeout);
            if (res.Item1 == HttpErrorKind.HEK_UNAUTHORIZED)
            {
                res = await HttpClientService.Instance.DeleteWithAuthorize(url, header, this.EBISAuthID, this.EBISAuthPass, timeout);
            }

            return res;
        }

        private async Task<Tuple<HttpErrorKind, string>> doPostStringWithBasicAuthentication(string url, string data, Dictionary<string, string> header, int timeout = DEFAULT_API_TIMEOUT)
        {
            // Same one-retry rule; the same body and headers are sent on the retry.
            var res = await HttpClientService.Instance.PostString(url, data, header, timeout);
            if (res.Item1 == HttpErrorKind.HEK_UNAUTHORIZED)
            {
                res = await HttpClientService.Instance.PostStringWithAuthorize(url, data, header, this.EBISAuthID, this.EBISAuthPass, timeout);
            }

            return res;
        }

        /// <summary>
        /// Returns the pin field of the parsed body, or null when JsonHelper reports a parse error
        /// in Item2.
        /// </summary>
        private string getPINFromJson(string json)
        {
            var pincodeJson = JsonHelper.GetObjectFromJsonString<JsonResPincode>(json);
            if (pincodeJson.Item2 == null)
            {
                return pincodeJson.Item1.pin;
            }
            return null;
        }

        /// <summary>
        /// Maps a transport-level kind to an ErrorCode without looking at the body;
        /// getErrorCodeWithServerErrorCode starts from this value.
        /// </summary>
        private ErrorCode getErrorCode(HttpErrorKind kind)
        {
            //internal error
            switch (kind)
            {
                case HttpErrorKind.HEK_SUCCESS:
                    return ErrorCode.E00000;

                case HttpErrorKind.HEK_TIMOUT:
                    return ErrorCode.E00011;

                case HttpErrorKind.HEK_CONNECT_FAILED:
                    return ErrorCode.E00012;

                case HttpErrorKind.HEK_PROXY_AUTHENTIFICATION:
                    return ErrorCode.E00013;

                case HttpErrorKind.HEK_NO_NETWORK:
                    return ErrorCode.E00001;

                // A file-save failure shares E00010 with URL and JSON failures in this class.
                case HttpErrorKind.HEK_FAILED_TO_SAVE_DOWNLOADED_FILE:
                    return ErrorCode.E00010;

                case HttpErrorKind.HEK_UNAUTHORIZED:
                    return ErrorCode.E00014;

                case HttpErrorKind.HEK_NOT_FOUND:
                    return ErrorCode.E00005;

                // Three server-side kinds collapse into one code, so the body's error code is the
                // only way for a caller to tell them apart.
                case HttpErrorKind.HEK_BAD_REQUEST:
                case HttpErrorKind.HEK_FORBIDDEN:
                case HttpErrorKind.HEK_INTERNAL_SERVER:
                    return ErrorCode.E00002;

                case HttpErrorKind.HEK_GATEWAY_TIMEOUT:
                    return ErrorCode.E00028;

                // Any kind not listed above falls back to E00010.
                default:
                    return ErrorCode.E00010;
            }
        }

        private string getBocOwnerId()
        {
            return "2";
        }

        /// <summary>
        /// Starts from getErrorCode and overrides it only when httpError is in targetedErrorList
        /// and the body's code is one of the seven known values. For example, a 400 with
        /// BAD_REQUEST listed and body code "E007" gives E00020 instead of E00002. With an unknown
        /// code such as "E001", or with BAD_REQUEST not listed, E00002 stands.
        /// </summary>
        private ErrorCode getErrorCodeWithServerErrorCode(HttpErrorKind httpError, List<HttpErrorKind> targetedErrorList, string json)
        {
            ErrorCode basicError = getErrorCode(httpError);
            
            //analyze json
            if (string.IsNullOrEmpty(json))
            {
                // No body means nothing can be parsed, so the generic mapping is final.
                return basicError;
            }
            

            string errorCodeStr = "";
            // Acts as a membership test; the body is parsed only when httpError appears in the
            // list, so an empty list never parses it.
            foreach (HttpErrorKind kind in targetedErrorList)
            {
                if (httpError == kind)
                {
                    errorCodeStr = getApiErrorCodeFromJson(json);
                    if (string.IsNullOrEmpty(errorCodeStr))
                    {
                        // A missing or unparsable code ends the search at once and falls through
                        // to the generic code.
                        break;
                    }
                    else
                    {
                        // Fixed table from server code to app code. A code not in this table
                        // leaves the loop running, and unless httpError appears in the list again,
                        // the generic code is returned.
                        if (errorCodeStr.Equals("E006"))
                        {
                            return ErrorCode.E00019;
                        }
                        else
                        if (errorCodeStr.Equals("E007"))
                        {
                            return ErrorCode.E00020;
                        }
                        else
                        if (errorCodeStr.Equals("E008"))
                        {
                            return ErrorCode.E00021;
                        }
                        else
                        if (errorCodeStr.Equals("E009"))
                        {
                            return ErrorCode.E00022;
                        }
                        else
                        if (errorCodeStr.Equals("E013"))
                        {
                            return ErrorCode.E00024;
                        }
                        else
                        if (errorCodeStr.Equals("E018"))
                        {
                            return ErrorCode.E00029;
                        }
                        else
                        if (errorCodeStr.Equals("E019"))
                        {
                            return ErrorCode.E00030;
                        }
                    }
                }
            }
            // Reached when nothing in the list matched, the code was empty, or the code is not in
            // the table.
            return basicError;
        }

        /// <summary>
        /// Returns the code field of an error body, or null for an empty body or when JsonHelper
        /// reports a parse error.
        /// </summary>
        private string getApiErrorCodeFromJson(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            var apiErrJson = JsonHelper.GetObjectFromJsonString<ApiErrorJson>(json);
            if (apiErrJson.Item2 == null)
            {
                return apiErrJson.Item1.code;
            }
            return null;
        }
    }
}
