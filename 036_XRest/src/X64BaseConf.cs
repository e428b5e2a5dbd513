/*
 * Plain settings holder, filled property by property or through the five-argument constructor.
 */
namespace XRest
{
	public class X64BaseConf
	{
		public int Licence { get; set; }
		public int ComPort { get; set; }
		public string TCPIP { get; set; }
		public bool UseCom { get; set; }
		public int Baudrate { get; set; }
		public bool UsePayment { get; set; }
	
		public X64BaseConf ()
		{
		}

		/// <summary>
		/// UsePayment isn't an argument, so it stays false until set separately.
		/// </summary>
		public X64BaseConf(int licence, int comPort, string tcpip, bool useCom, int baudrate) : base()
		{
			this.Licence = licence;
			this.ComPort = comPort;
			this.TCPIP = tcpip;
			this.UseCom = useCom;
			this.Baudrate = baudrate;
		}
	}
}
