/*
 * Entry point of the hardware wizard: it sets the default dialog icon, then runs a WizardView
 * dialog over a new HardwareWizardViewModel as the application's main form.
 */
using System;
using System.Windows.Forms;
using Garvanex.Views.Wizards;
using Garvanex.Wizards.Properties;
using Garvanex.Wizards.Wizards.HardwareWizard;

namespace Garvanex.Wizards
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            RunWizard();
        }

        /// <summary>Shows the hardware wizard, with its icon, until it closes.</summary>
        public static void RunWizard()
        {
            Application.EnableVisualStyles();
            UiGlobals.DefaultDialogIcon = Resources.hardware_wizard_256x256;
            // Application.Run returns when the form closes, and the using block then disposes it.
            using (var form = new WizardView { ViewModel = new HardwareWizardViewModel() }.CreateDialog())
                Application.Run(form);
        }
    }
}
