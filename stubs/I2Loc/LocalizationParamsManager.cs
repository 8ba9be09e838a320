// Stand-in for I2 Localization's LocalizationParamsManager: named parameter values for the Localize on the same object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// Only the Localize components on this object get these parameters; this stub lacks the real
    /// class's _IsGlobalManager option, which serves every Localize.
    /// </summary>
    public class LocalizationParamsManager : MonoBehaviour
    {
        [Serializable]
        public struct ParamValue
        {
            public string Name;
            public string Value;
        }

        public List<ParamValue> _Params = new List<ParamValue>();

        public void SetParameterValue(string name, string value, bool localize = true)
        {
            var param = new ParamValue { Name = name, Value = value };
            int index = _Params.FindIndex(p => p.Name == name);
            if (index >= 0)
            {
                _Params[index] = param;
            }
            else
            {
                _Params.Add(param);
            }
            if (localize)
            {
                OnLocalize();
            }
        }

        internal string GetParameterValue(string name)
        {
            foreach (ParamValue p in _Params)
            {
                if (p.Name == name)
                {
                    return p.Value;
                }
            }
            return null;
        }

        public void OnLocalize()
        {
            foreach (Localize localize in GetComponents<Localize>())
            {
                localize.OnLocalize(true);
            }
        }
    }
}
