/*
 * Lets the user type text and have one chosen robot say it, outside a presentation. The
 * constructor rebuilds the controller's shared rms list from the saved rows that are in use and
 * connects each robot. If a step fails, it shows a message and sets enableRobots to false for the
 * caller. Speaking runs on a pool thread, and closing the window closes the connections.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace PresenSota
{
    /// <summary>
    /// TTSMode.xaml の相互作用ロジック．入力したテキストを選んだロボットに話させる
    /// </summary>
    public partial class TTSMode : Window
    {
        private PowerPointController pptController;

        /// <summary>使うロボットすべてに接続できたか（できなければ画面を開かない）</summary>
        public bool enableRobots = false;

        public TTSMode(PowerPointController pptController)
        {
            InitializeComponent();
            this.pptController = pptController;
            // Runs before the window is shown, so any error message appears before it opens.
            this.enableRobots = this.ConnectRobots();
            if (!this.enableRobots)
            {
                // Connections opened before a failure are closed, and rms is emptied.
                this.pptController.CloseRobots();
            }
        }

        /// <summary>
        /// 使うロボットすべてに接続する
        /// </summary>
        /// <returns>接続できれば true</returns>
        private bool ConnectRobots()
        {
            if (this.pptController.IsPresentationRunning())
            {
                MessageBox.Show("既に実行中です",
                    PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            this.pptController.rms.Clear();
            foreach (RobotConnection rc in this.pptController.rcl.rcs)
            {
                if (rc.useFlag)
                {
                    // Managers get cloned rows, so edits to the saved list do not change robots in
                    // use.
                    this.pptController.rms.Add(new RobotManager((RobotConnection)rc.Clone()));
                }
            }
            if (this.pptController.rms.Count == 0)
            {
                MessageBox.Show("接続するロボットが設定されていません",
                    PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            foreach (RobotManager rm in this.pptController.rms)
            {
                // Stops at the first robot that cannot connect; a row whose text is not an address
                // shows an empty IP in the message.
                if (!rm.CanConnectRobot())
                {
                    MessageBox.Show("ロボットに接続できていません．IP：" + rm.robotIP,
                        PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            this.comboBoxRobot.ItemsSource = this.pptController.rms;
            this.comboBoxRobot.SelectedIndex = 0;
            return true;
        }

        private async void buttonSpeak_Click(object sender, RoutedEventArgs e)
        {
            string text = this.textBoxSpeech.Text;
            RobotManager rm = (RobotManager)this.comboBoxRobot.SelectedItem;
            if (String.IsNullOrWhiteSpace(text) || rm == null)
            {
                return;
            }

            // The button is disabled so no second line is sent before the reply to the first; the
            // blocking Speak runs off the UI thread.
            this.buttonSpeak.IsEnabled = false;
            try
            {
                // The pitch raise is always off in this window.
                await Task.Run(() => rm.Speak(text, false));
            }
            catch (Exception err)
            {
                // Errors such as a lost robot are shown, and the button is enabled again
                // afterwards.
                MessageBox.Show(err.Message,
                    PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            this.buttonSpeak.IsEnabled = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // rms is shared with the controller, so closing the window also empties it.
            this.pptController.CloseRobots();
        }
    }
}
