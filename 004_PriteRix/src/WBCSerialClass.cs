using System;

namespace PriteRix
{
    /// <summary>
    /// Holds the licence values registered by Tools.CheckIni and Tools.CheckSoc that are read
    /// later. It only stores what it is given; the checks are made by its callers.
    /// </summary>
    public class WBCSerialClass
    {
        public Tools Tools { get; set; }
        public String Prog_Serial { get; private set; }
        public String Fiduc_Name { get; private set; }
        public String Fiduc_Modules { get; private set; }
        public String Fiduc_InstallCode { get; private set; }
        public String Soc_Modules { get; private set; }

        public void RegisterProg(String serial, String machineCode, String installCode)
        {
            Prog_Serial = serial;
        }

        public void RegisterFiduc(String name, String modules, String installCode)
        {
            Fiduc_Name = name;
            Fiduc_Modules = modules;
            Fiduc_InstallCode = installCode;
        }

        public void RegisterSoc(String name, String modules, String installCode)
        {
            Soc_Modules = modules;
        }
    }
}
