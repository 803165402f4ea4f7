/*
 * Reads and writes Windows INI values through the kernel32 profile functions. Reads that find
 * nothing in FileName are retried in AlternativeFileName. Setting FileName derives that second
 * file from UserDbfPath, which in turn reads Install/UserPath from the file just assigned, so
 * currentdbcls and Tools must be set before FileName.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace PriteRix
{
    public class Ini
    {
      private Tools tools;
      public Tools Tools
      {
        get { return tools; }
        set { tools = value;
           }
      }


        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section, string cle, string valeur, string chemin_ini);

        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string cle, string valeur_defaut, StringBuilder valeur, int taille, string chemin_ini);

        internal DbClass currentdbcls { get; set; }

        private string _iniFileName;

        public string FileName
        {
            get { return _iniFileName; }
            set
            {
                _iniFileName = value;
                // UserDbfPath reads from the new file here; without currentdbcls no alternative
                // file is chosen.
                if (!String.IsNullOrEmpty(UserDbfPath) && currentdbcls!= null)
                {
                    if (currentdbcls.IsAlias("USERS"))
                    {
                        AlternativeFileName = currentdbcls.BaseName("USERS");
                    }
                    else
                    {

                        // The user folder's winbooks.ini is used only when that folder has
                        // USERS.DBF and winbooks.ini but no winbooks.exe.
                        if (!new FileInfo(UserDbfPath + "\\winbooks.exe").Exists && new FileInfo(UserDbfPath + "\\USERS.DBF").Exists && new FileInfo(UserDbfPath + "\\winbooks.ini").Exists)
                        {
                            AlternativeFileName = UserDbfPath + "\\WINBOOKS.INI";
                        }
                    }
                }
            }
        }

        public string AlternativeFileName { get; set; }

        public void WriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, FileName);
        }

        public String ReadValue(string Section, string Key)
        {
            // The buffer holds 255 characters, so longer values come back cut short.
            StringBuilder sb = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", sb, 255, FileName);
            if (!String.IsNullOrEmpty(sb.ToString()))
            {
                return sb.ToString();
            }
            if (!String.IsNullOrEmpty(AlternativeFileName))
            {
                // The same buffer is reused, so this read replaces the empty result of the first
                // file.
                GetPrivateProfileString(Section, Key, "", sb, 255, AlternativeFileName);
            }
            if (!String.IsNullOrEmpty(sb.ToString()))
            {
                return sb.ToString();
            }
            return String.Empty;
        }

        public String UserDbfPath
        {
            get
            {
                // For example "C:\WB\USERS.DBF" becomes "C:\WB\"; when the file name is removed,
                // the path is returned in upper case.
                string v = ReadValue("Install", "UserPath");
                if (!String.IsNullOrEmpty(v))
                {
                    if (v.ToUpper().EndsWith("USERS.DBF"))
                        v = v.ToUpper().Replace("USERS.DBF", "");

                    if (!v.ToUpper().EndsWith("\\"))
                        v = v + "\\";

                    return v;
                }
                else
                    return this.Tools.GetWinbooksPath();

            }
        }
    }
}
