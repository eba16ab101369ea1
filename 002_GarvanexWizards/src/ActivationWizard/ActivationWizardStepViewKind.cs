/*
 * Maps each step of the activation wizard to the view type that shows it, through a View attribute
 * on every member. Values are explicit and run from 0 to 21 without gaps, so renumbering a member
 * also changes any value already stored or compared elsewhere.
 */
using Garvanex.Infrastructure.Bindings;
using Garvanex.Wizards.ActivationWizard.Views;

namespace Garvanex.Wizards.ActivationWizard {
    public enum ActivationWizardStepViewKind {
        [View(typeof(StartActivationView))]
        StartActivation = 0,

        [View(typeof(ActivateOnlineEditView))]
        ActivateOnlineEdit = 1,

        [View(typeof(ActivateOnlineActivatingView))]
        ActivateOnlineActivating = 2,

        [View(typeof(ActivateOnlineFailedView))]
        ActivateOnlineFailed = 3,

        [View(typeof(ActivateOfflineEditView))]
        ActivateOfflineEdit = 4,

        [View(typeof(ActivateOfflineActivatingView))]
        ActivateOfflineActivating = 5,

        [View(typeof(ActivateOfflineFailedView))]
        ActivateOfflineFailed = 6,

        [View(typeof(RequestFreeFulllHdEditView))]
        RequestFreeFullHdEdit = 7,

        /// <summary>
        /// This step's view type has no View suffix, unlike the others, but the attribute still
        /// names it directly.
        /// </summary>
        [View(typeof(RequestFreeFulllHdActivating))]
        RequestFreeFullHdActivating = 8,

        [View(typeof(RequestFreeFulllHdFailedView))]
        RequestFreeFullHdFailed = 9,

        [View(typeof(RequestEvaluationView))]
        RequestEvaluation = 10,

        [View(typeof(LicenseActivatedView))]
        LicenseActivated = 11,

        /// <summary>
        /// The deactivate-online steps point at RemoveOnline view types, so the member names and
        /// view names differ; search by view type when tracing a screen.
        /// </summary>
        [View(typeof(RemoveOnlineView))]
        DeactivateOnline = 12,

        [View(typeof(RemoveOnlineRemovingView))]
        DeactivateOnlineDeactivating = 13,

        [View(typeof(RemoveOnlineFailedView))]
        DeactivateOnlineFailed = 14,

        [View(typeof(RemoveOnlineRemovedView))]
        DeactivateOnlineDeactivated = 15,

        [View(typeof(RemoveOfflineView))]
        RemoveOffline = 16,

        [View(typeof(RemoveOfflineRemovingView))]
        RemoveOfflineRemoving = 17,

        [View(typeof(RemoveOfflineFailedView))]
        RemoveOfflineFailed = 18,

        [View(typeof(RemoveOfflineRemovedView))]
        RemoveOfflineRemoved = 19,

        [View(typeof(ManageLicenseView))]
        ManageLicense = 20,

        [View(typeof(UpgradeOnlineView))]
        UpgradeOnline = 21
    }
}
