/*
 * A single-line text field; each constructor fixes the type to Text, the parameterless one by
 * setting Type, the others through InputField's constructor.
 */
namespace Selmelio.Module.Do.Fields
{
    /// <summary>
    /// One line of text.
    /// </summary>
    public class TextField : InputField
    {
        public TextField()
        {
            Type = InputFieldTypes.Text;
        }

        public TextField(string variable, string question)
            : base(InputFieldTypes.Text, variable, question)
        {
        }

        public TextField(string variable, string question, string currentValue)
            : base(InputFieldTypes.Text, variable, question, currentValue)
        {
        }
    }
}
