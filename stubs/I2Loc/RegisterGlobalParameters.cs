// Stand-in for I2 Localization's RegisterGlobalParameters: while enabled, answers parameters for every Localize.
using UnityEngine;

namespace I2.Loc
{
    public class RegisterGlobalParameters : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
            if (!LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }
        }

        protected virtual void OnDisable() => LocalizationManager.ParamManagers.Remove(this);

        // null means "not mine": the next provider is asked.
        public virtual string GetParameterValue(string ParamName) => null;
    }
}
