using System;

namespace PriteRix
{
    /// <summary>
    /// One entry of the Result list of the PriteRix calls; also a row of the AUTOMATE table.
    /// </summary>
    public class PriteRixResult
    {
        public String Key { get; set; }
        public bool Status { get; set; }
        public String ErrorCode { get; set; }
        public String ErrorMessage { get; set; }
        public String ErrorInfo { get; set; }
        public String ErrCoda { get; set; }
        public WinbooksEntryInformation Accounting { get; set; }
        public String InputFile { get; set; }
        public String OutputFile { get; set; }
        public ErrorType ErrType { get; set; }
        public ResultType Type { get; set; }
        public DateTime DateTrt { get; set; }
        public String TimeTrt { get; set; }

        public PriteRixResult() { }

        public PriteRixResult(String key, bool status, String errorCode, String errorMessage, ResultType type = ResultType.NoType)
        {
            Key = key;
            Status = status;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            Type = type;
        }

        public PriteRixResult(String key, bool status, String errorCode, String errorMessage, String errorInfo, WinbooksEntryInformation accounting, String inputFile, String outputFile, ErrorType errType, String errCoda, ResultType type)
            : this(key, status, errorCode, errorMessage, type)
        {
            ErrorInfo = errorInfo;
            Accounting = accounting;
            InputFile = inputFile;
            OutputFile = outputFile;
            ErrType = errType;
            ErrCoda = errCoda;
        }
    }
}
