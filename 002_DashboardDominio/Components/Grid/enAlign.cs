namespace Dashboard.Dominio.Components.Grid
{
    // Cell alignments, as UltimaParadaService writes them (enAlign.center.ToString() into GridTd.Align).
    public enum enAlign
    {
        /// <summary>
        /// Lowercase names matter because ToString() output is written as the alignment value;
        /// renaming one changes the rendered markup.
        /// </summary>
        left,
        center,
        right
    }
}
