using System;
using System.Threading.Tasks;
using NordeRexSharedProject;
using NordeRexSharedProject.Interfaces;
using NordeRexSharedProject.Models;

namespace NordeRexSharedProject
{
    /// <summary>
    /// Broadcast.Online connect status Management Class.
    /// </summary>
    public class BOCRegisterUtil
    {
        /// <summary>
        /// Status of current BOC actions.
        /// </summary>
        public enum ManagerState
        {
            /// <summary>
            /// None of action executing
            /// </summary>
            stateNone,
            /// <summary>
            /// Broadcast.Online connect status acquisition
            /// </summary>
            connectStatusGetting,
            /// <summary>
            /// Get Passcode
            /// </summary>
            pincodeGetting,
            /// <summary>
            /// Passcode transmission
            /// </summary>
            pincodeSending,
            /// <summary>
            /// Passcode verification on the device
            /// </summary>
            pincodeChecking,
            /// <summary>
            /// Notification activation
            /// </summary>
            activatingNotification,
            /// <summary>
            /// Successfully associated with MySupplies account
            /// </summary>
            activateSuccess,
            /// <summary>
            /// It is necessary to initialize by, because an error is generated during Broadcast.Online connect status acquisition
            /// </summary>
            idleConnectError,
            /// <summary>
            /// It is necessary to initialize because an error occurred while sending the passcode
            /// </summary>
            idleSendError,
            /// <summary>
            /// An error occurred at the time of passcode confirmation,
            /// Initialization is required
            /// </summary>
            idleCheckError,
            /// <summary>
            /// Because an error occurred during notification activation, need to initialization
            /// </summary>
            idleActivateError,
        }

        /// <summary>
        /// An event that is sent to Broadcast.Online management
        /// </summary>
        private enum ActionEvent
        {
            /// <summary>
            /// Start acquiring Broadcast.Online connect status
            /// </summary>
            connectStatusGetStart,
            /// <summary>
            /// Broadcast.Online connect status Succeeded in obtaining
            /// </summary>
            connectStatusGetSuccess,
            /// <summary>
            /// Broadcast.Online connect status There was an error while
            /// acquiring
            /// </summary>
            connectStatusGetFail,
            /// <summary>
            /// Start passcode transmission
            /// </summary>
            pincodeSendStart,
            /// <summary>
            /// Succeeded in passcode transmission
            /// </summary>
            pincodeSendSuccess,
            /// <summary>
            /// Passcode transmission error
            /// </summary>
            pincodeSendFail,
            /// <summary>
            /// Success in passcode check 
            /// </summary>
            pincodeCheckSuccess,
            /// <summary>
            ///  Unregistered status error in passcode check
            /// </summary>
            pincodeCheckUnregistered,
            /// <summary>
            /// Error check in passcode check
            /// </summary>
            pincodeCheckFail,
            /// <summary>
            /// Notification activation successful
            /// </summary>
            activateSuccess,
            /// <summary>
            ///  Occurs in notification activation
            /// </summary>
            activateFail
        }

        /// <summary>
        /// Loop upper limit
        /// </summary>
        private static readonly int MAX_RETRY_COUNT = 10;

        /// <summary>
        /// Current action status
        /// </summary>
        public ManagerState CurrentState { get { return currentState; } }

        /// <summary>
        /// BOC connect status get interval.
        /// </summary>
        private int bocStatusCheckInterval = 3000;

        /// <summary>
        /// End of BOC registration process callback
        /// </summary>
        private Action<ErrorCode> OnRegisterFinished;

        /// <summary>
        /// Broadcast.Online terminal access to the Device API Class
        /// </summary>
        private DeviceAccessUtil deviceAccessor;

        /// <summary>
        /// API Class that performs
        /// </summary>
        private ServiceDataManager serviceManager;

        /// <summary>
        /// Error information for notification
        /// </summary>
        private ErrorCode BOCError = ErrorCode.E00010;

        /// <summary>
        /// The IP address of the printer
        /// </summary>
        private string IPAddress = string.Empty;

        /// <summary>
        /// Passcode
        /// </summary>
        private string PinCode = string.Empty;

        /// <summary>
        /// Current action state
        /// </summary>
        private ManagerState currentState = ManagerState.stateNone;

        /// <summary>
        /// Broadcast.Online number of retries for when getting the connect status
        /// </summary>
        private int connectStatusGetRetryCount = 0;

        /// <summary>
        /// Number of retries to pass the passcode
        /// </summary>
        private int pincodeSendRetryCount = 0;

        /// <summary>
        /// Number of retries during passcode authentication
        /// </summary>
        private int pincodeCheckRetryCount = 0;

        /// <summary>
        /// Printer serial number to be acquired
        /// </summary>
        private string SerialNumber = string.Empty;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="finished">Callback after BOC registration processing</param>
        /// <param name="networkReachability">Communication environment detection interface</param>
        /// <param name="deviceUtil">Device access object</param>
        /// <param name="checkInterval">BOC connect status check interval</param>
        public BOCRegisterUtil(Action<ErrorCode> finished, INetworkReachability networkReachability, DeviceAccessUtil deviceUtil, int checkInterval = 3000)
        {
            // The callback is optional; sendCallback skips it when null, so the flow still runs
            // but reports nothing.
            this.OnRegisterFinished = finished;
            serviceManager = new ServiceDataManager(networkReachability);
            deviceAccessor = deviceUtil;
            bocStatusCheckInterval = checkInterval;
        }

        /// <summary>
        /// BOC registration process execution
        /// </summary>
        /// <param name="ipaddress">The printer to access</param>
        /// <param name="serial">Serial number of access destination</param>
        public void Execute(string ipaddress, string serial)
        {
            //Get the printer information managed in this class
            IPAddress = ipaddress;
            // Execute resets all per-run fields, so one instance can be reused, but a second
            // Execute while a run is still awaiting would share these fields with it.
            SerialNumber = serial;

            //Reset the number of retries
            connectStatusGetRetryCount = 0;
            // The retry counters are reset only here, so each Execute allows up to MAX_RETRY_COUNT
            // retries per step, counted afresh.
            pincodeSendRetryCount = 0;
            pincodeCheckRetryCount = 0;

            //Reset the current error information
            this.BOCError = ErrorCode.E00010;

            //Check whether it is a printer associated with the account
            if (PrinterDataManager.IsMyRegisteredDevice(serial) &&
                !PrinterDataManager.IsNotifiedDevice(serial))
            {
                //Current state printer is registered under login account.
                //And current status, it is possible to confirm whether passcode is set.

                //Pass code, starting with the state check
                currentState = ManagerState.pincodeChecking;
                // The state is set to pincodeChecking before the event, so setState takes the
                // pincodeChecking branch and moves straight to activatingNotification, skipping
                // status, passcode fetch and send for a printer already on the account but not yet
                // notified.
                setState(ActionEvent.pincodeCheckSuccess);
            }
            else
            {
                //Initialization
                currentState = ManagerState.stateNone;
                //001_BOC status check start
                setState(ActionEvent.connectStatusGetStart);
            }
        }


        /// <summary>
        /// Broadcast.Online connect status acquisition (status check A/B)
        /// </summary>
        private async Task getConnectStatus()
        {
            //Broadcast.Online connect status acquisition (status check A/B)
            Tuple<ErrorCode, int> result = await deviceAccessor.GetBocConnectStatus(IPAddress);

            //Treatment success / failure
            if (result.Item1 == ErrorCode.E00000)
            {
                //If succeeded, get printer information
                MachineInformation machine = PrinterDataManager.GetMachineInformation(SerialNumber);
                // The status was fetched but cannot be stored, so the run ends with E00010 and no
                // retry; CurrentState stays at connectStatusGetting.
                if (machine == null)
                {
                    //Obtaining printer information failed

                    sendCallback(ErrorCode.E00010);
                    return;
                }

                //Update BOC registration status in printer information
                machine.BocConnectStatus = result.Item2;

                //When the BOC registration status is already registered,
                //In addition to confirming the operator's cooperation status,
                //Necessary to judge whether it is already in a notification activated state,
                //So I need to check the device information list again.
                if (result.Item2 == 2)
                {
                    // Status 2 alone does not show the printer is on this account, so the
                    // account's device list is fetched again before deciding.
                    if (!PrinterDataManager.IsMyRegisteredDevice(SerialNumber))
                    {
                        //Acquire the printer information list linked with your account
                        ErrorCode retDevice = await serviceManager.GetUserDevices();
                        //Treatment success / failure
                        if (retDevice != ErrorCode.E00000)
                        {
                            // A failed device list fetch ends the run with that service error and
                            // no retry.
                            sendCallback(retDevice);
                        }
                        else
                        {
                            // The list was refreshed by GetUserDevices, so this second check can
                            // now succeed.
                            if (!PrinterDataManager.IsMyRegisteredDevice(SerialNumber))
                            {
                                //The printer is not linked with your account

                                sendCallback(ErrorCode.E00018);
                            }
                            else if (PrinterDataManager.IsNotifiedDevice(SerialNumber))
                            {
                                //It's already in a notification activated state

                                //Successful cooperation process
                                sendCallback(ErrorCode.E00000);
                            }
                            else
                            {
                                //603_Pin code check start
                                currentState = ManagerState.pincodeChecking;
                                // As in Execute, pincodeChecking plus pincodeCheckSuccess jumps
                                // straight to notification activation, because the printer is
                                // already registered.
                                setState(ActionEvent.pincodeCheckSuccess);
                            }
                        }
                    }
                    else
                    {
                        //001_BOC Status check success
                        setState(ActionEvent.connectStatusGetSuccess);
                    }
                }
                else
                {
                    //001_BOC Status check success
                    setState(ActionEvent.connectStatusGetSuccess);
                }
            }
            else
            {
                //Error check
                this.BOCError = result.Item1;
                //Send an error event to Broadcast.Online management
                setState(ActionEvent.connectStatusGetFail);
            }
        }

        /// <summary>
        /// Pass code acquisition
        /// </summary>
        private async Task getPinCode()
        {
            //Pass code acquisition
            Tuple<ErrorCode, string> result = await serviceManager.GetPinCode();

            //Process success / failure
            if (result.Item1 == ErrorCode.E00000)
            {
                //When it succeeds, obtained passcode, to be able to send to the device
                PinCode = result.Item2;

                //Execute number 401/402
                setState(ActionEvent.pincodeSendStart);
            }
            else
            {
                //# 509_Passcode acquisition error, other error
                sendCallback(result.Item1);
            }
        }

        /// <summary>
        /// Send passcode
        /// </summary>
        private async Task sendPinCode()
        {
            ////////////////////////////////////////////////////////////
            ///Need to confirm whether passcode transmission is possible
            if (string.IsNullOrEmpty(IPAddress))
            {
                //If the IP address was not obtained, the process can not be continued

                sendCallback(ErrorCode.E00010);
                // With no IP address the passcode cannot be delivered, so the run ends with E00010
                // and CurrentState stays pincodeSending.
                return;
            }

            //Pass code delivery to device
            ErrorCode ret = await deviceAccessor.SendPinCode(IPAddress, PinCode);
            //Treatment success / failure
            if (ret == ErrorCode.E00000)
            {
                //At the time of success, the process proceeds to the confirmation step
                //Starting with passcode confirmation
                setState(ActionEvent.pincodeSendSuccess);
            }
            else
            {
                //If failed, go to the error status
                //# 404_Pass code transmission error or other error
                setState(ActionEvent.pincodeSendFail);
            }
        }

        /// <summary>
        /// Passcode confirmation
        /// </summary>
        private async Task checkPinStatus()
        {
            //Wait for a moment
            await Task.Delay(bocStatusCheckInterval);

            //Device Broadcast.Online connect status acquisition
            Tuple<ErrorCode, int> ret = await deviceAccessor.GetBocConnectStatus(IPAddress);

            //Process the result of the process
            checkBocStatusResult(ret.Item1, ret.Item2);
        }

        /// <summary>
        /// Notification activation
        /// </summary>
        private async Task activateNotification()
        {
            //Notification activation of devices
            ErrorCode ret = await serviceManager.ActivateNotification(SerialNumber);
            //Treatment success / failure
            if (ret == ErrorCode.E00000)
            {
                //All settings completed normally

                //All settings completed normally
                setState(ActionEvent.activateSuccess);
            }
            else
            {
                //notification activation error
                this.BOCError = ret;
                // BOCError is set before the event because the activatingNotification branch
                // reports BOCError on any event other than activateSuccess.
                setState(ActionEvent.activateFail);
            }
        }

        /// <summary>
        /// status processing
        /// </summary>
        /// <param name="eve"></param>
        private void setState(ActionEvent eve)
        {
            #region Control status transition and send callback
            // Every event ends with doStateAction(currentState). A state that stays the same after
            // a failure runs its step again, and that is how retries happen.
            switch (this.currentState)
            {
                //Initial state
                case ManagerState.stateNone:
                    {
                        //Broadcast.Online connect status acquisition start
                        if (eve == ActionEvent.connectStatusGetStart)
                        {
                            // Events other than connectStatusGetStart leave stateNone unchanged,
                            // and doStateAction does nothing for stateNone.
                            this.currentState = ManagerState.connectStatusGetting;
                        }
                        break;
                    }
                //Waiting for acquisition of Broadcast.Online connect status
                case ManagerState.connectStatusGetting:
                    {
                        //Broadcast.Online connect status acquisition success
                        if (eve == ActionEvent.connectStatusGetSuccess)
                        {
                            // The connection status is known, so the next step fetches a new
                            // passcode from the service.
                            this.currentState = ManagerState.pincodeGetting;
                        }
                        //Broadcast.Online connect status acquisition failure
                        else if (eve == ActionEvent.connectStatusGetFail)
                        {
                            //If the number of retries has not reached the upper limit,
                            //Try to acquire the Broadcast.Online connect status again
                            if (this.connectStatusGetRetryCount < MAX_RETRY_COUNT)
                            {
                                // The step is retried at once with no delay. With MAX_RETRY_COUNT
                                // 10 there are up to 11 attempts before the error callback.
                                connectStatusGetRetryCount++;
                                // Staying in connectStatusGetting makes doStateAction call
                                // getConnectStatus again.
                                this.currentState = ManagerState.connectStatusGetting;
                            }
                            //If the upper limit is reached, end abnormally.
                            else
                            {
                                // A status failure that runs out of retries ends in
                                // idleConnectError and reports the last BOCError.
                                this.currentState = ManagerState.idleConnectError;
                                //New Callback No.003
                                sendCallback(this.BOCError);
                            }
                        }
                        else
                        {
                            // Any other event in this state reports BOCError, and the state stays
                            // connectStatusGetting, so doStateAction starts one more status fetch
                            // after the callback.
                            sendCallback(this.BOCError);
                        }

                        break;
                    }
                //Waiting for acquisition of passcode
                case ManagerState.pincodeGetting:
                    {
                        //Pass code acquisition start
                        if (eve == ActionEvent.pincodeSendStart)
                        {
                            // Only pincodeSendStart moves the run on; getPinCode raises it after
                            // storing PinCode.
                            this.currentState = ManagerState.pincodeSending;
                        }
                        break;
                    }
                //Passcode during transmission
                case ManagerState.pincodeSending:
                    {
                        //The passcode was successfully sent
                        if (eve == ActionEvent.pincodeSendSuccess)
                        {
                            // A successful send moves to pincodeChecking, where checkPinStatus
                            // waits bocStatusCheckInterval before reading the status.
                            this.currentState = ManagerState.pincodeChecking;
                        }
                        //Delivery failure passcode
                        else if (eve == ActionEvent.pincodeSendFail)
                        {
                            //If the number of retries has not reached the upper limit,
                            //Try to send the pass code again
                            if (this.pincodeSendRetryCount < MAX_RETRY_COUNT)
                            {
                                // The state stays pincodeSending, so sendPinCode runs again at
                                // once with the same PinCode; no new passcode is fetched.
                                pincodeSendRetryCount++;
                            }
                            //If the upper limit is reached, end abnormally.
                            else
                            {
                                // Send failures report E00004 here, whatever the device returned.
                                this.currentState = ManagerState.idleSendError;
                                //New Callback No.005
                                sendCallback(ErrorCode.E00004); 
                            }
                        }

                        // Events not handled here keep the state, so doStateAction repeats the
                        // send.
                        break;
                    }
                //Passcode confirmation during related processing
                case ManagerState.pincodeChecking:
                    {
                        //Passcode verification successful
                        if (eve == ActionEvent.pincodeCheckSuccess)
                        {
                            // pincodeCheckSuccess is also the entry point used by Execute and
                            // getConnectStatus to go straight to activation.
                            this.currentState = ManagerState.activatingNotification;
                        }
                        //Pass code check fail / unregistered
                        else if (eve == ActionEvent.pincodeCheckFail ||
                                 eve == ActionEvent.pincodeCheckUnregistered)
                        {
                            //If the number of retries has not reached the upper limit,
                            //Acquire the status again and check the passcode
                            if (this.pincodeCheckRetryCount < MAX_RETRY_COUNT)
                            {
                                // Staying in pincodeChecking makes checkPinStatus wait
                                // bocStatusCheckInterval again before polling. With the default
                                // 3000 ms, 11 checks take at least 33 s.
                                this.pincodeCheckRetryCount++;
                            }
                            //If the upper limit is reached, end abnormally.
                            else
                            {
                                // BOCError here holds the last value set by checkBocStatusResult,
                                // for example E00006 for status 3.
                                this.currentState = ManagerState.idleCheckError;
                                //Callback
                                sendCallback(this.BOCError); 
                            }
                        }
                        // Other events keep pincodeChecking, so the check runs again.
                        break;
                    }
                //During notification of notification
                case ManagerState.activatingNotification:
                    {
                        //Notification activation successful
                        if (eve == ActionEvent.activateSuccess)
                        {
                            // This is the only path that reports E00000 through the state machine.
                            // getConnectStatus can also report E00000 directly for a printer
                            // already notified.
                            this.currentState = ManagerState.activateSuccess;
                            //Callback No.000
                            sendCallback(ErrorCode.E00000); 
                        }
                        //Notification activation failure
                        else
                        {
                            // Any event other than activateSuccess counts as activation failure,
                            // with no retry.
                            this.currentState = ManagerState.idleActivateError;
                            //New Callback No.010
                            sendCallback(this.BOCError); 
                        }

                        break;
                    }

            }
            #endregion

            //Control subsequent actions
            doStateAction(this.currentState);
        }

        /// <summary>
        /// Run the callback registered when the status is changed
        /// </summary>
        /// <param name="code"></param>
        private void sendCallback(ErrorCode code)
        {
            // The callback may be null, so it is only invoked when set.
            if(OnRegisterFinished != null)
            {
                // The callback runs before doStateAction in setState. After a terminal callback
                // the new state is an idle or success state, which has no follow-up action.
                OnRegisterFinished(code);
            }
        }

        /// <summary>
        /// State action to be executed next
        /// </summary>
        /// <param name="state"></param>
        private void doStateAction(ManagerState state)
        {
            // Terminal and idle states fall through to default, so the flow stops there.
            switch (state)
            {
                //Broadcast.Online connect status acquisition process
                case ManagerState.connectStatusGetting:
                    // The returned Task is not awaited, so each step starts on its own, and an
                    // exception inside it is not seen by setState or the caller.
                    getConnectStatus();
                    break;
                //Passcode acquisition processing
                case ManagerState.pincodeGetting:
                    // Not awaited; getPinCode raises the next event itself.
                    getPinCode();
                    break;
                //Passcode delivery processing
                case ManagerState.pincodeSending:
                    // Not awaited; sendPinCode raises the next event itself.
                    sendPinCode();
                    break;
                //Passcode confirmation processing
                case ManagerState.pincodeChecking:
                    // Not awaited; the delay and poll run in the background.
                    checkPinStatus();
                    break;
                //Notification Notification Activation Process
                case ManagerState.activatingNotification:
                    // Not awaited; activateNotification raises the next event itself.
                    activateNotification();
                    break;
                //Other errors
				default:
					// Terminal, idle and stateNone states have no step to run.
					break;
            }
        }

        /// <summary>
        /// Check the BOC connect status acquisition result
        /// </summary>
        private void checkBocStatusResult(ErrorCode ret, int code)
        {
            // A device access error counts as a check failure, so it is retried under
            // pincodeCheckRetryCount.
            if (ret != ErrorCode.E00000)
            {
                //When response includes ErrorCode, BOC status check error and return error number to callback. 
                //# 603_BOC status check error, otherwise error
                BOCError = ret;
                // The method returns here so that the null info and code branches below are never
                // reached after a failed read.
                setState(ActionEvent.pincodeCheckFail);
                return;
            }

            // info is not null-checked before the branches below write to it.
            MachineInformation info = PrinterDataManager.GetMachineInformation(SerialNumber);

            //Judging from Broadcast.Online connect status
            if (code == 2)
            {
                //Registered

                //Store in printer information
                info.BocConnectStatus = 2;
                //Judgment success
                setState(ActionEvent.pincodeCheckSuccess);
            }
            else if (code == 0 || code == 1 || code == 11)
            {
                //Unregistered

                //Store in printer information
                info.BocConnectStatus = 1;
                //Decision error (unregistered device)
                setState(ActionEvent.pincodeCheckUnregistered);
            }
            else if (code == 3)
            {
                //Although not connected to Broadcast.Online, the print is only possible for print application status.
                //Print+Scan only!
                //# 006_ BOC state is only print app
                //New Callback No.006
                BOCError = getErrorCode(code);
                // Status 3 is stored but still counted as a check failure, so it is polled again
                // until the retries run out.
                info.BocConnectStatus = 3;
                setState(ActionEvent.pincodeCheckFail);
            }
            else
            {
                //# 003_BOC status check error (phase2) Other
                //Error while checking other status
                //New Callback No.003
                BOCError = getErrorCode(code);
                // Other codes keep the printer's stored status and are retried; getErrorCode picks
                // the code reported if retries are used up.
                setState(ActionEvent.pincodeCheckFail);
            }
        }
        /// <summary>
        /// Get the error code from the return code when getting the BOC connect status
        /// </summary>
        /// <param name="code">Return codes at the time of BOC status acquisition</param>
        /// <returns>ErrorCode</returns>
        private ErrorCode getErrorCode(int code)
        {
            // Codes 2, 0, 1 and 11 are handled before this is called, so only the other codes
            // reach this switch.
            switch (code)
            {
                // Error code for a status of -1.
                case -1:    // Check_Number_Error(-1)
                    {
                        return ErrorCode.E00015;
                    }
                // Statuses 3, 4 and 12 all give E00006.
                case 3:     // Check_Number_ InstallPassError(3)
                case 4:     // Check_Number_InstallOther(4)
                    {
                        return ErrorCode.E00006;
                    }
                // Statuses 9 and 10 share E00026.
                case 9:     // Check_Number_DisConnect(9) 
                case 10:    // Check_Number_NotCheck(10)
                    {
                        return ErrorCode.E00026;
                    }
                case 5:     // Check_Number_During_installation(5)
                    {
                        return ErrorCode.E00007;
                    }
                case 6:     // Check_Number_Online(6)
                    {
                        return ErrorCode.E00008;
                    }
                case 12:    // cloudprint Check_Number (12)
                    {
                        return ErrorCode.E00006;
                    }
                // Any status not listed, including future ones, gives E00009.
                default:
                    {
                        return ErrorCode.E00009;
                    }
            }
        }
    }
}
