/*
 * Contract for app-level actions: reading the version code, title and IP address, and exiting.
 */
namespace JalreRex.Interfaces
{
    public interface IAppControl
    {
        double GetVersionCode();

        void Exit();

        string GetTitle();

        string GetIpAddress();
    }
}
