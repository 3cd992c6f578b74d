namespace ReadoutCostCenterData
{
  /// <summary>
  /// Settings-Daten, die für die Auswertungen wichtig sind
  /// </summary>
  public class CompanySettings
  {
    #region field member

    /// <summary>
    /// Zero until set, since int fields default to zero.
    /// </summary>
    private int maxAccountLength;

    /// <summary>
    /// False until set.
    /// </summary>
    private bool userPerformanceDate;

    /// <summary>
    /// Defaults to 1, so a fiscal year starting in the first month is assumed unless set; no range
    /// check on assignment.
    /// </summary>
    private int fiscalYearStartingMonth = 1;

    #endregion

    #region properties

    /// <summary>
    /// gibt Auskunft über die maximale Kontenlänge
    /// </summary>
    public int MaxAccountLength
    {
      get { return maxAccountLength; }
      set { maxAccountLength = value; }
    }

    /// <summary>
    /// gibt Auskunft über die Verwendung des Leistungsdatums, ja/nein
    /// </summary>
    public bool  UserPerformanceDate
    {
      get { return userPerformanceDate; }
      set { userPerformanceDate = value; }
    }

    /// <summary>
    /// bestimmt wann das Geschäftsjahr beginnt
    /// </summary>
    public int  FiscalYearStartingMonth
    {
      get { return fiscalYearStartingMonth; }
      set { fiscalYearStartingMonth = value; }
    }

    #endregion

    #region constructor

    public CompanySettings() { }

    #endregion

    #region methods

    #endregion

  }
}
