using System;

namespace PriteRix
{
    /// <summary>
    /// Holds the licence values read by Tools.CheckIni and Tools.CheckSoc. It only stores what it is
    /// given; the checks are made by its callers.
    /// </summary>
    public class WBCSerialClass
    {
        public Tools Tools { get; set; }
        public String Prog_Serial { get; private set; }
        public String Prog_MachineCode { get; private set; }
        public String Prog_InstallCode { get; private set; }
        public String Fiduc_Name { get; private set; }
        public String Fiduc_Modules { get; private set; }
        public String Fiduc_InstallCode { get; private set; }
        public String Soc_Name { get; private set; }
        public String Soc_Modules { get; private set; }
        public String Soc_InstallCode { get; private set; }

        public void RegisterProg(String serial, String machineCode, String installCode)
        {
            Prog_Serial = serial;
            Prog_MachineCode = machineCode;
            Prog_InstallCode = installCode;
        }

        public void RegisterFiduc(String name, String modules, String installCode)
        {
            Fiduc_Name = name;
            Fiduc_Modules = modules;
            Fiduc_InstallCode = installCode;
        }

        public void RegisterSoc(String name, String modules, String installCode)
        {
            Soc_Name = name;
            Soc_Modules = modules;
            Soc_InstallCode = installCode;
        }
    }
}
