/*
 * Hosts the main window that plays a PowerPoint file as a slideshow driven through one or more
 * network robots, and lets the user edit the robot list in a grid. The constructor reads
 * command-line switches, fills the controls and can start a show right away. Start requests are
 * checked here, then handed to the shared PowerPointController on a worker thread. While the show
 * runs, the controller owns the robot managers and the presentation. The grid supports
 * drag-reordering and ID renumbering on delete, and settings are saved before each start and on
 * close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Markup;
using System.Windows.Threading;

namespace PresenSota
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// Accepted PowerPoint extensions; ChangeCtlEnable compares them against the lower-cased
        /// extension of the chosen path, so ".PPTX" also matches.
        /// </summary>
        const string EXT_PPTX = ".pptx";
        const string EXT_PPT = ".ppt";
        const string EXT_PPTM = ".pptm";

        //-R：起動時に実行する
        //-E：実行終了時に終了する
        //-F：ppt
        private const string SWITCH_EXE = "-R";
        private const string SWITCH_AUTOEXIT = "-E";
        private const string SWITCH_FILE = "-F";
        /// <summary>
        /// -L turns looping on, -N takes a loop count, -U ticks the pitch checkbox and -S takes a
        /// 1-based start page; -N and -S read the next argument as their value.
        /// </summary>
        private const string SWITCH_ISLOOP = "-L";
        private const string SWITCH_LOOPNUM = "-N";
        private const string SWITCH_ISUPPER = "-U";
        private const string SWITCH_STARTPAGE = "-S";
        private const string SWITCH_ROBOSETTING = "-J";

        /// <summary>
        /// Element 0 of GetCommandLineArgs is the program path, which is why the constructor scans
        /// from index 1.
        /// </summary>
        private string[] args = Environment.GetCommandLineArgs();
        /// <summary>
        /// Set by -E; the worker task in StartPresentation checks it after the controller's show
        /// returns and then shuts the application down.
        /// </summary>
        private bool isAutoExit = false;
        /// <summary>
        /// The UI-thread dispatcher captured in the constructor, so the background task can send
        /// Shutdown back to the UI thread.
        /// </summary>
        private Dispatcher _dispatcher;

        /// <summary>
        /// Shared with the whole window: its rcl.rcs list backs the grid and its rms list holds the
        /// managers of the robots used in the current run.
        /// </summary>
        private PowerPointController pptController = null;

        #region プロパティ

        //ドラッグフラグ
        public bool IsDragging { get; set; }

        //編集中フラグ
        public bool IsEditing { get; set; }

        // ドラッグ中のアイテム
        public RobotConnection DraggedItem
        {
            // Backed by a dependency property so XAML bindings, such as the drag popup's content,
            // can follow the row being dragged.
            get { return (RobotConnection)GetValue(DraggedItemProperty); }
            set { SetValue(DraggedItemProperty, value); }
        }

        public static readonly DependencyProperty DraggedItemProperty = DependencyProperty.Register("DraggedItem", typeof(RobotConnection), typeof(MainWindow));

        #endregion

        /// <summary>
        /// Parses switches into nullable locals first, because the controls do not exist until
        /// InitializeComponent runs. Null means "not given", so the XAML defaults stay in place.
        /// </summary>
        public MainWindow()
        {
            string file = null;
            bool? isloop = null;
            int? loopnum = null;
            bool? isupper = null;
            int? startpage = null;

            bool isAutoStart = false;

            if (this.args.Length > 1)
            {
                for (int i = 1; i < this.args.Length; i++)
                {
                    switch (this.args[i])
                    {
                        case SWITCH_FILE:
                            // A trailing -F with no value is ignored, and the file stays unset.
                            if (this.args.Length > i + 1)
                            {
                                i = i + 1;
                                file = this.args[i];

                                // 記号を削除
                                if(file.IndexOf('\"') == 0 || file.IndexOf('\'') == 0)
                                {
                                    file = file.Substring(1);
                                }

                                if(file.Length > 0 && (file.LastIndexOf('\"') == file.Length-1 || file.LastIndexOf('\'') == file.Length - 1))
                                {
                                    file = file.Substring(0, file.Length - 1);
                                }
                                
                            }
                            break;

                        case SWITCH_LOOPNUM:
                            if (this.args.Length > i + 1)
                            {
                                int value = -1;
                                i = i + 1;
                                // On a number, the argument is consumed; negative numbers are
                                // consumed but ignored. On a non-number, i steps back so the
                                // argument is scanned as a switch. For example, "-N -R" leaves
                                // loopnum null and still sets auto-start.
                                if (Int32.TryParse(this.args[i], out value))
                                {
                                    if (value >= 0)
                                    {
                                        loopnum = value;
                                    }
                                }
                                else
                                {
                                    i = i - 1;
                                }
                            }
                            break;

                        case SWITCH_STARTPAGE:
                            if (this.args.Length > i + 1)
                            {
                                int value = -1;
                                i = i + 1;
                                if (Int32.TryParse(this.args[i], out value))
                                {
                                    // Start page must be at least 1; 0 or negative values are
                                    // consumed but ignored.
                                    if (value > 0)
                                    {
                                        startpage = value;
                                    }
                                }
                                else
                                {
                                    i = i - 1;
                                }
                            }
                            break;

                        case SWITCH_EXE:
                            isAutoStart = true;
                            break;

                        case SWITCH_ISUPPER:
                            isupper = true;
                            break;

                        case SWITCH_ISLOOP:
                            isloop = true;
                            break;

                        case SWITCH_AUTOEXIT:
                            this.isAutoExit = true;
                            break;
                    }
                }
            }
            
            InitializeComponent();

            try
            {
                // Any failure from here on, including the controller constructor, the host address
                // lookup or the version read, is reported and ends the process with exit code 1.
                this.pptController = new PowerPointController(this);

                if (!String.IsNullOrEmpty(file))
                {
                    this.textBoxPPTFileName.Text = file;
                } else
                {
                    // With no -F, the path from the previous run, saved in user settings by
                    // execPresentation, is restored.
                    this.textBoxPPTFileName.Text = PresenSota.Properties.Settings.Default.LastFileName;
                }

                //ロボット列挙
                dataGridRobotConnection.Items.Clear();
                // Binds the grid to the controller's live collection, so grid edits change the
                // robot connections directly.
                dataGridRobotConnection.ItemsSource = this.pptController.rcl.rcs;

                // ホスト名から IP アドレスを取得する
                IPAddress[] ipAddr_list = Dns.GetHostAddresses(Dns.GetHostName());

                var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                this.statusBarVersion.Content = "　バージョン情報： " + ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString();

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "初期化に失敗しました", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(1);
            }

            this._dispatcher = Dispatcher.CurrentDispatcher;

            // The loop-count box is enabled only when -L was given; without it the box stays
            // disabled whatever its XAML state.
            bool tmp_isloop = false;
            if (isupper != null)
            {
                this.checkBoxFixUpPitch.IsChecked = isupper;
            }
            if (isloop != null)
            {
                this.checkBoxLoop.IsChecked = isloop;
                tmp_isloop = true;
            }
            if (loopnum != null)
            {
                this.textBoxLoopNumber.Text = loopnum + "";
            }
            if (startpage != null)
            {
                this.textBoxStartPage.Text = startpage + "";
            }

            this.textBoxLoopNumber.IsEnabled = tmp_isloop;

            // Must run before the auto-start check, because that check reads the IsEnabled flags
            // this call sets from the file path and loop state.
            ChangeCtlEnable();

            if (isAutoStart)
            {
                // A start page is honoured only when the middle-start button is enabled, and that
                // needs loop mode off. With -L, -S is ignored and the show starts from page 1.
                if (this.buttonStartMiddle.IsEnabled && startpage is int)
                {
                    execPresentation((int)startpage);
                }
                else if (this.buttonStart.IsEnabled)
                {
                    execPresentation();
                }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            execPresentation();
        }

        /// <summary>
        /// Reads the 1-based start page from the box. Zero, negatives and non-numeric text give a
        /// warning and fall back to page 1.
        /// </summary>
        private void buttonStartMiddle_Click(object sender, RoutedEventArgs e)
        {
            int startpage = 1;
            

            if (CommonFunctions.IsNumericInt(this.textBoxStartPage.Text))
            {
                startpage = int.Parse(this.textBoxStartPage.Text);
                if (startpage <= 0)
                {
                   MessageBox.Show("開始ページが正しく指定されていません．最初から開始します",
                        PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                    startpage = 1;
                }
            }
            else
            {
                MessageBox.Show("開始ページが正しく指定されていません．最初から開始します",
                    PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            execPresentation(startpage);
        }

        /// <summary>
        /// Saves the current path as LastFileName before starting, so the next launch restores it.
        /// It also turns the 1-based page into the 0-based index the controller expects; for
        /// example, page 3 becomes 2.
        /// </summary>
        private void execPresentation(int startPage = 1)
        {
            PresenSota.Properties.Settings.Default.LastFileName = this.textBoxPPTFileName.Text;
            PresenSota.Properties.Settings.Default.Save();
            this.StartPresentation(PresenSota.Properties.Settings.Default.LastFileName, startPage - 1);

        }

        /// <summary>
        /// Runs the checks on the UI thread in order: file exists, not already running, robot count
        /// within MAX_ROBOTS, at least one robot used, and positive IDs. It then reads the loop
        /// count and connects. Any failure shows a message and returns before the show is launched.
        /// </summary>
        private void StartPresentation(string fileName, int startpage = 0)
        {
            String tmpFileName = "";
            int tmpLoopNumber = 1;

            try
            {
                // The check reads the text box and not fileName, though execPresentation passed
                // the same text through settings.
                if (!File.Exists(this.textBoxPPTFileName.Text))
                {
                    MessageBox.Show("ファイルが見つかりません",
                        PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if(this.pptController.IsPresentationRunning())
                {
                    MessageBox.Show("既に実行中です",
                        PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                int cnt = 0;
                foreach (RobotConnection rc in this.pptController.rcl.rcs)
                {
                    if(rc.useFlag)
                    {
                        ++cnt;
                    }
                }
                // For example, if MAX_ROBOTS were 3 and four rows had useFlag set, the start would
                // be refused with no connection tried.
                if(cnt > RobotConnectionLists.MAX_ROBOTS)
                {
                    MessageBox.Show("接続するロボットを" + RobotConnectionLists.MAX_ROBOTS + "台以下にしてください",
                        PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                bool isExistUseRobot = false;
                foreach (RobotConnection rc in this.pptController.rcl.rcs)
                {
                    if(rc.useFlag)
                    {
                        isExistUseRobot = true;
                        break;
                    }
                }
                if (!isExistUseRobot)
                {
                    MessageBox.Show("接続するロボットが設定されていません",
                        PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                bool isValidId = true;
                foreach (RobotConnection rc in this.pptController.rcl.rcs)
                {
                    if (rc.useFlag && rc.ID <= 0)
                    {
                        isValidId = false;
                        break;
                    }
                }
                if (!isValidId)
                {
                    MessageBox.Show("接続するロボットのIDが0以下に設定されています",
                        PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // When the loop is off, the count stays 1. When it is on, the box must hold an
                // integer; ticking the checkbox puts "0" there.
                if (this.checkBoxLoop.IsChecked == true)
                {
                    if (CommonFunctions.IsNumericInt(this.textBoxLoopNumber.Text))
                    {
                        tmpLoopNumber = int.Parse(this.textBoxLoopNumber.Text);
                    }
                    else
                    {
                        MessageBox.Show("ループ回数が正しく指定されていません",
                            PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                

                PresenSota.Properties.Settings.Default.Save();

                // Builds a fresh manager for each robot in use from a clone of its connection.
                // This way grid edits during the show do not reach the running managers.
                this.pptController.rms.Clear();
                foreach (RobotConnection rc in this.pptController.rcl.rcs)
                {
                    if (rc.useFlag)
                    {
                        this.pptController.rms.Add(new RobotManager((RobotConnection)rc.Clone()));
                    }
                }

                foreach(RobotManager rm in this.pptController.rms)
                {
                    // A single unreachable robot cancels the whole start and empties the manager
                    // list, so no partial set of robots is left for the controller.
                    if(!rm.CanConnectRobot())
                    {
                        string ip = "";
                        if (rm.robotIP != null)
                        {
                            ip = rm.robotIP.ToString();
                        }
                        MessageBox.Show("ロボットに接続できていません．IP：" + ip,
                        PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                        this.pptController.rms.Clear();
                        return;
                    }
                }
                
                // The show runs from a copy with a fixed name in the temp folder, keeping the
                // source extension. The copy is overwritten on every start, so the user's original
                // is never the one opened.
                tmpFileName = Path.GetTempPath() + "\\tmp_PPP" + Path.GetExtension(fileName);
                File.Copy(fileName, tmpFileName, true);

                this.ChangeWindowState(WindowState.Minimized);

            }
            catch (Exception err)
            {
                // Failures in the checks, the connection or the file copy close any robots opened
                // so far and abort the start.
                MessageBox.Show(err.Message + "\n" + err.StackTrace,
                    PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                this.pptController.CloseRobots();
                return;
            }

            // Read on the UI thread before Task.Run, since WPF controls cannot be accessed from
            // the worker thread.
            bool tmpFixUpPitch = (bool)this.checkBoxFixUpPitch.IsChecked;

            // The controller's StartPresentation runs on a thread-pool thread, so the window stays
            // responsive. The call returns only when the show ends; then the -E auto-exit is
            // posted back to the UI dispatcher.
            Task.Run(() => {
                this.pptController.StartPresentation(tmpFileName, tmpFixUpPitch, tmpLoopNumber, startpage);
                
                // 終了
                if (isAutoExit)
                {
                    try
                    {
                        this._dispatcher.BeginInvoke((Action)(() =>
                        {
                            Application.Current.Shutdown();

                        }));
                    } catch(Exception) { }
                }
            });
            
        }

        private void buttonFileOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "*.pptx";                        // デフォルトのファイル名
            dlg.Filter = "PPTXファイル(*.pptx)|*.pptx";        // ファイルフィルタ
            dlg.FilterIndex = 0;                            // デフォルトファイルフィルタ
            dlg.Title = "開くファイルを選択してください";    // タイトル
            dlg.RestoreDirectory = true;                    // 前回のフォルダを復元する
            dlg.CheckFileExists = true;                     // 存在系ファイルのみ許可する
            dlg.CheckPathExists = true;                     // 存在するパスのみ許可する

            // The last folder is preset only when the current text is non-empty, has no invalid
            // path characters and names an existing directory. Otherwise GetDirectoryName could
            // throw or point nowhere.
            if (!String.IsNullOrEmpty(this.textBoxPPTFileName.Text)
                && this.textBoxPPTFileName.Text.IndexOfAny(Path.GetInvalidPathChars()) < 0
                && System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(this.textBoxPPTFileName.Text)))
            {
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(this.textBoxPPTFileName.Text);    // 前回のフォルダを復元する
            }


            if (dlg.ShowDialog() == true)
            {
                this.textBoxPPTFileName.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Saves settings and disposes the controller, which ends any running slideshow, before the
        /// window goes away.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
            PresenSota.Properties.Settings.Default.Save();

            // スライドショーを終了する
            this.pptController.Dispose();

        }

        #region DataGrid編集

        /// <summary>
        /// Column 0 can never be edited. Starting an edit in any other column ends a drag in
        /// progress, so editing and dragging never overlap.
        /// </summary>
        private void OnBeginEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // 先頭列は編集しない
            if (e.Column.DisplayIndex == 0)
            {
                e.Cancel = true;
                return;
            }

            // 編集中にフラグをセット
            this.IsEditing = true;

            // 必要に応じてリセット
            if (this.IsDragging)
                this.ResetDragDrop();
        }

        private void OnEndEdit(object sender, DataGridCellEditEndingEventArgs e)
        {
            this.IsEditing = false;
            // Re-assigning the same collection after an edit makes the grid re-read it and show
            // values changed by the edit.
            this.dataGridRobotConnection.ItemsSource = this.pptController.rcl.rcs;
            this.dataGridRobotConnection.UpdateLayout();
        }

        /// <summary>
        /// ドラッグ終了処理
        /// </summary>
        private void ResetDragDrop()
        {
            this.IsDragging = false;
            this.popup1.IsOpen = false;
            this.dataGridRobotConnection.IsReadOnly = false;
        }

        /// <summary>
        /// Starts a drag candidate on the row under the mouse, unless a cell is being edited. The
        /// empty new-item row at the bottom is skipped, since its item is the placeholder object
        /// and not a RobotConnection, so the cast below would fail.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsEditing)
                return;

            var row = UIHelpers.TryFindFromPoint<DataGridRow>(
                (UIElement)sender, e.GetPosition(this.dataGridRobotConnection));

            if (row == null)
                return;

            if (row.Item.ToString() == "{NewItemPlaceholder}")
            {
                return;
            }

            this.IsDragging = true;
            this.DraggedItem = (RobotConnection)row.Item;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Completes a drop on mouse-up. The target is the grid's selected item, which
        /// Grid_MouseMove keeps in step with the row under the cursor.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsDragging || this.IsEditing)
            {
                return;
            }

            var targetItem = (RobotConnection)this.dataGridRobotConnection.SelectedItem;

            if (targetItem != null && this.DraggedItem != targetItem)
            {
                // Snapshots copies of every row before the move, so the per-position values can be
                // put back after reordering.
                ObservableCollection<RobotConnection> beforeRC = new ObservableCollection<RobotConnection>();
                foreach (RobotConnection rc in this.pptController.rcl.rcs)
                {
                    beforeRC.Add(new RobotConnection(rc));
                }
                int sourceIndex = this.pptController.rcl.rcs.IndexOf(this.DraggedItem);

                this.pptController.rcl.rcs.Remove(this.DraggedItem);

                int targetIndex = this.pptController.rcl.rcs.IndexOf(targetItem);
                // Index math after removal: for [A,B,C,D], dropping A on C gives [B,C,D], C at 1 ≥
                // 0, insert at 2, so [B,C,A,D]. Dropping D on B gives [A,B,C], B at 1 < 3, insert
                // at 1, so [A,D,B,C]. The item always lands on the side it came from.
                if (targetIndex >= sourceIndex)
                {
                    this.pptController.rcl.rcs.Insert(targetIndex + 1, this.DraggedItem);
                }
                else
                {
                    this.pptController.rcl.rcs.Insert(targetIndex, this.DraggedItem);
                }

                dataGridRobotConnection.SelectedItem = this.DraggedItem;

                // Writes the snapshot's ID and voice settings back by position. These fields stay
                // with the row slot while the rest of each connection moves. In [B,C,A,D], B takes
                // A's old ID and voice.
                var indexedBeforeRC = beforeRC.Select((v, i) => new { Value = v, Index = i });
                foreach (var before in indexedBeforeRC)
                {
                    RobotConnection target = this.pptController.rcl.rcs[before.Index];
                    target.ID = before.Value.ID;
                    target.voicetypeIntonation = before.Value.voicetypeIntonation;
                    target.voicetypeModel = before.Value.voicetypeModel;
                    target.voicetypePitch = before.Value.voicetypePitch;
                    target.voicetypeSpeechRate = before.Value.voicetypeSpeechRate;
                }

                dataGridRobotConnection.Items.Refresh();

            }

            this.ResetDragDrop();
        }

        /// <summary>
        /// While the left button is held during a drag, the popup follows the cursor and the row
        /// under it becomes selected, which marks the drop target for mouse-up.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this.IsDragging || e.LeftButton != MouseButtonState.Pressed)
                return;

            // The grid is locked only on the first move of a drag, and ResetDragDrop unlocks it.
            if (!this.popup1.IsOpen)
            {
                // ドラッグ中は編集しない
                this.dataGridRobotConnection.IsReadOnly = true;

                // Popup を表示
                this.popup1.IsOpen = true;
            }

            // Popup をマウス位置に移動する
            var sz = new Size(this.popup1.ActualWidth, this.popup1.ActualHeight);
            this.popup1.PlacementRectangle = new Rect(
                e.GetPosition(this), sz);

            // マウス直下にある DataGridRow を求める
            var p = e.GetPosition(this.dataGridRobotConnection);
            var row = UIHelpers.TryFindFromPoint<DataGridRow>(this.dataGridRobotConnection, p);
            if (row != null)
                this.dataGridRobotConnection.SelectedItem = row.Item;
        }

        #endregion

        private void textBoxPPTFileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeCtlEnable();
        }

        /// <summary>
        /// Right arrow skips forward in a running show through the controller, even while the
        /// window has focus.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                if (this.pptController.IsPresentationRunning())
                {
                    this.pptController.NextForcibly();
                }
            }
        }

        private void buttonStart_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Turning the loop on disables middle start through ChangeCtlEnable, then enables the
        /// count box and resets it to "0".
        /// </summary>
        private void checkBoxLoop_Checked(object sender, RoutedEventArgs e)
        {
            ChangeCtlEnable();
            this.textBoxLoopNumber.IsEnabled = true;
            this.textBoxLoopNumber.Text = "0";

        }

        private void checkBoxLoop_Unchecked(object sender, RoutedEventArgs e)
        {
            ChangeCtlEnable();
            this.textBoxLoopNumber.IsEnabled = false;
        }

        private void textBoxStartPage_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }

        private void textBoxStartPage_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects a keystroke if the current text with the new character added at the end
            // would not parse as an Int32. For example, "12" plus "a" is blocked, and so is a
            // digit that pushes past Int32.MaxValue.
            e.Handled = !Int32.TryParse(this.textBoxStartPage.Text + e.Text, out _);
        }

        private void textBoxLoopNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Int32.TryParse(this.textBoxLoopNumber.Text + e.Text, out _);
        }

        /// <summary>
        /// Tests the start-page box text with the new text added as a float, and also looks at
        /// leading sign characters.
        /// </summary>
        private bool IsNumericText(string currentText, string newText)
        {
            float value;
            return !(float.TryParse(this.textBoxStartPage.Text + newText, out value) |
                (this.textBoxStartPage.Text.Length == 0 && newText == "+" || newText == "-"));
        }  

        /// <summary>
        /// メインウィンドウの状態（最大化・最小化など）を変更する
        /// </summary>
        /// <param name="targetState">ウィンドウの状態</param>
        public void ChangeWindowState(WindowState targetState)
        {
            // During shutdown Application.Current can be null, and then the call does nothing.
            if (Application.Current == null)
            {
                return;
            }
            Dispatcher dispatcher = Application.Current.Dispatcher;

            if (dispatcher.CheckAccess())
            {
                WindowState = targetState;
                return;
            }
            dispatcher.Invoke(() => WindowState = targetState);
        }

        private void checkBoxFixUpPitch_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void checkBoxFixUpPitch_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void dataGridRobotConnection_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
        }

        /// <summary>
        /// Gives each row added through the grid's blank row the next ID from the list, instead of
        /// the default.
        /// </summary>
        private void dataGridRobotConnection_AddingNewItem(object sender, AddingNewItemEventArgs e)
        {
            var newRC = new RobotConnection();
            newRC.ID = this.pptController.rcl.GetNextID();
            e.NewItem = newRC;
        }

        private void dataGridRobotConnection_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            this.dataGridRobotConnection.Items.Refresh();
        }

        private void dataGridRobotConnection_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            
        }

        private void dataGridRobotConnection_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }

        private void dataGridRobotConnection_LayoutUpdated(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Runs before the grid removes the selected rows on Delete. Each row's ID is lowered by
        /// the number of selected rows with an ID at or below it. For example, with IDs 1,2,3,4 and
        /// row 2 deleted, the remaining rows become 1,2,3.
        /// </summary>
        private void dataGridRobotConnection_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DataGrid source = sender as DataGrid;
            if (source != null)
            {
                DataGridRow row = (DataGridRow) source.ItemContainerGenerator.ContainerFromIndex(source.SelectedIndex);
                if (e.Key == Key.Delete)
                {
                    // Skipped while a cell is being edited, where Delete edits text, and during a
                    // drag.
                    if (row != null && !row.IsEditing && !this.IsDragging)
                    {
                        try
                        {
                            foreach (RobotConnection rc in this.pptController.rcl.rcs)
                            {
                                int cnt = 0;
                                foreach (RobotConnection delrc in source.SelectedItems)
                                {
                                    if (rc.ID >= delrc.ID)
                                    {
                                        ++cnt;
                                    }
                                }
                                rc.ID = rc.ID - cnt;
                            }
                        }
                        catch(Exception)
                        {

                        }
                    }
                }
            }
        }

        private void dataGridRobotConnection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// After the Delete key is released and the rows are gone, the refresh shows the renumbered
        /// IDs.
        /// </summary>
        private void dataGridRobotConnection_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            DataGrid source = sender as DataGrid;
            if (source != null)
            {
                DataGridRow row = (DataGridRow)source.ItemContainerGenerator.ContainerFromIndex(source.SelectedIndex);
                if (e.Key == Key.Delete)
                {
                    if (row != null && !row.IsEditing)
                    {
                        this.dataGridRobotConnection.Items.Refresh();
                    }
                }
            }
        }

        private void textBoxLoopNumber_KeyDown(object sender, KeyEventArgs e)
        {
            
        }

        private void comboBoxVoiceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the placeholder entry is selected, the voice settings button is disabled, so
            // the dialog opens only for a real selection.
            if(this.comboBoxVoiceType.SelectedItem.ToString() == "{NewItemPlaceholder}")
            {
                this.buttonVoiceTypeSetting.IsEnabled = false;
            } else
            {
                this.buttonVoiceTypeSetting.IsEnabled = true;
            }
        }

        private void buttonVoiceTypeSetting_Click(object sender, RoutedEventArgs e)
        {
            // The dialog works on the list passed in and returns its result in localRcs. On OK the
            // controller's list is replaced, so the grid must be re-bound to the new collection.
            VoiceTypeSettingWindow subWindow = new VoiceTypeSettingWindow(this.pptController.rcl.rcs);
            bool? isOk = subWindow.ShowDialog();
            if (isOk == true)
            {
                this.pptController.rcl.rcs = subWindow.localRcs;
                this.dataGridRobotConnection.ItemsSource = this.pptController.rcl.rcs;
                this.dataGridRobotConnection.UpdateLayout();
            }
        }

        private void button_doTTS_Click(object sender, RoutedEventArgs e)
        {
            // The TTS dialog opens only when its constructor found robots it can use.
            TTSMode ttsWindow = new TTSMode(this.pptController);
            if(ttsWindow.enableRobots)
            {
                ttsWindow.ShowDialog();
            }
        }

        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpWindow helpWindow = new HelpWindow();
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// 画面コントロール制御
        /// </summary>
        private void ChangeCtlEnable()
        {
            // Start buttons need an existing file with a PowerPoint extension. For example, an
            // existing "talk.PPTX" with the loop off enables both buttons; with the loop on only
            // Start stays enabled.
            bool isExistFlg = File.Exists(this.textBoxPPTFileName.Text);
            string ext = isExistFlg ? Path.GetExtension(this.textBoxPPTFileName.Text).ToLowerInvariant() : "";
            bool isPPTX = (ext == EXT_PPTX || ext == EXT_PPT || ext == EXT_PPTM);
            bool isLoop = ((bool)this.checkBoxLoop.IsChecked);

            if(isExistFlg && isPPTX)
            {
                this.buttonStartMiddle.IsEnabled = !isLoop;
                this.buttonStart.IsEnabled = true;
                this.textBoxStartPage.IsEnabled = true;

            } else
            {
                this.buttonStartMiddle.IsEnabled = false;
                this.buttonStart.IsEnabled = false;
                this.textBoxStartPage.IsEnabled = false;
            }
            // Applied after both branches, so the start page box is always disabled in loop mode,
            // even for a valid file.
            this.textBoxStartPage.IsEnabled &= !isLoop;
        }
    }
}
