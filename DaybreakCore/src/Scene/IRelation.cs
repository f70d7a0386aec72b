/*
 * Contract for a link between scene nodes: adding and removing nodes, enumerating them, running
 * actions on related nodes by type, and accepting visitors.
 */
using System;
using System.Collections.Generic;

namespace Daybreak.Core.Scene
{
    public interface IRelation
    {
        void Add(Node node);
        void Remove(Node node);
        void RemovedFrom(Node node);
        void AddedTo(Node node);
        void ForEachRelatedNode<T>(Action<T> action) where T : class, IRelation;
        IEnumerable<Node> RelatedNodes { get; }
        void AcceptVisitor(Node owner, IVisitor visitor);
    }
}
