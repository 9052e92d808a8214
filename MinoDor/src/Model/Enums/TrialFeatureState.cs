/*
 * Two states for a trial feature: Active or Inactive.
 */
#region using

#endregion

namespace MinoDor.Model.Enums {
    public enum TrialFeatureState {
        Active,
        Inactive
    }
}
