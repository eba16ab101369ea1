/*
 * Kinds of license action the activation wizard can perform, numbered 0 to 8 without gaps.
 */
namespace Garvanex.Wizards.ActivationWizard {
    public enum ActivationType {
        ActivateOnline = 0,
        ActivateOffline = 1,
        RequestFreeFullHd = 2,
        RequestEvaluation = 3,
        RequestTrial = 4,
        UpgradeOnline = 5,
        UpgradeOffline = 6,
        Deactivate = 7,
        Remove = 8,
    }
}
