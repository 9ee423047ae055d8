/*
 * Turns the two NSD resolve callbacks into one delegate call with a success flag. It passes the
 * resolved info on success and the failing info on failure, and the NSD error code is discarded.
 */
using System;
using Android.Net.Nsd;
using Android.Runtime;
using Java.Lang;
namespace NordeRex.LorveMex.Services
{
	class ResolverListener : Java.Lang.Object, NsdManager.IResolveListener
	{
		private readonly Action<bool, NsdServiceInfo> onDeviceResolved;
		public ResolverListener(Action<bool, NsdServiceInfo> callback)
		{
			this.onDeviceResolved = callback;
		}
		public void OnResolveFailed(NsdServiceInfo serviceInfo, [GeneratedEnum] NsdFailure errorCode)
		{
			onDeviceResolved(false, serviceInfo);
		}
		public void OnServiceResolved(NsdServiceInfo serviceInfo)
		{
			onDeviceResolved(true, serviceInfo);
		}
	}
}
