/*
 * Concrete executer built from a PackagedRemoteAction that adds nothing to
 * RemoteCommandExecuterBase; RemoteCommandManager creates one per received command.
 */
using Privobex.BuildMaster;
using Privobex.BuildMaster.Diagnostics;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web;

namespace Privobex.BuildMaster.Extensibility.Actions.RemoteCommandExecution
{ 
    public class RemoteCommandExecuter : RemoteCommandExecuterBase
    {
        public RemoteCommandExecuter(PackagedRemoteAction package)
            : base(package)
        {
        }
    }
}
