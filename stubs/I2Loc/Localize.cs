// Stand-in for I2 Localization's Localize component: holds a term and writes its translation, parameters applied, into the Text on its object.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField] string mTerm = "";

        public string Term
        {
            get => mTerm;
            set => SetTerm(value);
        }

        public void SetTerm(string primary)
        {
            mTerm = primary ?? "";
            OnLocalize(true);
        }

        void OnEnable() => OnLocalize();

        // One language and nothing cached: the text is rebuilt on every call, forced or not.
        public void OnLocalize(bool Force = false)
        {
            if (!enabled || gameObject == null || !gameObject.activeInHierarchy || string.IsNullOrEmpty(mTerm))
            {
                return;
            }
            Text label = GetComponent<Text>();
            if (label == null)
            {
                return;
            }
            string translation = LocalizationManager.Translate(mTerm) ?? mTerm;
            LocalizationParamsManager[] locals = GetComponents<LocalizationParamsManager>();
            label.text = LocalizationManager.ApplyParams(translation, paramName =>
            {
                foreach (LocalizationParamsManager local in locals)
                {
                    string value = local.GetParameterValue(paramName);
                    if (value != null)
                    {
                        return value;
                    }
                }
                return null;
            });
        }
    }
}
