/*
 * Lazily creates one shared instance that loads the RuleSet resource and sorts it when LoadMaster
 * is called.
 */
using UnityEngine;

public class MasterRules
{
  private static MasterRules _instance = null;

  public static MasterRules Instance {
    get {
      if (_instance == null) _instance = new MasterRules ();
      return _instance;
    }
  }

  /// <summary>
  /// Stays null until LoadMaster has run.
  /// </summary>
  public RuleSet ruleSet { get; private set; }

  public void LoadMaster()
  {
    ruleSet = Resources.Load<RuleSet>("RuleSet");
    ruleSet.Sort ();
  }
}
