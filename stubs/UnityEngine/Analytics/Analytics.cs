// Stand-in for Unity Analytics (UnityEngine.Analytics): custom events are logged through Debug.Log instead of being sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Outcome of an analytics call.
    /// </summary>
    public enum AnalyticsResult
    {
        Ok
    }

    /// <summary>
    /// The analytics service: each custom event is logged with its parameters.
    /// </summary>
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string parameters = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
            Debug.Log("[Analytics] " + customEventName + " {" + parameters + "}");
            return AnalyticsResult.Ok;
        }
    }
}
