namespace Selmelio.Module.Reporting.Dynamic
{
  /// <summary>
  /// One filter of a dynamic report as stored with the request: the member it tests, how, and the
  /// value typed.
  /// </summary>
  public class FilterData
  {
    public string Name { get; set; }
    public Operators Operator { get; set; }
    public string Value { get; set; }
  }
}
