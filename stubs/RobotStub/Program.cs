// ロボット（実機）の代わりに動く簡易スタブの起動．
// dotnet run --project stubs/RobotStub -- [アドレス] [ポート]
using System;
using System.Net;
using System.Threading;

namespace PresenSota.Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            IPAddress address = IPAddress.Parse((args.Length > 0) ? args[0] : "127.0.0.1");
            int port = (args.Length > 1) ? int.Parse(args[1]) : RobotManager.ROBOT_PORT;
            new RobotStub(address, port);
            Console.WriteLine($"ロボットのスタブ：{address}:{port} で待ち受けています（Ctrl+C で終了）");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
