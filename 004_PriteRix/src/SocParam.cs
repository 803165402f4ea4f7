/*
 * Reads and writes named settings in the "PARAM" table through global.DB and derives book-year,
 * currency, analytic-zone and module facts from them. GetParamValue is the central reader: it
 * switches to the PARAM alias, seeks the upper-cased key, joins the VALUE and VALUEEXT fields,
 * then restores the caller's alias. Many members simply format a key such as "BOOKYEAR{n}.X" and
 * pass it there. Setting CurrentBookyearNum caches currency flags, and the parameterless overloads
 * use it as their book year, so Global and Tools must be assigned before any lookup and the book
 * year before those overloads. GL analytic section descriptions are built lazily into
 * lAnaSectionDescr, module checks read the serial strings in global.SerialClass, and writes go
 * through SaveParamValue, which splits long values over VALUE and VALUEEXT.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace PriteRix
{
    public class SocParam
    {
        #region properties
        #region private attributes
        /// <summary>
        /// Book year used by every parameterless overload; it stays 0 until CurrentBookyearNum is
        /// assigned.
        /// </summary>
        private Int32 pCurrentBookyearNum = 0;
        private string sProtectedBy = "";   // added in TIMING SOC
        private string sSocShortName = "";
        private bool bIsDossierLocal = false;
        private bool bIsDossierLocked = false;
        /// <summary>
        /// These four fields are written only by the CurrentBookyearNum setter, so they reflect
        /// PARAM as it was at that moment; bIsCurrentBookyearInEuro backs IsBookyearInEuro() and
        /// IsBookYearInEuro.
        /// </summary>
        private bool bIsTransitionInEuro = false;
        private bool bIsCurrentBookyearInEuro = false;
        private string sCurrentCurrency = "";
        private bool bIsPreviousBookyearContinued = false;
        /// <summary>
        /// Root folder that GetInvoicePath builds document paths under.
        /// </summary>
        private string sPathName = "";
        #endregion

        #region private attributes public accessors
        /// <summary>
        /// Supplies DB and SerialClass; GetParamValue dereferences it, so it must be set before any
        /// parameter lookup.
        /// </summary>
        private Global global;

        /// <summary>
        /// Helper object used for numeric parsing (Val, YearVal, ValYear) and for reading item
        /// lists stored in parameter values.
        /// </summary>
        private Tools tools;
        public Tools Tools
        {
            get { return tools;}
            set { tools = value ;}
        }
        public Global Global
        {
            get { return global;}
            set { global = value ;}
        }
        public string ProtectedBy
        {
            get { return sProtectedBy; }
            set { sProtectedBy = value; }
        }
        
        public bool IsDossierLocal
        {
            get { return bIsDossierLocal; }
            set { bIsDossierLocal = value; }
        }
      
        public bool IsDossierLocked
        {
            get { return bIsDossierLocked; }
            set { bIsDossierLocked = value; }
        }
        #endregion

        #region Soc data dependent
        /// <summary>
        /// An absent SOCNAME key yields an empty string, because GetParamValue returns String.Empty
        /// when the key is not found.
        /// </summary>
        public  string Name
        {
            get { return GetParamValue("SOCNAME"); }
        }
    
        public string SocShortName
        {
            get { return sSocShortName; }
            set { sSocShortName = value; }
        }

        /// <summary>
        /// Absent or empty BOOKYEARCOUNT gives 0, which makes every book-year loop in this class
        /// run zero times; a non-numeric value makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public  Int32 BookyearCount
        {
            get
            {
                string countSt = GetParamValue("BOOKYEARCOUNT");

                if (!string.IsNullOrEmpty(countSt))
                    return Convert.ToInt32(countSt);
                else
                    return 0;

            }
        }

        /// <summary>
        /// Any status other than "OPEN", after upper-casing and trimming, counts as closed,
        /// including the empty string returned for an unknown book year; " open " gives false.
        /// </summary>
        public bool IsBookYearClosed(int BookYearNum)
        {
            return BookYearStatus(BookYearNum).ToUpper().Trim() != "OPEN" ;
           
        }

        public bool IsBookYearClosed()
        {
            return IsBookYearClosed(CurrentBookyearNum ); 
        }

        /// <summary>
        /// The mixed-case key is still found, because GetParamValue upper-cases every key before
        /// seeking it.
        /// </summary>
        public string BookYearStatus(int BookYearNum)
        {
            //D646884
            return GetParamValue(string.Format("BOOKYEAR{0}.Status", BookYearNum));
        }

        /// <summary>
        /// Client/supplier zone count, used by GetParamNumZoneFromName for type "CLIFOU"; 0 when
        /// the key is missing.
        /// </summary>
        public  Int32 SigCSParamZoneCount
        {
            get
            {
                string countSt = GetParamValue("SIGCSPARAMZONECOUNT");

                if (!string.IsNullOrEmpty(countSt))
                    return Convert.ToInt32(countSt);
                else
                    return 0;

            }
        }

        /// <summary>
        /// Reads SIGGLPARAMZONECOUNT, the same key as SigGLParamZoneCount, so both properties
        /// return the same value.
        /// </summary>
        public Int32 SiGLStdZoneCount
        {
            get
            {
                string countSt = GetParamValue("SIGGLPARAMZONECOUNT");

                if (!string.IsNullOrEmpty(countSt))
                    return Convert.ToInt32(countSt);
                else
                    return 0;

            }
        }

        public Int32 SigGLParamZoneCount
        {
            get
            {
                string countSt = GetParamValue("SIGGLPARAMZONECOUNT");

                if (!string.IsNullOrEmpty(countSt))
                    return Convert.ToInt32(countSt);
                else
                    return 0;

            }
        }

        /// <summary>
        /// Reads SIGARTPARAMZONECOUNT, a different key from the SIGARPARAMZONECOUNT read by
        /// SigArParamZoneCount.
        /// </summary>
        public Int32 SigArStdZoneCount 
        {
            get
            {
                string countSt = GetParamValue("SIGARTPARAMZONECOUNT");

                if (!string.IsNullOrEmpty(countSt))
                    return Convert.ToInt32(countSt);
                else
                    return 0;

            }
        }

        public Int32 SigArParamZoneCount
        {
            get
            {
                string countSt = GetParamValue("SIGARPARAMZONECOUNT");

                if (!string.IsNullOrEmpty(countSt))
                    return Convert.ToInt32(countSt);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Asset zone count, used by GetParamNumZoneFromName for type "ASSET".
        /// </summary>
        public Int32 SigAssetParamZoneCount
        {
            get
            {
                string countSt = GetParamValue("SIGASPARAMZONECOUNT");

                if (!string.IsNullOrEmpty(countSt))
                    return Convert.ToInt32(countSt);
                else
                    return 0;

            }
        }

        /// <summary>
        /// Rebuilds lAnaSectionDescr from scratch, keeping only the GL zones whose NAME starts with
        /// ZONANA, in zone order. The i-th kept zone lands at list index i-1, which is the position
        /// AnalyticalSectionType reads.
        /// </summary>
        public void InitializeAnalDescription()
        {
            lAnaSectionDescr = new List<Zone>();
            // SigGLParamZoneCount is a property that queries PARAM, so the bound is read again on
            // every iteration.
            for (int iZone = 1; iZone <= SigGLParamZoneCount ;iZone++ )
            {
                // The length test skips a bare "ZONANA" name and keeps Substring in range; LEN
                // goes through Convert.ToInt16, which throws FormatException on an empty string.
                if (GetSigParamItemValue("GEN", "NAME", iZone).Length > 6 &&
                    GetSigParamItemValue("GEN", "NAME", iZone).Substring(0, 6) == "ZONANA")

                lAnaSectionDescr.Add (new Zone(
                    GetSigParamItemValue("GEN", "TIT1", iZone),
                    GetSigParamItemValue("GEN", "USRTYP", iZone),
                    Convert.ToInt16( GetSigParamItemValue("GEN", "LEN", iZone)),
                    GetSigParamItemValue("GEN", "MSK", iZone)
                    ));
            }
        }


        /// <summary>
        /// Assigning this property reloads the cached currency flags for the new book year.
        /// </summary>
        public int CurrentBookyearNum
        {
            get
            {
                return pCurrentBookyearNum;
            }
            set
            {
                // The number must be stored first, because SigIndiceOfYear() on the next lines
                // reads CurrentBookyearNum.
                pCurrentBookyearNum = value;
                bIsCurrentBookyearInEuro = (GetParamValue(string.Format("BOOKYEAR{0}.Currency", pCurrentBookyearNum)).ToUpper() == "EUR");
                // The flag is false only when SigIndiceOfYear gives 2 and both this book year and
                // the one before it are in EUR. With BookyearCount 3 and book year 3, the index is
                // 2, so the flag is false if years 2 and 3 are both EUR and true if year 2 has
                // another currency.
                bIsTransitionInEuro = ((!SigIndiceOfYear().Equals(2)) || (!(bIsCurrentBookyearInEuro && IsBookyearInEuro(pCurrentBookyearNum - 1))));
                sCurrentCurrency = GetParamValue(string.Format("BOOKYEAR{0}.Currency", pCurrentBookyearNum)).ToUpper();
                // A ReopenMode of "FULL" in any letter case marks the previous book year as
                // continued.
                bIsPreviousBookyearContinued = (GetParamValue(string.Format("BOOKYEAR{0}.ReopenMode", pCurrentBookyearNum)).ToUpper() == "FULL");
            }
        }

        /// <summary>
        /// Each label or period getter has an int overload that reads key BOOKYEAR{n}.&lt;name&gt;
        /// and a parameterless overload that uses CurrentBookyearNum; a missing key gives an empty
        /// string.
        /// </summary>
        public string LongLabel(int indice)
        {
            return GetParamValue(string.Format("BOOKYEAR{0}.LONGLABEL", indice));
        }

        public string LongLabel()
        {
            return LongLabel(CurrentBookyearNum);
        }
        
        public string ShortLabel(int indice)
        {
            return GetParamValue(string.Format("BOOKYEAR{0}.SHORTLABEL", indice));
        }

        public string ShortLabel()
        {
            return ShortLabel(CurrentBookyearNum);
        }

        /// <summary>
        /// Reads PERLIB1, not the PERLIB key that NbrPeriodByYear measures.
        /// </summary>
        public string PerLib(int indice)
        {
            return GetParamValue(string.Format("BOOKYEAR{0}.PERLIB1", indice)); ;
        }

        public string PerLib()
        {
            return PerLib(CurrentBookyearNum);
        }

        /// <summary>
        /// Returns the raw PERDATE string. ReturnBookYearWithDate reads it as 8-character groups of
        /// two-digit day, two-digit month and four-digit year, and FindBookYearFromDate and
        /// FindPeriodFromDate parse those same groups.
        /// </summary>
        public string PerDate(int indice) // Parameter toegevoegd voor opzoeken van het historisch prev bookyear...
        {
            return GetParamValue(string.Format("BOOKYEAR{0}.PERDATE", indice));
        }

        public string PerDate()
        {
            return PerDate(CurrentBookyearNum);
        }

        /// <summary>
        /// Reads the CLOSEDPER value as stored; it is not parsed here.
        /// </summary>
        public string PeriodClosed(int indice)
        {
            return GetParamValue(string.Format("BOOKYEAR{0}.CLOSEDPER", indice)); ;
        }

        public string PeriodClosed()
        {
            return PeriodClosed(CurrentBookyearNum);
        }

        /// <summary>
        /// Only the exact string "1" counts as true.
        /// </summary>
        public  bool IsInvoice
        {
            get { return GetParamValue("ISINVOICE").Equals("1"); }
        }

        /// <summary>
        /// An "EVAL" login result makes this true regardless of parameters; GetInvoicePath and
        /// GetInvoiceFileName choose their layout from this value.
        /// </summary>
        public bool IsScanModule
        {
            get
            {
                if  (Global.LoginSucceeded  == "EVAL") // D5526930
                     return true; 
                  
                // In ini-file mode, ISSCAN must be "1" and at least one of LogSoc, FideSocAut or
                // ScanSoc must be registered in the serial; otherwise ISSCAN alone decides.
                if (Tools.UseIniFile)
                     return (GetParamValue("ISSCAN").Equals("1")) && ( 
                            IsModuleRegistered((int) Tools.Modules.LogSoc )
                            || IsModuleRegistered((int) Tools.Modules.FideSocAut)
                         || IsModuleRegistered((int) Tools.Modules.ScanSoc )
                         );
                else
                    return  GetParamValue("ISSCAN").Equals("1");
             }
        }

        /// <summary>
        /// Compares the number Tools.Val extracts with 1, whereas IsInvoice and IsAsset compare the
        /// exact string "1".
        /// </summary>
        public bool Is2Language
        {
            get { return (Tools.Val(GetParamValue("IS2LANGUAGE")) == 1); }
        }

        public string LangOfCreation
        {
            get { return GetParamValue("LANGOFCREATION").Trim();  }
        }
        
        /// <summary>
        /// The comparison with "YES" is exact and case-sensitive.
        /// </summary>
        public  bool IsCoda
        {
            get { return GetParamValue("ISCODA").Equals("YES"); }
        }

        public  bool IsAsset
        {
            get { return GetParamValue("ISASSET").Equals("1");  }
        }

        /// <summary>
        /// Reads key INV_DESCUSE and tests its numeric value with Tools.Val.
        /// </summary>
        public bool Inv_DescUser
        {
            get
            {
                return (Tools.Val(GetParamValue("INV_DESCUSE")) == 1);
            }
        }

        #endregion

        /// <summary>
        /// Integer division by 8 counts 8-character period labels: 96 characters give 12 and a
        /// missing key gives 0.
        /// </summary>
        public int NbrPeriodByYear(int BookYear)
        {
            return GetParamValue(string.Format("BOOKYEAR{0}.PERLIB", BookYear.ToString())).Length / 8;
        }

        /// <summary>
        /// The key "BOOKYEAR{n}.CURRENCY" finds the same record as the ".Currency" keys used
        /// elsewhere, since GetParamValue upper-cases keys.
        /// </summary>
        public string SocCurrency(int cBookyearNum)
        {

            return GetParamValue(string.Format("BOOKYEAR{0}.CURRENCY", cBookyearNum));
        }
        public string SocCurrency ()
        {
            return SocCurrency(CurrentBookyearNum);
        }
        public string CompanyCurrency()
        {
            return GetParamValue("COMPANY.CURRENCY");
        }

        /// <summary>
        /// A bookyear of 0 means the current book year. Characters 8–9 of PERLIB1 are upper-cased
        /// and anything other than "TR" means monthly; a PERLIB1 shorter than 10 characters makes
        /// Substring throw, which IsSocMensuel guards against.
        /// </summary>
        public bool IsMonthly(int bookyear=0)
        {
            if (bookyear == 0)
                bookyear = CurrentBookyearNum;

            return GetParamValue("BOOKYEAR" + bookyear.ToString() + ".PERLIB1").Substring(8, 2).ToUpper() != "TR";
        }

        public string Address { get { return GetParamValue("SocAdr1"); } }
        /// <summary>
        /// Same value as SocVatNo.
        /// </summary>
        public string VatNumber { get { return SocVatNo; } }


        public string SocVatNo { get { return GetParamValue("SocVatno"); } }
        public string Zip { get { return GetParamValue("SocZip"); } }

        public string City { get { return GetParamValue("SocCity"); } }
        public string Country { get { return GetParamValue("SocCountry"); } }




        #region GROUP B : to be validated ...

        /// <summary>
        /// Hands out a match number for a book year: it seeks BOOKYEAR{n}.MATCHNUMBER, locks that
        /// record, returns the stored value and writes back the incremented value. It returns "-1"
        /// when the key is missing, the lock fails or the write fails, and the previous alias is
        /// restored on every path.
        /// </summary>
        public string GetNewMatchNumber (Int32 cBookyearNum)
        {
            string newmatch = "";
            string alias = global.DB.GetCurrentAlias();
            global.DB.ActivateAlias("PARAM");


            // The key is already upper-case, so it matches the upper-cased IDs that GetParamValue
            // seeks.
            if (global.DB.SeekKey(string.Format("BOOKYEAR{0}.MATCHNUMBER", cBookyearNum), false, ""))
            {
                if (global.DB.RecLock("PARAM", global.DB.RecNo()))
                {
                    newmatch = global.DB.GetStringValue("PARAM->VALUE").Trim();  //laatste letter is mogelijk "altijd" "0".
                    // A 9-character value is first rebuilt as tools.ValYear of its first two
                    // characters followed by its last seven characters, zero-padded to 7.
                    if (newmatch.Length == 9)
                    {
                        newmatch = tools.ValYear( tools.Val(newmatch.Substring(0, 2))) + newmatch.Substring(newmatch.Length - 7).PadLeft(7, '0');
                    }

                    // The stored value becomes its first character plus the last seven digits
                    // incremented and padded to 7: "50000041" is returned and "50000042" is
                    // stored.
                    if (!global.DB.PutFieldValue("PARAM->VALUE", newmatch.Substring(0, 1) + Convert.ToString(tools.Val(newmatch.Substring(newmatch.Length - 7)) + 1).PadLeft(7, '0')))
                        newmatch = "-1";
    
                    // Releases the lock taken by RecLock; this line is reached only when the lock
                    // succeeded.
                    global.DB.FlushAndUnlock("PARAM");
                }
                else
                    newmatch = "-1";
                
            }
            else
                newmatch = "-1";
            global.DB.ActivateAlias(alias);
            return newmatch;
        }

        public string GetNewMatchNumber()
        {
            return GetNewMatchNumber(CurrentBookyearNum);
        }


        /// <summary>
        /// Returns the flag cached when CurrentBookyearNum was last set, so later PARAM changes are
        /// not seen until the property is assigned again.
        /// </summary>
        public bool IsBookyearInEuro()
        {
            return bIsCurrentBookyearInEuro;
        }

        /// <summary>
        /// Reads PARAM on every call, unlike the parameterless overload.
        /// </summary>
        public bool IsBookyearInEuro(int year)
        {
            return GetParamValue(string.Format("BOOKYEAR{0}.Currency", year)).ToUpper() == "EUR";
        }

        #endregion

        #region GROUP C
        /// <summary>
        /// Counts GL zones named ZONANA&lt;k&gt; whose section type is "AT".
        /// </summary>
        public  int AnalyticalPlansCount
        {
            get
            {
                int analyticalPlanCnt=0;
                string zname; 
                for(int i=1;i<=SigGLParamZoneCount;i++)
                {
                    zname = GetSigParamItemValue("GEN", "NAME", i ) ;
                    // The number after "ZONANA" is passed to AnalyticalSectionType as a 1-based
                    // position in lAnaSectionDescr: "ZONANA2" reads the Type of list entry 1.
                    if (zname.StartsWith ("ZONANA") &&                            
                            AnalyticalSectionType(Convert.ToInt32(zname.Substring("ZONANA".Length))).Equals ("AT"))
                        analyticalPlanCnt++;
                }
                return analyticalPlanCnt;
            }
        }

        // deze variabele moet je initialiseren vooraleer je een query hebt geschreven zodat je hem kan gebruiken in de where-conditie
        // de waarde die je hebt ingesteld blijft bij de query als geheugen.  Direct na aanmaak (eg Template_Test ) staat hij op false
        public bool IsFullBookYearReport { get; set; }
        
        // " eventuele omrekenkoers ook van het  vorige boekjaar nog vragen  "
        public bool IsYear1BEFYear2Eur { get; set; }
                
        /// <summary>
        /// Same pattern as IsScanModule but without the EVAL shortcut: in ini-file mode, ISANA must
        /// be "1" and either Soc or FSocAut must be registered.
        /// </summary>
        public  bool IsAnalytical
        {   
            get
            {
            if (Tools.UseIniFile)
                return (GetParamValue("ISANA").Equals("1")) && (IsModuleRegistered((int)Tools.Modules.Soc) || IsModuleRegistered((int)Tools.Modules.FSocAut));
            else
                return GetParamValue("ISANA").Equals("1");
            }
        }

        /// <summary>
        /// Plain stored flag that nothing in this class reads from PARAM; callers set it.
        /// </summary>
        public  bool IsNetwork
        {
            get;
            set;
        }

        /// <summary>
        /// Stays 0 until InitializeAnalDescription has run, either directly or through
        /// AnalyticalSectionType.
        /// </summary>
        public int AnalyticalSectionsCount
        {
            get {
                return  this.lAnaSectionDescr.Count();
            }
        }

        /// <summary>
        /// Plain stored flag, separate from the PARAM-based IsGestTva.
        /// </summary>
        public bool IsVAT { get; set; }
        
        #endregion

        #region GROUP D

        /// <summary>
        /// Backing value for the document paths built by GetInvoicePath.
        /// </summary>
        public  string PathName
        {
            get { return sPathName;  }
            set { sPathName = value;  }
        }

        #endregion
        #endregion

        #region private  classes
        /// <summary>
        /// Starts empty and is filled on demand by InitializeAnalDescription.
        /// </summary>
        IList<Zone> lAnaSectionDescr = new List<Zone>();
        /// <summary>
        /// One GL analytic section: title (TIT1), user type (USRTYP), length (LEN) and mask (MSK);
        /// the only constructor sets all four fields, so the -1 length default is always replaced.
        /// </summary>
        public  class Zone
        {
            public string Name = string.Empty;
            public string Type = string.Empty;
            public int Length = -1;
            public string Mask = string.Empty;
            public Zone(String name, String type, int length, string mask)
            {
                Name=name;
                Type=type;
                Length=length;
                Mask=mask;
            }
        }


        #endregion



        #region obsolete 

        /// <summary>
        /// Returns true when a BOOKYEAR{n}.NAMEARCH record exists, whatever its value. It returns
        /// false early, without changing the alias, when no PARAM alias is open.
        /// </summary>
        public bool IsBookYearArchive(int number)
        {

            string alias = global.DB.GetCurrentAlias();

            if (!global.DB.IsAlias("PARAM"))
                return false;

            global.DB.ActivateAlias("PARAM");
            global.DB.MoveTop();
            // The seek runs on PARAM's active order after MoveTop; the previous alias is restored
            // in both branches.
            if (global.DB.SeekKey(string.Format("BOOKYEAR{0}.NAMEARCH", number.ToString()), false, ""))
            {
                global.DB.ActivateAlias(alias);
                return true;
            }
            else
            {
                global.DB.ActivateAlias(alias);
                return false;
            }
        }

        /// <summary>
        /// A bookyearNum of 0 means the current book year. The current book year is answered from
        /// the cached flag and any other book year from a fresh PARAM read.
        /// </summary>
        public bool IsBookYearInEuro(int bookyearNum = 0)
        {
            //logic for optional parameter bookyearNum


            if (bookyearNum == 0)
                bookyearNum = pCurrentBookyearNum;

            if (bookyearNum == pCurrentBookyearNum)
                return bIsCurrentBookyearInEuro;
            else
                return GetParamValue("BOOKYEAR" + bookyearNum.ToString() + ".Currency").ToUpper() == "EUR";
        }           

        /// <summary>
        /// sectionnum is 1-based and must be at least 1; a number beyond the list gives an empty
        /// string. An empty list triggers InitializeAnalDescription, and the list stays empty when
        /// no ZONANA zone exists, so that rescan runs again on each such call.
        /// </summary>
        public string AnalyticalSectionType(int sectionnum)
        {


            String typeSection=String.Empty;
            if (lAnaSectionDescr == null || lAnaSectionDescr.Count == 0) // init
                    InitializeAnalDescription();

            if (lAnaSectionDescr.Count >= sectionnum)
            {
                typeSection = lAnaSectionDescr[sectionnum-1].Type;
            }
            return typeSection;
        }
          
        /// <summary>
        /// Compares the trimmed name, case-sensitively, with ShortLabel(1) to
        /// ShortLabel(BookyearCount) and returns the first matching book year, or 0 when none
        /// matches or there are no book years.
        /// </summary>
        public int GetBookyearNumFromName(string name)
        {
            Int32 count = 0;
            count = BookyearCount ;

            for (int i = 1; i < count + 1; i++)
            {
                if (name.Trim().Equals(ShortLabel(i)))
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Maps GEN, CLIFOU, ART and ASSET to the prefixes Gl, Cs, Ar and As and reads the named
        /// item from that zone's item list; an unknown type leaves the prefix empty.
        /// </summary>
        public String GetSigParamItemValue(String vType, String ItemName, int ZoneNum)
        {
            string prefix = String.Empty;
            int li = 0;

            switch (vType)
            {
                case "GEN":
                    prefix = "Gl";
                    break;
                case "CLIFOU":
                    prefix = "Cs";
                    break;
                case "ART":
                    prefix = "Ar";
                    break;
                case "ASSET":
                    prefix = "As";
                    break;
                default:
                    // do nothing
                    break;
            }

            // For type "GEN" and zone 3 the key is "SigGlParamZone3.Params", which GetParamValue
            // upper-cases before seeking.
            li = tools.GetItemNum(GetParamValue("Sig" + prefix + "ParamZone" + ZoneNum.ToString() + ".Params"), ItemName);      

            // A negative item index means the item is absent, and an empty string is returned;
            // otherwise the parameter is read a second time to extract the value.
            if (li < 0) 
                return "";
            else
                return tools.GetItemValue(tools.GetItemFromList(GetParamValue("Sig" + prefix + "ParamZone" + ZoneNum.ToString() + ".Params"), li));
        }
        
        /// <summary>
        /// Central reader used by nearly every member of this class; it never leaves PARAM active,
        /// because the caller's alias is restored in both branches.
        /// </summary>
        public string GetParamValue(string Key)
        {
            string value ;

            var currentalias = global.DB.GetCurrentAlias();

            global.DB.ActivateAlias("PARAM");
            // The SEEKPARAM query on the ID index is created once per session and reused by later
            // calls.
            if (!global.DB.IsQuery("SEEKPARAM"))
                global.DB.AddQuery("PARAM", "SEEKPARAM", "ID", "", 0, "", "", "");

            global.DB.ActivateQuery("SEEKPARAM");

            global.DB.MoveTop();           
            // MoveTop resets the position before the seek; the key is upper-cased, so callers may
            // pass any case.
            if (global.DB.SeekKey(Key.ToUpper(), false, ""))
            {
                value = global.DB.GetStringValue("VALUE");
                // VALUE is trimmed before VALUEEXT is appended, which rejoins a value that
                // SaveParamValue split at 250 characters.
                value = value.Trim() + global.DB.GetStringValue("VALUEEXT");
                global.DB.ActivateAlias(currentalias);
               return value.Trim();
                
            }
            else
            {
                // not present
                global.DB.ActivateAlias(currentalias);
                return String.Empty;
            }

            
        }

        /// <summary>
        /// Returns the first zone number, from 1 upward, whose NAME item equals zonename exactly;
        /// an unknown type gives a zone count of 0, and a missing name returns 0.
        /// </summary>
        public Int32 GetParamNumZoneFromName(string type, string zonename)
        {
            Int32 znCount = 0;

            switch (type)
            {
                case "CLIFOU":
                    znCount = this.SigCSParamZoneCount;
                    break;
                case "GEN":
                    znCount = this.SigGLParamZoneCount;
                    break;
                case "ART":
                    znCount = this.SigArParamZoneCount;
                    break;
                case "ASSET":
                    znCount = this.SigAssetParamZoneCount;
                    break;
                default:
                    /* do nothing */
                    break;
            }

            for (int n = 1; n <= znCount ; n++ )
            {
                if (this.GetSigParamItemValue(type,"NAME",n) == zonename)
                {
                    return n;
                }
            }

            return 0;
        }
        /// <summary>
        /// A blank serial means no module is registered.
        /// </summary>
        public bool IsModuleRegistered(int the_module)
        {
            if (string.IsNullOrWhiteSpace(global.SerialClass.Prog_Serial))
                return false;

            // A serial starting with "1" is checked against Fiduc_Modules; any other serial is
            // checked against Soc_Modules.
            if  (  global.SerialClass.Prog_Serial.Substring(0, 1) == "1")
                    return IsNewModuleRegistered(the_module,  global.SerialClass.Fiduc_Modules);
            else
                    return IsNewModuleRegistered(the_module,  global.SerialClass.Soc_Modules);
        }

        /// <summary>
        /// Turns a Tools.Modules value into a two-character code and looks for it in the
        /// dash-stripped list of installed modules. A value that no case matches falls back to its
        /// own decimal text.
        /// </summary>
        public Boolean IsNewModuleRegistered(int moduleOffset, string moduleInstalled)
        {
            string modulecode = moduleOffset.ToString();
            switch (moduleOffset )
            {
                case (Int32) Tools.Modules.Fid :  //  2:  'Fide
                    modulecode = "F3";
                    break;
                case (Int32)Tools.Modules.Soc: //    4:        //  'Soc
                    modulecode = "C3";
                    break;
                case (Int32)Tools.Modules.Ear :  //  8:  'Ear
                    modulecode = "C6";
                    break;
                case (Int32)Tools.Modules.Nom :  //  16:  'Nom
                    modulecode = "A3";
                    break;
                case (Int32)Tools.Modules.LogSoc :        // 32:  'LogSoc
                    modulecode = "G0";
                    break;
                case  (Int32)Tools.Modules.LabSoc: //64: 'LabSoc
                    modulecode = "I0";   
                    break;
                case (Int32) Tools.Modules.DocSoc : //128:  'DocSoc
                    modulecode = "H6";
                    break;
                case (Int32) Tools.Modules.AutSoc :  // 256:  'AutSoc
                    modulecode = "I6";
                    break;
                case (Int32) Tools.Modules.AssSoc :  // 512:  'AssSoc
                    modulecode = "A6";
                    break;
                case (Int32) Tools.Modules.BasDon : // 1024:  'BasDon
                    modulecode = "D0";
                    break;
                case (Int32) Tools.Modules.FACSOC : // 2048:  'FACSOC
                    modulecode = "D3";
                    break;
                case (Int32) Tools.Modules.NetSoc :  // 8192:  'NetSoc
                    modulecode = "B6";
                    break;
                case (Int32) Tools.Modules.Api :  //  16384:  'Api
                    modulecode = "F0";
                    break;
                case (Int32) Tools.Modules.Drs :    // 32764: 'Drs
                    modulecode = "I3";
                    break;
                    
                case (Int32) Tools.Modules.FSocAut :  //65528:  'FSocAut  (soc instead of fid !)
                    modulecode = "C0";
                    break;
                    
                case (Int32) Tools.Modules.URB : // 131056:  'URB/ Manag  (soc instead of fid !)
                    modulecode = "B0";
                    break;
                case (Int32) Tools.Modules.WBCRM : // 262112:  'WBCRM
                    modulecode = "H3";
                    break;
                case (Int32) Tools.Modules.Cod : // 524224:  'Cod
                    modulecode = "E6";
                    break;
                case (Int32) Tools.Modules.QBP : //  1048448:  'QBP
                    modulecode = "J0";
                    break;
                case (Int32) Tools.Modules.Tay : // 2096896:  'Tay
                    modulecode = "E3";
                    break;
                case (Int32) Tools.Modules.ScanSocAut : // 4193792:  'ScanSocAut
                    modulecode = "J3";
                    break;
                case (Int32) Tools.Modules.Ecs :  // 8387584:  'Ecs
                    modulecode = "B3";
                    break;
                    
                case (Int32) Tools.Modules.RSoc : // 33550336:  'RSoc
                    modulecode = "D6";
                    break;
                    
                case (Int32) Tools.Modules.FideSocAut : //67100672:  'FideSocAut
                    modulecode = "G3";
                    break;
                                       
                    
                case (Int32) Tools.Modules.ScanSoc : //134201344:  'ScanSoc (or FAXSoc?)
                    // Scansoc is discontinued now and can be replaced by Faxsoc
                    modulecode = "G6";
                    if ( moduleInstalled.Replace("-", "").IndexOf(modulecode) % 2 != 1 )
                        modulecode = "G9" ; //Faxsoc
                    break;

                case (Int32) Tools.Modules.FaxSoc: //268402688: 'faxSoc
                    modulecode = "J6";
                    break;
                    
                case (Int32) Tools.Modules.Ind : // 536805376:  'Ind
                    modulecode = "E0";
                    break;
                    
            }
            
            // Only a match at an even offset counts, so that codes line up on two-character pairs:
            // in "C3-F3", "F3" is found at index 2 and counts, while "3F" at index 1 does not. A
            // missing code gives -1, and -1 % 2 is -1 in C#, so it returns false.
            if (moduleInstalled.Replace("-", "").IndexOf(modulecode) % 2 == 0)
                    return true;
            else
                return false;
               
  
        }

/// <summary>
/// With BookyearCount 1 the result is 1. Otherwise it is 1 only for the second-to-last book year:
/// with 3 book years, book year 2 gives 1 and book years 1 and 3 give 2.
/// </summary>
public int IndiceOfYear()
        {
            // for the moment, returns the 1 for CurYear and 2 for PrevYear
            if (BookyearCount.Equals(1))
                return 1;
            
            if ( (BookyearCount - CurrentBookyearNum) == 1 )
				return 1;
			else
				return 2;
        }

        public int SigIndiceOfYear()
        {
            // for the moment, returns the 1 for CurYear and 2 for PrevYear
            return SigIndiceOfYear(CurrentBookyearNum);
        }

        /// <summary>
        /// With BookyearCount 4, book year 3 gives 1, book year 4 gives 2 and book years 1 and 2
        /// give 0; a single book year always gives 1.
        /// </summary>
        public int SigIndiceOfYear(int BookYearNum)
        {
            // for the moment, returns the 1 for CurYear and 2 for PrevYear
            
            if (BookyearCount == 1)
                return 1;

            if (BookyearCount - BookYearNum == 1)
                return 1;

            if (BookyearCount - BookYearNum == 0)
                return 2;

            return 0;
        
        }

        /// <summary>
        /// tools.YearVal converts the text to a book-year number before the int overload is
        /// applied.
        /// </summary>
        public int SigIndiceOfYear(string BookYearNum)
        {
            // for the moment, returns the 1 for CurYear and 2 for PrevYear
            int iBookYear;
            // Determine the indice of a period
            iBookYear = tools.YearVal(BookYearNum);
            return SigIndiceOfYear(iBookYear);
        
        }

        /// <summary>
        /// Searches from the last book year down to the first and returns tools.ValYear of the
        /// first one whose range contains the date; DateUse is parsed with Convert.ToDateTime.
        /// </summary>
        public String FindBookYearFromDate(String DateUse)
        {
            Int32 iYear;
            string sStart, sStop;
            DateTime dStart=new DateTime(), dStop=new DateTime();
            DateTime currentDate = Convert.ToDateTime(DateUse);
            iYear=BookyearCount;
            for (; iYear > 0; iYear--)
            {
                // Read the description of this boo
                sStart = (string) GetParamValue("BOOKYEAR"+iYear.ToString()+".PERDATE");
                // The first and last 8-character groups of PERDATE are taken as the book year's
                // start and end.
                sStop = sStart.Substring(sStart.Length - 8);
                sStart = sStart.Substring(0, 8);//Strip the different dates
                // Groups are rewritten as "xx/xx/xxxx" and parsed by Convert.ToDateTime, so the
                // current culture decides whether day or month comes first.
                sStart = sStart.Substring(0, 2)+"/"+sStart.Substring(2, 2)+"/"+sStart.Substring(4);//Change formatting to adhere to "system" formatting
                sStop = sStop.Substring(0, 2)+"/"+sStop.Substring(2, 2)+"/"+sStop.Substring(4);

                dStart = Convert.ToDateTime(sStart);
                dStop = Convert.ToDateTime(sStop);


                // Both ends of the range count as inside it.
                if (dStop >= currentDate && dStart <= currentDate)
                {
                    break;
                }
            }

            // When no book year matches, the loop leaves iYear at 0, so an empty string is
            // returned.
            if (iYear >= 1 && iYear <= BookyearCount)
                return tools.ValYear(iYear);
            else
                return "";
        
        }

        /// <summary>
        /// Finds the period number of a date inside one book year's PERDATE string and returns it
        /// as two digits, or an empty string when no period contains the date.
        /// </summary>
        public String FindPeriodFromDate(String DateUse, String BookYear)
        {
            int myCount;
            string mySt, mySt2;
            DateTime dStart, dStop;

            DateTime currentDate = Convert.ToDateTime(DateUse);

            String sGetSectionValue = GetParamValue(string.Format("BOOKYEAR{0}.PERDATE", tools.YearVal(BookYear)));
            Boolean foundOk = false;
            // Group 0 is skipped, and period n runs from group n to group n+1. A PERDATE of 112
            // characters has 14 groups, so 112/8-2 = 12 periods are tested.
            for (myCount = 1; myCount <= (int)sGetSectionValue.Length / 8 - 2; myCount++)
            {
                //Get the begin and end date of the period from the string
                mySt = sGetSectionValue.Substring(myCount * 8, 8);
                mySt2 = sGetSectionValue.Substring((myCount + 1) * 8, 8);
                //convert to a display date
                mySt = mySt.Substring(0, 2) + "/" + mySt.Substring(2, 2) + "/" + mySt.Substring(4);
                mySt2 = mySt2.Substring(0, 2) + "/" + mySt2.Substring(2, 2) + "/" + mySt2.Substring(4);


                dStart = Convert.ToDateTime(mySt);
                dStop = Convert.ToDateTime(mySt2);

                // Every period except the last ends the day before the next group's date; the last
                // period includes its end group, which is also the book year's stop date.
                if (myCount < (int)sGetSectionValue.Length / 8 - 2)
                    dStop = dStop.AddDays(-1);

                if (currentDate >= dStart && currentDate <= dStop)
                {
                    foundOk = true;
                    break;
                }

            }


            if (foundOk)
            {

                // Period 3 is returned as "03" and period 12 as "12".
                if (myCount < 10)
                    return "0" + myCount.ToString();
                else
                    return myCount.ToString();

            }
            else
                return "";
        }

        /// <summary>
        /// Public entry for writing a parameter. When NoFlush is true, FlushAndUnlock is not
        /// called, and flushing is left to the caller.
        /// </summary>
        public void SaveParamNewSoc (String  the_key, String the_value, Boolean NoFlush)
        {
            // replacement of SOCPERIOD's SaveParamValue routine
            SaveParamValue(the_key,  the_value, NoFlush);
        }
        
        public void SaveParamNewSoc(String the_key, String the_value)
        {
            SaveParamNewSoc(the_key, the_value, false );
        }
        /// <summary>
        /// Seeks the upper-cased key in PARAM and adds a record with that ID when none exists, so
        /// the write updates an existing key or creates a new one. The caller's alias is restored
        /// afterwards.
        /// </summary>
        private void SaveParamValue(String the_key, String the_value, Boolean NoFlush)
        {
            //Normal Length = 250 characters
            //Default ldRealLength  =250
            Int32 ldRealLength = 250;
            String ldAlias, ldValue1;


            ldAlias = global.DB.GetCurrentAlias();
            global.DB.ActivateAlias("PARAM");

            if (!global.DB.SeekKey(the_key.ToUpper(), false, ""))
            {
                global.DB.RecordAdd("PARAM");
                global.DB.PutFieldValue("PARAM->ID" , the_key);
            }
            // ldRealLength is the smaller of the value's length and 250, which keeps Substring in
            // range for short values.
            if (the_value.Length < 250)
                ldRealLength = the_value.Length;

            ldValue1 = the_value.Substring(0, ldRealLength);
            global.DB.PutFieldValue("PARAM->VALUE" , ldValue1);//First 250 valid characters are saved in the actual field

            // Values of 250 characters or fewer write an empty VALUEEXT, which clears any
            // extension left by an earlier longer value; a 600-character value stores 250
            // characters in VALUE and 350 in VALUEEXT.
            if (the_value.Length <= 250)
                ldValue1 = string.Empty;
            else
                ldValue1 = the_value.Substring(ldRealLength);
            
            global.DB.PutFieldValue("PARAM->VALUEEXT" , ldValue1);//Next 500 valid characters are saved in the extension field

            // Only a flushing call releases the record through FlushAndUnlock.
            if (!NoFlush)
                global.DB.FlushAndUnlock("PARAM");

            global.DB.ActivateAlias(ldAlias);
        }

        /// <summary>
        /// This overload always flushes.
        /// </summary>
        private void SaveParamValue(String the_key, String the_value)
        {
            SaveParamValue(the_key, the_value, false);
        }
        #endregion

        #region to be cleaned
        /// <summary>
        /// Returns true, meaning monthly, when PERLIB1 is shorter than 10 characters or when
        /// characters 8–9 are not exactly "TR". The test is case-sensitive here, unlike IsMonthly,
        /// which upper-cases first.
        /// </summary>
        public bool IsSocMensuel(int BookyearNum)
        {

            if (GetParamValue(string.Format("BOOKYEAR{0}.PERLIB1", BookyearNum)).Length < 10)
                return true;

            // zijn de laatste 2 cijfers 'tr'?
            // de 4 eerste = trimeastriel
            // de 8 eerste = annuel
            // anders = maandelijks

            if (GetParamValue(string.Format("BOOKYEAR{0}.PERLIB1", BookyearNum)).Substring(8, 2) != "TR")
                return true;

            return false ;
        }

        public bool IsSocMensuel()
        {   
            return IsSocMensuel(CurrentBookyearNum);
        }

        #endregion

        #region obsolete &  already ported

        #region ported

        /// <summary>
        /// Returns the NAMEARCH value, or an empty string when the key is absent.
        /// </summary>
        public string SocArchive(int year)
        {
            // new method
            return GetParamValue(string.Format("BOOKYEAR{0}.NAMEARCH", year));
        }

        public string SocArchive()
        {
            return SocArchive(CurrentBookyearNum);
            
        }

        /// <summary>
        /// True only when the current book year is closed and neither the previous nor the next
        /// book year has a PERLIB1 value; a single closed book year therefore counts as an archive.
        /// </summary>
        public Boolean IsDossierArchive()
        {
            string prevPeriod = "";
            string nextPeriod = "";
            int newId = CurrentBookyearNum;

            // For book year 1 there is no previous book year to read, so prevPeriod stays empty.
            if (IsBookYearClosed(newId))
            {
                if (newId > 1)
                {
                    try
                    {
                        prevPeriod = GetParamValue(string.Format("BOOKYEAR{0}.PERLIB1", newId - 1));
                    }
                    catch (Exception ex)
                    {
                        prevPeriod = "";
                    }
                }

                try
                {
                    nextPeriod = GetParamValue(string.Format("BOOKYEAR{0}.PERLIB1", newId + 1));
                }
                catch (Exception ex)
                {
                    nextPeriod = "";
                }

                // Any exception while reading leaves that side empty, which counts as "no
                // neighbour".
                if (string.IsNullOrWhiteSpace(nextPeriod) && string.IsNullOrWhiteSpace(prevPeriod))
                    return true;
            }
            return false;
       }

        #endregion

        #region obsolete/to be ported


        /// <summary>
        /// Reads the DELAY item from the WBKSAUTOMATE.CODA list and converts it with
        /// Convert.ToInt16; it returns 0 when the item is empty or no PARAM alias is open.
        /// </summary>
        public int CodaDateDelay()
        {
            if (!global.DB.IsAlias("PARAM"))
                return 0;//measure taken for CODAAUTO

            if (this.tools.GetItemValueInList(this.GetParamValue("WBKSAUTOMATE.CODA"), "DELAY") != "")
                return Convert.ToInt16(this.tools.GetItemValueInList(this.GetParamValue("WBKSAUTOMATE.CODA"), "DELAY"));
            else
                return 0;
        }

        /// <summary>
        /// True only when the CHOICE item is exactly "ONDEMAND".
        /// </summary>
        public Boolean CodaIsOnDemande()
        {
            if (!global.DB.IsAlias("PARAM"))
                return false;//measure taken for CODAAUTO

            return this.tools.GetItemValueInList(this.GetParamValue("WBKSAUTOMATE.CODA"), "CHOICE") == "ONDEMAND";
        }

        /// <summary>
        /// Returns the TODATE item as a date only when CHOICE is "ONDEMAND" and TODATE has 8
        /// characters; every other case returns the fixed fallback date built at the end.
        /// </summary>
        public DateTime CodaOnDemandeUntil()
        {
            string strDateTime;

            if (global.DB.IsAlias("PARAM"))//measure taken for CODAAUTO
            {
                strDateTime = tools.GetItemValueInList(GetParamValue("WBKSAUTOMATE.CODA"), "TODATE");
                if ((tools.GetItemValueInList(GetParamValue("WBKSAUTOMATE.CODA"), "CHOICE") == "ONDEMAND") && (!string.IsNullOrWhiteSpace(strDateTime)))
                {
                    // The 8 characters are read as a four-digit year, then a two-digit month, then
                    // a two-digit day.
                    if (strDateTime.Length == 8)
                        return new DateTime(Convert.ToInt16(strDateTime.Substring(0, 4)), Convert.ToInt16(strDateTime.Substring(4, 2)), Convert.ToInt16(strDateTime.Substring(6, 2)));
                }
            }
            return new DateTime ( 1990,1,1);
        }

        /// <summary>
        /// Blanks the TODATE item and saves it with a flush, after which CodaOnDemandeUntil returns
        /// the fallback date.
        /// </summary>
        public void CodaCleanOnDemand()
        {
            if (global.DB.IsAlias("PARAM"))
                this.SaveParamNewSoc("WBKSAUTOMATE.CODA", tools.PutItemValueInList(this.GetParamValue("WBKSAUTOMATE.CODA"), "TODATE", ""));

        }


        /// <summary>
        /// True when no PARAM alias is open or the GETVAT item is anything but exactly "NO",
        /// including an empty value.
        /// </summary>
        public Boolean IsGestTva()
        {
            if (!global.DB.IsAlias("PARAM"))
                return true;

            return (this.tools.GetItemValueInList(this.GetParamValue("ParamGet"), "GETVAT") != "NO");
        }

        /// <summary>
        /// Same rule as IsGestTva, applied to the GETCUR item.
        /// </summary>
        public Boolean IsGestDev()
        {
            if (!global.DB.IsAlias("PARAM"))
                return true;

            return (this.tools.GetItemValueInList(this.GetParamValue("ParamGet"), "GETCUR") != "NO");
        }



        /// <summary>
        /// Maps a date to a book year by month: 0 when it precedes the first book year's starting
        /// year, the first book year whose PERDATE contains the month, or BookyearCount + 1 when
        /// none does.
        /// </summary>
        public Int32 ReturnBookYearWithDate(DateTime searchDate)
        {
            int i;

            // A search date in month 3 gives "0103" followed by its four-digit year, matching the
            // 8-character day-month-year groups of PERDATE.
            string currPeriod = "01" + string.Format("{0:00}", searchDate.Month) + string.Format("{0:0000}", searchDate.Year);

            for (i = 1; i <= global.SocParam.BookyearCount; i++)
            {
                // Characters 4–7 of book year 1's PERDATE are its starting year; a search year
                // below it returns 0.
                if (i == 1 && tools.Val(global.SocParam.PerDate(i).Substring(4, 4)) > searchDate.Year)
                    return 0;

                if (global.SocParam.PerDate(i).IndexOf(currPeriod) != -1)
                    return i;
            }

            // With no book years the loop does not run, so 1 is returned.
            return global.SocParam.BookyearCount + 1;
        }


        public string GetInvoicePath(Int32 BookYear, string Journal, Boolean CreateFolder)
        {
            string strpath = GetInvoicePath(BookYear, Journal);

            if (CreateFolder && (!System.IO.Directory.Exists(strpath)))
                System.IO.Directory.CreateDirectory(strpath);
            return strpath;
        }

        /// <summary>
        /// With the scan module the path is PathName\Document\&lt;short label&gt;\&lt;Journal&gt;,
        /// with no trailing separator; without it, the path is PathName\Document\ with a trailing
        /// separator.
        /// </summary>
        public string GetInvoicePath(Int32 BookYear, string Journal)
        {
            string strpath;

            if (IsScanModule)
            {
                string sTmp = ShortLabel(BookYear);
                // Characters that Windows forbids in folder names are removed from the short
                // label: "2020/2021" becomes "20202021".
                sTmp = sTmp.Replace("/", "");
                sTmp = sTmp.Replace("\\", "");
                sTmp = sTmp.Replace(":", "");
                sTmp = sTmp.Replace("*", "");
                sTmp = sTmp.Replace("?", "");
                sTmp = sTmp.Replace("\"", "");
                sTmp = sTmp.Replace("<", "");
                sTmp = sTmp.Replace(">", "");
                sTmp = sTmp.Replace("|", "");
                strpath = this.PathName + "\\Document\\" + sTmp + "\\" + Journal;
            }
            else
                strpath = this.PathName + "\\Document\\";

            return strpath;
        }

        /// <summary>
        /// With the scan module the document number is left untrimmed and "_00" is appended: "VK ",
        /// "03", "12" gives "VK_03_12_00".
        /// </summary>
        public String GetInvoiceFileName(String Journal, String Period, string DocNumber)
        {
            if (IsScanModule)
                return Journal.Trim() + "_" + Period.Trim() + "_" + DocNumber + "_00";
            else
                return Journal.Trim() + "_" + Period.Trim() + "_" + DocNumber.Trim();
        }

        /// <summary>
        /// Passes testAccount = false, so only the ISANALYT flag of the section is checked and the
        /// default value is ignored.
        /// </summary>
        public bool IsAccountAnalytical(string glAccount, int sectionnum)
        {
            string dummyAnaValue=string.Empty;
            return IsAccountAnalytical(glAccount, sectionnum, ref dummyAnaValue , false);

        }

        /// <summary>
        /// Checks whether a GL account in the ACF table allows analytic section sectionnum. With
        /// testAccount true it also requires a non-empty default value, which is returned through
        /// defaultAnaValue. ACF's index, scope, record and the caller's alias are restored before
        /// returning.
        /// </summary>
        public bool IsAccountAnalytical(string glAccount, int sectionnum, ref string  defaultAnaValue, bool testAccount = false)
        {
            bool tmpQuery = false;
            bool bTrouve = false;
            bool bOutput = false;
            string oldIndex = string.Empty;
            string oldScopeB = string.Empty;
            string oldScopeE = string.Empty;

            string indexTag = string.Empty;
            string scopeB = string.Empty;
            string scopeE = string.Empty;

            string oldrs = global.DB.GetCurrentAlias();
            global.DB.ActivateAlias("ACF");
            // The record number is saved so that the ACF position can be restored at the end. Keys
            // are "3" plus the account padded to 8 characters: "600" is sought as "3600     ".
            int lofrecno = global.DB.RecNo();
            // Search the account in the Index "PLAN", if not find the account 
            // in the current table, try to search in the query "PLANANALYT"
            if (!global.DB.SeekKey("3" + glAccount.PadRight(8), false, ""))
            {

                //Save the actual index
                indexTag = global.DB.GetIndexTagName();
                // The current index tag and both scope ends are saved before the PLANANALYT query
                // replaces them.
                scopeB = global.DB.sx_GetScope(0);
                scopeE = global.DB.sx_GetScope(1);
                // Create and activate the query
                global.DB.AddQuery("ACF", "PLANANALYT", "GLNUMBER" + global.SocParam.SigIndiceOfYear().ToString (), "", 0, "3", "3", "");
                // The query is indexed on "GLNUMBER" plus SigIndiceOfYear(), so index 2 gives
                // "GLNUMBER2", and it is scoped to keys "3".."3".
                global.DB.ActivateQuery("PLANANALYT");
                tmpQuery = true;
                if (global.DB.SeekKey("3" + glAccount.PadRight(8), false, "")){
                    bTrouve = true;
                } 
            }
            else
                bTrouve = true;


            // ISANALYT holds one character per section, 1-based, and "1" allows the section:
            // "0100" allows only section 2.
            if (bTrouve)
            {
                // Validate if the analytique is authorized, if the return is true
                if (global.DB.GetStringValue("ISANALYT").Substring(sectionnum - 1, 1) == "1" )
                {
                    if (!testAccount)
                    {
                        bOutput = true;
                    }else{

                    //collect default
                    defaultAnaValue = global.DB.GetStringValue("ACF->ZONANA" + sectionnum.ToString()).Trim();
                    // Accepts the default only when it is meaningful for the section type: "AT"
                    // needs any non-blank text, "D" also rejects the blank date mask, and "N"
                    // requires a non-zero number. Any other type leaves the result false.
                    switch (global.SocParam.AnalyticalSectionType(sectionnum))
                    {
                        case "AT":
                            if (!string.IsNullOrWhiteSpace(defaultAnaValue))
                                bOutput = true;
                            break;

                        case "D":
                                if (!string.IsNullOrWhiteSpace(defaultAnaValue) && defaultAnaValue != "  /  /    ")
                                    bOutput = true;
                            break;

                        case "N":
                                if (!string.IsNullOrWhiteSpace(defaultAnaValue) && Convert.ToInt32(defaultAnaValue) !=0)
                                    bOutput = true;
                            break;
                        default:
                            break;
                    }
                    
                    }
                }
            }
            // Re-position the index if necessary
            if (tmpQuery)
            {
                // Restores the index and scope that were active before the temporary query.
                global.DB.SetIndex("ACF", indexTag);
                global.DB.sx_SetScope(scopeB, scopeE);
            }
            // Returns ACF to the record it was on before the seeks.
            global.DB.MoveAbsolute(lofrecno);
            // When the caller had no alias active, ACF stays active.
            if (!string.IsNullOrWhiteSpace(oldrs))
                global.DB.ActivateAlias(oldrs);
            
            return bOutput;
        }

        #endregion
        #endregion

        
    }
    
}
