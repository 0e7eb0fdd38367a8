namespace Windroplr
{
    /// <summary>
    /// Told by UpdateChecker when the service offers a newer version.
    /// </summary>
    public interface IApplicationUpdateEventListener
    {
        void UpdateAvailable(string version);
    }
}
