/*
 * Input field holding a list of strings, passed to the base as a JSON array, with a null list
 * becoming "[]". ReceiveValue reads the posted value back as a JSON string array. It fails when
 * the key is missing, the result is null, the array is empty or parsing throws. For example,
 * ["a","b"] yields two selections.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selmelio.Module.Do.Fields
{
	public class TextArray 
		: InputField
	{
        public string ItemLabel { get; set; } = string.Empty;
		public TextArray() { }
		/// <summary>
		/// Starts from an empty array, so the initial value is "[]".
		/// </summary>
		public TextArray( string variable, string question ) : this( variable, question, new string[]{} ) { }
		public TextArray( string variable, string question, string[] existingValues ) 
			: base(InputFieldTypes.TextArray, variable, question, existingValues == null ? "[]" : JsonConvert.SerializeObject(existingValues) ) { }

		/// <summary>
		/// Has no separate empty-string check, so any empty value goes straight to the JSON parser.
		/// </summary>
		public static bool ReceiveValue(Dictionary<string, string> post, string variable, out string[] selections, out string errorMessage )
        {
            if (post.TryGetValue(variable, out var value) == false)
            {
                errorMessage = $"the key [{ variable }] was not in the post collection";
                selections = null;
                return false;
            }
            try
            {
                selections = JsonConvert.DeserializeObject<string[]>(value);
                if (selections == null)
                {
                    errorMessage = "failed to deserialize post value";
                    return false;
                }
                if (selections.Length == 0)
                {
                    errorMessage = "no items were selected";
                    return false;
                }
                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                errorMessage = $"failed to serialize post value because { e.Message }";
                selections = null;
                return false;
            }
        }
    }
}
