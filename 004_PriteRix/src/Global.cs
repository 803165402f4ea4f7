/*
 * Holds the objects and settings shared by one session: the database class, the company
 * parameters, the Winbooks INI reader, the serial class, the login result and the two invoice
 * folder paths. The DB and SocParam setters pass the current Tools and a back-reference to this
 * Global to the new object, while WinbooksIni and SerialClass receive only Tools. Tools is read at
 * the moment of assignment, so it must be set first, or the objects keep a null Tools.
 */
using System;
using PriteRix.Classes;

namespace PriteRix
{
    public class Global
    {
        private DbClass _myDB;
        private SocParam _mySocParam;
        private Ini _myWinbooksIni;
        private WBCSerialClass _mySerialClass;
        private String _LoginSucceeded;
        private String _VIOriginalPath;
        private String _VIProcessedPath;
        private Tools tools;

        public Tools Tools
        {
            get { return tools; }
            set { tools = value; }
        }

        public String VIOriginalPath {
            get { return _VIOriginalPath; }
            set { _VIOriginalPath = value; }
        }

        public String VIProcessedPath
        {
            get { return _VIProcessedPath; }
            set { _VIProcessedPath = value; }
        }

        public String LoginSucceeded {
            get { return _LoginSucceeded; }
            set { _LoginSucceeded = value; }
        }

        public DbClass DB
        {
            get { return _myDB; }
            // Assigning null throws here, because the new value is dereferenced at once to hand it
            // Tools and Global.
            set { _myDB = value;
                _myDB.Tools = this.Tools;
                _myDB.Global = this;
            }
        }

        public SocParam SocParam
        {
            get { return _mySocParam; }
            set { _mySocParam = value;
                _mySocParam.Tools = this.Tools;
                _mySocParam.Global = this;
            }
        }

        public Ini WinbooksIni
        {
            get { return _myWinbooksIni; }
            set { _myWinbooksIni = value;
                _myWinbooksIni.Tools = this.Tools;
            }
        }

        public WBCSerialClass SerialClass
        {
            get { return _mySerialClass; }
            set { _mySerialClass = value;
                _mySerialClass.Tools = this.Tools;
            }
        }
    }
}
