/*
 * Part of the Coda class: it holds the connection, database tools, folder settings and general
 * tools, and setting Global or Tools also fills ParamCoda or Language. It turns treatment and
 * header status codes into texts in a chosen language, going through a numeric message index. It
 * loads the gross and commission split keys from CodaCode.xml, or from a built-in list when that
 * file is absent. It loads voucher layouts from Vouchers.xml, shifting positions to zero-based and
 * expanding type lists, and falls back to Tcodavouchers.xml only when Vouchers.xml is absent.
 * MyLog, Global and PathFile must be set before either import, since both log through them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using PriteRix.CodaObject.Serialize;
using PriteRix.Classes.Helpers;

namespace PriteRix
{
    public partial class Coda
    {
        #region "Declaration"

        private Int32 nbRecVCS;
        private Vouchers vouchers;

        private Boolean IsCards;
        private Boolean IsCardsTerm;
        private Boolean IsChqEco;
        private Boolean IsChqRepas;
        private Boolean isIbanBicAuto;
        private Boolean IsODVirColExist;

        /// <summary>
        /// Must be assigned before ImportCodaKey or ImportVouchers, which call InitLog and AddValue
        /// on it without a null check.
        /// </summary>
        public Classes.Logger.Log MyLog;

        private Connect wbksCon;
        private DBTools dbTools;
        private Global global;
        private Tools tools;
        #endregion

        #region "Propriétés"
        /// <summary>
        /// Connexion à la base de données
        /// </summary>
        public Connect WbksCon {
            get { return wbksCon; }
            set { wbksCon = value; }
        }

        /// <summary>
        /// Tools with generic database methods
        /// </summary>
        public DBTools DBTools {
            get { return dbTools; }
            set { dbTools = value; }
        }

        /// <summary>
        /// Paramètres généraux du dossier
        /// </summary>
        public Global Global {
            get { return global; }
            set {
                global = value;
                // ParamCoda is refreshed from the CODA_PARAM setting each time Global is assigned,
                // so it always follows the current folder settings.
                ParamCoda = global.SocParam.GetParamValue("CODA_PARAM");
            }
        }

        /// <summary>
        /// Tools with generic methods
        /// </summary>
        public Tools Tools {
            get { return tools; }
            set {
                tools = value;
                // Language is taken again from the new Tools each time it is assigned.
                Language = tools.GetLanguage();
            }
        }

        /// <summary>
        /// Getting the treatment status by code
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public String GetTreatmentStatusByCode(CodaObject.TreatmentStatus errorCode, String language)
        {
            // The language is passed through unchanged; a null or blank value becomes "E" in
            // GetTreatmentStatus.
            return GetTreatmentStatus((Int32)errorCode, language);
        }

        /// <summary>
        /// Getting the treatment status
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public String GetTreatmentStatus(Int32 errorCode, String language = "")
        {
            // A null, empty or blank language falls back to English, so callers may omit it.
            // TreatmentStatusMsg itself has no such fallback.
            if (String.IsNullOrWhiteSpace(language))
            {
                language = "E";
            }

            // Each status maps to a message index, for example ErrorJournal gives 40, and with "F"
            // that yields "Le journal n'a pu être trouvé : {0}". Any integer can be cast to the
            // enum; values without a case give an empty string.
            switch ((CodaObject.TreatmentStatus)errorCode)
            {
                case CodaObject.TreatmentStatus.Error:
                    return TreatmentStatusMsg(30, language);
                case CodaObject.TreatmentStatus.ErrorJournal:
                    return TreatmentStatusMsg(40, language);
                case CodaObject.TreatmentStatus.ErrorNumDoc:
                    return TreatmentStatusMsg(50, language);
                case CodaObject.TreatmentStatus.ErrorPeriod:
                    return TreatmentStatusMsg(60, language);
                case CodaObject.TreatmentStatus.ToCheck:
                    return TreatmentStatusMsg(70, language);
                case CodaObject.TreatmentStatus.ToTreat:
                    return TreatmentStatusMsg(80, language);
                case CodaObject.TreatmentStatus.Treated:
                    return TreatmentStatusMsg(90, language);
                case CodaObject.TreatmentStatus.ErrorAnalytical:
                    return TreatmentStatusMsg(100, language);
                case CodaObject.TreatmentStatus.ErrorMoveFile:
                    return TreatmentStatusMsg(130, language);
                case CodaObject.TreatmentStatus.ErrorConnect:
                    return TreatmentStatusMsg(140, language);
                case CodaObject.TreatmentStatus.ErrorCentralAccount:
                    return TreatmentStatusMsg(150, language);
                case CodaObject.TreatmentStatus.ErrorBalanceJournal:
                    return TreatmentStatusMsg(160, language);
                case CodaObject.TreatmentStatus.ErrorArchive:
                    return TreatmentStatusMsg(170, language);
                case CodaObject.TreatmentStatus.ErrorEmpty:
                    return TreatmentStatusMsg(180, language);
                case CodaObject.TreatmentStatus.ToSkip:
                    return TreatmentStatusMsg(190, language);
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Fills a French, Dutch, msgUk and English text for the index, then returns the one
        /// matching the language code. An index with no case leaves all four empty, so the result
        /// is an empty string.
        /// </summary>
        public string TreatmentStatusMsg(Int32 indice, string language)
        {
            String msgFr = String.Empty;
            String msgDu = String.Empty;
            String msgUk = String.Empty;
            String msgEn = String.Empty;

            // Indices 40, 50, 130, 140, 150 and 160 return templates with a {0} placeholder, and
            // 130 also has {1}, so the caller must format them before display.
            switch (indice)
            {
                case 30:
                    msgFr = "Une erreur est survenue";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "An error has occurred";
                    break;
                case 40:
                    msgFr = "Le journal n'a pu être trouvé : {0}";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "The journal code wasn't found : {0}";
                    break;
                case 50:
                    msgFr = "Le numéro de document {0} existe déjà";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "The document number {0} already exist";
                    break;
                case 60:
                    msgFr = "La période n'a pas été trouvé";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "The period wasn't found";
                    break;
                case 70:
                    msgFr = "Encodage à vérifier";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Encoding to be checked";
                    break;
                case 80:
                    msgFr = "Traitement à effectuer";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Waiting";
                    break;
                case 90:
                    msgFr = "Traitement effectué";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Processed";
                    break;
                case 100:
                    msgFr = "Problème pour l'encodage analytique";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Analytical adding problem";
                    break;
                case 110:
                    msgFr = "Problème lors de la lecture du fichier";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Reading file problem";
                    break;
                case 120:
                    msgFr = "Le fichier n'est pas au bon format";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Bad file format";
                    break;
                case 130:
                    msgFr = "Problème lors de la copie du fichier {0} vers {1}";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Problem during the copy file {0} to {1}";
                    break;
                case 140:
                    msgFr = "Problème lors de l'envoi du fichier {0} vers WinBooks Connect";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Problem during the upload file {0} to WinBooks Connect";
                    break;
                case 150:
                    msgFr = "Problème de mise à jour de la ligne centralisateur ({0}) dans la comptabilité";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Update problem of centralizator record ({0}) in accounting";
                    break;
                case 160:
                    msgFr = "Solde courant du journal '{0}' différent du solde de départ de l'extrait sélectionné";
                    // Index 160 is the only entry with a Dutch text; for every other index "N"
                    // returns an empty string.
                    msgDu = "Saldo van het dagboek '{0}' is verschillend van het beginsaldo van het gekozen uittreksel";
                    msgUk = "";
                    msgEn = "Current daybook balance '{0}' is different from the start balance of the selected bank statement";
                    break;
                case 170:
                    msgFr = "La période se trouve dans une année archivée";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "The period is in an archived year";
                    break;
                case 180:
                    msgFr = "Le fichier est vide";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Empty file";
                    break;
                case 190:
                    msgFr = "Injection en attente";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Pending injection";
                    break;
            }

            // Only the exact upper-case codes F, N, G and E are recognised; "G" returns msgUk,
            // which is empty for every index. Any other code, including an empty string passed
            // directly here, returns an empty string.
            switch (language)
            {
                case "F":
                    return msgFr;
                case "N":
                    return msgDu;
                case "G":
                    return msgUk;
                case "E":
                    return msgEn;
            }

            return String.Empty;
        }

        /// <summary>
        /// Getting the header status by code
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public String GetHeaderStatusByCode(CodaObject.HeaderStatus errorCode, String language)
        {
            // The language is passed through unchanged; GetHeaderStatus replaces a null or blank
            // value with "E".
            return GetHeaderStatus((Int32)errorCode, language);
        }

        /// <summary>
        /// Getting the header status
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public String GetHeaderStatus(Int32 errorCode, String language = "")
        {
            // Same English fallback as in GetTreatmentStatus, applied before the status is mapped.
            if (String.IsNullOrWhiteSpace(language))
            {
                language = "E";
            }

            // Only three header statuses have a message. Every other value gives an empty string.
            // A missing file takes its header text; the other two fit the treatment texts 110/120.
            switch ((CodaObject.HeaderStatus)errorCode)
            {
                case CodaObject.HeaderStatus.FileNotFound:
                    return HeaderStatusMsg(100, language);
                case CodaObject.HeaderStatus.ErrorFileInfo:
                    return TreatmentStatusMsg(110, language);
                case CodaObject.HeaderStatus.BadFormat:
                    return TreatmentStatusMsg(120, language);
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Works like TreatmentStatusMsg, with its own index numbers: the same number here and in
        /// TreatmentStatusMsg gives different texts, so the calling method decides which table is
        /// used.
        /// </summary>
        public string HeaderStatusMsg(Int32 indice, string language)
        {
            String msgFr = String.Empty;
            String msgDu = String.Empty;
            String msgUk = String.Empty;
            String msgEn = String.Empty;

            switch (indice)
            {
                case 100:
                    msgFr = "Le fichier n'existe pas";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "File doesn't exist";
                    break;
                case 110:
                    msgFr = "La structure du fichier ne correspont pas";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Bad file structure";
                    break;
                case 120:
                    msgFr = "Fichier Tcodavouchers.xml non trouvé";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "Tcodavouchers.xml file not found";
                    break;
                case 130:
                    msgFr = "Fichier CodaCode.xml non trouvé";
                    msgDu = "";
                    msgUk = "";
                    msgEn = "CodaCode.xml file not found";
                    break;
            }

            // Same language handling as TreatmentStatusMsg: F, N, G and E only, with every other
            // code giving an empty string.
            switch (language)
            {
                case "F":
                    return msgFr;
                case "N":
                    return msgDu;
                case "G":
                    return msgUk;
                case "E":
                    return msgEn;
            }

            return String.Empty;
        }

        /// <summary>
        /// Importation du fichier des clés du CODA
        /// </summary>
        /// <param name="directory"></param>
        public void ImportCodaKey(String directory, out List<CodaObject.SplitKey> listGross, out List<CodaObject.SplitKey> listCommission)
        {
            // Reads Global.SocParam for the company name, label and current book year number, so
            // Global must be set first.
            MyLog.InitLog("ImportCoda",
                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                     Global.SocParam.SocShortName,
                                     Global.SocParam.ShortLabel(),
                                     Global.SocParam.CurrentBookyearNum.ToString());

            // Logs only the part after the last backslash: "dir\\f.cod" gives "f.cod". With no
            // backslash, LastIndexOf returns -1, the start becomes 0 and the whole path is kept.
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));

            //Démarrage du log
            Classes.Logger.Info<Coda>(MyLog);
            

            string sourcePath = System.IO.Path.Combine(directory, "CodaCode.xml");

            // Both lists are created before the branch, so each branch only appends to them.
            listGross = new List<CodaObject.SplitKey>();
            listCommission = new List<CodaObject.SplitKey>();
           
            // A missing CodaCode.xml is not an error: the built-in keys below are used instead.
            if (String.IsNullOrEmpty(sourcePath) || !System.IO.File.Exists(sourcePath))
            {
                #region "Default Keys"

                // There are 19 default gross keys. Trailing spaces and the two-space and one-space
                // forms of "/B" are part of each key. Only "-SERV " is created with false.
                listGross.Add(new CodaObject.SplitKey("BRT:", true));
                listGross.Add(new CodaObject.SplitKey("BRUT:", true));
                listGross.Add(new CodaObject.SplitKey("BRUT ", true));
                listGross.Add(new CodaObject.SplitKey("BRUTO:", true));
                listGross.Add(new CodaObject.SplitKey("BRUTO ", true));
                listGross.Add(new CodaObject.SplitKey("AMT:", true));
                listGross.Add(new CodaObject.SplitKey("GRS:", true));
                listGross.Add(new CodaObject.SplitKey("GROSS ", true));
                listGross.Add(new CodaObject.SplitKey("/B  ", true));
                listGross.Add(new CodaObject.SplitKey("/B ", true));
                listGross.Add(new CodaObject.SplitKey(" TOT ", true));
                listGross.Add(new CodaObject.SplitKey("ECAMC/ ", true));
                listGross.Add(new CodaObject.SplitKey("MAES / ", true));
                listGross.Add(new CodaObject.SplitKey("BCMC / ", true));
                listGross.Add(new CodaObject.SplitKey("VISA / ", true));
                listGross.Add(new CodaObject.SplitKey("VPAY / ", true));
                listGross.Add(new CodaObject.SplitKey("DINER/ ", true));
                listGross.Add(new CodaObject.SplitKey("ALL / ", true));
                listGross.Add(new CodaObject.SplitKey("-SERV ", false));

                // There are 15 default commission keys. As with the gross keys, the spacing is
                // part of each key. Only "+0VH " and " 0VH " are created with false.
                listCommission.Add(new CodaObject.SplitKey("TOT COMM EUR", true));
                listCommission.Add(new CodaObject.SplitKey("COMM ", true));
                listCommission.Add(new CodaObject.SplitKey("COM. ", true));
                listCommission.Add(new CodaObject.SplitKey("/COM ", true));
                listCommission.Add(new CodaObject.SplitKey("/D  ", true));
                listCommission.Add(new CodaObject.SplitKey("/D ", true));
                listCommission.Add(new CodaObject.SplitKey("MSC:", true));
                listCommission.Add(new CodaObject.SplitKey("MSC ", true));
                listCommission.Add(new CodaObject.SplitKey("TC:", true));
                listCommission.Add(new CodaObject.SplitKey("COM:", true));
                listCommission.Add(new CodaObject.SplitKey("CHARGES ", true));
                listCommission.Add(new CodaObject.SplitKey("C: ", true));
                listCommission.Add(new CodaObject.SplitKey("/KOM. ", true));
                listCommission.Add(new CodaObject.SplitKey("+0VH ", false));
                listCommission.Add(new CodaObject.SplitKey(" 0VH ", false));

                #endregion
            }
            else
            {
                // The file is expected to have a root element with Gross and Commission children;
                // each child element's text becomes one key.
                var cnf = XElement.Load(sourcePath);

                var result = cnf.Element("Gross").Elements();
                foreach (var item in result)
                {
                    // Every double quote is removed from the text, so a key with leading or
                    // trailing spaces can be written in quotes. The flag is false only when the
                    // element has attributes and Way is "1". For example, Way="1" gives false,
                    // while Way="0" or no attribute gives true.
                    listGross.Add(new CodaObject.SplitKey(item.Value.Replace("\"", ""), (item.HasAttributes ? (item.Attribute("Way").Value == "1" ? 0 : 1) : 1) == 0 ? false : true));
                }

                result = cnf.Element("Commission").Elements();
                foreach (var item in result)
                {
                    // Same conversion as for Gross: quotes stripped, and the flag is false only
                    // for Way="1".
                    listCommission.Add(new CodaObject.SplitKey(item.Value.Replace("\"", ""), (item.HasAttributes ? (item.Attribute("Way").Value == "1" ? 0 : 1) : 1) == 0 ? false : true));
                }
               
            }
        }

        /// <summary>
        /// Importation du fichier des Vouchers
        /// </summary>
        /// <param name="directory"></param>
        public Vouchers ImportVouchers(String directory)
        {
            // Same logging as ImportCodaKey: it needs MyLog, Global and PathFile already set.
            MyLog.InitLog("ImportCoda",
                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                     Global.SocParam.SocShortName,
                                     Global.SocParam.ShortLabel(),
                                     Global.SocParam.CurrentBookyearNum.ToString());

            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));

            //Démarrage du log
            Classes.Logger.Info<Coda>(MyLog);
            

            #region "Get Vouchers File"

            // Vouchers.xml is preferred; Tcodavouchers.xml is read only when Vouchers.xml does not
            // exist.
            String sourcePath = System.IO.Path.Combine(directory, "Vouchers.xml");

            if (!String.IsNullOrEmpty(sourcePath) && System.IO.File.Exists(sourcePath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sourcePath);

                // SelectNodes on the document matches only a root element named Vouchers, so any
                // other root leaves vouchersWBC null.
                XmlNodeList mynodelistVoucher = xmlDoc.SelectNodes("Vouchers");

                VouchersWBC vouchersWBC = null;
                if (mynodelistVoucher.Count > 0)
                {
                    vouchersWBC = SerializerXml.Deserialize<VouchersWBC>(xmlDoc.InnerXml);
                }

                //Chargement des types de Codas
                if (vouchersWBC!=null && vouchersWBC.Voucher != null)
                {
                    Vouchers myVouchersConverted = new Vouchers();
                    myVouchersConverted.Voucher = new List<Voucher>();
                    Voucher oVoucher, myVoucher;
                                        
                    String category;
                    // Each VoucherWBC is copied into a Voucher. A voucher with a Type block enters
                    // the result once per entry of its type list; without a Type block it is added
                    // once as is.
                    foreach (VoucherWBC myVoucherWBC in vouchersWBC.Voucher.ToList())                    
                    {                        
                        category = String.Empty;

                        oVoucher = new Voucher();
                        oVoucher.Code = myVoucherWBC.Code;
                        oVoucher.Name = myVoucherWBC.Name;
                        oVoucher.LongName = myVoucherWBC.LongName;
                        
                        if (myVoucherWBC.Gross != null)
                        {
                            oVoucher.Gross = new VoucherPosition();
                            // File positions are one-based and are stored zero-based: a gross span
                            // of 10 to 20 in the file becomes 9 to 19. Cost and Type are shifted
                            // the same way.
                            oVoucher.Gross.StartingPosition = myVoucherWBC.Gross.StartingPosition - 1;
                            oVoucher.Gross.EndingPosition = myVoucherWBC.Gross.EndingPosition - 1;
                        }

                        if (myVoucherWBC.Cost != null)
                        {
                            oVoucher.Cost = new VoucherPosition();
                            oVoucher.Cost.StartingPosition = myVoucherWBC.Cost.StartingPosition - 1;
                            oVoucher.Cost.EndingPosition = myVoucherWBC.Cost.EndingPosition - 1;
                        }

                        if (myVoucherWBC.Type != null)
                        {
                            oVoucher.Type = new VoucherType();
                            oVoucher.Type.StartingPosition = myVoucherWBC.Type.StartingPosition - 1;
                            oVoucher.Type.EndingPosition = myVoucherWBC.Type.EndingPosition - 1;

                            #region "Games and Lotto"

                            if (myVoucherWBC.Type.List != null && myVoucherWBC.Type.List.Count > 0)
                            {
                                foreach (VoucherWBCElement myVoucherType in myVoucherWBC.Type.List.ToList())
                                {
                                    // oVoucher is reused across this loop, and its TypeInformation
                                    // and CardType are overwritten on each pass. Only the clone
                                    // made after each update is stored, so every entry keeps its
                                    // own type code and name.
                                    oVoucher.Type.TypeInformation = myVoucherType.Code;
                                    oVoucher.CardType = myVoucherType.Name;
                                    myVoucher = Utility.CloneObject(oVoucher) as Voucher;
                                    myVouchersConverted.Voucher.Add(myVoucher);
                                }
                            }
                            #endregion
                                
                        }
                        else
                        {
                            myVouchersConverted.Voucher.Add(oVoucher);
                        }                        
                    }

                    // The converted list is returned as soon as Vouchers.xml yields a Voucher
                    // list, even if that list ends up empty.
                    return myVouchersConverted;
                }
            }

            #endregion

            else
            {
                #region "Get Tcodavouchers File"

                sourcePath = System.IO.Path.Combine(directory, "Tcodavouchers.xml");

                if (String.IsNullOrEmpty(sourcePath) || !System.IO.File.Exists(sourcePath))
                {
                    // Neither voucher file exists, so the caller receives null.
                    return null;
                }
                else
                {
                    //Récupérer l'information dans Tcodavouchers
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(sourcePath);

                    //Rien dans Tcodavouchers
                    XmlNodeList mynodelistVoucher = xmlDoc.SelectNodes("Vouchers");
                    
                    Vouchers vouchers = null;
                    if (mynodelistVoucher.Count > 0)
                    {
                        // Unlike the Vouchers.xml path, the file is deserialized straight into
                        // Vouchers: positions are not shifted and type lists are not expanded.
                        vouchers = SerializerXml.Deserialize<Vouchers>(xmlDoc.InnerXml);
                    }

                    return vouchers;
                }

                #endregion
            }

            // Reached only when Vouchers.xml exists but gives no Voucher list. Tcodavouchers.xml
            // is not tried in that case.
            return null;
        }

        #endregion
    }
}
