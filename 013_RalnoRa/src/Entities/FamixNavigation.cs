namespace RalnoRa.Entities
{

    /// <summary>
    /// How the POS shows the family bar (036's FamixNavigationBar). Implicit values from 0, so the plain
    /// family list (FAMILIAR) is the default. Append new modes at the end to keep stored values stable.
    /// </summary>
    public enum FamixNavigation
    {
        /// <summary>Plain list of families.</summary>
        FAMILIAR,
        /// <summary>Families as a tree: a family opens its subfamilies in place.</summary>
        TREE,
        /// <summary>Tree with families and subfamilies in two rows.</summary>
        TREE_TWO_LEVELS,
        /// <summary>Tree of two levels opened from a family page.</summary>
        TREE2_LEVEL,
        /// <summary>Families as a grid of buttons.</summary>
        Grid
    }
}
