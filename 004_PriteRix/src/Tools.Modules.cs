namespace PriteRix
{
	public partial class Tools
	{
		/// <summary>
		/// Licence modules; the values are those noted beside each case of SocParam.IsNewModuleRegistered.
		/// </summary>
		public enum Modules
		{
			Fid = 2,
			Soc = 4,
			Ear = 8,
			Nom = 16,
			LogSoc = 32,
			LabSoc = 64,
			DocSoc = 128,
			AutSoc = 256,
			AssSoc = 512,
			BasDon = 1024,
			FACSOC = 2048,
			NetSoc = 8192,
			Api = 16384,
			Drs = 32764,
			FSocAut = 65528,
			URB = 131056,
			WBCRM = 262112,
			Cod = 524224,
			QBP = 1048448,
			Tay = 2096896,
			ScanSocAut = 4193792,
			Ecs = 8387584,
			RSoc = 33550336,
			FideSocAut = 67100672,
			ScanSoc = 134201344,
			FaxSoc = 268402688,
			Ind = 536805376
		}
	}
}
