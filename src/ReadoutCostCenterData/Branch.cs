/*
 * Plain data holder pairing a name with a list of strings that callers fill through CostCenters.
 */
using System.Collections.Generic;

namespace ReadoutCostCenterData
{
  public class Branch
  {
    #region field member

    //Fields
    private string name;

    //Fields
    private List<string> costCenters;

    #endregion

    #region properties

    public string Name
    {
      set   
      {  
          name = value;
      }
      get
      {
        return name;
      }
    }

    /// <summary>
    /// The getter returns the stored list itself, so callers add to it in place; the setter
    /// replaces the reference and accepts null.
    /// </summary>
    public List<string> CostCenters
    {
      set
      {
        costCenters = value;
      }
      get
      {
        return costCenters;
      }
    }

    #endregion

    #region constructor

    /// <summary>
    /// Starts the list empty so CostCenters reads non-null until reassigned.
    /// </summary>
    public Branch()
    {
      costCenters = new List<string>();
    }

    #endregion

    #region methods

    #endregion

  }
}
