/*
 * Holds the shared helpers of an accounting program: installation and resource paths, string,
 * number and date helpers, period lookups, analytical split postings, currency conversion,
 * bank-number and structured-reference checks, licence registration from an ini file, and a table
 * that logs processing results. Almost all data access goes through Global.DB, whose current alias
 * and active query are shared state, so most methods here save GetCurrentAlias on entry and
 * reactivate it before returning. The methods that walk ANT also restore the record number. The
 * comma list helpers (GetItemNumber, GetItemFromList, GetItemNum, GetItemValue) read a section's
 * composite key in GetStringOfSplitImputsImmo. Its "account#amount#..." string is then consumed in
 * pairs by LoopForWriteSplitAna and LoopForWriteSplitExistingAna, which call MajTotANF to keep the
 * ANF totals in step with every written line.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using PriteRix.Classes;
using System.Runtime;

namespace PriteRix
{
	public partial class Tools
	{
		public const string LOCAL_DOSSIER_CAPTION = "(Locally)";
		/// <summary>
		/// User name that FindDossierPath compares, trimmed and upper-cased, with USERS-&gt;NAME to
		/// pick the row that holds a dossier's path.
		/// </summary>
		public const string USERSYSTEM = "SYSTEM";
		/// <summary>
		/// Decimal count that GetNbDecimal returns for CODEEURO or for a blank currency code,
		/// without reading the CURRENCY table.
		/// </summary>
		public const int NBDECEUR = 2;
		public const string CODEEURO = "EUR";
		/// <summary>
		/// Rate passed as the source-currency rate in LoopForWriteSplitAna, where TransformMontant2
		/// divides the company-currency amount by it to fill ANT-&gt;AMOUNTEUR.
		/// </summary>
		public static readonly decimal COURSEURO = 40.3399M;
		/// <summary>
		/// These path and licence values are only filled through the Set methods below and live as
		/// long as this instance; GetWinbooksPath and GetOrgPath fall back to other sources when
		/// the relevant one is empty.
		/// </summary>
		private string sWinbooksLicenceNumber;
		private string sWinbooksFolderName;
		private string sWinbooksUserExtPath;
		private string sWinbooksFolderPath;
		private string sWinbooksSpecificOrgPath;
		private string sWinbooksTemporaryPath;
		private AuthToken sConnectToken;
		/// <summary>
		/// Chooses the folder layout in GetOrgPath and whether CheckIni reads anything at all; when
		/// false, CheckIni returns at once without touching the ini file.
		/// </summary>
		private bool bUseIniFile;
		private string sWinbooksPath;
		private string sConnectBaseUrl;
		private string sConnectClientSecret;
		private string sConnectClientId;
		public bool UseIniFile
		{
			get
			{
				return this.bUseIniFile;
			}
			set
			{
				this.bUseIniFile = value;
			}
		}

		public AuthToken ConnectToken
		{
			get
			{
				return this.sConnectToken;
			}
			set
			{
				this.sConnectToken = value;
			}
		}

		public string ConnectBaseUrl
		{
			get
			{
				return this.sConnectBaseUrl;
			}
			set
			{
				this.sConnectBaseUrl = value;
			}
		}

		public string ConnectClientSecret
		{
			get
			{
				return this.sConnectClientSecret;
			}
			set
			{
				this.sConnectClientSecret = value;
			}
		}

		public string ConnectClientId
		{
			get
			{
				return this.sConnectClientId;
			}
			set
			{
				this.sConnectClientId = value;
			}
		}

		/// <summary>
		/// Shared context through which every database, parameter and ini access in this class
		/// runs; it must be set before those methods are called, since none of them checks it for
		/// null.
		/// </summary>
		private Global global;
		public Global Global
		{
			get
			{
				return this.global;
			}
			set
			{
				this.global = value;
			}
		}

		/// <summary>
		/// Renvoi le path du dossier Windows
		/// </summary>
		/// <returns>path</returns>
		public string GetWinDir()
		{
			// Environment.SystemDirectory is the system folder inside the Windows folder, and that
			// is the path callers get.
			return Environment.SystemDirectory;
		}

		/// <summary>
		/// Transforme un string en integer, 0 si impossible
		/// </summary>
		/// <param name="myValue"></param>
		/// <returns></returns>
		public int Val(string myValue)
		{
			// Convert.ToInt32 turns a null string into 0 and throws on text that is not a whole
			// number or is beyond the Int32 range, so the catch maps all such input to 0: "12"
			// gives 12, while "12.5" and "abc" give 0.
			int myIntegerValue;
			try
			{
				myIntegerValue = Convert.ToInt32(myValue);
			}
			catch
			{
				myIntegerValue = 0;
			}
			return myIntegerValue;
		}

		/// <summary>
		/// Sauvegarde le numéro de licence Winbooks
		/// </summary>
		/// <param name="licenceNumber"></param>
		public void SetWinbooksLicenceNumber(string licenceNumber)
		{
			this.sWinbooksLicenceNumber = licenceNumber;
		}

		/// <summary>
		/// Renvoi le numéro de licence Winbooks
		/// </summary>
		/// <returns></returns>
		public string GetWinbooksLicenceNumber()
		{
			return this.sWinbooksLicenceNumber;
		}

		/// <summary>
		/// Sauvegarde le nom du dossier Winbooks
		/// </summary>
		/// <param name="folderName"></param>
		public void SetWinbooksFolderName(string folderName)
		{
			this.sWinbooksFolderName = folderName;
		}

		/// <summary>
		/// Renvoi le nom du dossier Winbooks
		/// </summary>
		/// <returns></returns>
		public string GetWinbooksFolderName()
		{
			return this.sWinbooksFolderName;
		}

		/// <summary>
		/// Sauvegarde le path du dossier Winbooks (utile dans le cas de dossiers fusionné)
		/// </summary>
		/// <param name="path"></param>
		public void SetWinbooksFolderPath(string path)
		{
			this.sWinbooksFolderPath = path;
		}

		/// <summary>
		/// Renvoi le path du dossier Winbooks (utile dans le cas de dossiers fusionné)
		/// </summary>
		/// <returns></returns>
		public string GetWinbooksFolderPath()
		{
			return this.sWinbooksFolderPath;
		}

		/// <summary>
		/// Sauvegarde le path du winbooksext
		/// </summary>
		/// <param name="path"></param>
		public void SetWinbooksUserExtPath(string path)
		{
			this.sWinbooksUserExtPath = path;
		}

		/// <summary>
		/// Renvoi le path du WinbooksExt
		/// </summary>
		/// <returns></returns>
		public string GetWinbooksUserExtPath()
		{
			return this.sWinbooksUserExtPath;
		}

		public void SetWinbooksPath(string path)
		{
			sWinbooksPath = path;
		}

		public void SetWinbooksSpecificOrgPath(string path)
		{
			sWinbooksSpecificOrgPath = path;
		}

		public string GetWinbooksSpecificOrgPath()
		{
			return sWinbooksSpecificOrgPath;
		}
		public void SetWinbooksTemporaryPath(string path)
		{
			sWinbooksTemporaryPath = path;
		}

		public string GetWinbooksTemporaryPath()
		{
			return sWinbooksTemporaryPath;
		}

		/// <summary>
		/// Returns the installation path. A value set through SetWinbooksPath wins; otherwise it is
		/// read from the highest version subkey of the registry key below. A fixed default folder
		/// is used when the key is missing, and an empty string when the key has no usable version
		/// subkey.
		/// </summary>
		public string GetWinbooksPath()
		{
			RegistryKey registryKey;
			string currentVersion;
			string GetWinbooksPath;
			if (!(String.IsNullOrEmpty(sWinbooksPath)))
				return sWinbooksPath;

			registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Winbooks\Winbooks");

			if (registryKey == null)
			{
				return @"c:\winbooks";
			}

			currentVersion = (0).ToString();
			foreach (string version in registryKey.GetSubKeyNames())
			{
				// Versions are compared as integers once their dots are removed, so "10.5" (105)
				// beats "9.8" (98); a subkey name made of anything but digits and dots makes
				// Convert.ToInt32 throw.
				if (Convert.ToInt32(version.Replace(".", "")) > Convert.ToInt32(currentVersion.Replace(".", "")))
				{
					currentVersion = version;
				}
			}

			// Still "0" means no subkey scored above zero, so there is no version folder to read
			// WinbooksPath from.
			if (currentVersion.Equals("0"))
			{
				return "";
			}

			GetWinbooksPath = registryKey.OpenSubKey(currentVersion).GetValue("WinbooksPath").ToString();

			return GetWinbooksPath;
		}

		/// <summary>
		/// A specific org path set through SetWinbooksSpecificOrgPath takes precedence. Otherwise
		/// the Resources\Org folder sits under the installation path when UseIniFile is true, or
		/// under the user-extension path when it is false.
		/// </summary>
		public string GetOrgPath()
		{
			if (string.IsNullOrEmpty(GetWinbooksSpecificOrgPath()))
			{
				if (UseIniFile)
				{
					return GetWinbooksPath() + @"\Resources\Org";
				}
				// The user-extension path is joined with no separator, so it has to be stored with
				// a trailing backslash, whereas the installation path in the branch above gets one
				// added.
				return GetWinbooksUserExtPath() + @"Resources\Org";
			}
			else
			{
				return GetWinbooksSpecificOrgPath();
			}
		}
		/// <summary>
		/// Donne la langue d'une societe
		/// </summary>
		/// <returns></returns>
		public string GetLanguage()
		{
			return Global.SocParam.GetParamValue("LANGCREATION"); // N = Neerlandais, F = Francais, A = Anglais
		}

		/// <summary>
		/// Test si une expression est numérique
		/// </summary>
		/// <param name="expression"></param>
		/// <returns></returns>
		public bool IsNumeric(Object expression)
		{
			double retNum;

			// Convert.ToString turns null into an empty string, which fails to parse.
			// NumberStyles.Any with the invariant culture accepts signs, surrounding spaces, comma
			// thousands separators and a dot decimal point, so " -1,234.50 " counts as numeric.
			bool isNum = Double.TryParse(Convert.ToString(expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
			return isNum;
		}

		/// <summary>
		/// Test si une variable donnée est une date ou transformable en date
		/// </summary>
		/// <param name="expression"></param>
		/// <returns></returns>
		public bool IsDate(Object expression)
		{
			DateTime dt;
			// DateTime.TryParse here uses the current culture, so whether text such as "03/04" is
			// a date depends on the machine settings; null becomes an empty string and yields
			// false.
			bool isDate = DateTime.TryParse(Convert.ToString(expression), out dt);
			return isDate;
		}

		/// <summary>
		/// Ouvre un fichier en lecture puis le ferme aussitot pour vérifier si le doc est ouvert en exclusif.
		/// </summary>
		/// <param name="filename"></param>
		public bool IsFileOpenInExclusive(string filename)
		{
			try
			{
				// Opening for read and write while sharing both only fails when another handle
				// denies sharing. A missing file or denied access also throws, so those cases
				// report true as well.
				FileStream FSdetest = File.Open(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
				FSdetest.Close();
			}
			catch (Exception)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Recalibre sur une longueur givne la chaine
		/// </summary>
		/// <param name="value"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public string UnTrim(string value, int length)
		{
			// Pads on the right with spaces up to length, so "AB" with 5 gives "AB   ". Strings
			// already at or over length come back unchanged, never cut. IsAccountLocked relies on
			// this to build fixed-width keys.
			if (value.Length >= length)
				return value;

			char[] chars = new char[length - value.Length];
			for (int i = 0; i < chars.Length; i++)
				chars[i] = ' ';

			return value + new string(chars);
		}

		/// <summary>
		/// Valeur de l'Annee
		/// </summary>
		/// <param name="Year">0=0,...,10=A,...</param>
		/// <returns></returns>
		public string ValYear(int Year)
		{
			// Retourne l'annee comme dans Winbooks par exemple 1 pour 1 ou A pour 10
			const string LETTERS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			// Year selects one character of LETTERS, so 35 gives "Z"; any value outside 0 to 35
			// makes Substring throw.
			return LETTERS.Substring(Year, 1);
		}
		/// <summary>
		/// Reverses ValYear. Digit text parses as an integer, so "7" gives 7; otherwise the ASCII
		/// code of the first character minus 55 is used, so "A" (65) gives 10 and "Z" gives 35.
		/// Blank input gives 0.
		/// </summary>
		public int YearVal(string Year)
		{
			if (string.IsNullOrWhiteSpace(Year))
				return 0;
			int iResult;
			if (int.TryParse(Year, out iResult))
				return iResult;
			return Convert.ToInt32(System.Text.Encoding.ASCII.GetBytes(Year)[0]) - 55;
		}

		/// <summary>
		/// Donne la date d'une periode
		/// </summary>
		/// <param name="period"></param>
		/// <returns></returns>
		public string PerToDate(string period, bool lastDate = false)
		{
			// PerLib and PerDate are read as parallel strings of 8-character slots, so the offset
			// where the period label starts in PerLib is also the offset of its date in PerDate. A
			// label that is not found yields an empty string.
			string perDate = Global.SocParam.PerDate();
			string result = string.Empty;
			int index = Global.SocParam.PerLib().IndexOf(period);
			if (index >= 0)
			{
				result = perDate.Substring(index, 8);

				// The slot is read as DDMMYYYY. With lastDate the day is replaced by
				// DateTime.DaysInMonth and the value is rebuilt as "DD/MM/YYYY", so a February
				// slot of a leap year gives day 29. Without lastDate the raw 8 characters are
				// returned.
				if (lastDate)
					result = DateTime.DaysInMonth((short)Convert.ToInt16(result.Substring(4, 4)), (short)Convert.ToInt16(result.Substring(2, 2))) + "/" + result.Substring(2, 2) + "/" + result.Substring(4, 4);

			}
			return result;
		}
		/// <summary>
		/// Donne la période en fct de la date donnée
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public string DateToPer(DateTime date)
		{
			string strTempDate = string.Empty;
			string listTrimPeriod;
			int pos;
			// Two characters per month give the first month of that month's quarter: month 5 reads
			// characters 8 and 9, "04", so a May date in a non-monthly year looks for the period
			// that starts on day 01 of month 04.
			listTrimPeriod = @"010101040404070707101010";

			if (Global.SocParam.IsMonthly(0))
				strTempDate = @"01" + string.Format("{0:00}", date.Month) + string.Format("{0:0000}", date.Year);
			else
				strTempDate = @"01" + listTrimPeriod.Substring(((date.Month * 2) - 2), 2) + string.Format("{0:0000}", date.Year);

			// The built DDMMYYYY start date is searched in PerDate, and the label at the same
			// offset in PerLib is returned; a date whose period start is not listed gives an empty
			// string.
			pos = Global.SocParam.PerDate().IndexOf(strTempDate);

			if (pos >= 0)
				return Global.SocParam.PerLib().Substring(pos, 8);

			return string.Empty;
		}

		/// <summary>
		/// Builds PathName\Document\&lt;book-year short label&gt;\&lt;trimmed journal code&gt;\
		/// with a trailing backslash, and creates it unless createDirIfNoExist is false. Characters
		/// that Windows forbids in folder names are removed from the label first, so a label like
		/// "A/B" becomes "AB".
		/// </summary>
		public string GetDirOfScannedArchive(int bookyear, string dbkCode, string period, bool createDirIfNoExist = true)
		{
			string myAlias = Global.DB.GetCurrentAlias();
			string dirArchive = string.Empty;
			string outPath = string.Empty;

			string sWinbooksLabel2019 = Global.SocParam.ShortLabel(bookyear).Replace("/", string.Empty).Replace("\\", string.Empty).Replace(":", string.Empty).Replace("*", string.Empty).Replace("?", string.Empty).Replace("\"", string.Empty).Replace("<", string.Empty).Replace(">", string.Empty).Replace("|", string.Empty);
			// "Document", as Backup.cs names the archive folder (case-sensitive file systems).
			dirArchive = Global.SocParam.PathName + @"\Document\" + sWinbooksLabel2019;
			outPath = dirArchive + @"\" + dbkCode.Trim() + @"\";

			if (createDirIfNoExist && !Directory.Exists(Path.GetFullPath(outPath)))
			{
				Directory.CreateDirectory(outPath);
			}

			Global.DB.ActivateAlias(myAlias);

			return outPath;
		}

		/// <summary>
		/// Turns a section's composite key, items "ACCOUNT=percent" joined by commas, into
		/// "ACCOUNT#amount#ACCOUNT#amount" for AmountToSplit. It returns an empty string when there
		/// is no key or the percentages do not total 100. It returns "*ERROR*" for a zero amount, a
		/// malformed item, an account missing from ANF or a locked account. Since "*ERROR*" holds
		/// no '#', the write loops split it into one part and stop.
		/// </summary>
		public string GetStringOfSplitImputsImmo(int sectionnum, string SectionName, decimal AmountToSplit)
		{
			decimal totalPourc = 0;
			decimal totalWithFunction = 0;
			decimal pourcAmount = 0;
			string itemValue = String.Empty;
			int index;
			string compte = string.Empty;
			string splitList = string.Empty;

			string exprCleComposite = GetExpressionOfCleCompositeImmo(sectionnum, SectionName);
			if (string.IsNullOrEmpty(exprCleComposite))
				return string.Empty;

			if (AmountToSplit == 0)
				return "*ERROR*";

			// Relies on GetExpressionOfCleCompositeImmo having just added SEEKANF and activated
			// ANF. The seek key is the section number followed by the account, upper-cased and
			// padded to 10.
			Global.DB.ActivateQuery("SEEKANF");
			for (int i = 1; i <= GetItemNumber(exprCleComposite); i++)
			{
				itemValue = GetItemFromList(exprCleComposite, i);
				index = itemValue.IndexOf("=");
				// An "=" at position 0 or 1 leaves an account name of at most one character, and
				// that item is rejected.
				if (index == 0 || index == itemValue.Length || index == 1)
					return "*ERROR*";

				compte = itemValue.Substring(0, index);

				if (!Global.DB.SeekKey(sectionnum.ToString() + compte.ToUpper().PadRight(10), false, ""))
					return "*ERROR*";

				if (Global.DB.GetBooleanValue("ANF->ISLOCKED"))
					return "*ERROR*";

				// Each percentage is rounded to 2 decimals before being summed, so the 100 check
				// below works on rounded values.
				totalPourc += Math.Round(Convert.ToDecimal(GetItemValue(itemValue)), 2);
				// Each share is rounded on its own with Math.Round's default banker's rounding.
				// For 0.01 split 50/50, both shares of 0.005 round to 0.00, which leaves a gap of
				// 0.01.
				pourcAmount = Math.Round(AmountToSplit * Convert.ToDecimal(GetItemValue(itemValue)) / 100, 2); //Montant calculé sur le pourc
				totalWithFunction += pourcAmount; //total des montant calculé sur le pourc
				if (i == GetItemNumber(exprCleComposite))
				{
					if (totalPourc != 100)
						return string.Empty;

					// On the last item any rounding gap goes to that item's share, so the amounts
					// always add up to AmountToSplit. In the 0.01 example the result becomes
					// "A#0.00#B#0.01".
					if (totalWithFunction != AmountToSplit) //écart d'arrondi
						pourcAmount += AmountToSplit - totalWithFunction;
				}

				splitList += compte + "#" + pourcAmount.ToString() + "#";
			}

				// Drops the trailing '#', so the result splits into an even number of parts, as
				// LoopForWriteSplitAna and LoopForWriteSplitExistingAna expect.
				if (splitList.Length > 1)
				return splitList.Substring(0, splitList.Length - 1);

			return string.Empty;
		}

		/// <summary>
		/// Avec le numéro d'une section et du nom d'une section renvoi les infos concernant l'expression calculée
		/// </summary>
		/// <param name="sectionnum">le numéro de la section</param>
		/// <param name="SectionName">le nom (le ANF->NOM)</param>
		/// <returns>La clé composite</returns>
		private string GetExpressionOfCleCompositeImmo(int sectionnum, string SectionName)
		{
			// Reads the section's EXPRESSION from ANF, trimmed, and restores the caller's alias.
			// The SEEKANF query is left in place for the caller.
			string myAlias = Global.DB.GetCurrentAlias();
			string cleComposite = string.Empty;

			// Adds the SEEKANF query on the NUMBER order. GetStringOfSplitImputsImmo seeks on it
			// right after this returns, so this call has to come first.
			Global.DB.AddQuery("ANF", "SEEKANF", "NUMBER", "", 0, "", "", "");

			Global.DB.ActivateQuery("SEEKANF");
			Global.DB.ActivateAlias("ANF");

			// Only a found section with a non-empty EXPRESSION yields a key; otherwise the empty
			// result tells the caller there is nothing to split.
			if (Global.DB.SeekKey(sectionnum.ToString() + SectionName.ToUpper().PadRight(10), false, "")
				&& !string.IsNullOrEmpty(Global.DB.GetStringValue("ANF->EXPRESSION")))
			{
				cleComposite = Global.DB.GetStringValue("ANF->EXPRESSION").Trim();
			}
			Global.DB.ActivateAlias(myAlias);
			return cleComposite;
		}


		/// <summary>
		/// Cette fonction boucle sur la liste qui contient répartition et montant et crée autant de ligne que nécessaire dans ANT
		/// </summary>
		/// <param name="SplitList"></param>
		/// <param name="ListeSection"></param>
		/// <param name="NumOfAnaZone"></param>
		/// <param name="CptDot"></param>
		/// <param name="AmountTot"></param>
		public void LoopForWriteSplitAna(string SplitList, string ListeSection, int NumOfAnaZone, string CptDot, decimal AmountTot, string NumDoc, string Bookyear, string Period, string FormatDocOrder, string the_dbkcode, string the_date, int iLineOrder = 1)
		{
			// Overload without a log: it passes a null log by reference, so none of the DB calls
			// record anything.
			Logger.Log myLog = null;
			LoopForWriteSplitAna(SplitList, ListeSection, NumOfAnaZone, CptDot, AmountTot, NumDoc, Bookyear, Period, FormatDocOrder, the_dbkcode, the_date, ref myLog, iLineOrder);
		}
		/// <summary>
		/// Appends one ANT record per account/amount pair of SplitList. Each record carries the
		/// same journal, document, year, period, date, general account and total AmountTot, with
		/// the pair's account in ZONANA&lt;NumOfAnaZone&gt; and the pair's amount as the line
		/// amount.
		/// </summary>
		public void LoopForWriteSplitAna(string SplitList, string ListeSection, int NumOfAnaZone, string CptDot, decimal AmountTot, string NumDoc, string Bookyear, string Period, string FormatDocOrder, string the_dbkcode, string the_date, ref Logger.Log myLog, int iLineOrder = 1)
		{
			// With an empty SplitList, Pourc stays a one-element array, so the odd-count guard
			// below returns before anything is written.
			string[] Pourc = new string[1];
			bool bFieldExist = Global.DB.FieldExist("ANT->DOCORDER");
			string myAlias = Global.DB.GetCurrentAlias();
			if (SplitList != "")
				Pourc = SplitList.Split('#');

			// A string trimmed by GetStringOfSplitImputsImmo splits into an even count ("A#1#B#2"
			// gives 4 parts, "A#1#B#2#" gives 5), so this guard stops on one of the two forms; the
			// caller has to send the even form.
			if ((Pourc.Count() % 2) != 0)
				return;
			for (int i = 0; i < Pourc.Count() - 1; i += 2)
			{
				// Fields are only written when RecordAdd succeeds; a failed add skips that pair
				// and the loop carries on with the next one.
				if (Global.DB.RecordAdd("ANT", ref myLog))
				{
					Global.DB.PutFieldValue("ANT->DBKCODE", the_dbkcode, ref myLog);
					Global.DB.PutFieldValue("ANT->DBKTYPE", "5", ref myLog);
					Global.DB.PutFieldValue("ANT->DOCNUMBER", NumDoc, ref myLog);
					Global.DB.PutFieldValue("ANT->BOOKYEAR", Bookyear, ref myLog);
					Global.DB.PutFieldValue("ANT->ACCOUNTGL", CptDot, ref myLog);
					Global.DB.PutFieldValue("ANT->PERIOD", Period, ref myLog);
					Global.DB.PutFieldValue("ANT->DATE", the_date, ref myLog);
					Global.DB.PutFieldValue("ANT->AMOUNTGL", AmountTot, ref myLog);
					Global.DB.PutFieldValue("ANT->ISDOC", false, ref myLog);
					Global.DB.PutFieldValue("ANT->LINEORDER", iLineOrder, ref myLog);

					// In a euro book year the pair's amount goes straight to AMOUNTEUR. Otherwise
					// it goes to AMOUNT, and AMOUNTEUR gets it converted from the company currency
					// by dividing by COURSEURO, or unchanged when the company currency is already
					// CODEEURO.
					if (Global.SocParam.IsBookYearInEuro(0))
						Global.DB.PutFieldValue("ANT->AMOUNTEUR", Pourc[i + 1], ref myLog);
					else
					{
						Global.DB.PutFieldValue("ANT->AMOUNT", Pourc[i + 1], ref myLog);
						Global.DB.PutFieldValue("ANT->AMOUNTEUR", TransformMontant2(Global.SocParam.SocCurrency(), COURSEURO, CODEEURO, GetCoursCurrency(CODEEURO, ""), Convert.ToDecimal(Pourc[i + 1])), ref myLog);
					}

					// DOCORDER is only written when the ANT table has that field; the check is
					// done once, before the loop.
					if (bFieldExist)
						Global.DB.PutFieldValue("ANT->DOCORDER", FormatDocOrder, ref myLog);

					Global.DB.PutFieldValue("ANT->ZONANA" + NumOfAnaZone.ToString(), Pourc[i], ref myLog);
					// For sections of type "AT", the ANF totals are raised by the value just
					// stored in AMOUNTEUR, read back from the record so that the converted amount
					// is used.
					if (Global.SocParam.AnalyticalSectionType(NumOfAnaZone) == "AT")
						MajTotANF(NumOfAnaZone, Global.DB.GetStringValue("ANT->ZONANA" + NumOfAnaZone.ToString()), Global.DB.GetDecimalValue("ANT->AMOUNTEUR"), true, ref myLog);

				}
			}
			Global.DB.ActivateAlias(myAlias);
		}

		/// <summary>
		/// Met à jour le total ANF en fonction du montant et section
		/// </summary>
		/// <param name="sectionnum"></param>
		/// <param name="SectionRef"></param>
		/// <param name="Montant"></param>
		public void MajTotANF(int sectionnum, string SectionRef, decimal Montant, bool AddOrDelete)
		{
			Logger.Log myLog = null;
			MajTotANF(sectionnum, SectionRef, Montant, AddOrDelete, ref myLog);
		}
		/// <summary>
		/// Finds the ANF section by number plus SectionRef padded to 10, not upper-cased here. It
		/// then adjusts the debit or credit total whose column suffix is the year index from
		/// SigIndiceOfYear. A section that is not found changes nothing, and the caller's alias is
		/// restored.
		/// </summary>
		public void MajTotANF(int sectionnum, string SectionRef, decimal Montant, bool AddOrDelete, ref Logger.Log myLog)
		{
			string myAlias = Global.DB.GetCurrentAlias();
			int iSigIndice = Global.SocParam.SigIndiceOfYear();

			Global.DB.AddQuery("ANF", "SEEKANF", "NUMBER", "", 0, "", "", "");
			Global.DB.ActivateQuery("SEEKANF");

			if (Global.DB.SeekKey(sectionnum.ToString() + SectionRef.PadRight(10), false, ""))
			{
				if (myLog != null)
				{
					myLog.AddValue("saldo_toupdate", "ANF");
					myLog.AddValue("record_toupdate_no", Global.DB.RecNo().ToString());
					myLog.AddValue("record_toupdate_key", sectionnum.ToString() + SectionRef.Trim());
				}
				// A positive amount is added to TOTDEB. Zero or negative amounts go to TOTCRE with
				// the sign flipped, so adding -50 raises TOTCRE by 50. AddOrDelete false reverses
				// either effect.
				if (Montant > 0) //Sur débit
					Global.DB.PutFieldValue("ANF->TOTDEB" + iSigIndice.ToString(), Global.DB.GetDecimalValue("ANF->TOTDEB" + iSigIndice.ToString()) + ((AddOrDelete) ? Montant : -Montant), ref myLog);
				else //Sur crédit
					Global.DB.PutFieldValue("ANF->TOTCRE" + iSigIndice.ToString(), Global.DB.GetDecimalValue("ANF->TOTCRE" + iSigIndice.ToString()) - ((AddOrDelete) ? Montant : -Montant), ref myLog);
			}
			Global.DB.ActivateAlias(myAlias);
		}

		/// <summary>
		/// Cette fonction retourne le cours de la devise en parametre
		/// </summary>
		/// <param name="cCodeDev"></param>
		/// <param name="StrDate"></param>
		/// <returns></returns>
		public decimal GetCoursCurrency(string cCodeDev, string StrDate = "")
		{
			// Reads a rate from CURRENCY through a query limited to cCodeDev. Without a date it
			// takes the last record in RATE order; with a date it seeks the code followed by the
			// date. A missing or zero rate comes back as 1, so callers that divide or multiply by
			// it keep the amount instead of dividing by zero.
			string myAlias = Global.DB.GetCurrentAlias();
			decimal nTauxDev;

			nTauxDev = 0.0M;
			Global.DB.AddQuery("CURRENCY", "COURSDEVISE", "RATE", "", 0, cCodeDev, cCodeDev, "NO COMMENT");
			Global.DB.ActivateQuery("COURSDEVISE");

			if (String.IsNullOrWhiteSpace(StrDate))
			{
				Global.DB.MoveBottom();
				nTauxDev = Global.DB.GetDecimalValue("CURRENCY->RATE");
			}
			else
				if (Global.DB.SeekKey(cCodeDev + StrDate, true, ""))
					nTauxDev = Global.DB.GetDecimalValue("CURRENCY->RATE");

			if (nTauxDev == 0)
				nTauxDev = 1;

			Global.DB.ActivateAlias(myAlias);
			return nTauxDev;
		}

		/// <summary>
		/// Transformation d'un montant d'une devise vers l'autre
		/// </summary>
		/// <param name="FromDevise"></param>
		/// <param name="nFromDevise"></param>
		/// <param name="ToDevise"></param>
		/// <param name="nToDevise"></param>
		/// <param name="nMontant"></param>
		/// <param name="lAdjust"></param>
		/// <returns></returns>
		public decimal TransformMontant2(string FromDevise, decimal nFromDevise, string ToDevise, decimal nToDevise, decimal nMontant, bool lAdjust = false)
		{
			// Rates are treated as units per euro. From EUR, 100 at rate 1.1 gives 110; to EUR,
			// 110 at 1.1 gives 100; between two other currencies the amount goes through euros as
			// amount / from-rate * to-rate. A zero from-rate leaves the result at 0.
			decimal nResultat;
			nResultat = 0.0M;
			if (FromDevise == ToDevise)
				nResultat = nMontant;
			else if (FromDevise == CODEEURO)
				nResultat = nMontant * nToDevise;
			else if (ToDevise == CODEEURO)
			{
				if (nFromDevise != 0)
					nResultat = nMontant / nFromDevise;
			}
			else
			{
				if (nFromDevise != 0)
					nResultat = nMontant / nFromDevise * nToDevise;
			}
			// Rounding only happens on request, to the target currency's decimal count from
			// GetNbDecimal.
			if (lAdjust)
				nResultat = Math.Round(nResultat, GetNbDecimal(ToDevise));
			return nResultat;
		}

		public void UpdateExistingAna(int sectionnum, string sectionvalue)
		{
			Logger.Log myLog = null;
			UpdateExistingAna(sectionnum, sectionvalue, ref myLog);
		}
		public void UpdateExistingAna(int sectionnum, string sectionvalue, ref Logger.Log myLog)
		{
			// Sets analytical zone sectionnum to sectionvalue on every ANT line of the document
			// that the current ANT record belongs to, updating ANF totals for "AT" sections. It
			// then puts ANT back on its original record and restores the caller's alias.
			string myAlias = Global.DB.GetCurrentAlias();
			// The key is read from the record current on entry and identifies one document:
			// journal, book year, period, document number right-aligned in 8 characters, then
			// DOCORDER.
			string cKeyQuery = Global.DB.GetStringValue("ANT->DBKCODE") + Global.DB.GetStringValue("ANT->BOOKYEAR") + Global.DB.GetStringValue("ANT->PERIOD") + Global.DB.GetStringValue("ANT->DOCNUMBER").PadLeft(8) + Global.DB.GetStringValue("ANT->DOCORDER");
			Global.DB.ActivateAlias("ANT");
			int myrecno = Global.DB.RecNo();

			// A range from the key to the same key on the JNL order selects exactly the lines that
			// share that document key.
			Global.DB.AddQuery("ANT", "UPDRECANA", "JNL", "", 0, cKeyQuery, cKeyQuery, "NOCOMMENT");
			Global.DB.ActivateQuery("UPDRECANA");
			Global.DB.MoveTop();
			while (!Global.DB.SelectionEof())
			{
				if (myLog != null)
				{
					myLog.AddValue("table_toupdate", "ANT");
					myLog.AddValue("record_key", cKeyQuery);
					myLog.AddValue("record_nr", Global.DB.RecNo().ToString());
				}
				Global.DB.PutFieldValue("ANT->ZONANA" + sectionnum.ToString(), sectionvalue, ref myLog);
				if (Global.SocParam.AnalyticalSectionType(sectionnum) == "AT")
					MajTotANF(sectionnum, Global.DB.GetStringValue("ANT->ZONANA" + sectionnum.ToString()), Global.DB.GetDecimalValue("ANT->AMOUNTEUR"), true, ref myLog);
				// MajTotANF activates its own query, so ANT has to be reactivated before MoveNext
				// or the wrong table would advance.
				Global.DB.ActivateAlias("ANT");
				Global.DB.MoveNext();
			}
			// Removing the query before MoveAbsolute returns ANT to its normal order, so the saved
			// record number points back to the starting line.
			Global.DB.RemoveQuery("UPDRECANA");
			Global.DB.MoveAbsolute(myrecno, "ANT");
			Global.DB.ActivateAlias(myAlias);
		}

		public void LoopForWriteSplitExistingAna(int sectionnum, string sectionvalue)
		{
			Logger.Log myLog = null;
			LoopForWriteSplitExistingAna(sectionnum, sectionvalue, ref myLog);
		}

		public void LoopForWriteSplitExistingAna(int sectionnum, string sectionvalue, ref Logger.Log myLog)
		{
			// For every ANT line of the current document, it replaces the line with its split over
			// the section's composite key. The first pair overwrites the line itself, and each
			// further pair is added as a copy of the line carrying its own amount and section.
			string myAlias = Global.DB.GetCurrentAlias();

			// Récupération de la chaine de répartition en fonction de la section et du montant
			string ANTjson = String.Empty;

			string SplitList = String.Empty;
			string[] Pourc = new string[1];

			string cKeyQuery = Global.DB.GetStringValue("ANT->DBKCODE") + Global.DB.GetStringValue("ANT->BOOKYEAR") + Global.DB.GetStringValue("ANT->PERIOD") + Global.DB.GetStringValue("ANT->DOCNUMBER").PadLeft(8) + Global.DB.GetStringValue("ANT->DOCORDER");

			Global.DB.ActivateAlias("ANT");
			int myrecno = Global.DB.RecNo();

			Global.DB.AddQuery("ANT", "UPDSPLITANA", "JNL", "", 0, cKeyQuery, cKeyQuery, "NOCOMMENT");
			Global.DB.ActivateQuery("UPDSPLITANA");
			Global.DB.MoveTop();
			IList<int> myRecNos = new List<int>();
			// Record numbers are collected first and the query removed, so the records added
			// during splitting are neither visited by nor disturb the walk over the original
			// lines.
			while (!Global.DB.SelectionEof())
			{
				myRecNos.Add(Global.DB.RecNo());
				Global.DB.MoveNext(); // à la fin supprimer la query
			}
			Global.DB.RemoveQuery("UPDSPLITANA");
			if (myLog != null)
				myLog.AddValue("file_toupdate", "ANT");
			foreach (int myRecno in myRecNos)
			{
				if (myLog != null)
					myLog.AddValue("record_no_toupdate", myRecno.ToString());
				Global.DB.ActivateAlias("ANT");
				Global.DB.MoveAbsolute(myRecno);
				// The line is captured before it is changed, so each added record starts from the
				// original field values rather than from the first pair already written.
				ANTjson = Global.DB.GetRecordValue("ANT");
				SplitList = GetStringOfSplitImputsImmo(sectionnum, sectionvalue, Global.DB.GetDecimalValue("ANT->AMOUNTEUR"));

				if (SplitList != "")
					Pourc = SplitList.Split('#');

				// This expects the even part count that GetStringOfSplitImputsImmo produces. An
				// empty or error result keeps the previous Pourc, and on a mismatch it stops, then
				// restores the record position and the alias.
				if ((Pourc.Count() % 2) != 0)
					break;
				for (int i = 0; i < Pourc.Count() - 1; i += 2)
				{
					// Pair 0 reuses the existing record; later pairs add a record, copy the
					// captured values in, and then overwrite amount and section.
					if (i > 0)
					{
						Global.DB.ActivateAlias("ANT");
						Global.DB.RecordAdd("ANT", ref myLog);
						Global.DB.PutRecValue(ANTjson, ref myLog);
					}

					Global.DB.PutFieldValue("ANT->AMOUNTEUR", Pourc[i + 1], ref myLog);
					Global.DB.PutFieldValue("ANT->ZONANA" + sectionnum.ToString(), Pourc[i], ref myLog);
					if (Global.SocParam.AnalyticalSectionType(sectionnum) == "AT")
						MajTotANF(sectionnum, Global.DB.GetStringValue("ANT->ZONANA" + sectionnum.ToString()), Global.DB.GetDecimalValue("ANT->AMOUNTEUR"), true, ref myLog);

				}
			}
			// Returns ANT to the record that was current on entry, then reactivates the caller's
			// alias.
			Global.DB.MoveAbsolute(myrecno);
			Global.DB.ActivateAlias(myAlias);
		}

		/// <summary>
		/// Retourne le nombre de décimal en fonction d'une devise
		/// </summary>
		/// <param name="cCodeDev"></param>
		/// <returns></returns>
		public int GetNbDecimal(string cCodeDev)
		{
			// EUR or a blank code needs no lookup. Other codes are looked up by ID in CURRENCY,
			// and DECNUM gives the decimal count.
			int nResult = 0;

			if (cCodeDev == CODEEURO || String.IsNullOrWhiteSpace(cCodeDev))
				return NBDECEUR;

			string OldAlias = Global.DB.GetCurrentAlias();

			Global.DB.AddQuery("CURRENCY", "CURRENCY", "ID", "", 0, "", "", "NO COMMENT");
			Global.DB.ActivateQuery("CURRENCY");
			nResult = 0;
			// Codes are padded to 3 characters to match the ID key; an unknown code returns 0
			// decimals.
			if (Global.DB.SeekKey(cCodeDev.PadRight(3), false, ""))
				nResult = Convert.ToInt16(Global.DB.GetFieldValue("CURRENCY->DECNUM"));

			Global.DB.ActivateAlias(OldAlias);

			return nResult;
		}


		/// <summary>
		/// Donne le masque de formattage numérique
		/// </summary>
		/// <param name="nNbrDecimal"></param>
		/// <param name="lSepThousand"></param>
		/// <returns></returns>
		public string PictureDevise(int nNbrDecimal, bool lSepThousand, bool lTdbNumber = false)
		{
			// Returns a composite format string for string.Format: PictureDevise(2, true) gives
			// "{0:#,##0.00}", which renders 1234.5 as "1,234.50" under the invariant culture.
			// lTdbNumber only lengthens the digit placeholders.
			string DevisAccFormat = string.Empty;

			// Counts other than 0 to 3 leave DevisAccFormat empty, giving a pattern such as
			// "{0:#,##}", which renders zero as an empty string.
			switch (nNbrDecimal)
			{
				case 0:
					DevisAccFormat = "0";
					break;
				case 1:
					DevisAccFormat = "0.0";
					break;
				case 2:
					DevisAccFormat = "0.00";
					break;
				case 3:
					DevisAccFormat = "0.000";
					break;
			}

			if (lSepThousand)
			{
				if (!lTdbNumber)
					return @"{0:#,##" + DevisAccFormat + @"}";
				else
					return @"{0:#,###,###,###,##" + DevisAccFormat + @"}";
			}
			else
			{
				if (!lTdbNumber)
					return @"{0:###" + DevisAccFormat + @"}";
				else
					return @"{0:############" + DevisAccFormat + @"}";
			}
		}


		/// <summary>
		/// Check if account is locked
		/// </summary>
		/// <param name="accountref"></param>
		/// <param name="accounttype"></param>
		/// <returns></returns>
		public bool IsAccountLocked(string accountref, string accounttype)
		{
			// Looks up the account's ISLOCKED flag. Types "1" and "2" search CSF with the type
			// digit plus the reference padded to 10; type "3" searches ACF with it padded to 8. An
			// unknown type, or a table without ISLOCKED, counts as not locked.
			string myAlias = Global.DB.GetCurrentAlias();
			switch (accounttype)
			{
				case "1":
					if (!Global.DB.FieldExist("CSF->ISLOCKED")) return false;
					Global.DB.AddQuery("CSF", "ISLOCK", "ID", "", 0, "1" + UnTrim(accountref, 10), "1" + UnTrim(accountref, 10), "");
					break;
				case "2":
					if (!Global.DB.FieldExist("CSF->ISLOCKED")) return false;

					Global.DB.AddQuery("CSF", "ISLOCK", "ID", "", 0, "2" + UnTrim(accountref, 10), "2" + UnTrim(accountref, 10), "");
					break;
				case "3":
					if (!Global.DB.FieldExist("ACF->ISLOCKED")) return false;

					Global.DB.AddQuery("ACF", "ISLOCK", "ID", "", 0, "3" + UnTrim(accountref, 8), "3" + UnTrim(accountref, 8), "");
					break;
				default:
					return false;
			}
			Global.DB.ActivateQuery("ISLOCK");
			Global.DB.MoveTop();
			// The query is a one-key range, so a count above zero means the account exists. The
			// flag is read from that first record, and the query is removed on both return paths.
			if (Global.DB.SelectionReccount() > 0)
			{
				if (Global.DB.GetBooleanValue("ISLOCKED"))
				{
					Global.DB.RemoveQuery("ISLOCK");
					Global.DB.ActivateAlias(myAlias);
					return true;
				}
			}
			Global.DB.RemoveQuery("ISLOCK");
			Global.DB.ActivateAlias(myAlias);
			return false;
		}


		/// <summary>
		/// Check if name for particular country !
		/// </summary>
		/// <param name="bic"></param>
		/// <returns></returns>
		public string GetBankName(string country, string prefix, string bic)
		{
			// Looks up a bank name in the BankCode_For_Iban.org table of the org folder. It
			// returns the Dutch name when the company language is "N" and the French one
			// otherwise, and an empty string for a blank bic or when nothing matches. The table is
			// closed again before returning.
			if (string.IsNullOrEmpty(bic))
				return string.Empty;

			string currentAlias = Global.DB.GetCurrentAlias();
			string result = string.Empty;
			if (Global.DB.FileOpenExternal("CODEBIC", Path.Combine(GetOrgPath() + @"\BankCode_For_Iban.org"), "SHARED"))
			{
				if (string.IsNullOrEmpty(country))
					country = "BE";

				// The temporary index keys on COUNTRY+NUMBERBIC+NUMBERBNK and gives deleted rows
				// 16 spaces, so seeks cannot land on them. The seeks below build keys of the same
				// 2+11+3 shape.
				int index = Global.DB.BuildTempIndex("CODEBIC", "iif (.not. deleted(),COUNTRY+NUMBERBIC+ NUMBERBNK,SPACE(16))");

				Global.DB.ActivateAlias("CODEBIC");
				Global.DB.AddQuery("CODEBIC", "SEEKBNK", Global.DB.sx_Tagname(index), "", 0, "", "", "NO COMMENT");
				Global.DB.ActivateQuery("SEEKBNK");
				Global.DB.MoveTop();

				// It first tries an exact match including the bank prefix, then falls back to
				// country plus bic alone, which matches the first row for that bic.
				if (Global.DB.SeekKey(country.PadRight(2) + bic.PadRight(11) + prefix.PadRight(3), false, ""))
					result = Global.DB.GetStringValue("NAME" + ((this.GetLanguage() == "N") ? "NL" : "FR"));
				else if (Global.DB.SeekKey(country.PadRight(2) + bic.PadRight(11), false, ""))
					result = Global.DB.GetStringValue("NAME" + ((this.GetLanguage() == "N") ? "NL" : "FR"));

				Global.DB.CloseAlias("CODEBIC");
				Global.DB.FileClose("CODEBIC");
			}

			Global.DB.ActivateAlias(currentAlias);
			return result.Trim();
		}


		/// <summary>
		/// Returns whether the folder exists after the attempt; Directory.CreateDirectory also
		/// creates any missing parent folders.
		/// </summary>
		public bool CreateDirectoryIfNotExist(string path)
		{
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			return Directory.Exists(path);
		}


		/// <summary>
		/// True only when CSF has both IBANAUTO and BICAUTO fields and both names also appear among
		/// the CLIFOU parameter zone names. The zones are scanned from 1 up to, but not including,
		/// SigCSParamZoneCount.
		/// </summary>
		public bool IsIbanBic()
		{
			int i;
			string currentAlias;
			bool bIban = false;
			bool bBic = false;
			bool isIbanBic = false;
			currentAlias = Global.DB.GetCurrentAlias();
			Global.DB.ActivateAlias("CSF");

			if (Global.DB.FieldExist("IBANAUTO") && Global.DB.FieldExist("BICAUTO"))
				isIbanBic = true;
			else
				isIbanBic = false;

			if (isIbanBic)
			{
				bIban = false;
				bBic = false;
				for (i = 1; i < Global.SocParam.SigCSParamZoneCount; i++)
				{
					if (Global.SocParam.GetSigParamItemValue("CLIFOU", "NAME", i).Trim().ToUpper() == "IBANAUTO")
						bIban = true;
					if (Global.SocParam.GetSigParamItemValue("CLIFOU", "NAME", i).Trim().ToUpper() == "BICAUTO")
						bBic = true;
				}
				if ((!bIban) || (!bBic))
					isIbanBic = false;
			}

			Global.DB.ActivateAlias(currentAlias);
			return isIbanBic;
		}


		/// <summary>
		/// Allign string to the right
		/// </summary>
		/// <param name="cString"></param>
		/// <param name="nlenTot"></param>
		/// <returns></returns>
		public string RAligne(string cString, int nlenTot)
		{
			if (nlenTot < cString.Length)
				return cString.Substring(0, 8);
			else
				return cString.Trim().PadLeft(nlenTot);
		}


		/// <summary>
		/// Caching given item in composed list by name
		/// </summary>
		/// <param name="ListItemValues"></param>
		/// <param name="ItemName"></param>
		/// <returns></returns>
		public string GetItemValueInList(string ListItemValues, string ItemName)
		{
			// Combines GetItemNum and GetItemFromList: for "A=1,B= 2" and "B" it finds item 1 and
			// returns "2". A missing name gives index -1, for which GetItemFromList returns "", so
			// the result is "".
			int ItemNum;
			string ItemValue;

			ItemNum = GetItemNum(ListItemValues, ItemName);
			ItemValue = GetItemFromList(ListItemValues, ItemNum);

			return GetItemValue(ItemValue);
		}

		public string GetItemValueInList(object ListItemValues, string ItemName)
		{
			// A null list is treated as empty, which gives an empty value.
			return GetItemValueInList(ListItemValues != null ? ListItemValues.ToString() : string.Empty, ItemName);
		}

		/// <summary>
		/// Add or Update item by name
		/// </summary>
		/// <param name="ListItemValues"></param>
		/// <param name="ItemName"></param>
		/// <param name="ItemValue"></param>
		public string PutItemValueInList(string ListItemValues, string ItemName, string ItemValue)
		{
			// Replaces by removing and re-appending, so the updated item moves to the end:
			// "A=1,B=2" with A set to 3 gives "B=2,A=3". The name and value are trimmed, and a
			// comma is added only when the list is not blank.
			int nItemNum;
			string itemPrefix = string.Empty;

			nItemNum = GetItemNum(ListItemValues, ItemName);
			if (nItemNum >= 0) ListItemValues = RemoveItemInList(ListItemValues, nItemNum);

			if (!string.IsNullOrWhiteSpace(ListItemValues))
				itemPrefix = ",";
			ListItemValues = ListItemValues.Trim() + itemPrefix + ItemName.Trim() + "=" + ItemValue.Trim();

			return ListItemValues;
		}

		/// <summary>
		/// Remove item in item list
		/// </summary>
		/// <param name="ListItemValues"></param>
		/// <param name="ItemNum"></param>
		public string RemoveItemInList(string ListItemValues, int ItemNum)
		{
			// Removes the 0-based item ItemNum together with one comma. For "A=1,B=2,C=3", item 1
			// gives "A=1,C=3", item 0 gives "B=2,C=3", and item 2 gives "A=1,B=2". A negative
			// index leaves the list unchanged, and a one-item list becomes empty.
			int nPos1 = 0;
			int nPos2;
			int i;

			if (ItemNum < 0)
				return ListItemValues;

			if (GetItemNumber(ListItemValues) == 1)
				return string.Empty;

			nPos2 = 0;

			for (i = 0; i <= ItemNum; i++)
			{
				nPos1 = nPos2;
				nPos2 = ListItemValues.IndexOf(",", nPos1 + 1);
				if (nPos2 < 0 && i < ItemNum)
					return string.Empty;
			}

			if (nPos2 < 0)
				return ListItemValues.Substring(0, nPos1);
			else if (nPos1 == 0)
				return ListItemValues.Substring(0, nPos1) + ListItemValues.Substring(nPos2 + 1);
			else
				return ListItemValues.Substring(0, nPos1) + ListItemValues.Substring(nPos2);
		}

		/// <summary>
		/// return numbers of items in list
		/// </summary>
		/// <param name="ListItemValues"></param>
		/// <returns></returns>
		public int GetItemNumber(string ListItemValues)
		{
			// Counts commas plus one, so "A=1,B=2" has 2 items. A blank list has 0, and empty
			// items between commas still count.
			int nItemNumber;
			string myChar;

			nItemNumber = 1;
			if (string.IsNullOrWhiteSpace(ListItemValues))
				return 0;

			for (int i = 0; i < ListItemValues.Length; i++)
			{
				myChar = ListItemValues.Substring(i, 1);
				if (myChar == ",")
					nItemNumber++;
			}
			return nItemNumber;
		}

		/// <summary>
		/// Find item position in list by name
		/// </summary>
		/// <param name="ListItemValues"></param>
		/// <param name="ItemName"></param>
		/// <returns></returns>
		public int GetItemNum(string ListItemValues, string ItemName)
		{
			// Returns the 0-based index of the first item named exactly ItemName, or -1. Case
			// matters, and "B" does not match an item "AB=...".
			int nFoundPos;
			int nItemNumber;
			int i;
			string cFoundItem;

			// The leading comma lets the first item match the same ",NAME=" pattern. For
			// "A=1,B=2,C=3" and "C", the match is at 8, and the one comma in the first 7
			// characters gives index 2.
			cFoundItem = "," + ListItemValues;
			nFoundPos = cFoundItem.IndexOf("," + ItemName + "=");

			if (nFoundPos < 0)
				return -1;
			else if (nFoundPos == 0)
				return 0;
			else
			{
				nItemNumber = 1;
				for (i = 0; i < ListItemValues.Substring(0, nFoundPos - 1).Length; i++)
				{
					if (ListItemValues.Substring(i, 1) == ",")
						nItemNumber++;
				}

				return nItemNumber;
			}
		}

		/// <summary>
		/// Get item by position in List
		/// </summary>
		/// <param name="ListString"></param>
		/// <param name="ItemNum"></param>
		/// <returns></returns>
		public string GetItemFromList(string ListString, int ItemNum)
		{
			// Returns the 0-based item at ItemNum, so "A=1,B=2,C=3" with 1 gives "B=2"; a negative
			// index gives an empty string.
			if (ItemNum < 0)
				return "";

			int nPos1;
			int nPos2 = -1;

			nPos1 = 0;

			for (int i = 0; i <= ItemNum; i++)
			{
				nPos1 = nPos2 + 1;
				nPos2 = ListString.IndexOf(",", nPos1);

				if (nPos2 == 0 && i < ItemNum)
					return "";
			}

			if (nPos2 == -1)
				return ListString.Substring(nPos1);
			else if (nPos2 < 0)
				return ListString.Substring(nPos1, 0);
			else
				return ListString.Substring(nPos1, nPos2 - nPos1);
		}

		/// <summary>
		/// Return value of item OR blank
		/// </summary>
		/// <param name="ItemValue"></param>
		/// <returns></returns>
		public string GetItemValue(string ItemValue)
		{
			// Returns the text after the first "=", trimmed, so "B= 2" gives "2" and "=x" gives
			// "". An item without "=" comes back whole, only trimmed.
			int nPos;
			nPos = ItemValue.IndexOf("=");
			if (nPos == 0 || nPos == ItemValue.Length)
				return "";
			else
				return ItemValue.Substring(nPos + 1).Trim();
		}

		/// <summary>
		/// test if VCS code is valid
		/// </summary>
		/// <param name="structcom"></param>
		/// <returns></returns>
		public bool IsValidVCS(string structcom)
		{
			// After + and / are removed, the reference must be 12 digits, and the first 10 taken
			// modulo 97 must equal the last 2. For "123456789002", 1234567890 mod 97 is 2, so it
			// is valid.
			string structcomNumeric;
			decimal a;
			decimal b;
			bool result = true;
			structcomNumeric = structcom.Replace("+", string.Empty).Replace("/", string.Empty);
			// An empty reference, or one holding only underscores, is accepted as valid.
			if (structcomNumeric.Replace("_", "") != string.Empty)
			{
				if (structcomNumeric.Length != 12)
					result = false;
				else
				{
					a = 0;
					b = 0;
					if (decimal.TryParse(structcomNumeric.Substring(0, 10), out a) && decimal.TryParse(structcomNumeric.Substring(10, 2), out b))
					{
						// A remainder of 0 is expected as 97 in the last two digits.
						if ((a % 97 == 0 ? 97 : a % 97) != b)
							result = false;
					}
					else
						result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Format the VCS
		/// </summary>
		/// <param name="strValue"></param>
		/// <returns></returns>
		public string GetFormattedStructCom(string strValue)
		{
			// A 12-character value without + and / is shown as 3/4/5 groups: "123456789002"
			// becomes "+++123/4567/89002+++". Other lengths, null and empty are returned as given.
			if (!string.IsNullOrEmpty(strValue))
			{
				string structcomValue = strValue.Replace("+", string.Empty).Replace("/", string.Empty);
				if (structcomValue.Length == 12)
					return string.Format("+++{0}/{1}/{2}+++", structcomValue.Substring(0, 3), structcomValue.Substring(3, 4), structcomValue.Substring(7, 5));
			}

			return strValue;
		}

		public string CleanString(string number)
		{
			// Drops spaces, non-breaking spaces and the characters - > * / +. Everything else is
			// kept, and null gives an empty string.
			string strCleaned = "";

			if (number != null)
			{
				for (int i = 0; i < number.Length; i++)
				{
					if ((number[i] != ' ') && (number[i] != '\xA0') && (number[i] != '-') && (number[i] != '>') && (number[i] != '*') && (number[i] != '/')
						&& (number[i] != '+'))
						strCleaned += number[i];
				}
			}

			return strCleaned;
		}

		/// <summary>
		/// Compute IBAN from accountNumber
		/// </summary>
		/// <param name="accountNumber"></param>
		/// <returns></returns>
		public string ComputeIban(string accountNumber)
		{
			// Builds a Belgian-style IBAN. The cleaned account followed by "BE00" is turned into
			// digits by ToNumeric (B=11, E=14), so the remainder is taken of the account followed
			// by "111400". The check digits are 98 minus that remainder, padded to two, so a
			// remainder of 95 gives "03".
			string iban = "";

			if (accountNumber != "")
			{
				// Clean the account number : remove " ,-,>"	

				string account = CleanString(accountNumber);
				if (string.IsNullOrWhiteSpace(account))
					return iban;

				// Build the ISO format IBAN : Country + Control number + account
				// with be the only country supported

				int code = Modulo97(ToNumeric(account + "BE00"));

				string controlNumber = Convert.ToString(98 - code);
				if (controlNumber.Length < 2)
					controlNumber = "0" + controlNumber;

				iban = "BE" + controlNumber + account;
			}

			return iban;
		}

		/// <summary>
		/// Digits are kept, and any other character is replaced by its character code minus 55
		/// written in decimal, so "A" gives "10" and "Z" gives "35".
		/// </summary>
		private string ToNumeric(string code)
		{
			string result = "";

			for (int i = 0; i < code.Length; i++)
			{
				if ((code[i] >= '0') && (code[i] <= '9'))
				{
					result += code[i];
				}
				else
				{
					result += code[i] - 55;
				}
			}

			return result;
		}

		/// <summary>
		/// Reduces a digit string too long for a number type modulo 97 by taking 8 digits at a
		/// time, with the previous remainder put in front. For "1234567890": 12345678 mod 97 is 3,
		/// then "3"+"90" is 390, and 390 mod 97 is 2, the same as 1234567890 mod 97.
		/// </summary>
		public int Modulo97(string number)
		{
			int rest = 0;
			int cut = 8;

			while (number.Length > 0)
			{
				string part = "";

				if (number.Length >= cut)
				{
					part = number.Substring(0, cut);
					number = number.Substring(cut, number.Length - cut);
				}
				else
				{
					part = number;
					number = "";
				}

				decimal intPart = 0.0M;

				if (rest != 0)
				{
					// A chunk that does not parse as a number makes the whole result 0.
					if (Decimal.TryParse(rest + part, out intPart) == false)
						return 0;
				}
				else if (Decimal.TryParse(part, out intPart) == false)
					return 0;

				rest = (int)(intPart % 97);
			}

			return rest;
		}

		/// <summary>
		/// float.TryParse uses the current culture. CalculIban calls this overload on one character
		/// at a time to keep only the digits.
		/// </summary>
		public bool IsNumeric(string s)
		{
			float temp;
			return (float.TryParse(s, out temp));
		}

		/// <summary>
		/// Builds an IBAN for a 12-digit account number and a two-letter country, defaulting to
		/// "BE" when the country is blank. The result is padded to 34 characters, and any failure
		/// returns an empty string.
		/// </summary>
		public string CalculIban(string Country, string BnkNumber)
		{
			int i;
			string BnkNumberWork;
			string IbanVal = string.Empty;
			string Iban;
			string strIban;
			int val;
			string strval;

			try
			{
				// Nine spaces put 'A' at index 9, so IndexOf + 1 maps A to 10 through Z to 35.
				IbanVal = IbanVal.PadLeft(9) + @"ABCDEFGHIJKLMNOPQRSTUVWXYZ";
				strval = Country.Trim() == "" ? "BE" : Country.PadRight(2);
				strval = strval.Substring(0, 2);

				BnkNumberWork = "";

				for (i = 0; i <= (BnkNumber.Length - 1); i++)
				{
					if (IsNumeric(BnkNumber.Substring(i, 1)))
						BnkNumberWork = BnkNumberWork + BnkNumber.Substring(i, 1);
				}

				// Only accounts with exactly 12 digits, after all other characters are dropped,
				// are accepted.
				if (BnkNumberWork.Length != 12)
					return "";

				// Builds 18 digits: the account, each country letter as two digits, then "00"; for
				// "BE" that appends "111400".
				strIban = BnkNumberWork + string.Format("{0:00}", IbanVal.IndexOf(strval.Substring(0, 1)) + 1) + string.Format("{0:00}", IbanVal.IndexOf(strval.Substring(1, 1)) + 1) + @"00";
				// The three 6-digit chunks are reduced in turn, each with the previous remainder
				// put in front. This keeps every value at no more than 8 digits, well inside int
				// range.
				val = Val(strIban.Substring(0, 6)) % 97;
				val = Val(val + strIban.Substring(6, 6)) % 97;
				val = Val(val + strIban.Substring(strIban.Length - 6)) % 97;
				val = 98 - val;

				// The check digits are 98 minus the remainder, always two wide. Padding to 34 and
				// cutting there means the result ends in trailing spaces.
				Iban = strval + string.Format("{0:00}", val) + BnkNumberWork.Trim().PadRight(34);
				Iban = Iban.Substring(0, 34);
				if (Iban.Trim() != @"")
					return Iban;
				else
					return "";
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Create path if not exist
		/// </summary>
		/// <param name="dirToCheck"></param>
		/// <returns></returns>
		public bool CheckAndCreateDir(string dirToCheck)
		{
			// Creates missing parent folders first by recursing on the part before the last
			// backslash, then the folder itself, and reports whether it exists afterwards. Blank
			// input returns false.
			if (string.IsNullOrWhiteSpace(dirToCheck))
				return false;

			if (Directory.Exists(dirToCheck))
			{
				return true;
			}
			string dirName = dirToCheck.Substring((dirToCheck.LastIndexOf(@"\") + 1));
			string dirPath = dirToCheck.Substring(0, (dirToCheck.LastIndexOf(@"\")));
			if (CheckAndCreateDir(dirPath))
			{
				Directory.CreateDirectory(dirToCheck);
			}

			return Directory.Exists(dirToCheck);
		}

		public bool CheckIbanCountryValidity(string cCountry)
		{
			// The asterisks around each code make only whole two-letter codes match, so "E" or
			// "BEL" is not found; the code is upper-cased first.
			const string VALID_LIST = @"*AD*AT*BA*BE*BG*CH*CY*CZ*DE*DK*EE*ES*FI*FO*FR*GB*GG*GI*GL*GP*GR*HR*HU*IE*IL*IS*IT*JE*LI*LT*LU*LV*MC*MK*MQ*MT*MU*NC*NL*NO*PL*PM*PT*RE*RO*RS*SE*SI*SK*SM*SP*TN*TR*UK*WF*";
			if (VALID_LIST.IndexOf("*" + cCountry.ToUpper() + "*") >= 0)
				return true;
			else			
				return false;
			
		}

		/// <summary>
		/// Reversible character shift. A non-empty PlainText is encoded from its last character to
		/// its first, each character raised by one and followed by a marker letter, so "AB" gives
		/// "CCBB". Otherwise CipherText is decoded by taking every other character from the end and
		/// lowering it by one, so "CCBB" gives back "AB".
		/// </summary>
		public string SimpleCrypt(string PlainText, string CipherText)
		{
			// Chiffré le texte en clair, ou déchiffre le texte chiffré

			string Encrypt = string.Empty;

			if (!String.IsNullOrEmpty(PlainText))
			{
				for (int i = PlainText.Length; i >= 1; i--)
				{
					Encrypt += Convert.ToString(Convert.ToChar(Convert.ToInt32(System.Text.Encoding.ASCII.GetBytes(PlainText.Substring(i - 1, 1))[0]) + 1));
					Encrypt += Convert.ToString(Convert.ToChar(65 + i));
				}
			}
			else
			{
				for (int i = CipherText.Length; i >= 0; i--)
				{
					// Only odd positions (1-based) hold shifted characters; the marker letters at
					// even positions are skipped, and so is position 0.
					if (i % 2 != 0)
						Encrypt += Convert.ToString(Convert.ToChar(Convert.ToInt32(System.Text.Encoding.ASCII.GetBytes(CipherText.Substring(i - 1, 1))[0]) - 1));
				}
			}
			return Encrypt;
		}

		public string GetPerLib(int YearNum, string PerNum)
		{
			// PerLib holds 8-character labels, so period "03" reads offset 24, and "99" takes the
			// last label whatever the period count.
			if (PerNum != "99")
				return Global.SocParam.PerLib(YearNum).Substring(Convert.ToInt16(PerNum) * 8, 8);
			return Global.SocParam.PerLib(YearNum).Substring(Global.SocParam.PerLib(YearNum).Length - 8, 8);
		}

		public string CheckIni()
		{
			// Registers the program licence from the ini file and returns "99,OK" on success, or a
			// message naming the first missing value. The order is serial, machine code, install
			// code and checksum. Serials starting with "1" also need the three Fiduc values, which
			// are registered as well.
			string myLicenseStatus = "";
			string strSerial;
			string strMachineCode;
			string strInstallCode;
			string strChecksum;
			string strFidName;
			string strFidModules;
			string strFiInstallCode;
			if (!UseIniFile)
			{
				myLicenseStatus = "Don't use INI File";
				return myLicenseStatus;
			}

			// Obdalin.ini, the ini file the program (003) asks for.
			if (!File.Exists(GetWinbooksPath() + @"\Obdalin.ini"))
			{
				myLicenseStatus = string.Format("INI file ({0}) not found!", GetWinbooksPath() + @"\Obdalin.ini");
				return myLicenseStatus;
			}

			Global.WinbooksIni.FileName = GetWinbooksPath() + @"\Obdalin.ini";

			strSerial = Global.WinbooksIni.ReadValue("Install", "Serial");
			if (string.IsNullOrWhiteSpace(strSerial))
			{
				myLicenseStatus = "Serial not found";
				return myLicenseStatus;
			}
			// This serial registers with itself as machine and install code and succeeds without
			// reading any other value.
			if (strSerial.Trim() == "99999999")
			{
				Global.SerialClass.RegisterProg("99999999", "99999999", "99999999");
				myLicenseStatus = @"99,OK";
				return myLicenseStatus;
			}

			strMachineCode = Global.WinbooksIni.ReadValue("Install", "MachineCode");
			if (string.IsNullOrWhiteSpace(strMachineCode))
			{
				myLicenseStatus = "Machine code not found";
				return myLicenseStatus;
			}

			strInstallCode = Global.WinbooksIni.ReadValue("Install", "InstallCode");
			if (string.IsNullOrWhiteSpace(strInstallCode))
			{
				myLicenseStatus = "Installation Code not foud";
				return myLicenseStatus;
			}

			strChecksum = Global.WinbooksIni.ReadValue("Install", "Checksum");
			if (string.IsNullOrWhiteSpace(strChecksum))
			{
				myLicenseStatus = "Checksum not found";
				return myLicenseStatus;
			}

			Global.SerialClass.RegisterProg(strSerial, strMachineCode, strInstallCode);
			// Only serials whose first character is "1" go on to the Fiduc section; every other
			// serial succeeds here.
			if (strSerial.Substring(0, 1) != "1")
			{
				myLicenseStatus = @"99,OK";
			}
			else
			{
				strFidName = Global.WinbooksIni.ReadValue("Fiduc", "Fiduc_Name");
				if (string.IsNullOrWhiteSpace(strFidName))
				{
					myLicenseStatus = "Fiduc name not found";
					return myLicenseStatus;
				}

				strFidModules = Global.WinbooksIni.ReadValue("Fiduc", "Fiduc_Modules");
				if (string.IsNullOrWhiteSpace(strFidModules))
				{
					myLicenseStatus = "Fiduc Module not found";
					return myLicenseStatus;
				}


				strFiInstallCode = Global.WinbooksIni.ReadValue("Fiduc", "Fiduc_InstallCode");
				if (string.IsNullOrWhiteSpace(strFiInstallCode))
				{
					myLicenseStatus = "Fiduc Install Code not found";
					return myLicenseStatus;
				}

				Global.SerialClass.RegisterFiduc(strFidName, strFidModules, strFiInstallCode);

				myLicenseStatus = @"99,OK";
			}
			return myLicenseStatus;
		}

		public bool CheckSoc(string Soc_Name, string Soc_Modules, string Soc_InstallCode, string Soc_CheckSum, bool isBusiness, string cNumVersion, bool isFidu, string ValDate, string sSerial)
		{
			// Returns true once name, modules, install code (ignoring its dashes) and checksum are
			// all non-blank. The company registration with SerialClass happens only when isFidu is
			// false.
			bool bCheckSoc = false;

			if (string.IsNullOrWhiteSpace(Soc_Name))
			{
				return bCheckSoc;
			}

			if (string.IsNullOrWhiteSpace(Soc_Modules))
			{
				return bCheckSoc;
			}

			if (string.IsNullOrWhiteSpace(Soc_InstallCode.Replace("-", "")))
			{
				return bCheckSoc;
			}

			if (string.IsNullOrWhiteSpace(Soc_CheckSum))
			{
				return bCheckSoc;
			}

			bCheckSoc = true;
			if (!isFidu)
			{
				Global.SerialClass.RegisterSoc(Soc_Name, Soc_Modules, Soc_InstallCode);
			}

			return bCheckSoc;
		}

		public void CloseXMLDocument(ref XmlDocument _myDoc)
		{
			//--------------------------------------------------
			// Closing documents in order to free memory
			//--------------------------------------------------		
			_myDoc = null;
			// Collecting and waiting for finalizers lets the memory of the dropped document be
			// reclaimed at once, as long as no other reference to it remains.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		public string CreateKeyRefFromName(string Name)
		{
			// Builds an upper-case key of at most 10 characters from a name. The first character
			// must be a letter or digit, or the key is empty; later characters outside the allowed
			// set are dropped. "Bright-Light Co" gives "BRIGHTLIGH".
			string result = "";
			string cPartnerName = Name.ToUpper();
			if (cPartnerName.Trim().Length < 1)
				return "";

			if (("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789").IndexOf(cPartnerName.Substring(0, 1)) < 0)
				return "";

			result = cPartnerName.Substring(0, 1);
			for (int i = 1; i < cPartnerName.Trim().Length; i++)
			{
				if (("ABCDEFGHIKLMNOPQRSTUVWXYZ #(*/0123456789").IndexOf(cPartnerName.Substring(i, 1)) > -1)
					result = result + cPartnerName.Substring(i, 1);

				// The length check runs on the trimmed key, so a space added as the 10th character
				// does not stop the loop and the key can grow past 10.
				if (result.Trim().Length == 10)
					break;
			}

			return result;
		}

		/// <summary>
		/// Function to find the path of a dossier by its name
		/// </summary>
		/// <param name="folderName"></param>
		/// <returns></returns>
		public string FindDossierPath(string folderName)
		{
			// Scans USERS for the row whose NAME is USERSYSTEM and whose CODESOC matches
			// folderName, both trimmed and upper-cased, and returns its trimmed PATH. The record
			// position and alias are restored, and an empty string means no match or no USERS
			// alias.
			if (Global.DB.IsAlias("USERS"))
			{
				string myAlias = Global.DB.GetCurrentAlias();

				Global.DB.ActivateAlias("USERS");
				int myrecno = Global.DB.RecNo();
				Global.DB.MoveTop();
				string s_dossierpath = "";
				folderName = folderName.Trim().ToUpper();
				while (!Global.DB.SelectionEof())
				{
					if (Global.DB.GetStringValue("USERS->NAME").Trim().ToUpper() == USERSYSTEM
						&& Global.DB.GetStringValue("USERS->CODESOC").Trim().ToUpper() == folderName)
					{
						s_dossierpath = Global.DB.GetStringValue("USERS->PATH").Trim();
						break;
					}
					Global.DB.MoveNext();
				}
				Global.DB.MoveAbsolute(myrecno, "USERS");
				Global.DB.ActivateAlias(myAlias);
				if (s_dossierpath.Trim() != "")
					return s_dossierpath.Trim();
			}
			return "";
		}

		public string GetNextDocOrder(string CurrentDocOrder)
		{
			const string NUMBERS = "0123456789";
			const string SEQUENCE = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

			CurrentDocOrder = string.Format("{0:000}", CurrentDocOrder.Trim(), 3);

			// Document orders run "001" to "997", then "A00" onward through the characters 0-9 and
			// A-Z with carry; "ZZZ" has no successor and gives an empty string.
			if (CurrentDocOrder == "ZZZ")
				return "";

			if (CurrentDocOrder == "000")
				return "001";

			int i = NUMBERS.IndexOf(CurrentDocOrder.Substring(0, 1));

			if (i >= 0)
			{
				// A numeric order below 997 increments, so "996" gives "997", while "997" moves to
				// "A00".
				if (Convert.ToInt16(CurrentDocOrder) < 997)
					return string.Format("{0:000}", Convert.ToInt16(CurrentDocOrder) + 1);
				else
					return "A00";
			}
			// The last character advances through SEQUENCE. At "Z" it wraps to "0" and carries
			// into the middle character, then into the first, so "A0Z" gives "A10" and "AZZ" gives
			// "B00".
			int j = SEQUENCE.IndexOf(CurrentDocOrder.Substring(2, 1));

			if (j < (SEQUENCE.Length - 1))
				return CurrentDocOrder.Substring(0, 2) + SEQUENCE.Substring(j + 1, 1);
			else
			{
				int k = SEQUENCE.IndexOf(CurrentDocOrder.Substring(1, 1));
				if (k < (SEQUENCE.Length - 1))
					return CurrentDocOrder.Substring(0, 1) + SEQUENCE.Substring(k + 1, 1) + SEQUENCE.Substring(0, 1);
				else
				{
					int l = SEQUENCE.IndexOf(CurrentDocOrder.Substring(0, 1));
					if (l < (SEQUENCE.Length - 1))
						return SEQUENCE.Substring(l + 1, 1) + SEQUENCE.Substring(0, 1) + SEQUENCE.Substring(0, 1);
				}
			}
			return "";
		}

		/// <summary>
		/// Save a result to a dbf file
		/// </summary>
		/// <param name="Results"></param>
		public void SaveResultToDBF(IList<PriteRixResult> Results)
		{
			// Opens the AUTOMATE table, creating it first if the file is missing, and writes one
			// row per result. Every row gets the same registration time, and the alias is closed
			// afterwards.
			string _filename;
			DateTime timeRegistration;
			Logger.Log theLog;

			timeRegistration = System.DateTime.Now;

			theLog = new Logger.Log();
			theLog.InitLog("Save Results to DBF", "SaveResultToDBF");

			if (!Global.DB.IsAlias("AUTOMATE"))
			{
				theLog.AddValue("AUTOMATE", "Alias not found");
				_filename = Global.SocParam.PathName + "\\" + Global.SocParam.SocShortName + "_AUTOMATE";
				// .DBF, as CreateNewTable writes it (case-sensitive file systems).
				if (!File.Exists(_filename + ".DBF"))
				{
					theLog.AddValue("File_not_found", _filename + ".dbf");
					CreateResultDBFFile(_filename);
				}
				if (Global.DB.OpenFileExternal("AUTOMATE", _filename + ".DBF", "SHARED"))
				{
					theLog.AddValue("OpenFile", _filename + ".dbf - Success");
				}
				else
				{
					theLog.AddValue("OpenFile", _filename + ".dbf - Failed");
				}
			}
			theLog.AddValue("Result_Count", Results.Count().ToString());
			Logger.Info<PriteRix>(theLog);
			for (int i = 0; i < Results.Count(); i++)
			{
				// Passing the one timestamp gives the whole batch identical DATETRT and TIMETRT
				// values. Since AUTOMATE is already open, each call skips the open step.
				SaveResultToDBF(Results[i], timeRegistration);
			}
			// The alias is closed after the batch, so the next save opens the file again.
			Global.DB.CloseAlias("AUTOMATE");
		}

		public void SaveResultToDBF(PriteRixResult Result, DateTime? timeRegistration = null)
		{
			// Appends one AUTOMATE row for Result, opening or creating the table when the alias is
			// not open. It leaves the alias open, and without a given time it stamps the current
			// time.
			string _filename;
			DateTime myTimeRegistration;
			Logger.Log theLog;

			theLog = new Logger.Log();
			theLog.InitLog("Save Result to DBF", "SaveResultToDBF");

			if (timeRegistration == null)
				myTimeRegistration = System.DateTime.Now;
			else
				myTimeRegistration = timeRegistration.Value;

			if (!Global.DB.IsAlias("AUTOMATE"))
			{
				theLog.AddValue("AUTOMATE", "Alias not found");
				_filename = Global.SocParam.PathName + "\\" + Global.SocParam.SocShortName + "_AUTOMATE";
				// .DBF, as CreateNewTable writes it (case-sensitive file systems).
				if (!File.Exists(_filename + ".DBF"))
				{
					theLog.AddValue("File_not_found", _filename + ".dbf");
					CreateResultDBFFile(_filename);
				}
				if (Global.DB.OpenFileExternal("AUTOMATE", _filename + ".DBF", "SHARED"))
				{
					theLog.AddValue("OpenFile", _filename + ".dbf - Success");
				}
				else
				{
					theLog.AddValue("OpenFile", _filename + ".dbf - Failed");
				}
			}

			Global.DB.RecordAdd("AUTOMATE", ref theLog);
			Global.DB.PutFieldValue("AUTOMATE->INFILE", Result.InputFile, ref theLog);
			Global.DB.PutFieldValue("AUTOMATE->OUTFILE", Result.OutputFile, ref theLog);
			Global.DB.PutFieldValue("AUTOMATE->STATUS", Result.Status, ref theLog);
			Global.DB.PutFieldValue("AUTOMATE->ERRCODE", Result.ErrorCode, ref theLog);
			Global.DB.PutFieldValue("AUTOMATE->ERRMESS", Result.ErrorMessage, ref theLog);
			Global.DB.PutFieldValue("AUTOMATE->KEY", Result.Key, ref theLog);
			Global.DB.PutFieldValue("AUTOMATE->ERRCODA", Result.ErrCoda, ref theLog);
			Global.DB.PutFieldValue("AUTOMATE->ERRINFO", Result.ErrorInfo, ref theLog);
			// ErrType maps to "E", "W" or blank; any other value leaves ERRTYPE unwritten.
			switch (Result.ErrType)
			{
				case (ErrorType.Error):
					Global.DB.PutFieldValue("AUTOMATE->ERRTYPE", "E", ref theLog);
					break;
				case (ErrorType.Warning):
					Global.DB.PutFieldValue("AUTOMATE->ERRTYPE", "W", ref theLog);
					break;
				case (ErrorType.None):
					Global.DB.PutFieldValue("AUTOMATE->ERRTYPE", "", ref theLog);
					break;
			}
			Global.DB.PutFieldValue("AUTOMATE->TYPE", Result.Type, ref theLog);
			// The book year, period, document and journal are written only when the result carries
			// accounting data; otherwise those fields keep their defaults.
			if (Result.Accounting != null)
			{
				Global.DB.PutFieldValue("AUTOMATE->BOOKYEAR", Result.Accounting.Bookyear, ref theLog);
				Global.DB.PutFieldValue("AUTOMATE->PERIOD", Result.Accounting.Period, ref theLog);
				Global.DB.PutFieldValue("AUTOMATE->DOCNUMBER", Result.Accounting.DocNr, ref theLog);
				Global.DB.PutFieldValue("AUTOMATE->DBKCODE", Result.Accounting.Journal, ref theLog);
			}

			// The date and the "HH:mm:ss" time are stored in separate fields, and the date text
			// follows the current culture's short date format.
			Global.DB.PutFieldValue("AUTOMATE->DATETRT", myTimeRegistration.ToShortDateString(), ref theLog);
			Global.DB.PutFieldValue("AUTOMATE->TIMETRT", myTimeRegistration.ToString("HH:mm:ss"), ref theLog);

			Logger.Info<PriteRix>(theLog);
		}

		public void CreateResultDBFFile(string filename)
		{
			// Creates the AUTOMATE table with its result fields and eight indexes, then closes it
			// so that the save methods can open it under the same alias.
			DbClass.FileStructure structure = new DbClass.FileStructure();
			structure.Alias = "AUTOMATE";
			structure.Name = Global.SocParam.SocShortName.Trim() + "_AUTOMATE";
			structure.Path = Global.SocParam.PathName + "\\";
			structure.Fields.Add(new DbClass.Fields("INFILE", "C", 250, 0));
			structure.Fields.Add(new DbClass.Fields("OUTFILE", "C", 250, 0));
			structure.Fields.Add(new DbClass.Fields("STATUS", "L", 1, 0));
			structure.Fields.Add(new DbClass.Fields("ERRCODE", "C", 8, 0));
			structure.Fields.Add(new DbClass.Fields("ERRMESS", "C", 200, 0));
			structure.Fields.Add(new DbClass.Fields("KEY", "C", 50, 0));
			structure.Fields.Add(new DbClass.Fields("ERRCODA", "C", 50, 0));
			structure.Fields.Add(new DbClass.Fields("ERRINFO", "C", 200, 0));
			structure.Fields.Add(new DbClass.Fields("ERRTYPE", "C", 1, 0));
			structure.Fields.Add(new DbClass.Fields("BOOKYEAR", "C", 1, 0));
			structure.Fields.Add(new DbClass.Fields("PERIOD", "C", 2, 0));
			structure.Fields.Add(new DbClass.Fields("DOCNUMBER", "C", 10, 0));
			structure.Fields.Add(new DbClass.Fields("DBKCODE", "C", 6, 0));
			structure.Fields.Add(new DbClass.Fields("DATETRT", "D", 8, 0));
			structure.Fields.Add(new DbClass.Fields("TIMETRT", "C", 8, 0));
			structure.Fields.Add(new DbClass.Fields("TYPE", "N", 2, 0));
			structure.Fields.Add(new DbClass.Fields("READ", "L", 1, 0));
			if (Global.DB.CreateNewTable(structure))
			{
				// Each index gives deleted rows a run of spaces as long as a real key. Here
				// str(type,2), dtos(datetrt) and the 50-character key make 2+8+50 = 60, hence
				// space(60); the flag-only indexes below follow the same sum.
				Global.DB.CreateNewIndexes(new DbClass.IndexStructure("AUTOMATE", "TYPE", filename, "iif(.not. deleted(),str(type, 2)+dtos(datetrt)+key, space(60))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
				Global.DB.CreateNewIndexes(new DbClass.IndexStructure("AUTOMATE", "TYPESTATUS", filename, "iif(.not. deleted(), str(type,2)+iif(status = .T., '1', '0')+dtos(datetrt)+key, space(61))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
				Global.DB.CreateNewIndexes(new DbClass.IndexStructure("AUTOMATE", "STATUS", filename, "iif(.not. deleted(), iif(status = .T., '1', '0')+dtos(datetrt)+key, space(59))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
				Global.DB.CreateNewIndexes(new DbClass.IndexStructure("AUTOMATE", "ALL", filename, "iif(.not. deleted(), dtos(datetrt)+key,space(58))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
				Global.DB.CreateNewIndexes(new DbClass.IndexStructure("AUTOMATE", "READ", filename, "iif(.not. deleted(), iif(read = .T., '1', '0')+dtos(datetrt)+key, space(59))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
				Global.DB.CreateNewIndexes(new DbClass.IndexStructure("AUTOMATE", "READTYPE", filename, "iif(.not. deleted(),iif(read = .T., '1', '0')+str(type, 2)+dtos(datetrt)+key, space(61))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
				Global.DB.CreateNewIndexes(new DbClass.IndexStructure("AUTOMATE", "RDTPST", filename, "iif(.not. deleted(), iif(read = .T., '1', '0')+str(type,2)+iif(status = .T., '1', '0')+dtos(datetrt)+key, space(62))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
				Global.DB.CreateNewIndexes(new DbClass.IndexStructure("AUTOMATE", "READSTATUS", filename, "iif(.not. deleted(), iif(read = .T., '1', '0')+iif(status = .T., '1', '0')+dtos(datetrt)+key, space(60))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));

				// Closing after creation leaves the file to be reopened in shared mode by
				// OpenFileExternal in the save methods.
				Global.DB.FileClose("AUTOMATE");
			}
		}
	}
}
