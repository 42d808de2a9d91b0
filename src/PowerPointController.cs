/*
 * Runs a PowerPoint slide show through COM late binding and has the connected robots speak each
 * slide's notes. StartPresentation blocks its caller: it opens the file, steps through the slides,
 * and for each slide SpeakNotes splits the notes into lines, SelectSpeaker picks a robot, and
 * Speak waits until that robot answers. Other threads steer the loop only through the volatile
 * flags: NextForcibly skips the rest of a slide, and Dispose stops the show. EndPresentation,
 * guarded by a lock, closes PowerPoint and the robots once per run. rms must be filled and
 * connected before StartPresentation is called.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace PresenSota
{
    /// <summary>
    /// PowerPoint のスライドショーを動かし，各スライドのノートをロボットに話させる
    /// </summary>
    public class PowerPointController : IDisposable
    {
        // PowerPoint の定数
        private const int MSO_TRUE = -1;
        private const int MSO_FALSE = 0;
        private const int PP_PLACEHOLDER_BODY = 2;

        private MainWindow mainWindow;
        /// <summary>
        /// dynamic, so PowerPoint members are resolved at run time; a failing COM call throws, and
        /// StartPresentation catches it.
        /// </summary>
        private dynamic pptApp = null;
        private dynamic presentation = null;
        /// <summary>
        /// Serializes EndPresentation, which can run both from the show's finally block and from
        /// Dispose on another thread.
        /// </summary>
        private readonly object lockObject = new object();
        private volatile bool isRunning = false;
        private volatile bool isStop = false;
        private volatile bool isNext = false;

        /// <summary>ロボット一覧</summary>
        public RobotConnectionLists rcl;

        /// <summary>発表に使うロボット（開始前に MainWindow が入れる）</summary>
        public List<RobotManager> rms;

        public PowerPointController(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
            this.rcl = new RobotConnectionLists();
            this.rms = new List<RobotManager>();
        }

        /// <summary>
        /// 発表中かどうか
        /// </summary>
        public bool IsPresentationRunning()
        {
            return this.isRunning;
        }

        /// <summary>
        /// スライドショーを実行し，終わるまで戻らない
        /// </summary>
        /// <param name="fileName">プレゼンテーションのファイル</param>
        /// <param name="fixUpPitch">声の高さを上げるか</param>
        /// <param name="loopNumber">繰り返す回数（0：スライドショーが終了されるまで）</param>
        /// <param name="startPage">最初の回の開始ページ（0 始まり）</param>
        public void StartPresentation(string fileName, bool fixUpPitch, int loopNumber, int startPage)
        {
            // Set before the try so the EndPresentation in the finally block does not return
            // early, even when opening the file fails.
            this.isRunning = true;
            this.isStop = false;
            try
            {
                // With throwOnError set to true, a machine without a registered PowerPoint throws
                // here, and the error message is shown below.
                this.pptApp = Activator.CreateInstance(Type.GetTypeFromProgID("PowerPoint.Application", true));
                // The arguments are ReadOnly true, Untitled false and WithWindow false, so the
                // file opens read-only with no document window.
                this.presentation = this.pptApp.Presentations.Open(fileName, MSO_TRUE, MSO_FALSE, MSO_FALSE);
                dynamic view = this.presentation.SlideShowSettings.Run().View;
                int count = this.presentation.Slides.Count;

                // loopNumber 0 repeats until the show ends; both loops check IsShowEnded, so a
                // stop takes effect before the next slide.
                for (int loop = 0; (loopNumber == 0 || loop < loopNumber) && !this.IsShowEnded(); loop++)
                {
                    // PowerPoint slides are 1-based. For example, with 10 slides, startPage 2
                    // starts the first round at slide 3, startPage 20 is clamped to slide 10, and
                    // every later round starts at slide 1.
                    int first = (loop == 0) ? Math.Min(startPage + 1, count) : 1;
                    for (int page = first; page <= count && !this.IsShowEnded(); page++)
                    {
                        view.GotoSlide(page);
                        this.SpeakNotes(this.presentation.Slides[page], fixUpPitch);
                    }
                }
            }
            catch (Exception err)
            {
                // After Dispose sets isStop, errors from PowerPoint being closed under the loop
                // are expected and stay silent.
                if (!this.isStop)
                {
                    MessageBox.Show(err.Message, PresenSota.Properties.Settings.Default.ExeName, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                // Cleanup runs whether the show ended normally, failed or was stopped.
                this.EndPresentation();
            }
        }

        /// <summary>
        /// 今のスライドの残りのノートを飛ばし，話し中のロボットが話し終わったら次のスライドへ進む
        /// </summary>
        public void NextForcibly()
        {
            // The line being spoken is not cut off; SpeakNotes checks the flag before each
            // following line and resets it at the next slide.
            this.isNext = true;
        }

        /// <summary>
        /// ロボットとの接続を閉じる
        /// </summary>
        public void CloseRobots()
        {
            foreach (RobotManager rm in this.rms)
            {
                rm.Close();
            }
            // The list is emptied so that the next presentation or text-to-speech window builds it
            // again.
            this.rms.Clear();
        }

        public void Dispose()
        {
            // isStop is set before the shutdown, so the show loop treats the resulting COM errors
            // as a stop rather than reporting them.
            this.isStop = true;
            this.EndPresentation();
        }

        /// <summary>
        /// スライドのノートを 1 行ずつロボットに話させる
        /// </summary>
        private void SpeakNotes(dynamic slide, bool fixUpPitch)
        {
            // Reset for each slide, so a skip affects only the slide that was showing when it was
            // requested.
            this.isNext = false;
            string notes = "";
            // Only the text of a body placeholder is read. If there are several, the last one
            // wins; if there is none, the notes stay empty.
            foreach (dynamic shape in slide.NotesPage.Shapes.Placeholders)
            {
                if (shape.PlaceholderFormat.Type == PP_PLACEHOLDER_BODY)
                {
                    notes = shape.TextFrame.TextRange.Text;
                }
            }

            // A "\r\n" break yields an empty entry between the two characters, and SelectSpeaker
            // returns null for it, so blank entries are skipped.
            foreach (string line in notes.Split('\r', '\n', '\v'))
            {
                if (this.isNext || this.IsShowEnded())
                {
                    return;
                }
                string text;
                RobotManager rm = RobotManager.SelectSpeaker(this.rms, line, out text);
                if (rm != null)
                {
                    // Blocks until the robot replies; if the connection drops, the IOException
                    // ends the whole show through StartPresentation's catch.
                    rm.Speak(text, fixUpPitch);
                }
            }
        }

        /// <summary>
        /// スライドショーが終わったか（PowerPoint で終了された場合も含む）
        /// </summary>
        private bool IsShowEnded()
        {
            try
            {
                // Zero windows means the show was ended in PowerPoint; any COM failure, such as
                // PowerPoint having quit, also counts as ended.
                return this.isStop || this.pptApp.SlideShowWindows.Count == 0;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// スライドショーと PowerPoint を終了し，ロボットとの接続を閉じてメイン画面を戻す
        /// </summary>
        private void EndPresentation()
        {
            lock (this.lockObject)
            {
                // A second call, such as Dispose after a normal end, does nothing, so PowerPoint
                // and the robots are closed only once per run.
                if (!this.isRunning)
                {
                    return;
                }
                // Each COM call has its own try, so a failing Close does not prevent Quit, and
                // failures here are ignored.
                try
                {
                    if (this.presentation != null)
                    {
                        this.presentation.Close();
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if (this.pptApp != null)
                    {
                        this.pptApp.Quit();
                    }
                }
                catch (Exception)
                {
                }
                this.presentation = null;
                this.pptApp = null;

                this.CloseRobots();
                this.isRunning = false;
            }
            this.mainWindow.ChangeWindowState(WindowState.Normal);
        }
    }
}
