/*
 * Persists the app's settings and device data as JSON files in isolated storage through
 * DataSaveUtil, with one fixed file name per concern. Reads follow one pattern: load the text,
 * treat null or empty as unset, parse with JsonHelper, and treat a non-null Item2 as a failure
 * that yields false, null or no change. The app ID and the held-device list pass through AESHelper
 * on save and load; the other files are plain JSON. The app ID is cached in the static mAppID.
 * Agreement flags move between new, current and informed states through SetAgreementValue and
 * SetAgreementInformed.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using NordeRex.Resources;
using NordeRexSharedProject.Interfaces;
using NordeRexSharedProject.Models;
using NordeRexSharedProject.Services;

namespace NordeRexSharedProject
{
	// データ保存クラス・データ取得クラス
	public class StorageDataDao
	{
        /// <summary>
        /// Each name is a file at the isolated-store root; renaming one orphans data already saved
        /// under the old name.
        /// </summary>
        private static readonly string EULA_AGREED_JSON = "eula_agreed.json";
        private static readonly string GA_AGREED_JSON = "ga_agreed.json";
        private static readonly string APP_SAVE_JSON = "app_save.json";
        private static readonly string DEVICES_SAVE_JSON = "devices_save.json";
        private static readonly string COUPONS_SAVE_JSON = "coupons_save.json";
        private static readonly string GUIDANCE_SHOWN_JSON = "guidance_shown.json";
        private static readonly string OFFER_AGREEMENT_JSON = "offer_agreement.json";
        private static readonly string SEEN_DEVICES_JSON = "seen_devices.json";

        /// <summary>
        /// 手動でセットしたApp_IDを保存する
        /// </summary>
        private static string mAppID = string.Empty;

        #region Eulaの同意を取得する

        /// <summary>
        /// Only a parsed eula_agree of exactly 1 counts as agreement. A missing, empty or
        /// unparsable file, or any other value, gives false.
        /// </summary>
        public static bool GetEulaAgree()
		{
			string resultValue = null;

            resultValue = DataSaveUtil.LoadFile(EULA_AGREED_JSON);

			// JSON関係なくファイルがあれば、判定
			if (!string.IsNullOrEmpty(resultValue))
			{
				// パラメータ解析
				var tuple = JsonHelper.GetObjectFromJsonString<JsonAppSetting>(resultValue);

				// エラーの場合は、未同意
				if (tuple.Item2 != null)
				{
                    return false;
				}

				// 1であれば、同意
                if(tuple.Item1.eula_agree == 1)
                {
					return true;
				}
			}

            return false;
		}

		/// <summary>
		/// Always writes eula_agree 1, so agreement cannot be withdrawn here; only
		/// DeleteStorageData(true) removes it. The event is logged even when serialization produced
		/// nothing and no file was written.
		/// </summary>
		public static void SetEulaAgree(IAnalyticsService analyticsService = null)
		{
			JsonAppSetting json = new JsonAppSetting();
			json.eula_agree = 1;

			var tuple = JsonHelper.GetJsonStringFromObject(json);
			if (!string.IsNullOrEmpty(tuple.Item1))
			{
                DataSaveUtil.SaveFile(EULA_AGREED_JSON, tuple.Item1);
			}

			if (analyticsService != null)
			{
				analyticsService.LogEvent(AnalyticsServiceBase.EventId_EulaAgree);
			}
		}

		#endregion


		#region Google Analyticsの設定を取得する

		/// <summary>
		/// Same rule as GetEulaAgree: only a stored ga_agree of 1 returns true.
		/// </summary>
		public static bool GetGAAgree()
		{
			string resultValue = null;

            resultValue = DataSaveUtil.LoadFile(GA_AGREED_JSON);

			// ファイルがあれば、判定
			if (!String.IsNullOrEmpty(resultValue))
			{
				// パラメータ解析
                var tuple = JsonHelper.GetObjectFromJsonString<JsonGASetting>(resultValue);

				// エラーの場合は、未同意
                if (tuple.Item2 != null)
                {
                    return false;
				}

                // 1であれば、同意
                if (tuple.Item1.ga_agree == 1)
                {
                    return true;
				}
			}

			return false;
		}

        /// <summary>
        /// Stores true as 1 and false as 0. The analytics switch is applied even when serialization
        /// fails, so the running state and the file can disagree until the next successful save.
        /// </summary>
        public static void SetGAAgree(bool val, IAnalyticsService analyticsService)
		{
			// ファイルの保存
			JsonGASetting json = new JsonGASetting();
			// 現在の情報を保持
            json.ga_agree = val ? 1 : 0;

			var tuple = JsonHelper.GetJsonStringFromObject(json);
			if (!String.IsNullOrEmpty(tuple.Item1))
			{
                DataSaveUtil.SaveFile(GA_AGREED_JSON, tuple.Item1);
			}

			// Google Analyticsのサービスを有効にする（SetGAAgreeが先に呼ばれなければ、GAサービスは初期化されないので、ここで設定）
			if (analyticsService != null)
			{
				analyticsService.SetEnableSendingAnalytics(val);
			}
		}

		#endregion


		#region アプリIDの取得・設定

        /// <summary>
        /// アプリIDが保存済みかを取得
        /// </summary>
        public static bool HasAppId()
        {
            // True for any non-empty ID. GetAppId returns string.Empty when no file exists and
            // null after a parse failure, and both count as absent.
            return !string.IsNullOrEmpty(GetAppId());
        }

        /// <summary>
        /// NordeRexのIDを取得（登録済み確認）
        /// </summary>
        /// <returns></returns>
        public static string GetAppId()
        {
            // 手動で設定されてなければ、ファイルから取得
            if (string.IsNullOrEmpty(mAppID))
            {
                // The file is read only while the cache is empty. After one successful load, the
                // file is not consulted again until ClearAppIdInApp resets mAppID.
                string resultValue = DataSaveUtil.LoadFile(APP_SAVE_JSON);

                // ファイルがあれば、解析
                if (!string.IsNullOrEmpty(resultValue))
                {
                    // 保存時にAESキーを利用して暗号化しているので、ここで復号化
                    string decryptString = AESHelper.Instance.DecryptTextToTextWithAES(resultValue);

                    // A failed parse returns null without touching the cache, so the next call
                    // tries the file again.
                    var tuple = JsonHelper.GetObjectFromJsonString<JsonAppID>(decryptString);
                    if (tuple.Item2 != null)
                    {
                        return null;
                    }

                    // If app_id is missing from the JSON, the cache becomes null, which the next
                    // call again treats as empty.
                    mAppID = tuple.Item1.app_id;
                }
            }

            return mAppID;
        }


        /// <summary>
        /// アプリIDを設定 （１度しかやらない）
        /// </summary>
        /// <param name="id"></param>
        public static void SetAppID(string id)
        {
            // 不正な値を入れてくる場合は何もしない
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            // NorderexID入ってたら上書きしない
            if (!string.IsNullOrEmpty(mAppID))
            {
                // This guard reads only the in-memory mAppID, not the file, so an ID saved earlier
                // but not yet loaded by GetAppId does not block this write.
                return;
            }

            // The cache is set before saving, so this ID is returned for the rest of the process
            // even if serialization yields nothing and no file is written.
            mAppID = id;

            var json = new JsonAppID();
            json.app_id = id;

            var tuple = JsonHelper.GetJsonStringFromObject(json);
            if (!string.IsNullOrEmpty(tuple.Item1))
            {
                // ファイルの保存
                // 保存時に暗号化する
                string encryptData = AESHelper.Instance.EncryptTextToTextWithAES(tuple.Item1);
                DataSaveUtil.SaveFile(APP_SAVE_JSON, encryptData);
            }

        }
		#endregion


		#region 保持プリンターの取得・保存

		/// <summary>
		/// Appends to the caller's list without clearing it. Returns true when there is no file
		/// (nothing added) and when devices load, including an empty array. Returns false only when
		/// the decrypted text fails to parse or has no devices array.
		/// </summary>
		public static bool GetHoldDevices(ref List<MachineInformation> printers)
		{
			string resultValue = null;

            resultValue = DataSaveUtil.LoadFile(DEVICES_SAVE_JSON);

			if (!string.IsNullOrEmpty(resultValue))
			{
                // 保存時にAESキーを利用して暗号化しているので、ここで復号化
                string decryptString = AESHelper.Instance.DecryptTextToTextWithAES(resultValue);

				// JSONから取得
                var tuple = JsonHelper.GetObjectFromJsonString<JsonUserHoldDevices>(decryptString);
				if (tuple.Item2 != null)
				{
					return false;
				}

                if (tuple.Item1 == null || tuple.Item1.devices == null)
                {
                    return false;
                }

                foreach (var device in tuple.Item1.devices)
                {
                    // serial_number and product_name become DeviceSerialNumber and ModelName, and
                    // mono is copied onto Supplies.Mono of the new object.
                    MachineInformation device_info = new MachineInformation
                    {
                        DeviceSerialNumber = device.serial_number,
                        ModelName = device.product_name,
                    };
                    device_info.Supplies.Mono = device.mono;
                    printers.Add(device_info);
                }

				return true;
			}

            return true;
		}

		/// <summary>
		/// Rewrites the whole device file from the given list, so any device not in it is dropped;
		/// an empty list saves an empty array. Every printer needs Supplies.Mono set, because
		/// .Value is read.
		/// </summary>
		public static bool SetHoldDevices(List<MachineInformation> printers)
		{
            if (printers == null) return false;

			JsonUserHoldDevices json = new JsonUserHoldDevices();

            JsonDeviceInfo[] infos = new JsonDeviceInfo[printers.Count];
            for (int i = 0; i < printers.Count; i++)
            {
                infos[i] = new JsonDeviceInfo
                {
                    serial_number = printers[i].DeviceSerialNumber,
                    product_name = printers[i].ModelName,
                    mono = printers[i].Supplies.Mono.Value,
                };
            }

            json.devices = infos;

			var tuple = JsonHelper.GetJsonStringFromObject(json);
			// Returns false and leaves the previous file untouched when serialization yields no
			// text.
			if (String.IsNullOrEmpty(tuple.Item1))
			{
				return false;
			}

            // ファイルの保存
            // 保存時に暗号化する
            string encryptData = AESHelper.Instance.EncryptTextToTextWithAES(tuple.Item1);
            DataSaveUtil.SaveFile(DEVICES_SAVE_JSON, encryptData);

			return true;
		}

        /// <summary>
        /// Removes every entry with a matching serial number, re-encrypts and saves, then deletes
        /// that device's image from the img directory. Every early return, from a missing file to a
        /// parse or serialization failure, also leaves the image in place. An unknown serial number
        /// still rewrites the file with the same entries.
        /// </summary>
        public static void DeleteDevice(string serialNumber)
        {
            string resultValue = null;

            resultValue = DataSaveUtil.LoadFile(DEVICES_SAVE_JSON);

            if (string.IsNullOrEmpty(resultValue))
            {
                return;
            }

            // 保存時にAESキーを利用して暗号化しているので、ここで復号化
            string decryptString = AESHelper.Instance.DecryptTextToTextWithAES(resultValue);

            // JSONから取得
            var tuple = JsonHelper.GetObjectFromJsonString<JsonUserHoldDevices>(decryptString);
            if (tuple.Item2 != null)
            {
                return;
            }

            if (tuple.Item1 == null || tuple.Item1.devices == null)
            {
                return;
            }

            List<JsonDeviceInfo> newInfo = new List<JsonDeviceInfo>();
            newInfo.AddRange(tuple.Item1.devices);
            newInfo.RemoveAll(x => x.serial_number == serialNumber);

            var json = new JsonUserHoldDevices();
            json.devices = newInfo.ToArray();

            var saveData = JsonHelper.GetJsonStringFromObject(json);
            if (String.IsNullOrEmpty(saveData.Item1))
            {
                return;
            }

            // ファイルの保存
            // 保存時に暗号化する
            string encryptData = AESHelper.Instance.EncryptTextToTextWithAES(saveData.Item1);
            DataSaveUtil.SaveFile(DEVICES_SAVE_JSON, encryptData);

            // 画像の削除
            DataSaveUtil.DeleteFileFromDirectory(serialNumber, PrinterImgDirName);
		}
		#endregion


		#region 保持プリンターの画像を取得・保存

        /// <summary>
        /// Images are stored as one file per device, named by serial number, inside this
        /// subdirectory.
        /// </summary>
        private static readonly string PrinterImgDirName = "img";

		// なかったらnullを返却
        public static string LoadImageData(string serialNumber)
        {
            return DataSaveUtil.LoadFileFromDirectory(serialNumber, PrinterImgDirName);
        }

        public static void SaveImageData(string serialNumber, string data)
        {
            // overwrite is false, so a second save for the same serial number keeps the first
            // image until it is deleted, for example by DeleteDevice.
            DataSaveUtil.SaveFileToDirectory(serialNumber, data, PrinterImgDirName, false);
        }

		#endregion


        #region ガイダンスを表示したかを取得

        /// <summary>
        /// Returns true only when the file parses and shown is true.
        /// </summary>
        public static bool GetGuidanceShown()
        {
            string resultValue = null;

            resultValue = DataSaveUtil.LoadFile(GUIDANCE_SHOWN_JSON);

            // JSON関係なくファイルがあれば、判定
            if (!string.IsNullOrEmpty(resultValue))
            {
                // パラメータ解析
                var tuple = JsonHelper.GetObjectFromJsonString<JsonGuidanceSetting>(resultValue);

                // エラーの場合は、未表示
                if (tuple.Item2 != null)
                {
                    return false;
                }

                if (tuple.Item1 != null && tuple.Item1.shown)
                {                    
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only ever writes shown true; DeleteStorageData removes the file to reset it.
        /// </summary>
        public static void SetGuidanceShown()
        {
            JsonGuidanceSetting json = new JsonGuidanceSetting();
            json.shown = true;

            var tuple = JsonHelper.GetJsonStringFromObject(json);
            if (!string.IsNullOrEmpty(tuple.Item1))
            {
                DataSaveUtil.SaveFile(GUIDANCE_SHOWN_JSON, tuple.Item1);
            }
        }

        #endregion


        #region 各種利用規約の取得・設定

        /// <summary>
        /// GetAgreementValue reads agreed_now and GetNewAgreementValue reads agreed_new from the
        /// same record. The two can differ while a change waits for SetAgreementInformed(true).
        /// </summary>
        public static bool GetAgreementValue(AgreementTypes type)
        {
            return getAgreementValue(type, true);
        }
        public static bool GetNewAgreementValue(AgreementTypes type)
        {
            return getAgreementValue(type, false);
        }

        /// <summary>
        /// Records are matched by the enum member name from type.ToString(), and the first match
        /// wins, so renaming an AgreementTypes member makes its stored record unreachable. No file,
        /// a parse error or no matching record all give false.
        /// </summary>
        private static bool getAgreementValue(AgreementTypes type, bool isCurrent)
        {
            string resultValue = null;

            resultValue = DataSaveUtil.LoadFile(OFFER_AGREEMENT_JSON);

            // JSON関係なくファイルがあれば、判定
            if (!string.IsNullOrEmpty(resultValue))
            {
                // パラメータ解析
                var tuple = JsonHelper.GetObjectFromJsonString<JsonAllAgreements>(resultValue);

                // エラーの場合は、未同意
                if (tuple.Item2 != null)
                {
                    return false;
                }

                if (tuple.Item1 != null && tuple.Item1.agreements != null && tuple.Item1.agreements.Length > 0)
                {
                    foreach (var agr in tuple.Item1.agreements)
                    {
                        if (agr.offer_type.Equals(type.ToString()))
                        {
                            if (!isCurrent)
                            {
                                return agr.agreed_new;
                            }
                            return agr.agreed_now;
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// With need_informed true (the default), only agreed_new takes the choice and informed
        /// becomes false, leaving agreed_now for SetAgreementInformed. With false, both values take
        /// the choice at once and informed is true. Example: with no file, SetAgreementValue(X,
        /// true) stores agreed_new true, agreed_now false and informed false, so
        /// GetAgreementValue(X) is false and GetNewAgreementValue(X) is true.
        /// </summary>
        public static void SetAgreementValue(AgreementTypes type, bool agreed, bool need_informed = true)
        {
            JsonAllAgreements newSetting = null;

            string resultValue = null;

            resultValue = DataSaveUtil.LoadFile(OFFER_AGREEMENT_JSON);

            if (string.IsNullOrEmpty(resultValue))
            {
                newSetting = createNewSetting(type, agreed, need_informed);
            }
            else 
            {
                var tuple = JsonHelper.GetObjectFromJsonString<JsonAllAgreements>(resultValue);
                // An unreadable file is replaced by one holding only this type's record, so
                // records for other types are lost.
                if (tuple.Item2 != null)
                {
                    newSetting = createNewSetting(type, agreed, need_informed);
                }
                else if (tuple.Item1 == null || tuple.Item1.agreements == null || tuple.Item1.agreements.Length == 0)
                {
                    newSetting = createNewSetting(type, agreed, need_informed);
                }
                else
                {
                    var currArr = tuple.Item1.agreements;

                    // Only the first record with this offer_type is updated. It is changed in
                    // place inside currArr, so saving currArr keeps the edit.
                    var currData = currArr.Where(x => x.offer_type.Equals(type.ToString())).FirstOrDefault();

                    if (currData == null)
                    {
                        // Array.Resize copies into a new array one slot longer and points currArr
                        // at it; the new record fills the last slot.
                        Array.Resize(ref currArr, currArr.Length + 1);
                        
                        currArr[currArr.Length - 1] = new JsonAgreeSetting 
                        {
                            offer_type = type.ToString(),
                            agreed_new = agreed,
                            agreed_now = need_informed ? false : agreed,
                            informed = !need_informed,
                        };
                    }
                    else
                    {
                        currData.agreed_new = agreed;
                        // An existing record keeps its agreed_now when notification is needed,
                        // whereas a new record starts at false.
                        if (!need_informed)
                        {
                            currData.agreed_now = agreed;
                        }
                        // This resets informed for this record only; other records keep their
                        // flags.
                        currData.informed = !need_informed;
                    }
                    newSetting = new JsonAllAgreements();
                    newSetting.agreements = currArr;
                }
            }

            var json = JsonHelper.GetJsonStringFromObject(newSetting);

            if (!String.IsNullOrEmpty(json.Item1))
            {
                DataSaveUtil.SaveFile(OFFER_AGREEMENT_JSON, json.Item1);
            }
        }

        /// <summary>
        /// Builds a one-record file using the same flag rules as a record newly added in
        /// SetAgreementValue.
        /// </summary>
        private static JsonAllAgreements createNewSetting(AgreementTypes type, bool accept, bool need_informed)
        {
            JsonAgreeSetting newSetting = new JsonAgreeSetting();
            newSetting.offer_type = type.ToString();
            newSetting.agreed_now = need_informed ? false : accept;
            newSetting.agreed_new = accept;
            newSetting.informed = !need_informed;

            JsonAllAgreements json = new JsonAllAgreements();
            json.agreements = new JsonAgreeSetting[] { newSetting };

            return json;
        }
        #endregion

        #region 同意が最新でない情報の有無の取得・設定

        /// <summary>
        /// Returns true as soon as any record has informed false, for example right after
        /// SetAgreementValue with the default need_informed.
        /// </summary>
        public static bool GetAgreementInformNeeded()
        {
            string resultValue = null;

            resultValue = DataSaveUtil.LoadFile(OFFER_AGREEMENT_JSON);

            // JSON関係なくファイルがあれば、判定
            if (!string.IsNullOrEmpty(resultValue))
            {
                // パラメータ解析
                var tuple = JsonHelper.GetObjectFromJsonString<JsonAllAgreements>(resultValue);

                // エラーの場合は、通知不要
                if (tuple.Item2 != null)
                {
                    return false;
                }

                if (tuple.Item1 != null && tuple.Item1.agreements != null && tuple.Item1.agreements.Length > 0)
                {
                    foreach (var agr in tuple.Item1.agreements)
                    {
                        if (!agr.informed)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Marks every record informed. When send_success is true it also copies agreed_new to
        /// agreed_now for all records; otherwise agreed_now stays as it was. Continuing the
        /// example, SetAgreementInformed(true) makes GetAgreementValue(X) true and
        /// GetAgreementInformNeeded false.
        /// </summary>
        public static void SetAgreementInformed(bool send_success)
        {
            string resultValue = DataSaveUtil.LoadFile(OFFER_AGREEMENT_JSON);

            // JSON関係なくファイルがあれば、判定
            if (!string.IsNullOrEmpty(resultValue))
            {
                // パラメータ解析
                var tuple = JsonHelper.GetObjectFromJsonString<JsonAllAgreements>(resultValue);

                // エラーの場合は、何もしない
                if (tuple.Item2 != null)
                {
                    return;
                }

                if (tuple.Item1 != null && tuple.Item1.agreements != null && tuple.Item1.agreements.Length > 0)
                {
                    foreach (var agr in tuple.Item1.agreements)
                    {
                        agr.informed = true;
                        if (send_success)
                        {
                            agr.agreed_now = agr.agreed_new;
                        }
                    }

                    // tuple.Item1 was edited in place, so it is serialized back directly. A file
                    // with no records is not rewritten.
                    var json = JsonHelper.GetJsonStringFromObject(tuple.Item1);

                    if (!String.IsNullOrEmpty(json.Item1))
                    {
                        DataSaveUtil.SaveFile(OFFER_AGREEMENT_JSON, json.Item1);
                    }
                }
            }
        }
        #endregion


        #region 初出の製品の取得・設定

        /// <summary>
        /// Exact, case-sensitive match of sn against the stored array; any failure to read reports
        /// the device as not seen.
        /// </summary>
        public static bool GetDeviceSeen(string sn)
        {
            string resultValue = null;

            resultValue = DataSaveUtil.LoadFile(SEEN_DEVICES_JSON);

            // ファイルがあれば、判定
            if (!string.IsNullOrEmpty(resultValue))
            {
                // パラメータ解析
                var tuple = JsonHelper.GetObjectFromJsonString<JsonSeenDevices>(resultValue);

                // エラーの場合は、未確認
                if (tuple.Item2 != null)
                {
                    return false;
                }

                if (tuple.Item1 != null && tuple.Item1.devices != null)
                {
                    return tuple.Item1.devices.Contains(sn);
                }
            }

            return false;
        }

        /// <summary>
        /// Merges sn into the stored list without duplicates and rewrites the file. If the existing
        /// file fails to parse, it is rewritten holding only sn. A null or empty sn is ignored.
        /// </summary>
        public static void SetDeviceSeen(string sn)
        {
            if (string.IsNullOrEmpty(sn)) return;

            List<string> saveList = new List<string>();

            string resultValue = null;

            resultValue = DataSaveUtil.LoadFile(SEEN_DEVICES_JSON);

            if (!string.IsNullOrEmpty(resultValue))
            {
                // パラメータ解析
                var tuple = JsonHelper.GetObjectFromJsonString<JsonSeenDevices>(resultValue);

                // エラーでなければ、既存の情報を引き継ぐ
                if (tuple.Item2 == null)
                {
                    if (tuple.Item1 != null && tuple.Item1.devices != null)
                    {
                        saveList.AddRange(tuple.Item1.devices);
                    }
                }
            }

            if (!saveList.Contains(sn))
            {
                saveList.Add(sn);
            }

            JsonSeenDevices json = new JsonSeenDevices();
            json.devices = saveList.ToArray();

            var saveJson = JsonHelper.GetJsonStringFromObject(json);

            if (!String.IsNullOrEmpty(saveJson.Item1))
            {
                DataSaveUtil.SaveFile(SEEN_DEVICES_JSON, saveJson.Item1);
            }
        }

        #endregion


        #region Util

        /// <summary>
        /// Clears only the cached ID, and only when the sender's type name contains one of the two
        /// test class names. The file stays, so the next GetAppId reloads the ID.
        /// </summary>
        public static void ClearAppIdInApp(object sender)
        {
            if (sender.GetType().Name.Contains("Test_ServiceDataManager")
                      || sender.GetType().Name.Contains("Test_StorageDataDao"))
            {
                mAppID = "";
            }
        }
        /// <summary>
        /// Resets the guidance, seen-device and agreement files, and the EULA file only when eula
        /// is true. The app ID, GA setting, device list and images are kept.
        /// </summary>
        public static void DeleteStorageData(bool eula = false)
        {
            // ガイダンス表示チェック情報削除
            DataSaveUtil.DeleteFile(GUIDANCE_SHOWN_JSON);

            // 生産終了情報の削除
            DataSaveUtil.DeleteFile(SEEN_DEVICES_JSON);

            // 利用規約情報削除
            DataSaveUtil.DeleteFile(OFFER_AGREEMENT_JSON);


            // Eula情報を削除
            if (eula)
            {
                // Eulaの同意保存情報の削除
                DataSaveUtil.DeleteFile(EULA_AGREED_JSON);

            }
        }
        #endregion
    }
}
