namespace WinBooksMO
{
    /// <summary>
    /// Item names of the payroll parameter list (PAYROLMO), used by their name.
    /// </summary>
    public enum ParametersSoc
    {
        SPLIT
    }

    /// <summary>
    /// File types given to Connect.UpdateFileCOT; a payroll file is sent as a payslip, as Soda does.
    /// </summary>
    public static class FileCOTtype
    {
        public const int COT = PriteRix.Connect.CONNECT_Payslip;
    }
}
