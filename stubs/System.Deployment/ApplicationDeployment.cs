// Stand-in for System.Deployment.Application.ApplicationDeployment (ClickOnce), which Mono lacks.
// Only the members the library calls; this machine is never network-deployed.
using System;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidOperationException("Application is not network-deployed"); }
        }

        public string DataDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
