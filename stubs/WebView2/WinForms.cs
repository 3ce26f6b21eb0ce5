// Stand-in for the WebView2 WinForms control (Microsoft.Web.WebView2.WinForms): it hosts the
// stand-in CoreWebView2 (Core.cs) and shows the loaded page's text, read-only, with a button to go
// on past a certificate warning.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private readonly TextBox pageText = new TextBox { Multiline = true, AutoSize = false, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly Button goOn = new Button { Dock = DockStyle.Bottom, Text = "Continue (unsafe)", Visible = false };
        private Action goOnAction;

        public WebView2()
        {
            Controls.Add(pageText);
            Controls.Add(goOn);
            goOn.Click += (sender, e) => goOnAction?.Invoke();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            pageText.Size = new System.Drawing.Size(ClientSize.Width, ClientSize.Height - (goOnAction != null ? goOn.Height : 0));
        }

        private void ShowPage(string text, Action onGoOn)
        {
            pageText.Text = text;
            goOnAction = onGoOn;
            goOn.Visible = onGoOn != null;
            OnSizeChanged(EventArgs.Empty);
        }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            var ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            var done = new TaskCompletionSource<bool>();
            ui.Post(_ =>
            {
                // A later call that passes a different environment keeps the first one without
                // error, whereas the real control throws in that case.
                if (CoreWebView2 == null)
                {
                    environment = environment ?? CoreWebView2Environment.CreateAsync().Result;
                    try
                    {
                        // The browser keeps its profile in the user data folder and cannot start without it.
                        if (environment.UserDataFolder != null)
                            System.IO.Directory.CreateDirectory(environment.UserDataFolder);
                    }
                    catch (Exception e)
                    {
                        CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(false));
                        done.SetException(e);
                        return;
                    }
                    CoreWebView2 = new CoreWebView2(environment, ui, ShowPage);
                    CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(true));
                }
                done.SetResult(true);
            }, null);
            return done.Task;
        }
    }
}
