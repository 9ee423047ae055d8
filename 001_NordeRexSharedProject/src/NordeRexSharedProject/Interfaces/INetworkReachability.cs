#if  __IOS__
#endif
namespace NordeRexSharedProject.Interfaces
{
	public interface INetworkReachability
	{
		bool IsWLANAvailable();
		bool IsNetworkAvailable();
	}
}
