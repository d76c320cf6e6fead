/*
 * Builds the profile contact form from the user's current values and reads the posted form back
 * into the same properties. The address, city, province, country and postal code fields are
 * optional.
 */
using System;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan;

public class UserContact : OfItemContactInfo
{
  internal UserContact(User user) : base(user) { }


  public override Input ToDoInput()
  {
    var input = new Input();
    input.AddField("First Name", InputFieldTypes.Single, "firstname", FirstName);
    input.AddField("Last Name", InputFieldTypes.Single, "lastname", LastName);
    input.AddField("Cell Phone", InputFieldTypes.Single, "phone", Phone);
    input.AddField("Address", InputFieldTypes.Single, "address1", Address1).NotRequired();
    input.AddField("Address (line 2)", InputFieldTypes.Single, "address2", Address2).NotRequired();
    input.AddField("City", InputFieldTypes.Single, "city", City).NotRequired();

    // These helper fields are read back in ReceiveProfileInput under "province" and "country", so
    // their variable names must match those keys.
    var prov = Selmelio.Module.Do.APIExtensions.Province(Province);
    prov.IsRequired = false;
    input.Fields.Add(prov);
    var country = Selmelio.Module.Do.APIExtensions.Country(Country);
    country.IsRequired = false;
    input.Fields.Add(country);

    input.AddField("Postal Code", InputFieldTypes.Single, "pcode", PostalCode).NotRequired();
    return input;
  }

  /// <summary>
  /// Every property is overwritten with the posted value without checks. As written it always
  /// returns true with a null message.
  /// </summary>
  internal bool ReceiveProfileInput(SolriVanRequest req, out string? errorMessage)
  {
    FirstName    = req.Post.Get("firstname");
    LastName     = req.Post.Get("lastname");
    Phone        = req.Post.Get("phone");
    Address1     = req.Post.Get("address1");
    Address2     = req.Post.Get("address2");
    City         = req.Post.Get("city");
    ProvinceCode = req.Post.Get("province");
    CountryCode  = req.Post.Get("country");
    PostalCode   = req.Post.Get("pcode");
    errorMessage = null;
    return true;
  }
}
