namespace Privobex.BuildMaster.Extensibility.Actions.RemoteCommandExecution
{
    /// <summary>
    /// Executes an action, running the commands of a remote action on the agent of its server.
    /// </summary>
    public class RemoteActionExecuter : RemoteActionExecuterBase
    {
        /// <summary>
        /// Actions that are not RemoteActionBase are accepted too; they run with no remote wiring.
        /// </summary>
        public RemoteActionExecuter(ActionBase action)
            : base(action)
        {
        }
    }
}
