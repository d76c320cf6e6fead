/*
 * Contract for a contact record that exposes name, company, email, phone and postal address fields
 * as read-only strings, and renders them as HTML, a list or a string.
 */
namespace Selmelio.Core;

public interface iContactInfo
{
    string Company    { get; }
    string FullName   { get; }
    string FirstName  { get; }
    string LastName   { get; }
    string Email      { get; }
    string Phone      { get; }
    string Address    { get; }
    string City       { get; }
    string ProvinceCode { get; }
    string CountryCode  { get; }
    string PostalCode   { get; }
    string ToHtml();
    List<string> ToList();
    string ToString();
}
