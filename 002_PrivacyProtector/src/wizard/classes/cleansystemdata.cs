/*
 * Data object for the system-clean wizard; it adds no state, ignores the constructor's registry
 * prefix, Check returns true, and both default-value methods do nothing.
 */
using System.ComponentModel;
using PrivacyProtector.Interop.classes;
using Common.Logging;
using Common.Logging.Classes;

namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class CleanSystemData : WizardBaseData
    {

        public CleanSystemData(string sRegistryPrefix)
        {
        }
        public bool Check()
        {

            return true;
        }

        public void InitDefaultValues()
        {
        }

        public void StoreDefaultValues()
        {
        }
    }
}
