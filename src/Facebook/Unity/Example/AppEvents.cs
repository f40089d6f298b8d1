/*
 * Example menu that logs the standard achievement-unlocked app event with a description parameter
 * and then adds a log line naming the app id whose analytics should show it.
 */
namespace Facebook.Unity.Example
{
    using System.Collections.Generic;
    using UnityEngine;

    internal class AppEvents : MenuBase
    {
        protected override void GetGui()
        {
            if (this.Button("Log FB App Event"))
            {
                this.Status = "Logged FB.AppEvent";
                string eventName = "fb_mobile_achievement_unlocked";
                // Null means no numeric value is attached to the event.
                float? valueToSum = null;
                var parameters = new Dictionary<string, object>();
                parameters.Add("fb_description", "Clicked 'Log AppEvent' button");
                FB.LogAppEvent(eventName, valueToSum, parameters);
                LogView.AddLog("You may see results showing up at https://www.facebook.com/analytics/" + FB.AppId);

            }
        }
    }
}
