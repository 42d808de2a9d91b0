// ロボット（実機）の代わりに動く簡易スタブ．RobotManager から受け取った行を，ロボットが話す代わりに表示し，
// 話し終わったところで 1 行返す．
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PresenSota.Stubs
{
    /// <summary>
    /// ロボットのスタブ．指定したアドレスとポートで待ち受ける
    /// </summary>
    public class RobotStub
    {
        /// <summary>1 文字を話すのにかかる時間（ミリ秒）</summary>
        private const int MILLISECONDS_PER_CHAR = 50;

        private readonly TcpListener listener;

        /// <summary>話し終わった行（受け取ったまま）</summary>
        public readonly List<string> Heard = new List<string>();

        public RobotStub(IPAddress address, int port)
        {
            this.listener = new TcpListener(address, port);
            this.listener.Start();
            Task.Run(this.AcceptLoop);
        }

        /// <summary>
        /// 待ち受けをやめる
        /// </summary>
        public void Stop()
        {
            this.listener.Stop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await this.listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => this.Talk(client));
            }
        }

        private void Talk(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // 声の種類，高さ，抑揚，速さ，高さを上げるか（1/0），テキスト
                        string[] f = line.Split('\t', 6);
                        string text = f[f.Length - 1];
                        Console.WriteLine((f.Length == 6)
                            ? $"種類 {f[0]} 高さ {f[1]} 抑揚 {f[2]} 速さ {f[3]} 高さを上げる {f[4]}：{text}"
                            : line);
                        Thread.Sleep(text.Length * MILLISECONDS_PER_CHAR);
                        lock (this.Heard)
                        {
                            this.Heard.Add(line);
                        }
                        writer.WriteLine("done");
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
