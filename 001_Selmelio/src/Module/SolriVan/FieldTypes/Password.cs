/*
 * Password field whose value is never sent to the client and is set only through a dialog.
 * OnRequest opens a two-field dialog when no value is posted, rejects entries that do not match,
 * and otherwise stores the value through SetValue. SetValue encrypts with the item's Encrypt only
 * when the field's "isencryptionenabled" flag is set. It writes to custom data or to a regular
 * item value depending on the field definition. Clear stores an empty string through the same
 * path.
 */
using System;
using Selmelio.Core;

using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("password", "Password Reset Field")]
    public class Password : DatastoreItemField
    {
        public Password(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            DoType = InputFieldTypes.PasswordResetView;
        }

        public override void OnSerializable(Serializable data)
        {
            /* Never provide a default value and/or expose it in object notated data */
            data.Value = string.Empty;
        }

        internal void RequestInput(ArgyleFoxRequest req)
        {
            req.Input.Title = "Set Password";
            req.Input.Type = Do.Input.Types.Success;
            req.Input.NumberOfColumns = 1;

            req.Input.AddField(this.Label, InputFieldTypes.PasswordResetView, "value");
            req.Input.AddField("Please repeat", InputFieldTypes.PasswordResetView, "repeat");

            req.RequestInput();
        }

        internal bool OnRequest(ArgyleFoxRequest req, out string errorMessage)
        {
            var value = req.P("value");
            var repeat = req.P("repeat");

            // An empty value is the first step rather than an error: returning true with no
            // message just shows the dialog.
            if (value.IsEmpty())
            {
                this.RequestInput(req);
                errorMessage = null;
                return true;
            }
            else if (value != repeat)
            {
                errorMessage = "The passwords entered do not match";
                return false;
            }

            this.SetValue(value);

            req.AddToastResponse("The password was updated successfully");

            errorMessage = null;
            
            return true;
        }

        private bool IsEncryptionEnabled()
        {
            return this.Field.Data.Get<bool>("isencryptionenabled");
        }

        private void SetValue(string plainTextPassword)
        {
            var encryptedText = plainTextPassword;
            // With the flag off, the text is stored as entered.
            if (IsEncryptionEnabled())
            {
                encryptedText = this.Item.Encrypt(encryptedText);
            }

            if (this.Field.IsCustomData)
            {
                this.Item.CustomData.Update(this.Name, encryptedText);
            }
            else
            {
                this.Item.Update(this.Name, encryptedText);
            }
        }

        internal bool Clear(ArgyleFoxRequest req, out string errorMessage)
        {
            // Goes through SetValue, so with encryption on, the empty string is encrypted too
            // instead of being stored blank.
            this.SetValue(string.Empty);
            errorMessage = null;
            return true;
        }
    }
}
