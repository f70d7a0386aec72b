/*
 * Visits relations owned by nodes and can be reset with a node.
 */
namespace Daybreak.Core.Scene
{
    public interface IVisitor
    {
        void Visit(Node owner, IRelation relation);
        void Reset(Node lastNode);
    }
}
