namespace Selmelio.Module.ChartJs.Model
{
    /// <summary>
    /// A dataset of a chart's data. The JSON of a dataset is that of its own class, so every kind
    /// (line, bar, pie, object points) can sit in the one Data.DataSets array.
    /// </summary>
    public interface IDataSet
    {
    }
}
