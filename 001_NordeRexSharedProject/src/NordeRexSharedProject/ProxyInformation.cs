/*
 * Holds proxy settings: a ProxyMode, address and port, plus user, password and domain for
 * credentials.
 */
using NordeRexSharedProject;

namespace NordeRexSharedProject
{
    public class ProxyInformation
    {
        public ProxyMode Mode { get; set; }

        public string Address { get; set; }

        public int Port { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }
    }
}
