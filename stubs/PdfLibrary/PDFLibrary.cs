// Stand-in for the commercial PDF library's .NET wrapper. It loads, but refuses every licence key:
// Unlocked() is always 0, so the caller's licence check refuses the library and no
// operation past that check is ever reached. Those members exist only so that the caller compiles.
namespace DebenuPDFLibraryDLL1312
{
    public class PDFLibrary
    {
        public PDFLibrary(string dllFileName) { }

        /// <summary>
        /// The wrapper's LibraryLoaded reports whether the named DLL was actually loaded; this stub
        /// always answers true and ignores the file name given to the constructor.
        /// </summary>
        public bool LibraryLoaded() { return true; }
        public int UnlockKey(string licenseKey) { return 0; }
        public int Unlocked() { return 0; }
        public int ReleaseLibrary() { return 1; }

        public int NewDocument() { return 0; }
        public int LoadFromFile(string fileName, string password) { return 0; }
        public int SelectedDocument() { return 0; }
        public int PageCount() { return 0; }
        public int RemoveDocument(int documentID) { return 0; }
        public int SecurityInfo(int securityItem) { return 0; }
        public int ExtractFilePagesEx(string inputFileName, string password, string outputFileName, string rangeList, int options) { return 0; }
        public int AddImageFromFile(string fileName, int options) { return 0; }
        public int SelectImage(int imageID) { return 0; }
        public int ImageWidth() { return 0; }
        public int ImageHeight() { return 0; }
        public int SetOrigin(int origin) { return 0; }
        public int DrawImage(double left, double top, double width, double height) { return 0; }
        public int SetPageDimensions(double newPageWidth, double newPageHeight) { return 0; }
        public int FitImage(double left, double top, double width, double height, int hAlign, int vAlign, int rotate) { return 0; }
        public int AddLinkToWeb(double left, double top, double width, double height, string link, int options) { return 0; }
        public int SaveToFile(string fileName) { return 0; }
        public int ClearImage(int imageID) { return 0; }
        public int AddToFileList(string listName, string fileName) { return 0; }
        public int MergeFileList(string listName, string outputFileName) { return 0; }
        public int ClearFileList(string listName) { return 0; }
        public int SelectPage(int pageNumber) { return 0; }
        public int AnnotationCount() { return 0; }
        public string GetAnnotStrProperty(int index, int tag) { return ""; }
        public int DeleteAnnotation(int index) { return 0; }
        public int SetTextExtractionOptions(int optionID, int newValue) { return 0; }
        public int ExtractPageTextBlocks(int extractOptions) { return 0; }
        public int GetTextBlockCount(int textBlockListID) { return 0; }
        public string GetTextBlockText(int textBlockListID, int index) { return ""; }
        public int ReleaseTextBlocks(int textBlockListID) { return 0; }
        public string GetPageText(int extractOptions) { return ""; }
    }
}
