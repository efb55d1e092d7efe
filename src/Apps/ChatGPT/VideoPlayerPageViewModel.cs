/*
 * Holds the state for a player page: a session id, a ready flag, an input message and a translated
 * text, with each command body wrapped in a telemetry operation. The constructor publishes itself
 * through the static Instance, sets UseLocalDispather and builds the commands. LoadAsync runs
 * inside a busy scope, assigns a fresh GUID session id and sets IsReady. ResetCommand clears both
 * texts and then calls LoadAsync again. StopRespondingCommand cancels the token source when one is
 * set. SetupTranslatedText unwraps a JSON array holding one string into TranslatedText and
 * otherwise stores the raw message.
 */
using Microsoft.UI.Xaml;
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Windows.Storage;
using Microsoft.ExtendedExperiences.Abstractions.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using bosxixi.MSAAnalytics;
using bosxixi.ScorpioPlayer.Core;
using bosxixi.Toolkit14;
using bosxixi.Toolkit14.UIToolkit;

namespace WhisperUI.Apps.ChatGPT
{
    public class VideoPlayerPageViewModel : ViewModelBase
    {
        private bool chatInited;
        /// <summary>
        /// Static handle to the most recently constructed view model; each constructor call
        /// overwrites it.
        /// </summary>
        public static VideoPlayerPageViewModel Instance;
        public SimpleCommand ResetCommand;
        public SimpleCommand SendCommand;
        public SimpleCommand StopRespondingCommand;
        string myVar;
        public Func<XamlRoot> GetXamlRootCallback;
        private CancellationTokenSource CancellationTokenSource;

        readonly ICustomEvent customEvent;
        IHttpStartServer httpStartServer;

        public VideoPlayerPageViewModel(INavigation navigation,
                ICustomEvent customEvent,
                IWindowAccessor windowAccessor,
                IHttpStartServer httpStartServer
            )
        {
            Instance = this;
            this.Navigation = navigation;
            this.customEvent = customEvent;
            this.WindowAccessor = windowAccessor;
            this.httpStartServer = httpStartServer;

            UseLocalDispather = true;
            InitCommands();
        }

        public string TranslatedText { get; set; }

        object _item;
        bool _isResponding;
        bool _isReady;

        public string InputMessage
        {
            get { return myVar; }
            set { Set(nameof(InputMessage), ref myVar, value); }
        }

        public INavigation Navigation { get; }
        public IWindowAccessor WindowAccessor { get; }

        private void InitCommands()
        {
            ResetCommand = new SimpleCommand(async _ =>
            {
                using var __ = customEvent.StartOp("Llama2ChatPageViewModel_ResetCommand");
                try
                {
                    // TranslatedText is a plain auto-property with no notifying setter, so its
                    // change notice has to be raised by hand below.
                    TranslatedText = String.Empty;
                    InputMessage = string.Empty;
                    RaisePropertyChanged("InputMessage");
                    RaisePropertyChanged("TranslatedText");
                    // Reloading gives the page a new SessionID.
                    await LoadAsync();
                }
                finally
                {
                    // IsBusy is cleared even when LoadAsync throws; LoadAsync manages its own busy
                    // scope through MakeBusy.
                    IsBusy = false;
                }
            });

            StopRespondingCommand = new SimpleCommand(async _ =>
            {
                using var __ = customEvent.StartOp("Llama2ChatPageViewModel_StopRespondingCommand");
                try
                {
                    // The null-conditional call makes this a no-op when no token source has been
                    // assigned.
                    this.CancellationTokenSource?.Cancel();
                }
                finally
                {
                    IsBusy = false;
                }
            });

            SendCommand = new SimpleCommand(async _ =>
            {
                using var __ = customEvent.StartOp("Llama2ChatPageViewModel_SendCommand");
                try
                {

                }
                finally
                {
                    IsBusy = false;
                }
            });
        }


        /// <summary>
        /// Stores and returns the unwrapped string when finalMsg is a one-element JSON string
        /// array, else the raw message. For example, ["hola"] becomes hola, while ["a","b"] or
        /// plain text is stored unchanged.
        /// </summary>
        private string SetupTranslatedText(string finalMsg)
        {
            var translated = TryGetStringValue(finalMsg);
            if (translated.IsNotEmptyItems())
            {
                return TranslatedText = translated;
            }
            return TranslatedText = finalMsg;
        }

        private string TryGetStringValue(string strArr)
        {
            try
            {
                var arr = strArr.TryFromJSONObject<JArray>();
                // A failed parse yielding null, or an array with any count other than one, falls
                // through to the null result.
                if (arr != null && arr.Count == 1)
                {
                    var str = arr.First.Value<string>();
                    if (str.IsNotEmptyItems())
                    {
                        return str;
                    }
                }
            }
            catch (Exception err)
            {
                // Exceptions are reported to telemetry rather than rethrown, so the caller just
                // sees null and keeps the raw text.
                customEvent.TrackError(err);
            }
            return default;
        }

        /// <summary>
        /// Only nulls this view model's reference to the server; nothing else is called on it.
        /// </summary>
        public void RemoveHttpStartServer()
        {
            httpStartServer = null;
        }

        public object SelectedItem
        {
            get { return _item; }
            set { Set(ref _item, value); }
        }

        public bool IsResponding
        {
            get { return _isResponding; }
            set { Set(ref _isResponding, value); }
        }

        public bool IsReady
        {
            get { return _isReady; }
            set { Set(ref _isReady, value); }
        }

        public string SessionID { get; set; }

        public override async Task LoadAsync()
        {
            using (MakeBusy())
            {
                using var __ = customEvent.StartOp("VideoPlayerPageViewModel_LoadAsync");
                // Each load starts a new session id, so ResetCommand also starts a new session.
                this.SessionID = Guid.NewGuid().ToString();
                this.IsReady = true;
            }
        }
    }
}
