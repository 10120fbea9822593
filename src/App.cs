/*
 * Installs a last-chance handler for exceptions thrown on the UI dispatcher. The handler is
 * attached at startup and detached at exit. It reports the exception chain in a message box and
 * then shuts the application down.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Namespace1
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Application-level events, such as Startup, Exit, and DispatcherUnhandledException
        /// can be handled in this class.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DispatcherUnhandledException += Application_DispatcherUnhandledException;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            DispatcherUnhandledException -= Application_DispatcherUnhandledException;
        }

        /// <summary>
        /// Application.DispatcherUnhandledException イベントのハンドラ
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled stops WPF from treating it as fatal, so the shutdown
            // below ends the application in an orderly way.
            e.Handled = true;

            try
            {
                ShowErrorMessage(e.Exception, $"申し訳ありません。予期せぬエラーが発生しました。{Environment.NewLine}アプリケーションを終了します。");
            }
            catch
            {
                // WPF のエラー画面に切り替わらないように、エラーメッセージの表示に失敗しても、無視する。
            }

            // This line is reached even when showing the message fails, because that failure is
            // swallowed above.
            Current.Shutdown();
        }

        /// <summary>
        /// When no main message is given, the outer exception's message becomes the headline and
        /// only its inner exceptions are listed as details. Otherwise every message in the chain is
        /// listed. Example: an exception "A" wrapping "B" gives headline "A" with detail "B", or,
        /// with a main message, details "A" and "B".
        /// </summary>
        public static void ShowErrorMessage(Exception exception, string mainMessage = "")
        {
            if (mainMessage == "" && exception != null)
            {
                mainMessage = exception.Message;
                exception = exception.InnerException;
            }
            if (mainMessage == "")
            {
                mainMessage = "エラーが発生しました。";
            }

            var sb = new System.Text.StringBuilder();
            while (exception != null)
            {
                sb.AppendLine(exception.Message);
                exception = exception.InnerException;
            }

            var message = mainMessage;
            if (sb.Length > 0)
            {
                message += $"{Environment.NewLine}{Environment.NewLine}詳細：{sb.ToString()}";
            }

            MessageBox.Show(message);
        }
    }
}
