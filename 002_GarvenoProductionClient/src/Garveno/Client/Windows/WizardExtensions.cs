/*
 * Looks up a wizard's step by Id with List.Find, returning the first match or null when none
 * matches.
 */
using System.Windows;

namespace Garveno.Client.Windows
{
    public static class WizardExtensions
    {
        /// <summary>获取指定ID的步骤</summary>
        /// <param name="wizard"></param>
        /// <param name="id"></param>
        public static WizardStep GetStep(this WizardWindow wizard, string id) => wizard.Steps.Find(r => r.Id == id);
    }
}
