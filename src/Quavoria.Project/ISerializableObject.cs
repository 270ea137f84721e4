namespace Quavoria.Project
{
    /// <summary>
    /// An object that ObjectSerializer stores and loads under its instance name.
    /// </summary>
    public interface ISerializableObject
    {
        string InstanceName { get; set; }
    }
}
