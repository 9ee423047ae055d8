#if  __IOS__
using SystemConfiguration;
#endif
namespace NordeRexSharedProject.Interfaces
{
	public interface INetworkReachability
	{
		bool IsWLANAvailable();
		bool IsNetworkAvailable();
	}
}
