namespace MapGridControlLibrary
{
    // allows to select cursor mode
    public enum CursorModeEnum { VLineHLine, VlineHArea, VAreaHLine, BLineBArea };
}
