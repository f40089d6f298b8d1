// Stand-in for the Facebook SDK.
using System;
using System.Collections.Generic;
using UnityEngine;

// The SDK's sample menus are internal; the tests drive them as the engine would.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }
    public interface IShareResult : IResult { }
    public interface IPayResult : IResult { }
    public interface IAppLinkResult : IResult { }
    public interface IAccessTokenRefreshResult : IResult { }

    /// <summary>A request's answer: it holds what was asked (as its raw JSON) and, unless refused or cancelled, no error.</summary>
    internal sealed class ResultBase : IShareResult, IPayResult, IAppLinkResult, IAccessTokenRefreshResult
    {
        public string Error { get; }
        public bool Cancelled { get; }
        public string RawResult { get; }

        internal ResultBase(IDictionary<string, object> asked, string error = null, bool cancelled = false)
        {
            RawResult = Facebook.MiniJSON.Json.Serialize(asked);
            Error = error;
            Cancelled = cancelled;
        }

        public override string ToString() => "Error: " + Error + ", RawResult: " + RawResult;
    }

    /// <summary>
    /// Nothing reaches a network: every request is recorded in <see cref="requests"/> and answered at
    /// once with a result that holds what was asked and no error. A Canvas payment answers unpaid.
    /// </summary>
    public static class FB
    {
        /// <summary>Every request, in order: the method's name and what was asked (stand-in's own).</summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> requests =
            new List<KeyValuePair<string, IDictionary<string, object>>>();

        static FB() { Engine.OnReset += Reset; }

        public static bool IsInitialized { get; private set; }
        /// <summary>The app id from the SDK's settings (a test may set it).</summary>
        public static string AppId { get; set; } = string.Empty;
        /// <summary>How a share answers (stand-in's own; set by a test): cancelled by the user, or
        /// refused with this error. By default it is posted.</summary>
        public static bool shareCancelled;
        public static string shareError;

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            Record("Init", new Dictionary<string, object>());
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp() => Record("ActivateApp", new Dictionary<string, object>());

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "",
            Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            IDictionary<string, object> asked = Record("ShareLink", new Dictionary<string, object> {
                { "contentURL", contentURL?.ToString() }, { "contentTitle", contentTitle },
                { "contentDescription", contentDescription }, { "photoURL", photoURL?.ToString() } });
            if (callback != null) callback(new ResultBase(asked, shareError, shareCancelled));
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Record("LogAppEvent", new Dictionary<string, object> {
                { "logEvent", logEvent }, { "valueToSum", valueToSum }, { "parameters", parameters } });
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            IDictionary<string, object> asked = Record("GetAppLink", new Dictionary<string, object>());
            if (callback != null) callback(new ResultBase(asked));
        }

        private static IDictionary<string, object> Record(string method, IDictionary<string, object> asked)
        {
            requests.Add(new KeyValuePair<string, IDictionary<string, object>>(method, asked));
            return asked;
        }

        /// <summary>Back to the defaults: not initialised, nothing recorded, shares posted.</summary>
        public static void Reset()
        {
            requests.Clear();
            IsInitialized = false;
            AppId = string.Empty;
            shareCancelled = false;
            shareError = null;
        }

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                IDictionary<string, object> asked = Record("RefreshCurrentAccessToken", new Dictionary<string, object>());
                if (callback != null) callback(new ResultBase(asked));
            }

            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback = null)
            {
                IDictionary<string, object> asked = Record("FetchDeferredAppLinkData", new Dictionary<string, object>());
                if (callback != null) callback(new ResultBase(asked));
            }
        }

        public static class Canvas
        {
            /// <summary>A payment: recorded and answered unpaid (payment declined); nothing is charged.</summary>
            public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null,
                int? quantityMax = null, string requestId = null, string pricepointId = null, string testCurrency = null,
                FacebookDelegate<IPayResult> callback = null)
            {
                IDictionary<string, object> asked = Record("Pay", new Dictionary<string, object> {
                    { "product", product }, { "action", action }, { "quantity", quantity },
                    { "quantityMin", quantityMin }, { "quantityMax", quantityMax }, { "requestId", requestId },
                    { "pricepointId", pricepointId }, { "testCurrency", testCurrency } });
                if (callback != null) callback(new ResultBase(asked, "Payment declined"));
            }
        }
    }
}

namespace Facebook.Unity.Example
{
    /// <summary>Whether the app runs on a phone, where the mobile-only calls exist.</summary>
    internal static class Constants
    {
        public static bool IsMobile =>
            Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
    }

    /// <summary>The sample's log, newest line first.</summary>
    internal static class LogView
    {
        public static readonly List<string> events = new List<string>();

        static LogView() { Engine.OnReset += events.Clear; }

        public static void AddLog(string log) => events.Insert(0, log);
    }

    /// <summary>
    /// The sample menus' base: OnGUI lays out the menu through GetGui; HandleResult shows a result
    /// in Status and LastResponse and adds it to the log.
    /// </summary>
    internal abstract class MenuBase : MonoBehaviour
    {
        public string Status { get; set; } = "Ready";
        public string LastResponse { get; set; } = string.Empty;

        protected abstract void GetGui();

        protected void OnGUI() => GetGui();

        protected bool Button(string label) => GUILayout.Button(label);

        protected void LabelAndTextField(string label, ref string text)
        {
            GUILayout.Label(label);
            text = GUILayout.TextField(text);
        }

        protected void HandleResult(IResult result)
        {
            if (result == null)
            {
                LastResponse = "Null Response";
                LogView.AddLog(LastResponse);
                return;
            }
            if (!string.IsNullOrEmpty(result.Error))
            {
                Status = "Error";
                LastResponse = "Error Response: " + result.Error;
            }
            else if (result.Cancelled)
            {
                Status = "Cancelled";
                LastResponse = "Cancelled Response: " + result.RawResult;
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                Status = "Success";
                LastResponse = "Success Response: " + result.RawResult;
            }
            else
            {
                LastResponse = "Empty Response";
            }
            LogView.AddLog(result.ToString());
        }
    }
}

namespace Facebook.MiniJSON
{
    /// <summary>Writes values as JSON text (through System.Text.Json).</summary>
    public static class Json
    {
        public static string Serialize(object obj) => System.Text.Json.JsonSerializer.Serialize(obj);
    }
}
