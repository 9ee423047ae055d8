/*
 * Reports whether the device has a usable network connection and whether it runs over Wi-Fi,
 * through a lazily created shared instance that queries Android's connectivity service. Both
 * public checks call one private probe that returns a connected flag paired with a connection
 * type. The probe branches on SDK level, reading the active network info up to Android 5.1 and
 * network capabilities after that. With no context set, the probe reports disconnected.
 */
using System;

using NordeRexSharedProject.Interfaces;
using Android.Content;

namespace NordeRex.LorveMex
{
    class NetworkReachabilityService : INetworkReachability
    {
        private static NetworkReachabilityService instance;
        private Context currentContext;

        public static NetworkReachabilityService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NetworkReachabilityService();

                    // Binds to the application context so the instance works without a caller
                    // supplying one; setContext can replace it later.
                    instance.setContext(Android.App.Application.Context);
                }
                return instance;
            }
        }

        private NetworkReachabilityService()
        {
        }

        public void setContext(Context context)
        {
            currentContext = context;
        }

        private Tuple<bool, Android.Net.ConnectivityType> InnerIsNetworkAvailable()
        {
            var connected = false;
            // Dummy stays as the result whenever nothing is connected, and on newer SDKs also for
            // a connected non-Wi-Fi network, so the type means little without the flag.
            Android.Net.ConnectivityType connectionType = Android.Net.ConnectivityType.Dummy;
            if (currentContext != null)
            {
                var cm = (Android.Net.ConnectivityManager)currentContext.GetSystemService(Context.ConnectivityService);

                // LollipopMr1 is API 22; the ActiveNetwork path below needs API 23 or later.
                if (Android.OS.Build.VERSION.SdkInt <= Android.OS.BuildVersionCodes.LollipopMr1)
                {
                    Android.Net.NetworkInfo ni = cm.ActiveNetworkInfo;
                    if (ni != null && ni.IsAvailable && ni.IsConnected)
                    {
                        connected = true;
                        connectionType = ni.Type;
                    }
                }
                else
                {
                    var activeNetwork = cm.ActiveNetwork;
                    if (activeNetwork != null)
                    {
                        var networkCapabilities = cm.GetNetworkCapabilities(activeNetwork);
                        // Validated requires that the system confirmed real internet access, so a
                        // captive portal or dead Wi-Fi counts as disconnected. A network lost since
                        // has no capabilities and counts as disconnected too.
                        connected = networkCapabilities?.HasCapability(Android.Net.NetCapability.Internet) == true &&
                                    networkCapabilities.HasCapability(Android.Net.NetCapability.Validated);

                        // Only Wi-Fi is mapped here, so cellular or Ethernet keep Dummy.
                        if (networkCapabilities?.HasTransport(Android.Net.TransportType.Wifi) == true)
                        {
                            connectionType = Android.Net.ConnectivityType.Wifi;
                        }
                    }
                }
            }
            return new Tuple<bool, Android.Net.ConnectivityType>(connected, connectionType);
        }

        public bool IsNetworkAvailable()
        {
            return InnerIsNetworkAvailable().Item1;
        }

        public bool IsWLANAvailable()
        {
            var data = InnerIsNetworkAvailable();
            // Example on API 24: validated Wi-Fi gives (true, Wifi) and returns true, while
            // cellular gives (true, Dummy) and returns false.
            return data.Item1 && data.Item2 == Android.Net.ConnectivityType.Wifi;        
        }
    }
}
