/*
 * Edits robot voice settings on copies: localRcs holds a new RobotConnection for each row, so
 * closing without OK leaves the saved list unchanged. OK commits the row being edited and sets
 * DialogResult, which closes the dialog.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PresenSota
{
    /// <summary>
    /// VoiceTypeSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VoiceTypeSettingWindow : Window
    {
        /// <summary>編集用のロボット一覧（OK のときだけメイン画面が使う）</summary>
        public ObservableCollection<RobotConnection> localRcs;

        public VoiceTypeSettingWindow(ObservableCollection<RobotConnection> rcs)
        {
            InitializeComponent();
            this.localRcs = new ObservableCollection<RobotConnection>(rcs.Select(rc => new RobotConnection(rc)));
            this.dataGridVoiceType.ItemsSource = this.localRcs;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Commits a row still being edited, so its values reach localRcs before the dialog
            // closes.
            this.dataGridVoiceType.CommitEdit(DataGridEditingUnit.Row, true);
            this.DialogResult = true;
        }
    }
}
