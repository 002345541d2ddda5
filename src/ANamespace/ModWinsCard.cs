using System.Runtime.InteropServices;


namespace ANamespace
{
	/// <summary>
	/// The PC/SC API (winscard) in the forms that AClass calls it: int handles and results, ANSI
	/// strings, and the first byte of a buffer by ref.
	/// </summary>
	public class ModWinsCard
	{
		public const int SCARD_S_SUCCESS = 0;
		public const int SCARD_SCOPE_USER = 0;
		public const int SCARD_SHARE_EXCLUSIVE = 1;
		public const int SCARD_PROTOCOL_T0 = 1;
		public const int SCARD_PROTOCOL_T1 = 2;
		public const int SCARD_LEAVE_CARD = 0;
		public const int SCARD_UNPOWER_CARD = 2;

		[StructLayout(LayoutKind.Sequential)]
		public struct SCARD_IO_REQUEST
		{
			public int dwProtocol;
			public int cbPciLength;
		}

		/// <summary>
		/// One card command: header bytes, P3 as Lc for a send or Le for a read, and its data.
		/// </summary>
		public struct APDURec
		{
			public byte bCLA;
			public byte bINS;
			public byte bP1;
			public byte bP2;
			public byte bP3;
			public byte[] Data;
			public bool IsSend;
		}

		[DllImport("winscard", CharSet = CharSet.Ansi)]
		public static extern int SCardEstablishContext(int dwScope, int pvReserved1, int pvReserved2, ref int phContext);

		/// <summary>
		/// With pcchReaders -1 the library allocates the reader list and hands it back in mszReaders.
		/// </summary>
		[DllImport("winscard", CharSet = CharSet.Ansi)]
		public static extern int SCardListReaders(int hContext, string mszGroups, ref string mszReaders, ref int pcchReaders);

		[DllImport("winscard", CharSet = CharSet.Ansi)]
		public static extern int SCardConnect(int hContext, string szReader, int dwShareMode, int dwPreferredProtocols, ref int phCard, ref int pdwActiveProtocol);

		[DllImport("winscard", CharSet = CharSet.Ansi)]
		public static extern int SCardBeginTransaction(int hCard);

		[DllImport("winscard", CharSet = CharSet.Ansi)]
		public static extern int SCardStatus(int hCard, string szReaderName, ref int pcchReaderLen, ref int pdwState, ref int pdwProtocol, ref byte pbAtr, ref int pcbAtrLen);

		[DllImport("winscard", CharSet = CharSet.Ansi)]
		public static extern int SCardTransmit(int hCard, ref SCARD_IO_REQUEST pioSendPci, ref byte pbSendBuffer, int cbSendLength, ref SCARD_IO_REQUEST pioRecvPci, ref byte pbRecvBuffer, ref int pcbRecvLength);

		[DllImport("winscard", CharSet = CharSet.Ansi)]
		public static extern int SCardEndTransaction(int hCard, int dwDisposition);

		[DllImport("winscard", CharSet = CharSet.Ansi)]
		public static extern int SCardDisconnect(int hCard, int dwDisposition);

		[DllImport("winscard", CharSet = CharSet.Ansi)]
		public static extern int SCardReleaseContext(int hContext);
	}
}
