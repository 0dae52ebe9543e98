// Stand-in for Acr.UserDialogs: toasts, alerts, confirms, prompts and action sheets shown as lines on the stand-in phone's screen.
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Dialogs are only printed through Phone.Show and Phone.Ask, and every cancel token is
    /// ignored; the real library draws native dialogs that a token can dismiss.
    /// </summary>
    public enum InputType
    {
        Default,
        Email,
        Number
    }

    public class ToastConfig
    {
        public ToastConfig(string message) => Message = message;

        public string Message { get; set; }

        public Color MessageTextColor { get; set; }

        /// <summary>
        /// This stub ignores the duration here and the colour in SetBackgroundColor, while the real
        /// config keeps both.
        /// </summary>
        public ToastConfig SetDuration(int millis) => this;

        public ToastConfig SetBackgroundColor(Color color) => this;
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";
    }

    public class PromptConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string Text { get; set; }

        public InputType InputType { get; set; }

        public int? MaxLength { get; set; }

        public bool IsCancellable { get; set; } = true;

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }
    }

    public interface IUserDialogs
    {
        void Toast(ToastConfig config);

        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);

        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);

        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);

        void ShowLoading(string title = null);

        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new PhoneDialogs();

        class PhoneDialogs : IUserDialogs
        {
            public void Toast(ToastConfig config) => Phone.Show("toast: " + config.Message);

            public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
            {
                // This returns at once, unlike the real alert, which completes only when the user
                // dismisses it.
                Phone.Show("alert: " + title + " | " + message);
                return Task.CompletedTask;
            }

            public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
            {
                var answer = Phone.Ask("alert: " + config.Title + " | " + config.Message + " | " + config.OkText + " | " + config.CancelText);
                return Task.FromResult(answer == config.OkText);
            }

            public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
            {
                var answer = Phone.Ask("prompt: " + config.Title + " | " + config.Message);
                return Task.FromResult(new PromptResult(answer != null && answer != config.CancelText, answer));
            }

            public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
            {
                var answer = Phone.Ask("sheet: " + title + " | " + string.Join(" | ", buttons) + " | " + cancel);
                return Task.FromResult(answer);
            }

            /// <summary>
            /// This stub shows and hides nothing, while the real calls put up and remove a loading
            /// indicator.
            /// </summary>
            public void ShowLoading(string title = null) { }

            public void HideLoading() { }
        }
    }
}
