namespace Privobex.BuildMaster.Extensibility.Actions
{
    /// <summary>
    /// The base class of every action.  Its properties marked with <see cref="PersistentAttribute"/>
    /// are its persistent properties.
    /// </summary>
    public abstract class ActionBase
    {
    }
}
