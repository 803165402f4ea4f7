/*
 * Describes one bookyear of the company held in Global.SocParam. Setting Number or Name looks up
 * the other value, loads the year's periods from the period date and label strings, and loads its
 * journals from the DBK table through Global.DB. For all but the last two bookyears it also sets
 * the archive name and path. Global and Tools must both be set before Number or Name, because
 * those setters read Global.SocParam and the ArchiveName setter reads Tools. Periods and Journals
 * return the lists built when the year was set; they are not reloaded later.
 */
using System;
using System.Collections.Generic;

namespace PriteRix
{
    public class Bookyear
    {
        /*
         * Describe the bookyears of the accounting
         */

        #region Private Attributes
        private int _number; //Chiffre de l'exercice
        /// <summary>
        /// Both lists are rebuilt by RefreshPeriod and RefreshJournal whenever Number or Name is
        /// set to a valid year, and replaced by empty lists when the year is invalid.
        /// </summary>
        private List<Period> _myPeriod;
        private List<Journal> _myJournal;
        private string _name; //Nom de l'exercice
        private string _ArchiveName; //Nom de la société archivée contenant l'exercice
        private string _ArchivePath; //Chemin vers la société archivée

        private Global global;
        private Tools tools;
        #endregion

        #region Properties
        public Tools Tools
        {
            get { return tools; }
            set { tools = value; }
        }
        public Global Global
        {
            get { return global; }
            set { global = value; }
        }

        public string Name
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_name)) return "";
                return _name.Trim();
            }
            set
            {
                // The number is looked up from the name; a zero result means no bookyear matched,
                // and the else branch resets the object to an empty state.
                _number = Global.SocParam.GetBookyearNumFromName(value);
                if (_number != 0)
                {
                    _name = value;
                    _myPeriod = RefreshPeriod();
                    _myJournal = RefreshJournal();
                    
                    // Only years up to two below the count have an archived company: with
                    // BookyearCount 5, years 1 to 3 read BOOKYEARn.NAMEARCH and years 4 and 5 get
                    // an empty archive name.
                    if (_number <= Global.SocParam.BookyearCount - 2)
                    {
                        ArchiveName = Global.SocParam.GetParamValue($"BOOKYEAR{_number.ToString()}.NAMEARCH").Trim();
                    }
                    else
                    {
                        ArchiveName = "";
                    }
                }
                else
                {
                    _myJournal = new List<Journal>();
                    _myPeriod = new List<Period>();
                    _name = "";
                    _ArchiveName = "";
                }
            }
        }
        public string ArchiveName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_ArchiveName)) return "";
                return _ArchiveName.Trim();
            }
            set
            {
                // A blank value clears both name and path, so ArchivePath never keeps the path of
                // an earlier archive.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _ArchiveName = "";
                    _ArchivePath = "";
                }
                else
                {
                    _ArchiveName = value;
                    // With an ini file the path is found from the archive name; otherwise the
                    // folder path from Tools is used, whatever the name.
                    if (Tools.UseIniFile)
                    {
                        _ArchivePath = Tools.FindDossierPath(value);
                    }
                    else
                    {
                        _ArchivePath = Tools.GetWinbooksFolderPath();
                    }
                }
            }
        }
        public string ArchivePath
        {
            get 
            { 
                if (string.IsNullOrWhiteSpace( _ArchivePath)) return "";
                return _ArchivePath.Trim();
            }
        }
        public string Letter
        {
            get
            {
                // Outside 1..BookyearCount, including the reset value 0, an empty string is
                // returned.
                if (_number > 0 && _number <= Global.SocParam.BookyearCount)
                {
                    return Tools.ValYear(_number);
                }
                else return "";
            }
        }
        public int Number
        {
            get { return _number; }
            set
            {
                // Valid numbers run from 1 to BookyearCount; the name is then read from
                // BOOKYEARn.SHORTLABEL, the reverse of the lookup in the Name setter.
                if (value > 0 && value <= Global.SocParam.BookyearCount)
                {
                    _number = value;
                    _myPeriod = RefreshPeriod();
                    _myJournal = RefreshJournal();

                    _name = Global.SocParam.GetParamValue($"BOOKYEAR{_number.ToString()}.SHORTLABEL").Trim();
                    //Dossiers archivés
                    if (_number <= Global.SocParam.BookyearCount - 2)
                    {
                        ArchiveName = Global.SocParam.GetParamValue($"BOOKYEAR{_number.ToString()}.NAMEARCH").Trim();
                    }
                    else
                    {
                        ArchiveName = "";
                    }
                }
                else
                {
                    // An invalid value resets the number, the lists and the name; the archive name
                    // and path keep their previous values.
                    _number = 0;
                    _myJournal = new List<Journal>();
                    _myPeriod = new List<Period>();
                    _name = "";
                }
            }
        }
        private List<Period> RefreshPeriod()
        {
            List<Period> myPeriods = new List<Period>();
            Period pTemp;

            if (_number <= 0 || _number > Global.SocParam.BookyearCount)
            {
                myPeriods.Clear();
                return myPeriods;
            }

            myPeriods.Clear();
            string datesPer = Global.SocParam.PerDate(_number);
            string perlib = Global.SocParam.PerLib(_number);

            // datesPer holds one 8-character block per period, and perlib holds one 8-character
            // label at the same offset, so perlib must be at least as long as datesPer. The last
            // block is numbered 99 and the others by their index: for a 24-character string, the
            // blocks at 0, 8 and 16 become 00, 01 and 99.
            for (int i=0; i < datesPer.Length; i+=8)
            {
                pTemp =new Period();
                pTemp.Number = (i + 8 == datesPer.Length ? "99" : (i/8).ToString("00"));
                pTemp.Name = perlib.Substring(i, 8);
                // MonthDeb keeps characters 2 to 7 of the block; the first two characters are not
                // stored.
                pTemp.MonthDeb = datesPer.Substring(i+2, 6);
                myPeriods.Add(pTemp);
            }

            return myPeriods;
        }
        public List<Period> Periods
        {
            get { return _myPeriod; }
        }
        private List<Journal> RefreshJournal()
        {
            List<Journal> journals = new List<Journal>();
            Journal pTemp;
            // The active alias is saved so it can be reactivated once the temporary query is
            // removed.
            String OldAlias = Global.DB.GetCurrentAlias();
            if (_number <= 0 || _number > Global.SocParam.BookyearCount)
            {
                journals.Clear();
                return journals;
            }

            journals.Clear();
            // Only the current bookyear's journal table is open as DBK; other years are opened
            // from the file named after the short name and the two-digit year, e.g. year 3 opens
            // SocShortName_DBK_03.DBF with its .CDX index, named as FilesOpenAll names them.
            if (_number != Global.SocParam.CurrentBookyearNum )
            {
                Global.DB.FileOpenExternal("DBK_"+_number.ToString("00"), Global.SocParam.PathName + "\\" + Global.SocParam.SocShortName + "_DBK_" + _number.ToString("00") + ".DBF", "SHARED", Global.SocParam.PathName + "\\" + Global.SocParam.SocShortName + "_DBK_" + _number.ToString("00") + ".CDX");
                Global.DB.AddQuery("DBK_"+ _number.ToString("00"), "LISTDBK", "JNL", "", 0, "", "", "NOCOMMENT");
                Global.DB.ActivateQuery("LISTDBK");
                Global.DB.MoveTop();
            }
            else
            {
                Global.DB.AddQuery("DBK", "LISTDBK", "JNL", "", 0, "", "", "NOCOMMENT");
                Global.DB.ActivateQuery("LISTDBK");
                Global.DB.MoveTop();
            }
            
            // Each row of the LISTDBK selection becomes one Journal, read from the DBKID, DBKTYPE,
            // DBKTYPE2 and DBKDESC fields.
            while (!Global.DB.SelectionEof())
            {
                pTemp = new Journal();
                pTemp.Code = Global.DB.GetFieldValue("DBKID").ToString().Trim();
                pTemp.Type = Global.DB.GetFieldValue("DBKTYPE").ToString();
                pTemp.Type2 = Global.DB.GetFieldValue("DBKTYPE2").ToString();
                pTemp.Description = Global.DB.GetFieldValue("DBKDESC").ToString();
                // Only type 4 journals have their DBKOPT option list parsed for IBAN, BKCPT,
                // BICIBAN and DEV. Type is compared untrimmed, exactly as read.
                if (pTemp.Type.Equals("4"))
                {
                    string optionJournal = Global.DB.GetStringValue("DBKOPT");
                    pTemp.IBAN = Tools.GetItemValueInList(optionJournal, "IBAN");
                    pTemp.BankAccount = Tools.GetItemValueInList(optionJournal, "BKCPT");
                    pTemp.BIC = Tools.GetItemValueInList(optionJournal, "BICIBAN");
                    pTemp.Currency = Tools.GetItemValueInList(optionJournal, "DEV");
                }
                journals.Add(pTemp);
                Global.DB.MoveNext();
            }
            
            // Removing the query and reactivating the saved alias leaves the database on the alias
            // it had before the call.
            Global.DB.RemoveQuery("LISTDBK");
            Global.DB.ActivateAlias(OldAlias);

            return journals;
        }
        public List<Journal> Journals
        {
            get { return _myJournal; }
        }

        #endregion
    }
}
