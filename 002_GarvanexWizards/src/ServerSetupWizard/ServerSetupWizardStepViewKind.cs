/*
 * Steps of the server setup wizard, numbered 0 to 3 in declaration order.
 */
namespace Garvanex.Wizards.ServerSetupWizard {
    public enum ServerSetupWizardStepViewKind {
        ServerSetup = 0,
        ServerSetupCompleting,
        SererSetupCompleted,
        ServerSetupFailed
    }
}
