/*
 * Turns treatment and header status codes into display messages in one of four languages, and
 * parses a text amount into a decimal. The ByCode methods cast an enum to its integer and pass it
 * to GetTreatmentStatus or GetHeaderStatus. These default the language to English and map each
 * status to a message index. TreatmentStatusMsg or HeaderStatusMsg then picks the text for that
 * index and language. Messages with {0} or {1} placeholders come back unformatted, so the caller
 * must fill them in. GetAmount is separate from the message lookup.
 */
using System;

using PriteRix.CodaObject;

namespace PriteRix
{
    public class PayrollMO
    {
        /// <summary>
        /// Typed entry point: converting the enum to int sends it through the same lookup as
        /// callers that only have a stored integer code.
        /// </summary>
        public string GetTreatmentStatusByCode(TreatmentStatus errorCode, string language)
        {
            return GetTreatmentStatus((int)errorCode, language);
        }

        /// <summary>
        /// Resolves a status in two steps: enum member to message index, then index to text. For
        /// example ErrorJournal gives index 40, and with language "F" the result is the French
        /// journal text, still holding its {0} placeholder.
        /// </summary>
        public string GetTreatmentStatus(int errorCode, string language = "")
        {
            // Null, empty or whitespace language becomes "E", so omitting the argument yields
            // English rather than an empty string.
            if (String.IsNullOrWhiteSpace(language))
            {
                language = "E";
            }
            // Casting any int to the enum cannot fail, so an integer matching no listed member
            // falls to the default case and yields an empty string.
            switch ((TreatmentStatus)errorCode)
            {
                case TreatmentStatus.Error:
                    return TreatmentStatusMsg(30, language);
                case TreatmentStatus.ErrorJournal:
                    return TreatmentStatusMsg(40, language);
                case TreatmentStatus.ErrorNumDoc:
                    return this.TreatmentStatusMsg(50, language);
                case TreatmentStatus.ErrorPeriod:
                    return this.TreatmentStatusMsg(60, language);
                case TreatmentStatus.ToCheck:
                    return this.TreatmentStatusMsg(70, language);
                case TreatmentStatus.ToTreat:
                    return this.TreatmentStatusMsg(80, language);
                case TreatmentStatus.Treated:
                    return this.TreatmentStatusMsg(90, language);
                case TreatmentStatus.ErrorAnalytical:
                    return this.TreatmentStatusMsg(100, language);
                case TreatmentStatus.ErrorMoveFile:
                    return this.TreatmentStatusMsg(130, language);
                case TreatmentStatus.ErrorConnect:
                    return this.TreatmentStatusMsg(140, language);
                case TreatmentStatus.ErrorCentralAccount:
                    return this.TreatmentStatusMsg(150, language);
                case TreatmentStatus.ErrorBalanceJournal:
                    return this.TreatmentStatusMsg(160, language);
                case TreatmentStatus.ErrorArchive:
                    return this.TreatmentStatusMsg(170, language);
                case TreatmentStatus.ErrorEmpty:
                    return this.TreatmentStatusMsg(180, language);
                case TreatmentStatus.ToSkip:
                    return this.TreatmentStatusMsg(190, language);
                case TreatmentStatus.AlreadyTreated:
                    return this.TreatmentStatusMsg(200, language);
                // Unlisted statuses have no message; callers get an empty string, never null.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Holds one text per language for each message index and returns the one chosen by the
        /// language code. An unknown index leaves all four texts empty, so the result is an empty
        /// string for any language.
        /// </summary>
        public string TreatmentStatusMsg(int indice, string language)
        {
            // All four texts start empty, so an index with no case returns an empty string instead
            // of null.
            string msgFr = string.Empty;
            string msgNed = string.Empty;
            string msgGer = string.Empty;
            string msgEng = string.Empty;
            switch (indice)
            {
                case 30:
                    msgFr = "Une erreur est survenue";
                    // Dutch and German texts are empty for every index except 160, which has
                    // Dutch. Those languages therefore get an empty string for most messages.
                    msgNed = "";
                    msgGer = "";
                    msgEng = "An error has occurred";
                    break;
                case 40:
                    msgFr = "Le journal n'a pu être trouvé : {0}";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "The journal code wasn't found : {0}";
                    break;
                case 50:
                    msgFr = "Le numéro de document {0} existe déjà";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "The document number {0} already exist";
                    break;
                case 60:
                    msgFr = "La période n'a pas été trouvé";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "The period wasn't found";
                    break;
                case 70:
                    msgFr = "Encodage à vérifier";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Encoding to be checked";
                    break;
                case 80:
                    msgFr = "Traitement à effectuer";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Waiting";
                    break;
                case 90:
                    msgFr = "Traitement effectué";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Processed";
                    break;
                case 100:
                    msgFr = "Problème pour l'encodage analytique";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Analytical adding problem";
                    break;
                case 110:
                    msgFr = "Problème lors de la lecture du fichier";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Reading file problem";
                    break;
                case 120:
                    msgFr = "Le fichier n'est pas au bon format";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Bad file format";
                    break;
                case 130:
                    // Uses two placeholders, source then destination, so the caller must supply
                    // both arguments when formatting.
                    msgFr = "Problème lors de la copie du fichier {0} vers {1}";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Problem during the copy file {0} to {1}";
                    break;
                case 140:
                    msgFr = "Problème lors de l'envoi du fichier {0} vers WinBooks Connect";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Problem during the upload file {0} to WinBooks Connect";
                    break;
                case 150:
                    msgFr = "Problème de mise à jour de la ligne centralisateur ({0}) dans la comptabilité";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Update problem of centralizator record ({0}) in accounting";
                    break;
                case 160:
                    msgFr = "Solde courant du journal '{0}' différent du solde de départ de l'extrait sélectionné";
                    // Index 160 is the only entry with a Dutch text; its German text is still
                    // empty.
                    msgNed = "Saldo van het dagboek '{0}' is verschillend van het beginsaldo van het gekozen uittreksel";
                    msgGer = "";
                    msgEng = "Current daybook balance '{0}' is different from the start balance of the selected bank statement";
                    break;
                case 170:
                    msgFr = "La période se trouve dans une année archivée";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "The period is in an archived year";
                    break;
                case 180:
                    msgFr = "Le fichier est vide";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Empty file";
                    break;
                case 190:
                    msgFr = "Injection en attente";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Pending injection";
                    break;
                case 200:
                    msgFr = "Le fichier a déjà été traité";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "The file has already been processed";
                    break;
            }
            // Language codes are matched exactly and case-sensitively: "f" or "FR" hit the default
            // and produce an empty string. This method does not apply the "E" default that
            // GetTreatmentStatus adds.
            switch (language)
            {
                case "F":
                    return msgFr;
                case "N":
                    return msgNed;
                case "G":
                    return msgGer;
                case "E":
                    return msgEng;
                default:
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Typed wrapper for header statuses, mirroring GetTreatmentStatusByCode.
        /// </summary>
        public string GetHeaderStatusByCode(HeaderStatus errorCode, string language)
        {
            return GetHeaderStatus((int)errorCode, language);
        }

        public string GetHeaderStatus(int errorCode, string language = "")
        {
            if (String.IsNullOrWhiteSpace(language))
            {
                language = "E";
            }
            // Only FileNotFound and ErrorFileInfo have messages; any other value returns an empty
            // string. Header indices 100 and 110 belong to HeaderStatusMsg's own table, separate
            // from TreatmentStatusMsg's.
            switch ((HeaderStatus)errorCode)
            {
                case HeaderStatus.FileNotFound:
                    return this.HeaderStatusMsg(100, language);
                case HeaderStatus.ErrorFileInfo:
                    return this.HeaderStatusMsg(110, language);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same layout as TreatmentStatusMsg, with its own index table and the same exact
        /// single-letter language codes.
        /// </summary>
        public string HeaderStatusMsg(int indice, string language)
        {
            string msgFr = string.Empty;
            string msgNed = string.Empty;
            string msgGer = string.Empty;
            string msgEng = string.Empty;
            switch (indice)
            {
                case 100:
                    msgFr = "Le fichier n'existe pas";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "File doesn't exist";
                    break;
                case 110:
                    msgFr = "La structure du fichier ne correspont pas";
                    msgNed = "";
                    msgGer = "";
                    msgEng = "Bad file structure";
                    break;
            }
            switch (language)
            {
                case "F":
                    return msgFr;
                case "N":
                    return msgNed;
                case "G":
                    return msgGer;
                case "E":
                    return msgEng;
                default:
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Brings the text to exactly two decimals after a point, removes the point and divides by
        /// 100. Extra decimals are cut off, not rounded. "12.345" becomes "12.34", which gives 1234
        /// / 100 = 12.34.
        /// </summary>
        public decimal? GetAmount(string amount)
        {
            int pos = amount.IndexOf(".");
            // Padding only applies when a point appears after the first character. A text without
            // a point is read as a count of hundredths, so "1250" gives 12.50.
            if (pos > 0)
            {
                // pos now points at the first digit after the point, so Length - pos counts the
                // decimal digits.
                pos++;
                if (amount.Length - pos > 2)
                {
                    // Keeps two decimals: for "12.345", pos is 3, and Substring(0, 5) gives
                    // "12.34".
                    amount = amount.Substring(0, pos + 2);
                }
                else
                {
                    if (amount.Length - pos == 1)
                    {
                        // One decimal is padded: "12.5" becomes "12.50", so removing the point
                        // gives 1250 rather than 125.
                        amount += "0";
                    }
                    else if (amount.Length - pos == 0)
                    {
                        // A trailing point gets two zeros: "12." becomes "12.00", which yields
                        // 12.00.
                        amount += "00";
                    }
                }
            }
            // Dividing by 100 undoes removing the point. Convert.ToDecimal throws if the remaining
            // text is not a number.
            return Convert.ToDecimal(amount.Replace(".", "")) / 100;
        }
    }
}
