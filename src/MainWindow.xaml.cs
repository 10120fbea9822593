/*
 * Runs a filename search, and optionally a file-content search, under a chosen folder. The folder
 * tree is first listed on the UI thread in depth-first order. A background task then checks each
 * entry and adds hits, under a lock, to a collection bound to the grid. Three flags shared between
 * the UI thread and that task track a running search, an abort request and window closing, and the
 * controls reflect them. Rows in the grid can then be opened through the shell, or their paths can
 * be copied.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;

namespace Namespace1
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The background loop polls this only at its 200 ms checkpoints, so a stop can lag by that
        /// long plus the time to search one entry.
        /// </summary>
        bool _isAbortButtonClicked = false;
        /// <summary>
        /// Once set, this is never cleared. The search loop and the code after its await use it to
        /// stop before they touch a window that is closing.
        /// </summary>
        bool _isWindowClosingStarted = false;
        /// <summary>
        /// True while a search runs. It blocks re-entry into SearchButton_Click and decides which
        /// controls are enabled.
        /// </summary>
        bool _isSyorityuu = false;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Window.Loaded イベントの処理
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts from the user's Documents folder, so a search can run without picking a
            // location.
            SearchLocationTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            DisplaySinkouStatus("");
            SetEnableDisable();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _isWindowClosingStarted = true;
        }

        private void SearchLocationTextBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            //フォルダからのドラッグのとき、ドロップ効果を「コピー」にする
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                //それ以外はドロップ不可にする
                e.Effects = DragDropEffects.None;
            }

            //ここでイベントをハンドルしておく
            //e.Handledがfalseのとき、DragOverイベントが発生するごとにTextBoxにドロップ不可カーソルがちらついた
            e.Handled = true;
        }

        private void SearchLocationTextBox_Drop(object sender, DragEventArgs e)
        {
            string[]? files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null)
            {
                // 見つからなかったので、抜ける
                return;
            }

            var textBox = (TextBox)sender;
            // Only the first dropped path is used. A dropped file path is accepted here, but it
            // fails the Directory.Exists check when the search starts.
            textBox.Text = files[0];

        }

        private void SansyouButton_Click(object sender, RoutedEventArgs e)
        {
            var openFolderDialog = new OpenFolderDialog();
            openFolderDialog.Multiselect = false;
            openFolderDialog.InitialDirectory = SearchLocationTextBox.Text;

            try
            {
                if (openFolderDialog.ShowDialog() != true)
                {
                    return;
                }
            }
            catch (ArgumentException)
            {
                // 作成前のフォルダの場合、InitialDirectory 引数の場所を変えないと、ファイル選択画面を表示できないため、条件分岐。
                openFolderDialog.InitialDirectory = "";

                if (openFolderDialog.ShowDialog() != true)
                {
                    return;
                }
            }

            SearchLocationTextBox.Text = openFolderDialog.FolderName;
        }

        private async void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isSyorityuu)
            {
                return;
            }
            _isSyorityuu = true;

            _isAbortButtonClicked = false;
            DisplaySinkouStatus("検索中...");
            SetEnableDisable();

            var location = StringUtility.NormalizeFolderPath(SearchLocationTextBox.Text);
            // NormalizeFolderPath returns an empty string for blank input. Each early exit here
            // and below must reset _isSyorityuu and the controls, or the window stays locked.
            if (location == "" || false == Directory.Exists(location))
            {
                DisplaySinkouStatus("");
                _ = MessageBox.Show(this, "検索場所には、存在するフォルダのパスを指定してください。");
                _isSyorityuu = false;
                SetEnableDisable();
                return;
            }

            var searchWord = SearchWordTextBox.Text;
            // An empty word would match every entry, so the grid is cleared instead.
            if (searchWord == "")
            {
                ResultDataGrid.ItemsSource = new ObservableCollection<SearchResult>();
                DisplaySinkouStatus("");
                _isSyorityuu = false;
                SetEnableDisable();
                return;
            }

            // Unchecked means a case-insensitive comparison under the current culture. Checked
            // switches to a case-sensitive invariant-culture comparison.
            var stringComparison = StringComparison.CurrentCultureIgnoreCase;
            if (OomoziKomoziKubetuCheckBox.IsChecked == true)
            {
                stringComparison = StringComparison.InvariantCulture;
            }
            var isWithContent = WithContentCheckBox.IsChecked == true;
            // The whole tree is listed synchronously before the task starts. This gives the total
            // count used in the progress text.
            var fileOrFolders = GetFileOrFolders(location);

            // This must run before SearchUtility is first used, because its static Shift_JIS
            // encoding is created at that point and relies on the code-page provider.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            var searchResults = new ObservableCollection<SearchResult>();
            var searchResultsLock = new object();
            // Lets the grid observe additions made from the background task. Every Add must take
            // this same lock object.
            BindingOperations.EnableCollectionSynchronization(searchResults, searchResultsLock);
            ResultDataGrid.ItemsSource = searchResults;

            await Task.Run(() =>
            {
                var index = 0;
                var sw = Stopwatch.StartNew();
                foreach (var fileOrFolder in fileOrFolders)
                {
                    index++;

                    var searchResult = SearchUtility.Search(fileOrFolder, location, searchWord, stringComparison, isWithContent);
                    if (searchResult != null)
                    {
                        lock (searchResultsLock)
                        {
                            searchResults.Add(searchResult);
                        }
                    }

                    // Progress, abort and closing are checked at most every 200 ms rather than
                    // once per entry, which keeps Dispatcher.Invoke calls rare.
                    if (sw.ElapsedMilliseconds >= 200)
                    {
                        sw.Restart();
                        // This is checked before Dispatcher.Invoke, so the task does not call into
                        // a window that is closing.
                        if (_isWindowClosingStarted)
                        {
                            break;
                        }
                        // Both exits end the task. The flags are checked again after the await to
                        // choose the final status, and hits found so far stay in the grid.
                        if (_isAbortButtonClicked)
                        {
                            return;
                        }
                        Dispatcher.Invoke(new Action(() =>
                        {
                            DisplaySinkouStatus("検索中..." + index.ToString() + "/" + fileOrFolders.Count.ToString());
                        }));
                    }
                }
            });

            // ウィンドウを閉じようとしている場合は UI にアクセス危険性回避のため return
            if (_isWindowClosingStarted)
            {
                return;
            }

            if (_isAbortButtonClicked)
            {
                DisplaySinkouStatus("中止しました。");
                _isSyorityuu = false;
                SetEnableDisable();
                return;
            }

            DisplaySinkouStatus("");
            _isSyorityuu = false;
            SetEnableDisable();
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            _isAbortButtonClicked = true;
        }

        private void ResultDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Enter handled keeps the grid's own Enter behavior from running; the
            // selection is opened instead.
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                OpenMenuItem_Click(null, null);
            }
        }

        private void ResultDataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // If the current row is not part of the selection, the selection is replaced with it,
            // so Enter and the menu commands act on the focused row.
            var containsItem = false;
            foreach (var item in ResultDataGrid.SelectedItems)
            {
                if (item == ResultDataGrid.CurrentItem)
                {
                    containsItem = true;
                }
            }
            if (containsItem == false)
            {
                ResultDataGrid.SelectedItem = ResultDataGrid.CurrentItem;
            }
        }

        private void ResultDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Ignores double-clicks that land outside the selected row.
            if (false == DataGridCommon.IsRowDoubleClicked(ResultDataGrid, e))
            {
                return;
            }

            OpenMenuItem_Click(null, null);
        }

        /// <summary>
        /// Sender and event args are unused, which lets the key and double-click handlers pass
        /// nulls. Each selected path goes to the shell to open with its associated application, and
        /// a failure on one entry does not stop the rest.
        /// </summary>
        private void OpenMenuItem_Click(object? sender, RoutedEventArgs? e)
        {
            foreach (SearchResult searchResult in ResultDataGrid.SelectedItems)
            {
                try
                {
                    var process = new Process();
                    process.StartInfo = new ProcessStartInfo(searchResult.FullPath)
                    {
                        UseShellExecute = true
                    };
                    process.Start();
                }
                // 実行ファイルが開く対象のファイルを指定しなかった場合に発生
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }
        }

        private void PathCopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var fullPathList = new List<string>();

            foreach (SearchResult searchResult in ResultDataGrid.SelectedItems)
            {
                fullPathList.Add(searchResult.FullPath);
            }

            var copyPath = string.Join(Environment.NewLine, fullPathList);

            try
            {
                Clipboard.Clear();
                Clipboard.SetText(copyPath);
            }
            // かすかに発生する。
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        private void SetEnableDisable()
        {
            // During a search every input is disabled and only the abort button is enabled, the
            // reverse of the idle state.
            SearchLocationTextBox.IsEnabled = !_isSyorityuu;
            SearchWordTextBox.IsEnabled = !_isSyorityuu;
            OomoziKomoziKubetuCheckBox.IsEnabled = !_isSyorityuu;
            WithContentCheckBox.IsEnabled = !_isSyorityuu;
            SearchButton.IsEnabled = !_isSyorityuu;
            AbortButton.IsEnabled = _isSyorityuu;
        }

        private void DisplaySinkouStatus(string message)
        {
            SinkouStatusTextBox.Text = message;
            if (message == "")
            {
                // Collapsed rather than hidden, so an empty status takes no layout space.
                SinkouStatusTextBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                SinkouStatusTextBox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns entries in depth-first pre-order: each folder is followed immediately by its
        /// contents, and siblings are sorted by FileOrFolderComparer. A folder that refuses listing
        /// contributes no children, but its caller has already included the folder itself.
        /// </summary>
        private static List<FileSystemInfo> GetFileOrFolders(string folderPath)
        {
            var directoryInfo = new DirectoryInfo(folderPath);
            FileSystemInfo[] fileOrFolders;

            try
            {
                fileOrFolders = directoryInfo.GetFileSystemInfos("*", SearchOption.TopDirectoryOnly);
            }
            catch (UnauthorizedAccessException)
            {
                return new List<FileSystemInfo>();
            }

            // 名前でソートする
            var fileOrFolderList = fileOrFolders.ToList();
            fileOrFolderList.Sort(new FileOrFolderComparer());

            var allFileOrFolders = new List<FileSystemInfo>();
            foreach (var fileOrFolder in fileOrFolderList)
            {
                // ファイルかフォルダ自身を先に追加する
                allFileOrFolders.Add(fileOrFolder);

                // その後でフォルダ内のファイルを追加する
                if (fileOrFolder is DirectoryInfo)
                {
                    allFileOrFolders.AddRange(GetFileOrFolders(fileOrFolder.FullName));
                }
            }

            // 一つの配列にして、返す。
            return allFileOrFolders;
        }
    }
}
