/*
 * Wraps the robot collection kept in the application settings, so every instance reads and writes
 * the same list. The getter creates an empty collection on first use, so callers never get null.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace PresenSota
{
    /// <summary>
    /// ロボット一覧（設定に保存され，次回の起動でも使われる）
    /// </summary>
    public class RobotConnectionLists
    {
        /// <summary>発表に使えるロボットの最大台数</summary>
        public const int MAX_ROBOTS = 4;

        /// <summary>
        /// ロボット一覧
        /// </summary>
        public ObservableCollection<RobotConnection> rcs
        {
            get
            {
                if (PresenSota.Properties.Settings.Default.RobotConnections == null)
                {
                    PresenSota.Properties.Settings.Default.RobotConnections = new ObservableCollection<RobotConnection>();
                }
                return PresenSota.Properties.Settings.Default.RobotConnections;
            }
            set
            {
                PresenSota.Properties.Settings.Default.RobotConnections = value;
            }
        }

        /// <summary>
        /// 新しいロボットの ID（最大の ID + 1）
        /// </summary>
        public int GetNextID()
        {
            // For example, IDs 1 and 4 give 5; an empty list gives DefaultIfEmpty's 0, so the
            // first robot gets ID 1.
            return this.rcs.Select(rc => rc.ID).DefaultIfEmpty(0).Max() + 1;
        }
    }
}
