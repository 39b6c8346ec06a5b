namespace JalmeTix
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Windows.Forms;
	using System.Text;
	using System.IO;
	using MiscLib;

	/// <summary>
	/// Carries the status text shown to the user; ShowStatus puts the current header, a blank line
	/// and the message into it.
	/// </summary>
	public class KermitTransferEventArgs : EventArgs
	{
		private string status;

		public KermitTransferEventArgs(string status)
		{
			this.status = status;
		}

		public string Status
		{
			get
			{
				return this.status;
			}
		}
	}

	public delegate void KermitTransferEventHandler(object sender, KermitTransferEventArgs e);

	/// <summary>
	/// Bytes and lines received so far; Close reports -1 for both to mark the end of a transfer.
	/// </summary>
	public class KermitBytesTransferedEventArgs : EventArgs
	{
		private long bytes;
		private long lines;

		public KermitBytesTransferedEventArgs(long bytes, long lines)
		{
			this.bytes = bytes;
			this.lines = lines;
		}

		public long Bytes
		{
			get
			{
				return this.bytes;
			}
		}

		public long Lines
		{
			get
			{
				return this.lines;
			}
		}
	}

	public delegate void KermitBytesTransferedEventHandler(object sender, KermitBytesTransferedEventArgs e);

	/// <summary>
	/// Receive-only Kermit. Each byte from Input moves the byte parser; each valid packet is handed
	/// to the packet handler for the current stage.
	/// </summary>
	public class Kermit : UserControl
	{
		public struct Kermitvars
		{
			public byte index;						/* Array pointer */
			public byte bytesLeft;							/* Length of Data */
			public byte asize;								/* bytes in data */
			public byte ptype;						/* Packet type */
			public byte[] data;						/* Data buffer (always null-terminated) */
			public char[] cdata;
			public ushort csum;						/* Checksum */
			public ushort csumLast;
			public ushort csumFinal;
			public byte maxlen;						/* Maximum length we can send */
			public byte timeout;						/* Timeout */
			public byte numpad;						/* Amount to pad by */
			public byte padchr;						/* Padding */
			public byte eol;							/* EOL character we need */
			public byte qctrl;						/* Control char prefix */
			public byte futqctrl;						/* Control char prefix */
			public byte chktype;						/* Block check type */
			public byte futchktype;					/* Block check type */
			public byte seq;							/* Sequence number */
			public byte aseq;
			public long bytcnt;
			public byte[] SendBuf;
			public byte SendBufIndex;
			public bool abort;
			public int retries;
			public int info;
			public byte[] sbuf;

		};

		private const byte KERMARK = 0x01;			/* ASCII Control A for QMODEM */
		private const short KERPOLY = 0x1081;			/* Polynomial for Kermit crc-16s */
		private const byte sizeof_ker_rec_buff = 80;	/* 80 for cp/m */

		private Kermitvars kermit;

		public bool active = false;

		private long bytesReceived = 0;
		private long linesReceived = 0;

		private const string strKerinit = " % @-#N3N";

		private string fullfilename;

		private string strKermitUploadFolder = "";

		FileStream fsKermitUpload;
		BinaryWriter bwKermitUpload;

		private string KermitStatusHeader = "";

		public delegate void Delegate_KermitOut(byte[] SendBuf, byte numBytes);
		private delegate void Delegate_ProcessKermitByte(byte b);
		private delegate void Delegate_ProcessKermitPacket();

		/// <summary>
		/// The byte parser decodes one packet at a time and falls back to KermitGetIdle on any bad
		/// byte until the next KERMARK.
		/// </summary>
		private Delegate_ProcessKermitByte processKermitByte;
		/// <summary>
		/// The packet handler follows the stages S, then F, then D/Z, then F or B; null after
		/// Close.
		/// </summary>
		private Delegate_ProcessKermitPacket processKermitPacket;

		private Delegate_KermitOut kermitOut;

		public delegate DialogResult Delegate_ShowSettingsDialog();

		private Delegate_ShowSettingsDialog showSettingsDialog;

		public Kermit(Delegate_KermitOut callbackKermitOut, Delegate_ShowSettingsDialog callbackShowSettingsDialog)
		{
			this.kermitOut = callbackKermitOut;
			this.showSettingsDialog = callbackShowSettingsDialog;
			this.InitKermit();
		}

		public event KermitTransferEventHandler KermitTransfer;

		protected virtual void OnKermitTransfer(KermitTransferEventArgs e)
		{
			if (this.KermitTransfer != null)
				this.KermitTransfer(this, e);
		}

		public event KermitBytesTransferedEventHandler KermitBytesTransfered;

		protected virtual void OnKermitBytesTransfered(KermitBytesTransferedEventArgs e)
		{
			if (this.KermitBytesTransfered != null)
				this.KermitBytesTransfered(this, e);
		}

		public void InitKermit()
		{
			this.kermit.data = new byte[256];
			this.kermit.cdata = new char[256];
			this.kermit.SendBuf = new byte[256];
			this.Reset();
		}

		public void SetUploadFolder(string folder)
		{
			this.strKermitUploadFolder = folder;
		}

		public void Reset()
		{
			this.kermit.abort = false;
			this.active = false;
			this.bytesReceived = 0;
			this.linesReceived = 0;
			this.SetKermitDefaults();
			this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetIdle);
			this.processKermitPacket = new Delegate_ProcessKermitPacket(this.KermitPacketWaitForStart);
			this.KermitStatusHeader = "";
		}

		public void Abort()
		{
			this.kermit.abort = true;
		}

		public bool Input(byte b)
		{
			this.kerchk(b);
			// A mark restarts parsing even in mid-packet. kerchk runs first and csum is cleared
			// afterwards, so the mark is never part of the sum, matching kersend.
			if (b == KERMARK)
			{
				this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetAsize);
				this.kermit.csum = 0;
			}
			else
			{
				if (this.processKermitByte != null)
					this.processKermitByte(b);
			}
			return active;
		}

		private void SetKermitDefaults()
		{
			this.kermit.maxlen = 80;			/* Max 80 bytes in send packet */
			this.kermit.timeout = 5;						/* Timeout */
			this.kermit.numpad = 0;						/* We are not padding */
			this.kermit.padchr = 0;						/* Padding */
			this.kermit.eol = 13;	  					/* EOL we need, CR for RT11, YES WE ARE RT11 */
			this.kermit.qctrl = 255;						/* Control char repeat #, 255 = none */
			this.kermit.futqctrl = this.kermit.qctrl;
			this.kermit.chktype = 1;						/* Block check=1 byte sum */
			this.kermit.futchktype = this.kermit.chktype;					/* Block check=1 byte sum */
			this.kermit.seq = 0;							/* sequence number */
			this.kermit.aseq = 0;
			this.kermit.bytcnt = 0;						/* Bytes we have sent or received that have been acknowleged by the files */

		}

		private void KermitGetIdle(byte b)
		{
			// DO NOTHING
		}

		private void KermitGetAsize(byte b)
		{
			// The length char is 32 + seq + type + data + check chars, so 34 + chktype means an
			// empty data field. With chktype 1, '#' (35) gives bytesLeft 0.
			byte low_limit = (byte)(34 + this.kermit.chktype);
			if (b < low_limit || b > 126)
			{
				this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetIdle);
			}
			else
			{
				this.kermit.bytesLeft = (byte)(b - 32 - 2 - this.kermit.chktype);
				this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetSeq);
			}
		}

		private void KermitGetSeq(byte b)
		{
			// Sequence chars 32..95 map to 0..63.
			if (b < 32 || b > 95)
			{
				this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetIdle);
			}
			else
			{
				this.kermit.aseq = (byte)(b - 32);
				this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetPacketType);
			}
		}

		private void KermitGetPacketType(byte b)
		{
			// Any other packet type is dropped without a reply; the next mark restarts parsing.
			if (b < 32 || b > 95 || !"SFDZBYNE".Contains((char)b))
			{
				this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetIdle);
			}
			else
			{
				this.kermit.ptype = b;
				this.kermit.index = 0;
				this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetData);
			}
		}

		void kerchk(byte b)
		{
			// csumLast is the sum before this byte. The first check char has already been summed
			// when KermitGetData sees it, so csumFinal = csumLast leaves it out.
			this.kermit.csumLast = this.kermit.csum;
			if (this.kermit.chktype <= 2)	/* For these we'll sum */
				this.kermit.csum += b;
			else						/* Otherwise CRC-16 */
			{
				// CRC mode (chktype 3) feeds the byte as two nibbles, low nibble first; types 1
				// and 2 both use a plain sum.
				this.kermit.csum = (ushort)((this.kermit.csum >> 4) ^ (((this.kermit.csum ^ b) & 0x0F) * KERPOLY));
				this.kermit.csum = (ushort)((this.kermit.csum >> 4) ^ (((this.kermit.csum ^ (b >> 4)) & 0x0F) * KERPOLY));
			}
		}

		private void KermitGetData(byte b)
		{
			if (this.kermit.bytesLeft > 0)	/* If we're not at the end of the packet... */
			{
				// Control detection uses the 7-bit value, but the stored byte keeps its high bit.
				byte bTest = (byte)(b & 0x7F);
				if (bTest < 32 || bTest == 127)	/* Ignore unknown control chars */
					this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetIdle);
				else if (b == this.kermit.qctrl)	/* If it's ctl-C escape prefix, get next character */
					this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetDataCtrl);
				else
					this.KermitGetStoreDataByte(b);
			}
			else		/* Last data Char, now for checksum */
			{
				// bytesLeft is 0 here, so b is the first check char and index is the decoded data
				// count.
				this.kermit.csumFinal = this.kermit.csumLast;
				this.kermit.asize = this.kermit.index;		/* remember this character count for later */

				switch (this.kermit.chktype)
				{
					case 1:		/* 1 character checksum */
						if (this.calc_1byte_kercsum(this.kermit.csumFinal) != b)
						{
							this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetIdle);
						}
						else
							this.KermitProcessPacket();	/* Else parse the packet */
						break;
					// The two-char check covers the low 12 bits of the sum, so b is already the
					// middle char.
					case 2:
						this.KermitGetMidSum(b);
						break;

					case 3:
						// The top char carries bits 12..15 of the CRC.
						if (this.calc_crc(this.kermit.csumFinal, 12) != b)
						{
							MessageBox.Show("bad top");
							this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetIdle);
						}
						else
							this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetMidSum);
						break;
				}
			}
		}

		private void KermitGetMidSum(byte b)
		{
			if (this.calc_crc(this.kermit.csumFinal, 6) != b)
			{
				MessageBox.Show("bad mid");
				this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetIdle);
			}
			else
				this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetLowSum);
		}

		private void KermitGetLowSum(byte b)
		{
			if (this.calc_crc(this.kermit.csumFinal, 0) != b)
			{
				MessageBox.Show("bad low");
				this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetIdle);
			}
			else
				this.KermitProcessPacket();
		}

		private byte calc_1byte_kercsum(ushort bc)
		{
			// Folds bits 6..7 back into the low six. Example: 0x1C3 + 3 = 0x1C6; & 63 = 6; + 32 =
			// 38.
			return (byte)(32 + ((bc + ((bc & 0xC0) >> 6)) & 63));
		}

		private byte calc_crc(ushort bc, int shifts)
		{
			// Six bits from the given shift, made printable by adding 32.
			return (byte)(32 + ((bc >> shifts) & 63));
		}

		private void KermitGetDataCtrl(byte b)
		{
			byte bTest = (byte)(b & 0x7F);
			// Only 7-bit values 0x3F..0x5F are un-XORed; other prefixed chars, such as the prefix
			// char itself, are stored as sent.
			if (bTest > 0x3E && bTest < 0x60)	/* XOR if to be unprefixed */
				b = (byte)(b ^ 64);
			// This covers the prefix char; KermitGetStoreDataByte decrements again for the char it
			// stores.
			this.kermit.bytesLeft--;
			this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetData);
			this.KermitGetStoreDataByte(b);
		}

		private void KermitGetStoreDataByte(byte b)
		{
			// At most 91 data chars (length 126, check type 1), so index stays inside the 256-byte
			// buffers.
			this.kermit.cdata[this.kermit.index] = (char)b;
			this.kermit.data[this.kermit.index++] = b;
			this.kermit.bytesLeft--;
		}

		private void KermitProcessPacket()
		{
			// Set to idle before dispatch, so EOL or padding after the check chars is ignored
			// until the next mark.
			this.processKermitByte = new Delegate_ProcessKermitByte(this.KermitGetIdle);
			if (this.processKermitPacket != null)
				this.processKermitPacket();
		}

		private void KermitPacketWaitForStart()
		{
			// Anything but S with sequence 0 gets a NAK until ker_abort_check gives up.
			if (this.kermit.ptype != 'S' || this.kermit.aseq != 0)
			{
				if (ker_abort_check())
					return;
				this.kersend('N', null, 0);
				return;
			}
			this.kermit.retries = 0;
			this.proc_s_packet();

			byte stemp;
			// The sixth S field is taken only if printable in 0x21..0x3E or 0x60..0x7E; it takes
			// effect in KermitProcessF.
			if (this.kermit.asize > 5)
			{
				stemp = this.kermit.data[5];
				if ((stemp > 0x20) && (stemp < 0x3F))
					this.kermit.futqctrl = stemp;
				if ((stemp > 0x5F) && (stemp < 0x7F))
					this.kermit.futqctrl = stemp;
			}

			if (this.kermit.asize > 7)
			{
				stemp = this.kermit.data[7];
				// '1'..'3' select check type 1..3; it takes effect after the S acknowledgement.
				if ((stemp > 0x30) && (stemp < 0x34))
					this.kermit.futchktype = (byte)(stemp - 0x30);
			}

			// A fresh copy each time, so the patches below never touch strKerinit.
			this.kermit.sbuf = copy_kerinit_to_general_ptr();

			stemp = 0x20;					/* Start with space */
			stemp += this.kermit.timeout;				/* Timeout we need */
			// Example: timeout 5 gives 0x20 + 5 + 2 = 0x27. The -2 branch casts to 254, and adding
			// that to a byte wraps to subtracting 2.
			stemp += (byte)((this.kermit.timeout < 6) ? 2 : -2);  /* Timeout for him */
			this.kermit.sbuf[1] = stemp;

			this.kermit.sbuf[7] = (byte)(0x30 + this.kermit.futchktype);

			this.KermitSendSAck();
			this.active = true;
			this.ShowStatus("Initiating Kermit transfer...");
		}

		private void ShowStatus(string text)
		{
			this.OnKermitTransfer(new KermitTransferEventArgs(this.KermitStatusHeader + "\r\n\r\n" + text));
		}

		private void ShowBytesTransfered(long bytes, long lines)
		{
			this.OnKermitBytesTransfered(new KermitBytesTransferedEventArgs(bytes, lines));
		}

		private void KermitSendSAck()
		{
			Debug.Print("KermitSendSAck");
			// The S acknowledgement always goes out with a 1-char check; the agreed type applies
			// only to later packets, so it must be restored afterwards.
			this.kermit.chktype = 1;
			this.kersend('Y', this.kermit.sbuf, 0);
			this.kermit.chktype = this.kermit.futchktype;
			this.processKermitPacket = new Delegate_ProcessKermitPacket(this.KermitPacketWaitForF);
			this.ShowStatus("Getting file name...");
		}

		private void KermitPacketWaitForF()
		{
			Debug.Print("kermit.ptype=" + this.kermit.ptype + " aseq=" + this.kermit.aseq + " seq=" + this.kermit.seq);
			// A file header must arrive as packet 1; until then the S acknowledgement is repeated.
			if (this.kermit.ptype != 'F' || this.kermit.aseq != 1)
			{
				if (ker_abort_check())
					return;
				this.KermitSendSAck();
			}
			else
				this.KermitProcessF();
		}

		private void KermitProcessF()
		{
			this.kermit.retries = 0;
			// Until this file is opened, an abort must not delete an earlier file at Close.
			this.fsKermitUpload = null;
			// seq is set before kersend so the ACK carries the F packet's number.
			this.kermit.seq = this.kermit.aseq;

			this.kermit.qctrl = this.kermit.futqctrl;

			string filename = new string(this.kermit.cdata, 0, this.kermit.asize);
			Debug.Print("filename:" + filename);
			this.KermitStatusHeader = "Filename:\r\n" + filename;

			// The ACK and the next stage are set before the folder and file checks. A later abort
			// only sets the flag, and ker_abort_check ends the session at the next packet.
			this.kersend('Y', null, 0);
			this.processKermitPacket = new Delegate_ProcessKermitPacket(this.KermitPacketGetFileBytes);

			// Shows the settings dialog again until the folder exists or the user cancels.
			while (!Directory.Exists(this.strKermitUploadFolder))
			{
				if (this.showSettingsDialog == null)
				{
					MessageBox.Show("Cannot show settings dialog");
					this.kermit.abort = true;
					return;
				}

				if (this.showSettingsDialog() == DialogResult.Cancel)
				{
					this.kermit.abort = true;
					return;
				}
			}

			// The name comes from the remote side, so the joined path must pass IsInUploadFolder
			// before any file is touched.
			this.fullfilename = this.strKermitUploadFolder + @"\" + filename;

			if (!this.IsInUploadFolder(this.fullfilename))
			{
				MessageBox.Show("Error trying to open file " + this.fullfilename, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				this.kermit.abort = true;
				return;
			}

			if (File.Exists(this.fullfilename))
			{
				string query = filename + " already exists. Overwrite?\r\n\r\nSelect Yes to overwrite.\r\nSelect No to chose a new name.\r\nSelect Cancel to abort.";
				DialogResult r = MessageBox.Show(query, Application.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
				if (r == DialogResult.Cancel)
				{
					this.kermit.abort = true;
					return;
				}
				else if (r == DialogResult.No)
				{
					// Let the user choose a file name
					SaveFileDialog saveFileDialog = new SaveFileDialog();
					saveFileDialog.InitialDirectory = this.strKermitUploadFolder;
					// The type filter is offered only when the name has a dot.
					int i = filename.LastIndexOf ('.');
					if (i != -1)
					{
						string strExtension = filename.Substring (i + 1);
						saveFileDialog.Filter = string.Format ("{0} files (*.{0})|*.{0}|All files (*.*)|*.*", strExtension);
						saveFileDialog.FilterIndex = 1;
					}
					if (saveFileDialog.ShowDialog() != DialogResult.OK)
					{
						this.kermit.abort = true;
						return;
					}
					this.fullfilename = saveFileDialog.FileName;
				}
			}

			try
			{
				// FileMode.Create truncates an existing file, which the user has already agreed
				// to.
				this.fsKermitUpload = new FileStream(this.fullfilename, FileMode.Create);
				this.bwKermitUpload = new BinaryWriter(this.fsKermitUpload);
			}
			catch
			{
				MessageBox.Show("Error trying to open file " + this.fullfilename, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				this.kermit.abort = true;
				return;
			}

			this.KermitStatusHeader = "Uploading to:\r\n" + this.fullfilename.SmartPathName();
			this.ShowStatus("Receiving...");
		}

		private bool IsInUploadFolder(string path)
		{
			try
			{
				string baseFolder = Path.GetFullPath(this.strKermitUploadFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string full = Path.GetFullPath(path);
				return full.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase) && full.Length > baseFolder.Length;
			}
			catch
			{
				return false;
			}
		}

		private void KermitPacketGetFileBytes()
		{
			// Runs on every packet, so nine bad packets in a row end the transfer; a good D or Z
			// resets retries.
			if (ker_abort_check())
				return;
			// Only the next number (mod 64) is written; a repeated or out-of-order packet is ACKed
			// at the end without writing.
			if (this.kermit.aseq == KerNextSeq())
			{
				if (this.kermit.ptype == 'D')
				{
					this.bytesReceived += this.kermit.asize;
					for (int i = 0; i < this.kermit.asize; i++)
					{
						// Lines are counted as LF bytes.
						if (this.kermit.data[i] == 10)
							this.linesReceived++;
					}
					this.bwKermitUpload.Write(this.kermit.data, 0, this.kermit.asize);

					this.ShowBytesTransfered(this.bytesReceived, this.linesReceived);
					this.ShowStatus("Bytes received:" + this.bytesReceived);
					this.kermit.retries = 0;
					this.kermit.seq = this.kermit.aseq;
					this.kersend('Y', null, 0);
					return;
				}
				else if (this.kermit.ptype == 'Z')
				{
					Debug.Print("got Z:");
					this.kermit.retries = 0;
					this.kermit.seq = this.kermit.aseq;
					this.kersend('Y', null, 0);
					this.processKermitPacket = new Delegate_ProcessKermitPacket(this.KermitPacketGetZAck);
					this.ShowStatus("Transfer complete.");
					// The file is complete: its stream is closed and dropped, so a later abort at
					// Close cannot delete it. A following F opens a new file.
					this.fsKermitUpload.Close();
					this.fsKermitUpload = null;
					return;
				}
			}
			Debug.Print("bad responce in KermitPacketGetFileBytes");
			this.kersend('Y', null, 0);
		}

		private void KermitPacketGetZAck()
		{
			Debug.Print("after z got:" + (char)this.kermit.ptype);
			if (this.kermit.aseq == KerNextSeq())
			{
				if (this.kermit.ptype == 'F')
				{
					this.KermitProcessF();
					return;
				}
			}

			// B ends the session whatever its sequence number.
			if (this.kermit.ptype == 'B')
			{
				this.KermitDone();
			}
			else
			{
				Debug.Print("bad responce in KermitPacketGetZAck");
				if (ker_abort_check())
					return;
				this.kersend('Y', null, 0);
			}
		}

		private bool ker_abort_check()
		{
			this.kermit.retries++;
			// retries above 8 means the ninth call without a reset.
			bool bAbort = this.kermit.ptype == 'B' || this.kermit.ptype == 'E' || this.kermit.abort || this.kermit.retries > 8;
			if (bAbort)
			{
				this.KermitDone();
			}
			return bAbort;
		}

		private void KermitDone()
		{
			this.kermit.seq = this.kermit.aseq;
			// Reply Y only when the remote side ended with B or E and nothing aborted locally;
			// otherwise E.
			this.kersend(!this.kermit.abort && (this.kermit.ptype == 'B' || this.kermit.ptype == 'E') ? 'Y' : 'E', null, 0);
			this.Close();
		}

		public void Close()
		{
			this.processKermitPacket = null;
			this.active = false;
			this.ShowBytesTransfered(-1, -1);
			this.ShowStatus("Closing Kermit connection.");
			try
			{
				this.fsKermitUpload.Close();
				// A partial file is deleted only when the abort flag is set. With no file of this
				// transfer open, the stream is null: the call above throws and nothing is deleted.
				if (this.kermit.abort)
					File.Delete(this.fullfilename);
			}
			catch
			{
			}
			// Back to waiting for a new S packet.
			this.Reset();
		}

		private void KerIncSeq()
		{
			this.kermit.seq = this.KerNextSeq();
		}

		private byte KerNextSeq()
		{
			// Sequence numbers wrap mod 64: 63 is followed by 0.
			return (byte)((this.kermit.seq + 1) & 63);
		}

		private byte[] copy_kerinit_to_general_ptr()
		{
			byte[] pTemp = ASCIIEncoding.ASCII.GetBytes(strKerinit);
			pTemp[0] = (byte)'s';
			return pTemp;
		}

		/* PARAMETER BLOCK:
			dptr		*char	pointer to data
			dlen		byte		length of data
			ptype		char		packet type
			kermit.seq	byte		packet sequence number
			kermit.maxlen	byte		Max packet size receiver will take
			kermit.chktype	byte		1 = 6bit checksum, 3 = 12 bit (like ZMODEM's CRC)
			kermit.numpad	byte		Amount of padding, default = 0
			kermit.padchr	byte		Character to pad with, default = null
			kermit.eol	byte		End of line character, default = RETURN
		*/
		private int kersend(char ptype, byte[] dptr, byte dlen)
		{
			this.kermit.SendBufIndex = 0;
			byte b;
			byte c;
			byte e;
			int i, ctlcnt;

			i = ctlcnt = 0;							/* We're going to scan, zero-off */

			/***************************************************/
			/* IF DATA IS NULL POINTER AND LENGTH=0 THEN       */
			/* THERE ARE NO DATA FIELDS - LEAVE LEN=0 ALSO     */
			/* ELSE IF  DATA PTR=NULL BUT LEN>0, THEN THERE IS */
			/* NO POINTER BUT LEN IS VALID - STANDARD          */
			/* ELSE I=0 && LEN=0, THEN NO DATA FIELDS  AT ALL  */
			/* ELSE (I>0 && LEN=0) we know the length, so      */
			/*      SCAN THE DATA FIELD TO GET THE LEN         */
			/***************************************************/
			if (dptr != null)	/* If there are any data at all... */
			{
				if (dlen > 0)		/* ...and the length is non-zero, it's correct, */
				{
					c = 0;

					/* Scan the data for control chars and count them */
					/* Also terminate if we're going to exceed the max packet size */

					for (; ((i < dlen) && ((i + ctlcnt) < (this.kermit.maxlen - this.kermit.chktype - 3))); i++)
					{
						// Only counts; the sent length must include one extra char per prefixed
						// byte.
						b = (byte)(dptr[c++] & 0x7F);	/* For checking, get a 7-bit copy */
						if (b < 32 || b == 35 || b == 127)   /* If it's control or '#' then count it */
							ctlcnt++;
					}
				}
				else	/* If data field is null but there's a struct, take the struct length */
					i = dptr.Length;			/* as the data length */
			}

			kerout(KERMARK);					/* Send packet marker */
			// Zeroed after the mark so the mark is not summed, matching the receiver.
			this.kermit.csum = 0;					/* Zero-out checksum */
			// 32 + seq + type (2) + data + check. Example: no data with check type 1 gives 35,
			// '#'.
			kerout(34 + i + ctlcnt + this.kermit.chktype);		/* Send length of rest of packet */
			kerout(32 + this.kermit.seq);					/* Send sequence (packet) number */
			kerout(ptype);					/* Send packet type */

			if (dlen != 0)	/* If there is a data field and it is nonzero in length, send it */
			{
				/* Send data, prefix control characters */
					e = 0;
					c = 0;
					for (; e < i; e++)			/* Send 'i' bytes */
					{
						b = (byte)(dptr[c] & 127);	/* Copy with 7th bit stripped */
						if (b < 32 || b == 127)		/* If control char */
						{
							kerout('#');	/* ...prefix it, */
							kerout(dptr[c++] ^ 64);	/* ...make it printable, */
						}
						else	/* If prefixed character */
						{
							if (b == '#')		/* ...prefix it, */
								kerout('#');
							kerout(dptr[c++]);	/* ...send the character */
						}
					}
			}
			else if (dptr != null)	/* Or, otherwise, if there IS a data field... */
			{
				/* Send what's in it. */

				c = 0;
				// With dlen 0 the buffer is sent raw, unprefixed, at full length; the S
				// acknowledgement uses this.
				for (; c < dptr.Length; c++)
					kerout(dptr[c]);
			}

			ushort csum = this.kermit.csum;				/* Pick up checksum */
			/* For each checksum type, send a checksum formatted for transmission */
			if (this.kermit.chktype == 1)	/* 1 char checksum */
				kerout((32 + ((csum + ((csum & 0xC0) >> 6)) & 0x3F)));
			else
			{
				if (this.kermit.chktype == 3)	/* CRC typecheck is 12 bits, top 2 */
					kerout(this.calc_crc(csum, 12));	/* goes out in 1st char plus 4 */
				kerout(this.calc_crc(csum, 6));	/* bits of (optional) length */
				kerout(this.calc_crc(csum, 0));	/* CRC-16, 2 chars each 6 bits */
			}
			kerout(this.kermit.eol);					/* Send EOL character */
			e = 0;						/* Pad the packet, kermit.numpad bytes */
			for (; e < this.kermit.numpad; e++)				/* using character kermit.padchr */
				kerout(this.kermit.padchr);

			// SendBufIndex is a byte into a 256-byte buffer.
			this.kermitOut(this.kermit.SendBuf, this.kermit.SendBufIndex);

			return (i);
		}

		private void kerout(byte b)
		{
			this.kerchk(b);
			this.kermit.SendBuf[this.kermit.SendBufIndex++] = b;
		}

		private void kerout(int b)
		{
			this.kerout((byte)b);
		}

		private void proc_s_packet()
		{
			byte vtemp;
			if (this.kermit.asize > 0)
			{
				vtemp = this.kermit.data[0];
				// Each S field is read only if the packet is long enough to hold it. Max length
				// 42..126 maps to 10..94.
				if ((vtemp > 41) && (vtemp < 127))
					this.kermit.maxlen = (byte)(vtemp - 32);
			}

			if (this.kermit.asize > 1)
			{
				vtemp = this.kermit.data[1];
				if ((vtemp > 32) && (vtemp < 127))
					this.kermit.timeout = (byte)(vtemp - 32);
			}

			if (this.kermit.asize > 2)
			{
				vtemp = this.kermit.data[2];
				if (vtemp < 127)
					this.kermit.numpad = (byte)(vtemp - 32);
			}

			if (this.kermit.asize > 3)
			{
				vtemp = this.kermit.data[3];
				if (vtemp < 127)
					this.kermit.padchr = (byte)(vtemp ^ 64);
			}

			if (this.kermit.asize > 4)
			{
				vtemp = this.kermit.data[4];
				// EOL chars 34..63 map to 2..31.
				if ((vtemp > 33) && (vtemp < 64))
					this.kermit.eol = (byte)(vtemp - 32);
			}
		}
	}
}
