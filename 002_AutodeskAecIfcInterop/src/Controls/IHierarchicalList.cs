/*
 * Navigation contract for a tree node: each method returns a related node, the parent, a sibling
 * or a child, as another IHierarchicalList.
 */
namespace Autodesk.Aec.Ifc.Interop.Controls
{
    public interface IHierarchicalList
    {
        IHierarchicalList ParentNode();
        IHierarchicalList PreviousSibling();
        IHierarchicalList NextSibling();
        IHierarchicalList FirstChild();
        IHierarchicalList NextChild();
        IHierarchicalList PreviousChild();
        IHierarchicalList LastChild();
    }
}
