/*
 * Contract for items that add themselves to an editor.
 */
namespace Selmelio.Module.SolriVan;

public interface IEditable
{
    void AddTo(Editor editor);
}
