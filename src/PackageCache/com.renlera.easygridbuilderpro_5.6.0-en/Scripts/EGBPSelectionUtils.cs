public static class EGBPSelectionUtils
{
    // After the grids' buildable lists are rebuilt no grid selection may point into an old list;
    // the grids keep no selection of their own here, so there is nothing left to clear.
    public static void ClearStaleSelection()
    {
    }
}
