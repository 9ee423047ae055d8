/*
 * Receives Android NSD discovery events and keeps services whose type begins with
 * DeviceData.GetServiceType() in a pending list. It resolves them one at a time through a single
 * shared ResolverListener. Each resolve result comes back through deviceResolved, which reports a
 * success to the callback and then starts the next pending entry. The list is locked whenever it
 * is read or changed, since NSD callbacks may arrive on other threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Net.Nsd;
using Android.Runtime;
using NordeRexSharedProject.Interfaces;
namespace NordeRex.LorveMex.Services
{
	public class DiscoveryListener : Java.Lang.Object, NsdManager.IDiscoveryListener
	{
		private readonly NsdManager mNsdManager;
		/// <summary>
		/// Set when ResolveService is called and cleared in deviceResolved. While it is set, only
		/// one resolve uses the shared listener.
		/// </summary>
		private bool isResolving = false;
		private bool isStopped = false;
		private readonly Action<NsdServiceInfo> onDeviceFound;
		private List<NsdServiceInfo> pendingResolvingDevices = new List<NsdServiceInfo>();
		private ResolverListener resolverListener;
		public DiscoveryListener(NsdManager manager, Action<NsdServiceInfo> callback)
		{
			mNsdManager = manager;
			this.onDeviceFound = callback;
			resolverListener = new ResolverListener(deviceResolved);
		}

		public void OnDiscoveryStarted(string serviceType)
		{
			isResolving = false;
			isStopped = false;
			pendingResolvingDevices.Clear();
		}

		public void OnDiscoveryStopped(string serviceType)
		{
			isStopped = true;
			pendingResolvingDevices.Clear();
		}
		private void startResolveServiceFromPendingList()
		{
			lock (pendingResolvingDevices)
			{
				// Returns early when nothing is pending or a resolve is still running. The next
				// entry is taken later, when deviceResolved calls back in.
				if (pendingResolvingDevices.Count == 0 || isResolving)
				{
					return;
				}
				isResolving = true;
				var item = pendingResolvingDevices.First();
				mNsdManager?.ResolveService(item, resolverListener);
				pendingResolvingDevices.Remove(item);
			}
		}
		public void OnServiceFound(NsdServiceInfo serviceInfo)
		{
			// Services of other types are ignored. A matching one is queued and resolved right
			// away if the resolver is idle.
			if (serviceInfo.ServiceType.StartsWith(DeviceData.GetServiceType()))
			{
				lock (pendingResolvingDevices)
				{
					pendingResolvingDevices.Add(serviceInfo);
				}
				startResolveServiceFromPendingList();
			}
		}

		public void OnServiceLost(NsdServiceInfo serviceInfo)
		{
			lock (pendingResolvingDevices)
			{
				// Only services still waiting are dropped. A service that is already being
				// resolved may still be reported.
				var matched = pendingResolvingDevices.Where(d => d.ServiceName == serviceInfo.ServiceName).ToList();
				matched.ForEach(d => pendingResolvingDevices.Remove(d));
			}
		}

		public void OnStartDiscoveryFailed(string serviceType, [GeneratedEnum] NsdFailure errorCode)
		{
			// When discovery fails to start, the listener is unregistered again.
			mNsdManager?.StopServiceDiscovery(this);
		}

		public void OnStopDiscoveryFailed(string serviceType, [GeneratedEnum] NsdFailure errorCode)
		{
		}
		private void deviceResolved(bool ret, NsdServiceInfo info)
		{
			// After a stop, late results are dropped and isResolving stays set until
			// OnDiscoveryStarted clears it.
			if (isStopped) { return; }
			if (ret)
			{
				onDeviceFound?.Invoke(info);
			}
			isResolving = false;
			startResolveServiceFromPendingList();
		}

	}


}
