/*
 * Sends one custom analytics event on start with integer, float and string fields; the loop runs
 * once with i = 0, giving 1, 15.5 and "ss0".
 */
using System.Collections.Generic;
using UnityEngine.Analytics;
using UnityEngine;

public class AnalyticsTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < 1; i++)
        {
            Analytics.CustomEvent("TestEvent2", new Dictionary<string, object>
            {
                { "Integer", 1 + i },
                { "Float", 15.5f + i },
                { "String", "ss" +  i.ToString()}
            });
        }
    }
}
