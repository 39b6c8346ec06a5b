/*
 * Checks Kermit's receive rules by feeding it hand-built packets one byte at a time and decoding
 * the packets it writes back. It covers each block check type, control prefixing, dropping of bad
 * or out-of-order packets, an abort after a file ends, and the retry limit. The write callback
 * copies each reply into sent. The settings callback answers Cancel, and the upload folder is a
 * fresh temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using JalmeTix;
using Xunit;

namespace Tests
{
    /// <summary>Kermit packets, built here as a sender builds them, fed to Kermit.Input.</summary>
    public class KermitRulesTests : IDisposable
    {
        string folder = Path.Combine(Path.GetTempPath(), "kermit-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        List<byte[]> sent = new List<byte[]>();
        Kermit kermit;

        public KermitRulesTests()
        {
            Directory.CreateDirectory(folder);
            kermit = new Kermit((buffer, count) => sent.Add(buffer.Take(count).ToArray()), () => DialogResult.Cancel);
            kermit.SetUploadFolder(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static byte[] Check(IEnumerable<byte> bytes, int type)
        {
            // Type 1 folds the top two bits of the byte sum into its low six bits, giving one
            // character. Type 2 splits the sum's low twelve bits over two characters. Any other
            // type gives three characters from a reflected CRC with polynomial 0x8408 starting at
            // 0, split 4, 6 and 6 bits. Each character is offset by 32. Example for type 1: bytes
            // 35, 32 and 78 sum to 145, and (145 + 2) & 63 is 19, giving 51.
            int sum = bytes.Sum(b => b);
            if (type == 1)
                return new[] { (byte)(32 + ((sum + ((sum & 0xC0) >> 6)) & 63)) };
            if (type == 2)
                return new[] { (byte)(32 + ((sum >> 6) & 63)), (byte)(32 + (sum & 63)) };
            int crc = 0;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
            }
            return new[] { (byte)(32 + (crc >> 12)), (byte)(32 + ((crc >> 6) & 63)), (byte)(32 + (crc & 63)) };
        }

        void Feed(char type, int seq, string data, int check = 1, bool corrupt = false)
        {
            // The length character is 32 plus the count of sequence, type, data and check
            // characters after it. For example, "a.txt" with a 3-character check gives 32 + 10 =
            // 42.
            List<byte> body = new List<byte> { (byte)(34 + data.Length + check), (byte)(32 + seq), (byte)type };
            // Code page 28591 turns each character into one byte of the same value.
            body.AddRange(Encoding.GetEncoding(28591).GetBytes(data));
            byte[] sum = Check(body, check);
            if (corrupt)
                sum[0]++;
            // Each packet is framed by byte 1 before it and byte 13 after it.
            foreach (byte b in new byte[] { 1 }.Concat(body).Concat(sum).Concat(new byte[] { 13 }))
                kermit.Input(b);
        }

        /// <summary>Type and sequence of the last packet sent back, after checking its check field.</summary>
        string Reply(int check = 1)
        {
            byte[] p = sent.Last();
            Assert.Equal(1, p[0]);
            Assert.Equal(13, p[p.Length - 1]);
            // The body runs from the length byte up to the check characters. p[2] holds the
            // sequence and p[3] the type, so an ack for packet 2 reads Y2.
            byte[] body = p.Skip(1).Take(p.Length - 2 - check).ToArray();
            Assert.Equal(Check(body, check), p.Skip(p.Length - 1 - check).Take(check).ToArray());
            return (char)p[3] + "" + (p[2] - 32);
        }

        void Start(int check)
        {
            // The last send-init character asks for block check type 1, 2 or 3. The reply's
            // check-type field, the eighth data byte, must echo it. The ack to S is checked with
            // type 1, and the F ack uses the agreed type.
            Feed('S', 0, "~* @-#Y" + check);
            Assert.Equal("Y0", Reply());
            Assert.Equal('0' + check, sent.Last()[4 + 7]);
            Feed('F', 1, "a.txt", check);
            Assert.Equal("Y1", Reply(check));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void ReceivesWithEachCheckTypeAndControlPrefix(int check)
        {
            Start(check);
            Assert.True(kermit.active);
            // '#' is the control prefix: ## is a literal #, #M and #J become carriage return and
            // line feed, and ~ passes through unchanged.
            Feed('D', 2, "a##b#M#J~", check);
            Assert.Equal("Y2", Reply(check));
            // Z ends the file and B the session, after which the receiver is expected to be
            // inactive.
            Feed('Z', 3, "", check);
            Feed('B', 4, "", check);
            Assert.Equal("Y4", Reply(check));
            Assert.False(kermit.active);
            Assert.Equal("a#b\r\n~", File.ReadAllText(Path.Combine(folder, "a.txt")));
        }

        [Fact]
        public void ACancelAfterTheFileIsCompleteKeepsIt()
        {
            Start(1);
            Feed('D', 2, "done");
            Feed('Z', 3, "");
            // After an abort that follows Z, the B is answered with an error packet, yet the
            // complete file is kept.
            kermit.Abort();
            Feed('B', 4, "");
            Assert.Equal("E4", Reply());
            Assert.Equal("done", File.ReadAllText(Path.Combine(folder, "a.txt")));
        }

        [Fact]
        public void DropsBadChecksAndRepeatedOrOutOfOrderPackets()
        {
            Start(1);
            Feed('D', 2, "ab");
            int replies = sent.Count;
            // A corrupted packet gets no reply at all, and a repeat of packet 2 is acked again.
            // Packet 5 skips ahead, so it gets the last good ack, Y2, and is not stored.
            Feed('D', 3, "xx", corrupt: true);
            Assert.Equal(replies, sent.Count);
            Feed('D', 2, "ab");
            Assert.Equal("Y2", Reply());
            Feed('D', 5, "zz");
            Assert.Equal("Y2", Reply());
            Feed('D', 3, "cd");
            Assert.Equal("Y3", Reply());
            Feed('Z', 4, "");
            Feed('B', 5, "");
            Assert.Equal("abcd", File.ReadAllText(Path.Combine(folder, "a.txt")));
        }

        [Fact]
        public void RetriesGiveUpAfterNinePackets()
        {
            // With no S first, an F packet is refused with N0 eight times and the ninth gets an
            // error. After a proper start, eight repeats of packet 1 are re-acked. The ninth ends
            // the transfer with an error and leaves the receiver inactive.
            for (int i = 0; i < 8; i++)
            {
                Feed('F', 0, "a.txt");
                Assert.Equal("N0", Reply());
            }
            Feed('F', 0, "a.txt");
            Assert.Equal("E0", Reply());

            Start(1);
            for (int i = 0; i < 8; i++)
            {
                Feed('D', 1, "repeat");
                Assert.Equal("Y1", Reply());
            }
            Feed('D', 1, "repeat");
            Assert.Equal("E1", Reply());
            Assert.False(kermit.active);
        }
    }
}
