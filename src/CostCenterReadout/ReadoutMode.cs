namespace CostCenterReadout
{
    /// <summary>
    /// How the account names are written: SumInDebitCreditInput appends the account number.
    /// </summary>
    public enum ReadoutMode
    {
        None,
        SumInDebitCreditInput
    }
}
