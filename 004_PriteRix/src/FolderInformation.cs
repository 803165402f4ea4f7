/*
 * Gathers the company name, short name, folder path and bookyears from Global.SocParam once, at
 * construction. The constructor stores Global and Tools first. It then builds one Bookyear for
 * each year that has a short label, giving each one the same Global and Tools before its Number is
 * set.
 */
using System;
using System.Collections.Generic;

namespace PriteRix
{
    public class FolderInformation
    {
        private List<Bookyear> _myBookyears;
        private string _Name; //Nom Société
        private string _Path;
        private string _ShortName;

        #region Properties
        private Global global;
        public Global Global
        {
            get { return global; }
            set { global = value; }
        }
        private Tools tools;
        public Tools Tools
        {
            get { return tools; }
            set { tools = value; }
        }

        public string Name
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Name)) return "";
                return _Name.Trim();
            }
        }
        public string Path
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Path)) return "";
                return _Path.Trim();
            }
        }
        public string ShortName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_ShortName)) return "";
                return _ShortName.Trim();
            }
        }
        public List<Bookyear> Bookyears
        {
            get { return _myBookyears; }
        }
        #endregion
        #region Public Methods
        public FolderInformation(Global global, Tools tools)
        {
            this.Global = global;
            this.Tools = tools;
            // Without SocParam nothing is loaded: Name, ShortName and Path return empty strings
            // and Bookyears returns null.
            if (this.Global.SocParam != null)
            {
                _Name = Global.SocParam.Name;
                _ShortName = Global.SocParam.SocShortName;
                _myBookyears = RefreshBookyears();
                _Path = Global.SocParam.PathName;
            }
        }

        #endregion

        #region Private Methods
        private List<Bookyear> RefreshBookyears()
        {
            List<Bookyear> bookyears = new List<Bookyear>();
            Bookyear pTemp;

            bookyears.Clear();
            // Years run from 1 to BookyearCount. A year with a blank BOOKYEARn.SHORTLABEL is
            // skipped, so list positions need not match year numbers.
            for (int i = 1; i <= Global.SocParam.BookyearCount; i++ )
            {
                if (!string.IsNullOrWhiteSpace(Global.SocParam.GetParamValue($"BOOKYEAR{i}.SHORTLABEL").Trim()))
                {
                    pTemp = new Bookyear();
                    // Global and Tools must be assigned before Number, whose setter reads SocParam
                    // and, through ArchiveName, Tools.
                    pTemp.Global = Global;
                    pTemp.Tools = Tools;
                    pTemp.Number = i;
                    bookyears.Add(pTemp);
                }
            }
                
            return bookyears;
        }
        #endregion
    }
}
