/*
 * xUnit tests of RobotManager against RobotStub, or a bare TcpListener, on loopback port 9001.
 * They cover the line format sent per Speak, connection failures, a lost robot, and speaker
 * selection from notes prefixes.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PresenSota;
using PresenSota.Stubs;
using Xunit;

namespace PresenSota.Tests
{
    /// <summary>
    /// ロボットとの接続（ロボットはスタブ）．ポートが同じなので順に実行する
    /// </summary>
    public class RobotManagerTests
    {
        private static RobotManager Robot(int id, string ip)
        {
            // The fixed voice values 2, 3, 4 and 5 make every expected line start with
            // "2\t3\t4\t5\t".
            return new RobotManager(new RobotConnection
            {
                ID = id, useFlag = true, ipAddress = ip,
                voicetypeModel = 2, voicetypePitch = 3, voicetypeIntonation = 4, voicetypeSpeechRate = 5,
            });
        }

        [Fact]
        public void SpeaksEachLineAfterTheAnswerToTheLastOne()
        {
            // The stub must be listening before CanConnectRobot is called.
            RobotStub stub = new RobotStub(IPAddress.Loopback, RobotManager.ROBOT_PORT);
            RobotManager rm = Robot(1, "127.0.0.1");
            try
            {
                Assert.True(rm.CanConnectRobot());

                rm.Speak("おはよう\tございます", true);
                // Speak returns only after the stub's reply, which comes after the line is added
                // to Heard, so Heard can be checked right away. The tab has become a space, and
                // the pitch flag is 1.
                Assert.Equal(new[] { "2\t3\t4\t5\t1\tおはよう ございます" }, stub.Heard);

                rm.Speak("はい", false);
                Assert.Equal(new[] { "2\t3\t4\t5\t1\tおはよう ございます", "2\t3\t4\t5\t0\tはい" }, stub.Heard);
            }
            finally
            {
                rm.Close();
                stub.Stop();
            }
        }

        [Fact]
        public void CannotConnectWithoutAnAddressOrARobot()
        {
            // A host name is not parsed as an address, so robotIP is null.
            RobotManager notAnAddress = Robot(1, "robot.local");
            Assert.Null(notAnAddress.robotIP);
            Assert.False(notAnAddress.CanConnectRobot());

            // Nothing listens at this address and port, so the connection fails or times out
            // within 3 seconds.
            Assert.False(Robot(2, "127.0.0.9").CanConnectRobot());
        }

        [Fact]
        public void SpeakThrowsWhenTheRobotIsLost()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, RobotManager.ROBOT_PORT);
            listener.Start();
            RobotManager rm = Robot(1, "127.0.0.1");
            try
            {
                Assert.True(rm.CanConnectRobot());
                // The accepted socket is closed at once, so Speak's read sees the connection end
                // and throws an IOException or a subclass of it.
                listener.AcceptTcpClient().Close();

                Assert.ThrowsAny<IOException>(() => rm.Speak("もしもし", false));
            }
            finally
            {
                rm.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void SelectSpeakerFollowsTheIdPrefixOfANotesLine()
        {
            RobotManager first = Robot(2, "127.0.0.1");
            RobotManager second = Robot(5, "127.0.0.2");
            List<RobotManager> rms = new List<RobotManager> { first, second };
            string text;

            Assert.Same(second, RobotManager.SelectSpeaker(rms, "5: こんにちは ", out text));
            Assert.Equal("こんにちは", text);

            Assert.Same(first, RobotManager.SelectSpeaker(rms, "注意:ここから", out text));
            Assert.Equal("注意:ここから", text);

            // ID 3 is in neither robot, "5:" leaves no text, the blank line is empty after
            // trimming, and the empty list has no first robot.
            Assert.Null(RobotManager.SelectSpeaker(rms, "3:だれもいない", out text));
            Assert.Null(RobotManager.SelectSpeaker(rms, "5:", out text));
            Assert.Null(RobotManager.SelectSpeaker(rms, "  ", out text));
            Assert.Null(RobotManager.SelectSpeaker(new List<RobotManager>(), "よろしく", out text));
        }
    }
}
