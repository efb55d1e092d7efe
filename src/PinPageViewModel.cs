/*
 * View model for the pin page that holds the injected event service and web view hub, and on load
 * records a start marker named after its load method.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Navigation;
using bosxixi.Toolkit14;

namespace WhisperUI
{
    public class PinPageViewModel : ViewModelBase
    {
        string lastext;
        private readonly IWebView2Hub webView2Hub;
        
        public PinPageViewModel(ICustomEvent customEvent, IWebView2Hub webView2Hub)
        {
            UseLocalDispather = true;
            CustomEvent = customEvent;
            this.webView2Hub = webView2Hub;
        }
        public ICustomEvent CustomEvent { get; }
        public Action Callback { get; set; }
        public  IWebView2Hub WebView2Hub => webView2Hub;
         
        public override async Task LoadAsync()
        {
            // Nothing is awaited here, so the returned task completes as soon as StartOp returns.
            CustomEvent.StartOp("PinPageViewModel_LoadAsync");
        }
    }
}
