/*
 * Holds one row of the robot list: the ID used in notes prefixes, the use flag, the address text
 * and four voice values. The copy constructor and Clone copy every property. This lets windows
 * edit or use copies without changing the saved list.
 */
using System;

namespace PresenSota
{
    /// <summary>
    /// ロボット 1 台の接続先と声の設定（ロボット一覧の 1 行）
    /// </summary>
    public class RobotConnection : ICloneable
    {
        /// <summary>ロボットの ID（ノートの「ID:」で指定する）</summary>
        public int ID { get; set; }

        /// <summary>発表に使うかどうか</summary>
        public bool useFlag { get; set; }

        /// <summary>ロボットの IP アドレス（入力されたまま）</summary>
        public string ipAddress { get; set; }

        /// <summary>声の種類（0：ロボットの既定値）</summary>
        public int voicetypeModel { get; set; }

        /// <summary>声の高さ（0：ロボットの既定値）</summary>
        public int voicetypePitch { get; set; }

        /// <summary>抑揚（0：ロボットの既定値）</summary>
        public int voicetypeIntonation { get; set; }

        /// <summary>話す速さ（0：ロボットの既定値）</summary>
        public int voicetypeSpeechRate { get; set; }

        /// <summary>
        /// Lets object initializers, as in the tests, build a row property by property.
        /// </summary>
        public RobotConnection()
        {
        }

        /// <summary>
        /// コピーを作る
        /// </summary>
        /// <param name="rc">コピー元</param>
        public RobotConnection(RobotConnection rc)
        {
            this.ID = rc.ID;
            this.useFlag = rc.useFlag;
            // Strings are immutable, so sharing the address text still leaves the copy
            // independent.
            this.ipAddress = rc.ipAddress;
            this.voicetypeModel = rc.voicetypeModel;
            this.voicetypePitch = rc.voicetypePitch;
            this.voicetypeIntonation = rc.voicetypeIntonation;
            this.voicetypeSpeechRate = rc.voicetypeSpeechRate;
        }

        public object Clone()
        {
            return new RobotConnection(this);
        }
    }
}
