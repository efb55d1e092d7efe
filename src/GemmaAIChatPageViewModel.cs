/*
 * View model for the Gemma chat page; it stores the navigation and event objects it is given and
 * turns on the local dispatcher flag.
 */
using bosxixi.Toolkit14;

namespace WhisperUI
{
    public class GemmaAIChatPageViewModel:ViewModelBase
    {
        readonly ICustomEvent customEvent;
        public INavigation Navigation { get; }
        
        public GemmaAIChatPageViewModel(INavigation navigation, ICustomEvent customEvent)
        {
            Navigation = navigation;
            this.customEvent = customEvent;
            UseLocalDispather = true;
        }
    }
}
