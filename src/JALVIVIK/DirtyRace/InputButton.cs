namespace JALVIVIK.DirtyRace
{
  // Names of the input actions (as bound in Rewired) that hints show the player's button for
  public static class InputButton
  {
    /// <summary>
    /// Each value must equal its bound action name exactly, or the hint finds no button.
    /// </summary>
    public const string UICancel = "UICancel";
    public const string UISubmitSecondary = "UISubmitSecondary";
    public const string UISubmitThird = "UISubmitThird";
    public const string Run = "Run";
    public const string WalkForward = "WalkForward";
  }
}
