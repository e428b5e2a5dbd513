namespace RalnoRa.Entities
{

    /// <summary>
    /// Implicit values from 0, so Simple is the default. Append new modes at the end to keep stored
    /// values stable.
    /// </summary>
    public enum FamixNavigation
    {
        Simple,
        Tree,
        MultiLevel,
        Extended
    }
}
