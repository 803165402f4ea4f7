/*
 * Reads a command, an installation root and a company name from the arguments. It opens that
 * company's folder using paths built from the root, runs one library call and prints the call's
 * outcome and then each entry of the library's Result list. The exit code is 2 for bad usage or an
 * unknown command, 1 when the folder did not open, and 0 otherwise.
 */
using System;
using System.IO;

namespace PriteRixExample
{
    /// <summary>
    /// Runs one call of the accounting-folder library on a company folder of an installation and prints its Result list.
    /// Usage: PriteRixExample folder|backup|import|coda installRoot company [file or folder]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: PriteRixExample folder|backup|import|coda <installRoot> <company> [file or folder]");
                return 2;
            }
            // With root C:\inst and company acme, the folder is C:\inst\acme, and the ini and temp
            // paths fall under C:\inst.
            string root = Path.GetFullPath(args[1]);
            string company = args[2];
            // The optional fourth argument is made absolute; without it, each command gets an
            // empty string.
            string argument = args.Length > 3 ? Path.GetFullPath(args[3]) : "";

            var priteRix = new PriteRix.PriteRix();
            // Opens the folder behind the licence check, the way the library's tries begin.
            int opened = priteRix.InitFolder("", company, Path.Combine(root, company), Path.Combine(root, "ini/Resources/Org/"), Path.Combine(root, "ini/"), Path.Combine(root, "temp/"));
            // Any return other than 1 skips the command but still prints the Result list, then
            // exits with 1.
            if (opened == 1)
            {
                // The book year is opened before every command, and its return value is not
                // checked.
                priteRix.OpenBookYear();
                switch (args[0])
                {
                    case "folder":
                        foreach (var bookyear in priteRix.GetFolderInformation().Bookyears)
                        {
                            Console.WriteLine("Book year {0} {1}: {2} periods", bookyear.Number, bookyear.Name, bookyear.Periods.Count);
                            foreach (var journal in bookyear.Journals)
                                Console.WriteLine("  journal {0} type {1} {2}", journal.Code, journal.Type, journal.Description);
                        }
                        break;
                    case "backup":
                        Console.WriteLine("Backup file: " + priteRix.CreateBackup(argument, false, true));
                        break;
                    case "import":
                        Console.WriteLine("Import: " + priteRix.ImportInvoice(argument));
                        break;
                    case "coda":
                        Console.WriteLine("Coda: " + priteRix.AddCoda(argument));
                        break;
                    default:
                        Console.WriteLine("Unknown command " + args[0]);
                        // This returns before the Result list is printed.
                        return 2;
                }
            }

            foreach (var result in priteRix.Result)
                Console.WriteLine("{0}\t{1}\t{2}\t{3}", result.Key, result.Status, result.ErrorCode, result.ErrorMessage);
            return opened == 1 ? 0 : 1;
        }
    }
}
