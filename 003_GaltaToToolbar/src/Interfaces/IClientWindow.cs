/*
 * Contracts for launching a named client window and checking a component's license authorization.
 */
namespace GaltaTo.Toolbar.Interfaces;
public interface IClientWindow
{
    string WindowRootComponentName { get; }
    void LaunchClientApp();
}

public interface IComponentIsAuthorized
{
    string ComponentName { get; set; }
    bool ComponentIsAuthorized();
}
