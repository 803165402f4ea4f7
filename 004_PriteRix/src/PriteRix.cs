using System;
using System.Collections.Generic;
using PriteRix.Classes;
using static PriteRix.Classes.Logger;

namespace PriteRix
{
    /// <summary>
    /// Class who implement all function.
    /// </summary>
    public partial class PriteRix
    {
        internal Import Import;
        internal Coda Coda;
        internal Soda Soda;
        internal EfffSoc EfffSoc;
        internal Backup Backup;

        bool _Initialize = false;
        bool _OpenDossier = false;
        private IList<PriteRixResult> _Result;
        bool _InitializeWithIni = false;
        bool _OpenDossierWithIni = false;

        Connect connect;
        DBTools dbTools;
        Global global;
        Tools tools;

        /// <summary>
        /// Property for DBTools object
        /// </summary>
        public DBTools DBTools
        {
            get
            {
                return dbTools;
            }
            set
            {
                dbTools = value;
            }
        }

        /// <summary>
        /// Property for Global object
        /// </summary>
        public Global Global
        {
            get
            {
                return global;
            }
            set
            {
                global = value;
            }
        }

        /// <summary>
        /// Property for Tools object
        /// </summary>
        public Tools Tools
        {
            get
            {
                return tools;
            }
            set
            {
                tools = value;
            }
        }

        /// <summary>
        /// Property for Connect object
        /// </summary>
        public Connect Connect
        {
            get
            {
                return connect;
            }
            set
            {
                connect = value;
            }
        }

        /// <summary>
        /// Readonly property to retrieve the last results
        /// </summary>
        public IList<PriteRixResult> Result
        {
            get
            {
                return _Result;
            }
        }

        /// <summary>
        /// Flag to indicate if initialization is done
        /// </summary>
        public bool InitDoneWithIni
        {
            get
            {
                return _InitializeWithIni;
            }
            set
            {
                _InitializeWithIni = value;
            }
        }

        /// <summary>
        /// Flag to indicate if the folder is opened
        /// </summary>
        public bool DossierOpenedWithIni
        {
            get
            {
                return _OpenDossierWithIni;
            }
            set
            {
                _OpenDossierWithIni = value;
            }
        }

        /// <summary>
        /// Flag to indicate if initialization is done
        /// </summary>
        public bool InitFolderDone
        {
            get
            {
                // With an ini file, initialization counts as done only once Init succeeded and a
                // folder was opened through OpenDossier; without one, only the flag set by
                // InitFolder matters.
                if (this.Tools.UseIniFile == true)
                    return _InitializeWithIni && _OpenDossierWithIni;
                else
                    return _Initialize;
            }
            // The setter writes only the non-ini flag, so assigning it has no effect while
            // UseIniFile is true.
            set
            {
                _Initialize = value;
            }
        }

        /// <summary>
        /// Flag to indicate if the folder is opened
        /// </summary>
        public bool DossierOpened
        {
            get
            {
                // The ini and non-ini paths keep separate flags, and this picks the one that
                // matches how the folder was opened.
                if (this.Tools.UseIniFile == true)
                    return _OpenDossierWithIni;
                else
                    return _OpenDossier;
            }
            // Writes the non-ini flag only; OpenDossier sets DossierOpenedWithIni itself.
            set
            {
                _OpenDossier = value;
            }
        }

        /// <summary>
        /// Flag to indicate if the bookyear is opened
        /// </summary>
        public Boolean BookYearOpened { set; get; }

        /// <summary>
        /// Flag to indicate if the bookyear can't be opened due to sharing violation problem
        /// </summary>
        public Boolean ErrorModeOpened { set; get; }

        /// <summary>
        /// Flag to indicate if the bookyear can't be opened because it's encrypted
        /// </summary>
        public Boolean ErrorEncrypted { set; get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public PriteRix()
        {
            // The shared objects are built first and then cross-wired, so DBTools, Global and
            // Tools all point at the same instances.
            DBTools = new DBTools();
            Global = new Global();
            Tools = new Tools();

            this.DBTools.Tools = this.Tools;
            this.DBTools.Global = this.Global;
            this.Global.Tools = this.Tools;

            // Tools and Global point at each other, so a later replacement of either through its
            // property has to be wired again by hand.
            this.Tools.Global = this.Global;

            InitDoneWithIni = false;
            DossierOpenedWithIni = false;
            // These setters write the non-ini flags; the ini flags are reset on the two lines
            // above.
            InitFolderDone = false;
            DossierOpened = false;
            BookYearOpened = false;
            ErrorModeOpened = false;
            ErrorEncrypted = false;

            _Result = new List<PriteRixResult>();
            // The list is new, so Clear has no effect here.
            _Result.Clear();

            // Must run after Global and Tools are assigned, because the Connect object takes both
            // references.
            InitializeConnectDll();

            return;
        }
    }
}
