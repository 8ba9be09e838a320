// Stand-in for Unity Analytics (UnityEngine.Analytics): CustomEvent keeps each event and prints it to standard error; nothing is sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        InvalidData
    }

    public static class Analytics
    {
        /// <summary>Stand-in only: every custom event accepted, in order, with a copy of its data.</summary>
        public static readonly List<(string name, Dictionary<string, object> data)> SentEvents = new List<(string, Dictionary<string, object>)>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName))
            {
                return AnalyticsResult.InvalidData;
            }
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            SentEvents.Add((customEventName, data));
            Console.Error.WriteLine("Analytics: " + customEventName + " {" + string.Join(", ", data.Select(p => p.Key + ": " + Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture))) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
