// Stand-in for the absent host platform: the host's embedded browser (a CEF browser in the real
// client) and the part of the CefSharp API the module calls on it. The stand-in hosts WPF's own
// WebBrowser control: it navigates, runs scripts and exposes one registered script object.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace CefSharp
{
    public class BindingOptions
    {
        public bool CamelCaseJavascriptNames { get; set; } = true;
    }

    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null);
        void UnRegisterAll();
    }

    public interface IWebBrowser
    {
        bool IsBrowserInitialized { get; }
        IJavascriptObjectRepository JavascriptObjectRepository { get; }
        void ExecuteScript(string script);
    }

    public static class WebBrowserExtensions
    {
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script) => browser.ExecuteScript(script);
    }
}

namespace Hevo.Sdk.WebIntegration
{
    using CefSharp;

    /// <summary>An embedded browser element that navigates to a page and talks to its scripts.</summary>
    public class CefWinformBrowser : ContentControl, IWebBrowser, IJavascriptObjectRepository
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();
        private WebBrowser _browser;

        public CefWinformBrowser()
        {
            try
            {
                _browser = new WebBrowser();
                _browser.LoadCompleted += (s, e) => IsBrowserInitialized = true;
                Content = _browser;
            }
            catch (Exception ex) when (ex is PlatformNotSupportedException || ex is TypeLoadException || ex is System.Runtime.InteropServices.COMException)
            {
                _browser = null;
            }
        }

        /// <summary>The page shown; setting it navigates there.</summary>
        public string Url
        {
            get => _url;
            set => nagevite(value);
        }

        private string _url;

        public IWebBrowser webBrowser => this;

        public bool IsBrowserInitialized { get; private set; }

        public IJavascriptObjectRepository JavascriptObjectRepository => this;

        public void nagevite(string url)
        {
            _url = url;
            if (_browser != null && Uri.TryCreate(url, UriKind.Absolute, out var uri)) _browser.Navigate(uri);
        }

        public void ExecuteScript(string script)
        {
            if (_browser == null || !IsBrowserInitialized) return;
            _browser.Dispatcher.InvokeAsync(() => _browser.InvokeScript("eval", script));
        }

        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            _objects[name] = objectToBind;
            if (_browser != null) _browser.ObjectForScripting = objectToBind;
        }

        public void UnRegisterAll()
        {
            _objects.Clear();
            if (_browser != null) _browser.ObjectForScripting = null;
        }

        /// <summary>Releases the browser when its window closes.</summary>
        public void CefDisposed()
        {
            UnRegisterAll();
            _browser?.Dispose();
            _browser = null;
            Content = null;
            IsBrowserInitialized = false;
        }
    }
}

namespace Privotec.Sdk.WebIntegration
{
    public class CefWinformBrowser : Hevo.Sdk.WebIntegration.CefWinformBrowser { }
}
