/*
 * Reads printer state over SNMP on the local network and writes a PIN code to a device. The state
 * covers supplies (ink volumes and statuses), BOC function version and connection status, icon
 * URIs and the initial search data. Before talking to a device, the query, search and send methods
 * check WLAN through the injected INetworkReachability and return E00003 if it is off. The SNMP
 * methods then build a fresh SnmpManagerWrapper with the shared timeout and retry count. Failures
 * come back as an ErrorCode in the result rather than as exceptions. Raw supplies bytes go through
 * parseSuppliesStatus, which splits them into ID/flag/length records and maps them into a
 * SuppliesInformation via toInt32 and GetInkStatusFromMib.
 */
using Library.Network.Snmp;
using System;
using Android.OS;
using NordeRexSharedProject;
using NordeRexSharedProject.Interfaces;
using NordeRexSharedProject.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace NordeRexSharedProject
{
    public class DeviceAccessUtil
    {
        /// <summary>
        /// May be null; every WLAN check below is then skipped and the request is attempted anyway.
        /// </summary>
        protected INetworkReachability mNetworkReachability;

        public DeviceAccessUtil(INetworkReachability networkReachability)
        {
            mNetworkReachability = networkReachability;
        }

        #region for rel 1.3
        /// <summary>
        /// Passed to SearchMachineAsync as the search time for SearchDevice.
        /// </summary>
        private const int SearchTimeOut = 5000;//millisecond

        /// <summary>
        /// Timeout and retry count are passed to every SnmpManagerWrapper created in this class.
        /// </summary>
        private const int SNMPTimeOut = 1500;//millisecond

        private const int SNMPRetry = 3;

        // OID for Device.DeviceStatus.SerialNumber
        private const string OidDeviceSerialNumber = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.1.0";

        //OID for Device.TcpIp.Ip.DHCP.CurrentIP
        private const string OidIPAddress = "1.3.6.1.4.1.1240.2.3.4.5.2.3.0";

        //OID for hrDeviceDesc
        private const string OidModelName = "1.3.6.1.2.1.25.3.2.1.3.1";
        // OID for BocFunctionVersion
        private const string OidBocFunctionVersion = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.13.0";

        // OID for BocConnectStatus
        private const string OidBocConnectStatus = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.33.0";

        // OID for Device.Supplies.InkInfoBinary
        private const string OidSuppliesStatus = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.8.0";

        // OID for IconUri
        private const string OidSmallIconUri = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.59.2.1.3.1";
        private const string OidLargeIconUri = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.59.2.1.3.2";

        // OID for BocFunctionEnable(set)
        private const string OidBocFunctionEnableSet = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.32.0";
        // OID for PinCode(set)
        private const string OidPinCodeSet = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.21.0";

        // Indicates the items to get by the machine search response using SNMP in the order obtained.
        public static string[] MachineSearchSnmpOids = {
            OidDeviceSerialNumber,
            OidIPAddress,
            OidModelName,
            OidSuppliesStatus
        };

        private static readonly string smallIconUriFormat = "http://{0}/ipp/printer-icons-128.png";
        private static readonly string largeIconUriFormat = "http://{0}/ipp/printer-icons-512.png";


        //  Indicates the items to get by the machine search response using SNMP in the order obtained.
        private enum MachineSearchSnmpTypes
        {
            /// <summary>
            /// Values are positions in MachineSearchSnmpOids and must stay in step with it;
            /// SearchDevice passes them to GetValue to pick each field from a search result.
            /// </summary>
            DeviceSerialNumber = 0,
            IPAddress,
            ModelName,
            SuppliesStatus,
        }

        /// <summary>
        /// One record of the supplies blob: a one-byte ID, a one-byte flag, a one-byte length and
        /// that many data bytes.
        /// </summary>
        private class MibFormatData
        {
            public byte ID { get; set; }

            public byte Flag { get; set; }

            /// <summary>
            /// Read from the third header byte, so a record's data is at most 255 bytes.
            /// </summary>
            public byte Length { get; set; }

            public byte[] Data { get; set; }
        }

        // Indicates the purchase indicator of BOC.
        private enum BOCFunctionTypes
        {
            NotSupport = 0,
            PullScanOnly = 1,
            CloutMPS = 2,
        }

        //Status of each color displayed.
        private enum RawInkStatus
        {
            /// <summary>
            /// Raw status numbers as read from a status record; GetInkStatusFromMib folds them into
            /// three InkStatus values.
            /// </summary>
            NoData = 0,
            Full = 1,
            Low = 2,
            Empty = 3,
            NoCartridge = 4,
            EmptyWarning = 5,
            Ended = 6,
            RemainingLifeError = 7,
        }

        // Indicates the BOC's PinCode authentication.
        private enum PinCodeEnableSetTypes
        {
            /// <summary>
            /// Enable (1) is written to the BOC function-enable OID by SendPinCode in the same
            /// request as the PIN.
            /// </summary>
            Disable = 0,
            Enable,
        }

        /// <summary>
        /// Reads the supplies blob of one device with a single SNMP Get and parses it into a new
        /// SuppliesInformation. A non-zero SNMP status, a null result or any exception gives E00015
        /// with null; success gives E00000 with the data.
        /// </summary>
        public virtual async Task<Tuple<ErrorCode, SuppliesInformation>> GetSuppliesInformation(string ip)
        {
            // confirm WLAN.
            if (mNetworkReachability != null && !mNetworkReachability.IsWLANAvailable())
            {
                return new Tuple<ErrorCode, SuppliesInformation>(ErrorCode.E00003, null);
            }
            Tuple<int, OidData> retVal = null;
            try
            {
                SnmpManagerWrapper snmpManagerWrapper = new SnmpManagerWrapper(SNMPTimeOut, SNMPRetry);
                retVal = await snmpManagerWrapper.Get(
                                                ip,
                                                OidSuppliesStatus,
                                                0);
                // Item1 is the wrapper's status; zero is the only value treated as success.
                if (retVal == null || retVal.Item1 != 0)
                {
                    return new Tuple<ErrorCode, SuppliesInformation>(ErrorCode.E00015, null);
                }
                SuppliesInformation supplies = new SuppliesInformation();
                byte[] ostringByte = retVal.Item2.OstringByte;
                //set Supplies
                parseSuppliesStatus(supplies, ostringByte);

                return new Tuple<ErrorCode, SuppliesInformation>(ErrorCode.E00000, supplies);
            }
            catch (Exception)
            {
                return new Tuple<ErrorCode, SuppliesInformation>(ErrorCode.E00015, null);
            }
        }
        private InkStatus getInkStatus(MibFormatData data)
        {
            return GetInkStatusFromMib(toInt32(data));
        }

        /// <summary>
        /// Reads a record's data as a big-endian integer on a little-endian runtime. The whole
        /// array is reversed, and the first four bytes of the result (the last four of the
        /// original) are read. Example: data 00 00 00 32 reverses to 32 00 00 00 and gives 50. A
        /// missing record, null data or data shorter than four bytes yields 0.
        /// </summary>
        private static int toInt32(MibFormatData data)
        {
            if (data == null || data.Data == null || data.Data.Length < sizeof(int))
            {
                return 0;
            }
            return BitConverter.ToInt32(data.Data.Reverse().ToArray(), 0);
        }

        /// <summary>
        /// Values outside 0 to 7 map to Normal, as do NoData, Full, NoCartridge and
        /// RemainingLifeError. A missing status record, read as 0, therefore shows as Normal rather
        /// than as an error.
        /// </summary>
        public static InkStatus GetInkStatusFromMib(int status)
        {
            if (Enum.IsDefined(typeof(RawInkStatus), status))
            {
                switch ((RawInkStatus)status)
                {
                    case RawInkStatus.NoData:
                    case RawInkStatus.Full:
                    case RawInkStatus.NoCartridge:
                    case RawInkStatus.RemainingLifeError:
                        return InkStatus.Normal;
                    case RawInkStatus.Low:
                    case RawInkStatus.EmptyWarning:
                        return InkStatus.Low;
                    case RawInkStatus.Empty:
                    case RawInkStatus.Ended:
                        return InkStatus.Empty;
                    default:
                        return InkStatus.Normal;
                }
            }

            return InkStatus.Normal;
        }

        /// <summary>
        /// Runs a network search and keeps only results with a serial number, a parseable IP
        /// address and a model name that starts with the CommonUtils model-name prefix and is
        /// purchasable per ServiceDataManager. The kept list is stored with PrinterDataManager. A
        /// search error is returned unchanged and nothing is stored; otherwise E00000 is returned
        /// even when the list is empty.
        /// </summary>
        public virtual async Task<ErrorCode> SearchDevice(IMachineSearchService machineSearchService)
        {
            // confirm WLAN
            if (mNetworkReachability != null && !mNetworkReachability.IsWLANAvailable())
            {
                return ErrorCode.E00003;
            }

            var retVal = await machineSearchService.SearchMachineAsync(SearchTimeOut);
            if (retVal.Item1 != ErrorCode.E00000)
            {
                return retVal.Item1;
            }

            MachineInformation printerInformation;
            List<MachineInformation> printerInformationList;

            printerInformationList = new List<MachineInformation>();
            // Each item holds the values of MachineSearchSnmpOids by position, read back with the
            // MachineSearchSnmpTypes indices.
            foreach (var item in retVal.Item2)
            {
                printerInformation = new MachineInformation();
                // set DeviceSerialNumber
                printerInformation.DeviceSerialNumber = item.GetValue((int)MachineSearchSnmpTypes.DeviceSerialNumber).Ostring;
                if (!string.IsNullOrEmpty(printerInformation.DeviceSerialNumber))   // get mib item
                {
                    // set IPAddress
                    printerInformation.IPAddress = item.GetValue((int)MachineSearchSnmpTypes.IPAddress).Ostring;
                    IPAddress ip;
                    if (IPAddress.TryParse(printerInformation.IPAddress, out ip))
                    {
                        // set ModelName
                        string model = item.GetValue((int)MachineSearchSnmpTypes.ModelName).Ostring;
                        // IndexOf == 0 means the model name starts with the prefix; other models
                        // are dropped without any error.
                        if (!string.IsNullOrEmpty(model)
                            && model.IndexOf(CommonUtils.BrotherModelNamePrefix) == 0
                            && ServiceDataManager.IsPurchasableModel(model))
                        {
                            printerInformation.ModelName = model;
                            // set Supplies
                            byte[] ostringByte = item.GetValue((int)MachineSearchSnmpTypes.SuppliesStatus).OstringByte;
                            parseSuppliesStatus(printerInformation.Supplies, ostringByte);
                            // Local time of this search, set only on kept entries.
                            printerInformation.LastUpdateTime = DateTime.Now;

                            printerInformationList.Add(printerInformation);
                        }
                    }
                }
            }
            // Called with the filtered list even when it is empty.
            PrinterDataManager.SetSnmpSearchDevice(printerInformationList);
            return ErrorCode.E00000;
        }

        /// <summary>
        /// Forwards the cancel to the search service without any WLAN check.
        /// </summary>
        public void StopSearchDevice(IMachineSearchService machineSearchService)
        {
            machineSearchService.CancelSearchMachine();
        }

        /// <summary>
        /// Splits byteArr into ID/flag/length/data records, then picks records by ID. IDs 0x81 to
        /// 0x84 hold the black, cyan, magenta and yellow volumes, and 0x31 to 0x34 the matching
        /// statuses. A null array gives zero volumes, Normal statuses and Mono set to true.
        /// </summary>
        private void parseSuppliesStatus(SuppliesInformation info, byte[] byteArr)
        {
            int i = 0;
            List<MibFormatData> mibFormatList = new List<MibFormatData>();
            // Stops at an 0xFF ID byte or when fewer than three header bytes remain; records
            // parsed before that are kept. Example: 81 01 04 00 00 00 32 FF gives one record with
            // ID 0x81 and data 00 00 00 32, after which i is 7 and the 0xFF ends the loop.
            while (byteArr != null && i + 3 <= byteArr.Length && byteArr[i] != 0xFF)
            {
                MibFormatData format = new MibFormatData
                {
                    ID = byteArr[i],
                    Flag = byteArr[i + 1],
                    Length = byteArr[i + 2]
                };
                // A last record whose declared length runs past the array end is dropped, along
                // with anything after it.
                if (i + 3 + format.Length > byteArr.Length)
                {
                    break;
                }
                format.Data = new byte[format.Length];
                Array.Copy(byteArr, i + 3, format.Data, 0, format.Length);
                i += 3 + format.Length;
                mibFormatList.Add(format);
            }
            //Get byte data array for each element
            MibFormatData cyanMIB = mibFormatList.Find(n => n.ID == 0x82);
            MibFormatData magentaMIB = mibFormatList.Find(n => n.ID == 0x83);
            MibFormatData yellowMIB = mibFormatList.Find(n => n.ID == 0x84);
            MibFormatData blackMIB = mibFormatList.Find(n => n.ID == 0x81);

            //sort the array for each element and parse to int
            int blackVol = toInt32(blackMIB);
            int cyanVol = toInt32(cyanMIB);
            int magentaVol = toInt32(magentaMIB);
            int yellowVol = toInt32(yellowMIB);

            //get each hexint corresponding to each ink
            MibFormatData cyanStatusMIB = mibFormatList.Find(n => n.ID == 0x32);
            MibFormatData magentaStatusMIB = mibFormatList.Find(n => n.ID == 0x33);
            MibFormatData yellowStatusMIB = mibFormatList.Find(n => n.ID == 0x34);
            MibFormatData blackStatusMIB = mibFormatList.Find(n => n.ID == 0x31);

            //Parse Int value to Status
            InkStatus blackStatus = getInkStatus(blackStatusMIB);
            InkStatus cyanStatus = getInkStatus(cyanStatusMIB);
            InkStatus magentaStatus = getInkStatus(magentaStatusMIB);
            InkStatus yellowStatus = getInkStatus(yellowStatusMIB);

            //get MIB tag for monochrome checking
            //treated as mono when no cyan tag exists
            bool isBlackMonochrome = cyanMIB == null;

            //Set each val into Supplies class
            info.VolumeMagenta = magentaVol;
            info.VolumeCyan = cyanVol;
            info.VolumeYellow = yellowVol;
            info.VolumeBlack = blackVol;
            info.StatusBlack = blackStatus;
            info.StatusCyan = cyanStatus;
            info.StatusMagenta = magentaStatus;
            info.StatusYellow = yellowStatus;
            info.Mono = isBlackMonochrome;
        }

        /// <summary>
        /// Reads BOC function version and connection status in one Get and returns them as a
        /// two-element array in that order. Every failure returns the single element -1 instead, so
        /// callers must check the ErrorCode before reading element 1.
        /// </summary>
        public virtual async Task<Tuple<ErrorCode, int[]>> GetBocStatus(string ipAddress)
        {
            Tuple<int, List<OidData>> retVal = null;

            // confirm WLAN
            if (mNetworkReachability != null && !mNetworkReachability.IsWLANAvailable())
            {
                return new Tuple<ErrorCode, int[]>(ErrorCode.E00003, new int[] { -1 });
            }

            List<string> oids = new List<string>();
            oids.Add(OidBocFunctionVersion);
            oids.Add(OidBocConnectStatus);

            try
            {
                SnmpManagerWrapper snmpManagerWrapper = new SnmpManagerWrapper(SNMPTimeOut, SNMPRetry);
                retVal = await snmpManagerWrapper.Get(
                                                    ipAddress,
                                                    oids);
                if (retVal == null || retVal.Item1 != 0)
                {
                    return new Tuple<ErrorCode, int[]>(ErrorCode.E00015, new int[] { -1 });

                }

                // If the device answers with fewer than two values, the indexing throws and the
                // catch below returns E00015.
                return new Tuple<ErrorCode, int[]>(ErrorCode.E00000, new int[] { (int)retVal.Item2[0].IntValue, (int)retVal.Item2[1].IntValue });
            }
            catch (Exception)
            {
                return new Tuple<ErrorCode, int[]>(ErrorCode.E00015, new int[] { -1 });
            }
        }

        /// <summary>
        /// Acquire connection state.
        /// </summary>
        /// <returns>The task.</returns>
        /// <param name="ipAddress">Ip address.</param>
        public virtual async Task<Tuple<ErrorCode, int>> GetBocConnectStatus(string ipAddress)
        {
            Tuple<int, OidData> retVal = null;

            // confirm WLAN
            if (mNetworkReachability != null && !mNetworkReachability.IsWLANAvailable())
            {
                return new Tuple<ErrorCode, int>(ErrorCode.E00003, -1);
            }
            try
            {
                SnmpManagerWrapper snmpManagerWrapper = new SnmpManagerWrapper(SNMPTimeOut, SNMPRetry);
                retVal = await snmpManagerWrapper.Get(
                                                  ipAddress,
                                                  OidBocConnectStatus,
                                                  0);

                if (retVal == null || retVal.Item1 != 0)
                {
                    return new Tuple<ErrorCode, int>(ErrorCode.E00015, -1);

                }

                return new Tuple<ErrorCode, int>(ErrorCode.E00000, (int)retVal.Item2.IntValue);
            }
            catch (Exception)
            {
                return new Tuple<ErrorCode, int>(ErrorCode.E00015, -1);
            }
        }

        public virtual async Task<Tuple<ErrorCode, string>> GetIconUri(string ipAddress, bool isLarge = true, bool isSnmp = true)
        {
            string retVal;

            if (isSnmp)
            {
                Tuple<int, OidData> snmpRetVal = null;
                string iconUriOid = isLarge ? OidLargeIconUri : OidSmallIconUri;

                if (mNetworkReachability != null && !mNetworkReachability.IsWLANAvailable())
                {
                    return new Tuple<ErrorCode, string>(ErrorCode.E00003, null);
                }
                try
                {
                    SnmpManagerWrapper snmpManagerWrapper = new SnmpManagerWrapper(SNMPTimeOut, SNMPRetry);
                    snmpRetVal = await snmpManagerWrapper.Get(
                                                              ipAddress,
                                                              iconUriOid,
                                                              0);
                    if (snmpRetVal == null || snmpRetVal.Item1 != 0)
                    {
                        return new Tuple<ErrorCode, string>(ErrorCode.E00015, null);
                    }

                    // No separator is added, so the device's string must supply the leading slash
                    // for a well-formed URI.
                    retVal = "http://" + ipAddress + snmpRetVal.Item2.Ostring;
                }
                catch (Exception)
                {
                    return new Tuple<ErrorCode, string>(ErrorCode.E00015, null);
                }
            }
            else
            {
                retVal = string.Format(isLarge ? largeIconUriFormat : smallIconUriFormat, ipAddress);
            }

            return new Tuple<ErrorCode, string>(ErrorCode.E00000, retVal);

        }

        /// <summary>
        /// Sends the enable flag and then the PIN to the device in a single SNMP Set. Any exception
        /// is caught and, like a null result or a non-zero status, reported as E00004 rather than
        /// the E00015 used by the reads. E00003 is returned when WLAN is off.
        /// </summary>
        public virtual async Task<ErrorCode> SendPinCode(string ip, string pin)
        {
            // confirm WLAN
            if (mNetworkReachability != null && !mNetworkReachability.IsWLANAvailable())
            {
                return ErrorCode.E00003;
            }

            Tuple<int, List<OidData>> retVal = null;
            try
            {
                SnmpManagerWrapper snmpManagerWrapper = new SnmpManagerWrapper(SNMPTimeOut, SNMPRetry);

                List<OidData> oidArray = new List<OidData>();
                OidData oidDatumForEnable = new OidData
                {
                    Oid = OidBocFunctionEnableSet,
                    Syntax = SnmpConstants.Syntax.Integer,
                    IntValue = (int)PinCodeEnableSetTypes.Enable
                };
                oidArray.Add(oidDatumForEnable);
                OidData oidDatumForPinCode = new OidData
                {
                    Oid = OidPinCodeSet,
                    Syntax = SnmpConstants.Syntax.OctetString,
                    Ostring = pin
                };
                oidArray.Add(oidDatumForPinCode);
                retVal = await snmpManagerWrapper.Set(
                                                    ip,
                                                    oidArray);
            }
            catch (Exception)
            {
            }
            return retVal == null || retVal.Item1 != 0 ? ErrorCode.E00004 : ErrorCode.E00000;
        }
        #endregion

        #region about initial service
        /// <summary>
        ///     Gets the initial data.
        /// </summary>
        /// <returns>The initial data.</returns>
        public virtual async Task<Tuple<ErrorCode,AsyncOidData>> GetInitialData(string ipAddress)
        {
            // confirm WLAN
            if (mNetworkReachability != null && !mNetworkReachability.IsWLANAvailable())
            {
                return new Tuple<ErrorCode, AsyncOidData>(ErrorCode.E00003, null);
            }
            try
            {
                SnmpManagerWrapper snmpManagerWrapper = new SnmpManagerWrapper(SNMPTimeOut, SNMPRetry);
                // Queries the same OIDs, in the same order, as the machine search.
                var retVal = await snmpManagerWrapper.Get(
                                                        ipAddress,
                                                        new List<string>(MachineSearchSnmpOids));
                if (retVal == null || retVal.Item1 != 0)
                {
                    return new Tuple<ErrorCode, AsyncOidData>(ErrorCode.E00015, null);
                }
                // Wraps the values with the device address and an error status of 0, in the order
                // the wrapper returned them.
                var asyncOidData = new AsyncOidData();
                asyncOidData.Address = ipAddress;
                foreach(var item in retVal.Item2)
                {
                    asyncOidData.Add(item);
                }
                asyncOidData.ErrSts = 0;
                return new Tuple<ErrorCode, AsyncOidData>(ErrorCode.E00000, asyncOidData);
            }
            catch (Exception)
            {
                return new Tuple<ErrorCode, AsyncOidData>(ErrorCode.E00015, null);
            }
        }
        #endregion
    }
}
