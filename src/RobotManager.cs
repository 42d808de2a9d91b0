/*
 * Owns one TCP connection to a robot on port 9001, using UTF-8 text lines that end with "\n".
 * CanConnectRobot connects lazily, with a 3-second timeout, and creates the reader and writer.
 * Speak needs a successful connect first: it sends one line and blocks until the robot sends any
 * line back. SelectSpeaker is a static helper that picks which manager handles a notes line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PresenSota
{
    /// <summary>
    /// ロボット 1 台との接続．1 行のテキストを送り，話し終わりの返事を待つ
    /// </summary>
    public class RobotManager
    {
        /// <summary>ロボットの待ち受けポート</summary>
        public const int ROBOT_PORT = 9001;

        /// <summary>接続のタイムアウト（ミリ秒）</summary>
        private const int CONNECT_TIMEOUT = 3000;

        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;

        /// <summary>ロボットの設定</summary>
        public RobotConnection rc { get; }

        /// <summary>ロボットの IP アドレス．IP アドレスでなければ null</summary>
        public IPAddress robotIP { get; }

        public RobotManager(RobotConnection rc)
        {
            this.rc = rc;
            IPAddress ip;
            // Host names such as "robot.local" are not resolved; robotIP stays null and connecting
            // fails.
            this.robotIP = IPAddress.TryParse(rc.ipAddress, out ip) ? ip : null;
        }

        /// <summary>
        /// ロボットに接続する（接続済みならそのまま）
        /// </summary>
        /// <returns>接続できれば true</returns>
        public bool CanConnectRobot()
        {
            // An existing connection is reused as long as its last socket operation succeeded.
            if (this.client != null && this.client.Connected)
            {
                return true;
            }
            if (this.robotIP == null)
            {
                return false;
            }
            // The client uses the address's own family, so IPv6 addresses can connect as well.
            TcpClient newClient = new TcpClient(this.robotIP.AddressFamily);
            try
            {
                // Wait returns false after 3000 ms; a refused connection makes Wait throw, and the
                // catch handles it. Both paths discard the new client.
                if (!newClient.ConnectAsync(this.robotIP, ROBOT_PORT).Wait(CONNECT_TIMEOUT))
                {
                    newClient.Close();
                    return false;
                }
            }
            catch (Exception)
            {
                newClient.Close();
                return false;
            }
            this.client = newClient;
            NetworkStream stream = newClient.GetStream();
            // UTF8Encoding(false) keeps the writer from sending a byte-order mark before the first
            // line.
            this.reader = new StreamReader(stream, new UTF8Encoding(false));
            // AutoFlush sends each line at once, and NewLine "\n" avoids the Windows CRLF ending.
            this.writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            return true;
        }

        /// <summary>
        /// ロボットに話させ，話し終わるまで待つ
        /// </summary>
        /// <param name="text">話すテキスト</param>
        /// <param name="fixUpPitch">声の高さを上げるか</param>
        public void Speak(string text, bool fixUpPitch)
        {
            // Tabs and line breaks become spaces, so the text stays one field on one line. For
            // example, "おはよう\tございます" becomes "おはよう ございます".
            string oneLine = text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
            // For example, model 2, pitch 3, intonation 4, rate 5 and fixUpPitch true send
            // "2\t3\t4\t5\t1\t" followed by the text.
            this.writer.WriteLine(string.Join("\t", this.rc.voicetypeModel, this.rc.voicetypePitch,
                this.rc.voicetypeIntonation, this.rc.voicetypeSpeechRate, fixUpPitch ? 1 : 0, oneLine));
            // The reply's content is ignored; only end of stream, which gives null, counts as a
            // lost robot.
            if (this.reader.ReadLine() == null)
            {
                throw new IOException("ロボットとの接続が切れました．IP：" + this.robotIP);
            }
        }

        /// <summary>
        /// 接続を閉じる
        /// </summary>
        public void Close()
        {
            if (this.client != null)
            {
                this.client.Close();
                this.client = null;
            }
        }

        /// <summary>
        /// ノートの 1 行を話すロボットを選ぶ．「N:テキスト」は ID が N のロボット，それ以外は先頭のロボット
        /// </summary>
        /// <param name="rms">接続中のロボット</param>
        /// <param name="line">ノートの 1 行</param>
        /// <param name="text">話すテキスト</param>
        /// <returns>話すロボット．空行や該当するロボットがいなければ null</returns>
        public static RobotManager SelectSpeaker(List<RobotManager> rms, string line, out string text)
        {
            text = line.Trim();
            RobotManager speaker = rms.FirstOrDefault();
            // The ID prefix must come before the first colon. A colon at position 0, as in ":abc",
            // leaves the first robot and the whole text.
            int colon = text.IndexOf(':');
            int id;
            // For example, "5: こんにちは " selects ID 5 and says "こんにちは", while "注意:ここから" has no
            // numeric prefix, so the first robot says the whole line.
            if (colon > 0 && int.TryParse(text.Substring(0, colon), out id))
            {
                speaker = rms.FirstOrDefault(rm => rm.rc.ID == id);
                text = text.Substring(colon + 1).Trim();
            }
            // An unknown ID, a prefix with no text such as "5:", a blank line and an empty list
            // all give null.
            return (text.Length == 0) ? null : speaker;
        }
    }
}
