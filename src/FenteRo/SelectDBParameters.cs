/*
 * Carries an object name, field list and where text for a database select.
 */
namespace FenteRo
{
  public class SelectDBParameters
  {
    public string objectname;
    public string fieldlist;
    public string where;
  }
}
