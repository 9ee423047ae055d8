// Stand-in for the phone's Android.Net, Android.Net.Wifi and Android.Net.Nsd: a validated Wi-Fi network that a
// host or test can switch off, the multicast lock, DNS-SD discovery (this machine has no service to find), and Uri.
using System;
using Android.Runtime;

namespace Android.Net
{
    public enum ConnectivityType
    {
        Wifi = 1,
        Dummy = 8,
    }

    public enum NetCapability
    {
        Internet = 12,
        Validated = 16,
    }

    public enum TransportType
    {
        Wifi = 1,
    }

    public class Network : Java.Lang.Object
    {
    }

    /// <summary>
    /// A Uri as given, unchecked; the scheme is what comes before the first colon.
    /// </summary>
    public class Uri : Java.Lang.Object
    {
        readonly string mText;

        Uri(string text)
        {
            mText = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
        }

        public string Scheme
        {
            get
            {
                int colon = mText.IndexOf(':');
                int other = mText.IndexOfAny(new[] { '/', '?', '#' });
                return colon > 0 && (other < 0 || colon < other) ? mText.Substring(0, colon) : null;
            }
        }

        public override string ToString()
        {
            return mText;
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsAvailable { get; internal set; }
        public bool IsConnected { get; internal set; }
        public ConnectivityType Type { get; internal set; }
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
        public bool HasCapability(NetCapability capability)
        {
            // Always reports Internet and Validated and no other capability, whatever the network,
            // unlike Android, where the answer depends on the network.
            return capability == NetCapability.Internet || capability == NetCapability.Validated;
        }

        public bool HasTransport(TransportType transport)
        {
            return transport == TransportType.Wifi;
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>
        /// Whether the phone is on its Wi-Fi network; a host or test turns it off and on.
        /// </summary>
        public static bool WifiConnected { get; set; } = true;

        static readonly Network WifiNetwork = new Network();

        public Network ActiveNetwork
        {
            get { return WifiConnected ? WifiNetwork : null; }
        }

        public NetworkInfo ActiveNetworkInfo
        {
            get { return WifiConnected ? new NetworkInfo { IsAvailable = true, IsConnected = true, Type = ConnectivityType.Wifi } : null; }
        }

        public NetworkCapabilities GetNetworkCapabilities(Network network)
        {
            return network == WifiNetwork && WifiConnected ? new NetworkCapabilities() : null;
        }
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        public MulticastLock CreateMulticastLock(string tag)
        {
            return new MulticastLock();
        }

        public class MulticastLock : Java.Lang.Object
        {
            bool mReferenceCounted = true;
            int mCount;

            public void SetReferenceCounted(bool value)
            {
                mReferenceCounted = value;
            }

            public void Acquire()
            {
                // Only counts here; unlike Android, holding the lock does not make Wi-Fi take
                // multicast packets.
                mCount = mReferenceCounted ? mCount + 1 : 1;
            }

            public void Release()
            {
                if (mCount == 0)
                {
                    throw new InvalidOperationException("MulticastLock under-locked");
                }
                mCount = mReferenceCounted ? mCount - 1 : 0;
            }
        }
    }
}

namespace Android.Net.Nsd
{
    public enum NsdProtocol
    {
        DnsSd = 1,
    }

    public enum NsdFailure
    {
        InternalError = 0,
    }

    public class NsdServiceInfo : Java.Lang.Object
    {
        public string ServiceName { get; }
        public string ServiceType { get; }
        public Java.Net.InetAddress Host { get; }
        public System.Collections.Generic.IDictionary<string, byte[]> Attributes { get; } = new System.Collections.Generic.Dictionary<string, byte[]>();
    }

    /// <summary>
    /// DNS-SD discovery. This machine announces no service, so a discovery starts and finds nothing.
    /// </summary>
    public class NsdManager : Java.Lang.Object
    {
        readonly System.Collections.Generic.List<IDiscoveryListener> mActive = new System.Collections.Generic.List<IDiscoveryListener>();

        public interface IDiscoveryListener : IDisposable
        {
            void OnDiscoveryStarted(string serviceType);
            void OnDiscoveryStopped(string serviceType);
            void OnServiceFound(NsdServiceInfo serviceInfo);
            void OnServiceLost(NsdServiceInfo serviceInfo);
            void OnStartDiscoveryFailed(string serviceType, [GeneratedEnum] NsdFailure errorCode);
            void OnStopDiscoveryFailed(string serviceType, [GeneratedEnum] NsdFailure errorCode);
        }

        public interface IResolveListener : IDisposable
        {
            void OnResolveFailed(NsdServiceInfo serviceInfo, [GeneratedEnum] NsdFailure errorCode);
            void OnServiceResolved(NsdServiceInfo serviceInfo);
        }

        public void DiscoverServices(string serviceType, NsdProtocol protocol, IDiscoveryListener listener)
        {
            lock (mActive)
            {
                if (mActive.Contains(listener))
                {
                    throw new ArgumentException("listener already in use");
                }
                mActive.Add(listener);
            }
            // The started callback runs at once on the caller's thread, unlike Android, which
            // calls it later; OnServiceFound is never called here.
            listener.OnDiscoveryStarted(serviceType);
        }

        public void StopServiceDiscovery(IDiscoveryListener listener)
        {
            lock (mActive)
            {
                if (!mActive.Remove(listener))
                {
                    throw new ArgumentException("listener not registered");
                }
            }
            // Android passes the service type here; this stub passes null.
            listener.OnDiscoveryStopped(null);
        }

        public void ResolveService(NsdServiceInfo serviceInfo, IResolveListener listener)
        {
            if (serviceInfo.Host == null)
            {
                // Host has no setter, so it stays null and every resolve fails at once, unlike
                // Android, which resolves over the network.
                listener.OnResolveFailed(serviceInfo, NsdFailure.InternalError);
            }
            else
            {
                listener.OnServiceResolved(serviceInfo);
            }
        }
    }
}
