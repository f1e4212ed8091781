namespace DefaultNamespace
{
    /// <summary>
    /// Control schemes of InputMap; each name plus "Scheme" is the binding group of that scheme.
    /// </summary>
    public enum InputScheme
    {
        Default
    }
}
